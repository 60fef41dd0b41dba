using Welremex.Tools;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Job choice of the command tool; each button passes an AreaType value.
	/// </summary>
	public class PopupToolJob : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "ToolJob";
		}

		public void SetAreaType(int areaType)
		{
			ToolJobs.SetAreaType((AreaType)areaType);
			Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
		}
	}
}
