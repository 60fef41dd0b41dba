/*
 * Button handlers for the colony banner popup: closing it, sending recruit and reset-colony
 * requests to the server, and switching to the inventory menu's second tab.
 */
using UnityEngine;
using UnityEngine.UI;
using Welremex;

namespace ColonySurvival.Client.UI.Ingame
{
    public class PopupBanner : Popup
    {
        public override string GetPopupIdentifier()
        {
            return "Banner";
        }

        public void ClosePopup()
        {
            Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
        }

        /// <summary>
        /// The colonist recruit is sent as an AddLaborer message with no payload.
        /// </summary>
        public void RecruitColonist()
        {
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ServerMessageType.AddLaborer);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        public void ResetColony()
        {
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                // As with the recruit request, only the message type is sent.
                builder.Write((ushort)General.Networking.ServerMessageType.ResetColony);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        public void GoToScience()
        {
            // Opens both inventory popups and then switches to tab 1, whose SetTabIndex hides the
            // InventoryBar popup again.
            InGameMenu.Instance.ActivatePopup("Inventory", "InventoryBar");
            InGameMenu.Instance.GetPopup<InventoryMenu>().SetTabIndex(1);
        }
    }
}
