using General.Networking;
using Permissions;
using Welremex;

namespace ChatCommands.Implementations
{
	/// <summary>
	/// "/setflight true|false" allows or forbids the sender's own flight (S->C SetFlight, bool).
	/// </summary>
	public class SetFlight : IChatCommand
	{
		public bool IsCommand(string chat)
		{
			return chat.StartsWith("/setflight");
		}

		public bool TryDoCommand(Players.Player player, string chat)
		{
			string[] commands = CommandManager.SplitCommand(chat, 2);
			bool allowed;
			if (commands.Length < 2 || !bool.TryParse(commands[1], out allowed))
			{
				Welremex.Chatting.Chat.Send(player, "Expected format: /setflight true|false", Welremex.Chatting.ChatSenderType.Server);
				return true;
			}
			if (PermissionsManager.CheckAndWarnPermission(player, (PermissionsManager.Permission)"setflight"))
			{
				using (ByteBuilder builder = ByteBuilder.Get())
				{
					builder.Write((ushort)ClientMessageType.SetFlight);
					builder.Write(allowed);
					NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
				}
			}
			return true;
		}
	}
}
