using Welremex;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Shown when the player's health reaches zero; its button respawns the player.
	/// </summary>
	public class PopupDeath : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "Death";
		}

		public void Respawn()
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)General.Networking.ServerMessageType.OnPlayerDeathReset);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
		}
	}
}
