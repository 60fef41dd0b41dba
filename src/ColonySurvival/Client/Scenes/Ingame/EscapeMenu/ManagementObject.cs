/*
 * Tracks which part of the escape menu is open (nothing, the base buttons, the settings submenu or
 * the info submenu) in one static state that both static and instance methods read and change. The
 * settings and info submenus are loaded as additive scenes while the button group is hidden, and
 * unloading either one shows the buttons again and returns the state to Base. OnLoad and OnUnload
 * move between Unloaded and Base and lock or unlock the cursor. The static methods reach the
 * buttons through the instance stored in Awake, so that instance must exist whenever a submenu is
 * open.
 */
using Welremex.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes.Ingame.EscapeMenu
{
	public class ManagementObject : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; the static submenu-closing paths use it to show the buttons again.
		/// </summary>
		private static ManagementObject instance;

		[SerializeField]
		private GameObject buttonsParent = null;

		/// <summary>
		/// Static, so the state outlives any one instance and is shared by all callers; it starts
		/// as Unloaded until OnLoad runs.
		/// </summary>
		private static EscapeMenuState state = EscapeMenuState.Unloaded;

		public void Awake()
		{
			instance = this;
		}

		public static void Clear()
		{
			switch (state)
			{
			case EscapeMenuState.Info:
			case EscapeMenuState.Settings:
				UnloadSubMenu();
				break;
			}
			// When Clear starts in a submenu, UnloadSubMenu has already moved the state to Base,
			// so this check also passes and that one call unloads both the submenu scene and the
			// escape menu scene.
			if (state == EscapeMenuState.Base)
			{
				SceneManager.UnloadSceneAsync(SceneNames.EscapeMenu);
				state = EscapeMenuState.Unloaded;
			}
		}

		public static void UnloadSubMenu()
		{
			// In Base or Unloaded this does nothing.
			switch (state)
			{
			case EscapeMenuState.Settings:
				SceneManager.UnloadSceneAsync(SceneNames.SettingsMenu);
				instance.buttonsParent.SetActive(value: true);
				state = EscapeMenuState.Base;
				break;
			case EscapeMenuState.Info:
				SceneManager.UnloadSceneAsync(SceneNames.InfoMenu);
				instance.buttonsParent.SetActive(value: true);
				state = EscapeMenuState.Base;
				break;
			}
		}

		/// <summary>
		/// Returns false when Escape was used up closing a submenu, and true when the caller should
		/// handle Escape itself (in Base, Unloaded or any other state).
		/// </summary>
		public static bool OnEscape()
		{
			switch (state)
			{
			case EscapeMenuState.Base:
				return true;
			case EscapeMenuState.Settings:
				SceneManager.UnloadSceneAsync(SceneNames.SettingsMenu);
				instance.buttonsParent.SetActive(value: true);
				state = EscapeMenuState.Base;
				return false;
			case EscapeMenuState.Info:
				SceneManager.UnloadSceneAsync(SceneNames.InfoMenu);
				instance.buttonsParent.SetActive(value: true);
				state = EscapeMenuState.Base;
				return false;
			default:
				return true;
			}
		}

		public static void OnLoad()
		{
			state = EscapeMenuState.Base;
			CursorWrapper.Unlock();
			Helper.ForceGarbageCollect();
		}

		public static void OnUnload()
		{
			state = EscapeMenuState.Unloaded;
			CursorWrapper.Lock();
			Helper.ForceGarbageCollect();
		}

		public void OnButtonSettings()
		{
			buttonsParent.SetActive(value: false);
			// The state is set before the scene is loaded, so a later Escape or Clear knows which
			// scene to unload.
			state = EscapeMenuState.Settings;
			SceneManager.LoadScene(SceneNames.SettingsMenu, LoadSceneMode.Additive);
		}

		public void OnButtonInfo()
		{
			buttonsParent.SetActive(value: false);
			state = EscapeMenuState.Info;
			SceneManager.LoadScene(SceneNames.InfoMenu, LoadSceneMode.Additive);
		}

		public void OnButtonReturnToGame()
		{
			SceneManagerWrapper.UnloadEscapeMenu();
		}

		public void OnButtonReturnToMainMenu()
		{
			GameManager.ReloadToMainMenu();
		}

		public void OnButtonQuitToDesktop()
		{
			General.Application.QueueKill();
		}
	}
}
