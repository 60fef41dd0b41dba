/*
 * Shows one tab's contents at a time inside the inventory popup and keeps the hotbar popup visible
 * only on the first tab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ColonySurvival.Client.UI.Ingame
{
    /// <summary>
    /// The inventory menu can switch between inventory and stockpile tab.
    /// </summary>
    public class InventoryMenu : Popup
    {
        /// <summary>
        /// Indexed by tab number; activeTabIndex selects the one that is shown.
        /// </summary>
        [SerializeField] private List<RectTransform> tabParents;

        private int activeTabIndex = 0;

        public void SetTabIndex(int i)
        {
            activeTabIndex = i;
            UpdateTabs();
            // The InventoryBar popup is shown on tab 0 and hidden on any other tab.
            InGameMenu.Instance.GetPopup("InventoryBar").TrySetPopupState(i == 0);
        }

        public override string GetPopupIdentifier()
        {
            return "Inventory";
        }

        public override bool TrySetPopupState(bool state)
        {
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
                if (state)
                {
                    UpdateTabs();
                }
                else
                {
                    // Reopening starts on tab 0, and UpdateTabs applies that on the next open.
                    activeTabIndex = 0;
                }
            }
            return true;
        }

        void UpdateTabs()
        {
            for (int i = 0; i < tabParents.Count; i++)
            {
                tabParents[i].gameObject.SetActive(activeTabIndex == i);
            }
        }
    }
}
