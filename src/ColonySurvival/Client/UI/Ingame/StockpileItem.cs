using UnityEngine;
using UnityEngine.EventSystems;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// One slot of the stockpile grid or of the inventory (hotbar); a click hands its index and
	/// mouse button to the stockpile menu.
	/// </summary>
	public class StockpileItem : MonoBehaviour, IPointerClickHandler
	{
		[SerializeField]
		private bool isInventorySlot;
		[SerializeField]
		private int index;

		private ushort type;

		public void SetType(ushort newType)
		{
			type = newType;
		}

		public void SetIndex(int newIndex)
		{
			index = newIndex;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (isInventorySlot)
			{
				InventoryStockpileMenu.OnClickInventory(index, eventData.button);
			}
			else
			{
				InventoryStockpileMenu.OnClickStockpile(index, eventData.button);
			}
		}
	}
}
