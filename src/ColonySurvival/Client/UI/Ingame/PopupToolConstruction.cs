using Welremex.Tools;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Area choice of the construction tool; each button passes an AreaType value.
	/// </summary>
	public class PopupToolConstruction : Popup
	{
		public override string GetPopupIdentifier()
		{
			return "ToolConstruction";
		}

		public void SetAreaType(int areaType)
		{
			ToolConstruction.SetAreaType((AreaType)areaType);
			Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
		}
	}
}
