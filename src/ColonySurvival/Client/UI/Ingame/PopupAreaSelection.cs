/*
 * Lets the player close or remove the area at a stored location, which SetPosition sets before the
 * popup opens. Closing clears the area highlight and resets the location, and OnDisable does the
 * same, so any way of hiding the popup clears them.
 */
using Welremex;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
    public class PopupAreaSelection : Popup
    {
        static Vector3Int location = Vector3Int.invalidPos;

        public static void SetPosition(Vector3Int loc)
        {
            location = loc;
        }

        public override string GetPopupIdentifier()
        {
            return "AreaSelection";
        }

        [SerializeField]
        void ClosePopup()
        {
            Welremex.AI.Areas.AreaTracker.ResetHighlightArea(location);
            location = Vector3Int.invalidPos;
            Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
        }

        [SerializeField]
        void RemoveArea()
        {
            Welremex.AI.Areas.AreaTracker.RemoveArea(location);
            location = Vector3Int.invalidPos;
            Scenes.Ingame.FirstPerson.ManagementObject.ClosePopup();
        }

        void OnDisable()
        {
            ClosePopup();
        }
    }
}
