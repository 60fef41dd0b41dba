using ColonySurvival.Client.UI.Ingame;
using UnityEngine;
using UnityEngine.UI;
using Vector3Int = Welremex.Vector3Int;

namespace Client.UI.Ingame
{
	/// <summary>
	/// Asks before the command tool removes a block flagged warnRemoval; confirming asks the
	/// server to change the block to air.
	/// </summary>
	public class SpecialBlockRemoval : Popup
	{
		private static Vector3Int position = Vector3Int.invalidPos;
		private static ushort type;

		[SerializeField]
		private Text blockText;

		public static void SetBlock(Vector3Int pos, ushort blockType)
		{
			position = pos;
			type = blockType;
		}

		public override string GetPopupIdentifier()
		{
			return "SpecialBlockRemoval";
		}

		void OnEnable()
		{
			blockText.text = ItemTypes.IndexLookup.GetName(type);
		}

		public void ConfirmRemoval()
		{
			GameAction.RequestBlockChange(position, BlockTypes.Builtin.BuiltinBlocks.Air);
			ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
		}

		public void ClosePopup()
		{
			ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
		}
	}
}
