/*
 * Base for in-game menu popups: each one supplies a string identifier and is shown or hidden
 * through TrySetPopupState, which by default just toggles the object and reports success.
 */
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
    public abstract class Popup : MonoBehaviour
    {
        public abstract string GetPopupIdentifier();

        public virtual bool TrySetPopupState(bool state)
        {
            if (gameObject.activeSelf != state)
            {
                gameObject.SetActive(state);
            }
            return true;
        }

        public virtual bool IsActive
        {
            get { return gameObject.activeSelf; }
        }
    }
}
