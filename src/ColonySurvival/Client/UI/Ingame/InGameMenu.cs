using System.Collections.Generic;
using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Root of the in-game interface (the "InGameMenu" object of the first person scene). Finds the
	/// popups among its children and opens or closes them by their identifier. The hotbar
	/// ("InventoryBar") is part of the view: opening a popup leaves it as it is, closing all
	/// popups shows it again.
	/// </summary>
	public class InGameMenu : MonoBehaviour
	{
		private const string HotbarIdentifier = "InventoryBar";

		public static InGameMenu Instance;

		private readonly Dictionary<string, Popup> popups = new Dictionary<string, Popup>();

		void Awake()
		{
			Instance = this;
			foreach (Popup popup in GetComponentsInChildren<Popup>(true))
			{
				popups[popup.GetPopupIdentifier()] = popup;
			}
		}

		public Popup GetPopup(string identifier)
		{
			return popups[identifier];
		}

		public T GetPopup<T>() where T : Popup
		{
			foreach (Popup popup in popups.Values)
			{
				if (popup is T)
				{
					return (T)popup;
				}
			}
			return null;
		}

		/// <summary>
		/// Opens the named popups and closes the other open ones (the hotbar and the chat box are
		/// left as they are); the cursor is freed for the popups.
		/// </summary>
		public void ActivatePopup(params string[] identifiers)
		{
			List<string> names = new List<string>(identifiers);
			foreach (KeyValuePair<string, Popup> pair in popups)
			{
				if (!names.Contains(pair.Key) && pair.Key != HotbarIdentifier && !(pair.Value is ChatBox) && pair.Value.IsActive)
				{
					pair.Value.TrySetPopupState(false);
				}
			}
			GameManager.SetCursorLock(false);
			for (int i = 0; i < identifiers.Length; i++)
			{
				popups[identifiers[i]].TrySetPopupState(true);
			}
		}

		/// <summary>
		/// Closes every open popup and shows the hotbar; the cursor is locked again once all
		/// closed. Returns whether any popup was open (the chat box, shown by incoming text, does not
		/// count).
		/// </summary>
		public bool TryClosePopups()
		{
			bool wasOpen = false;
			bool allClosed = true;
			foreach (KeyValuePair<string, Popup> pair in popups)
			{
				if (pair.Key == HotbarIdentifier)
				{
					pair.Value.TrySetPopupState(true);
				}
				else if (pair.Value.IsActive)
				{
					wasOpen |= !(pair.Value is ChatBox);
					allClosed &= pair.Value.TrySetPopupState(false);
				}
			}
			if (allClosed)
			{
				GameManager.SetCursorLock(true);
			}
			return wasOpen;
		}

		/// <summary>
		/// Opens the inventory menu on its current tab, or closes the popups when it is open.
		/// </summary>
		public void ToggleInventory()
		{
			if (GetPopup("Inventory").IsActive)
			{
				TryClosePopups();
			}
			else
			{
				ActivatePopup("Inventory");
			}
		}
	}
}
