/*
 * Redraws the hotbar slots from the inventory whenever the inventory marks the interface out of
 * sync, and moves the selection marker to the chosen slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
    public class InventoryBar : Popup
    {
        [SerializeField]
        private List<GameObject> InventorySpots;
        [SerializeField]
        private GameObject SpecialSpot0;
        [SerializeField]
        private GameObject SpecialSpot1;
        [SerializeField]
        private GameObject SelectionSpot;


        [SerializeField]
        void Update()
        {
            // Each slot is redrawn from Inventory and then the flag is set, so the work runs once
            // per change; InventorySpots needs at least Inventory.Size entries.
            if(Inventory.IsInterfaceSynchronized == false)
            {
                for (int i = 0; i < Inventory.Size; i++)
                {
                    ushort type = Inventory.GetTypeAt(i);
                    Texture2D icon = ItemTypesClient.GetIconByType(type);

                    InventorySpots[i].GetComponent<StockpileItem>().SetType(type);
                    InventorySpots[i].GetComponent<RawImage>().texture = icon;
                    // Slots with no icon are drawn at quarter opacity, and a count is shown only
                    // above one.
                    InventorySpots[i].GetComponent<RawImage>().color = (icon) ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.25f);

                    int amount = Inventory.GetAmountAt(i);
                    InventorySpots[i].GetComponentInChildren<Text>(true).text = (amount > 1) ? (amount.ToString()) : null;
                }

                Inventory.IsInterfaceSynchronized = true;
            }
        }

        public void SetIndex(int newIndex)
        {
            Vector3 position = SelectionSpot.GetComponent<RectTransform>().localPosition;
            // Slots are 65 units apart starting at -162.5, and negative indices get an extra 50
            // offset; for example, index 2 gives -32.5 and index -1 gives -277.5.
            position.x = -162.5f + newIndex * 65f;
            if (newIndex < 0)
            {
                position.x -= 50f;
            }
            SelectionSpot.GetComponent<RectTransform>().localPosition = position;
        }

        public override string GetPopupIdentifier()
        {
            return "InventoryBar";
        }
    }
}
