/*
 * Tracks which of the client's scenes are open and switches between them, always loading
 * additively so the boot scene stays underneath. The main menu and connecting screen load on
 * request, and the first-person scene loads when the mod loader fires OnConnectionScreenDone. The
 * escape menu is toggled on top of the first-person scene. stateGeneral records the phase and
 * stateIngame holds flag bits for the in-game layers, so both must change alongside every load and
 * unload here.
 */
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes
{
	/// <summary>
	/// Loads and unloads the client's scenes beside the boot scene: the main menu, the connecting
	/// screen, and the game in first person with the escape menu on top.
	/// </summary>
	[ModLoader.ModManager]
	public static class SceneManagerWrapper
	{
		public enum SceneStateGeneral
		{
			None,
			MainMenu,
			Connecting,
			Ingame
		}

		private static SceneStateGeneral stateGeneral;

		private static SceneStateIngame stateIngame;

		/// <summary>
		/// Every scene ClearScenes may unload; the boot scene is not in the list, so it is never
		/// unloaded here.
		/// </summary>
		private static readonly string[] scenes = new string[]
		{
			SceneNames.MainMenuBase,
			SceneNames.MainMenuSinglePlayer,
			SceneNames.MainMenuMultiplayer,
			SceneNames.SettingsMenu,
			SceneNames.InfoMenu,
			SceneNames.ConnectingScreen,
			SceneNames.LoadingScreen,
			SceneNames.FirstPersonMenu,
			SceneNames.EscapeMenu
		};

		public static SceneStateGeneral GetStateGeneral()
		{
			return stateGeneral;
		}

		public static SceneStateIngame GetStateFirstPerson()
		{
			return stateIngame;
		}

		public static void LoadMainMenu()
		{
			SceneManager.LoadScene(SceneNames.MainMenuBase, LoadSceneMode.Additive);
			stateGeneral = SceneStateGeneral.MainMenu;
			Welremex.Log.Write("Loaded the main menu");
			ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnMainMenuLoaded);
		}

		public static void LoadConnectingScreen()
		{
			SceneManager.LoadScene(SceneNames.ConnectingScreen, LoadSceneMode.Additive);
			stateGeneral = SceneStateGeneral.Connecting;
		}

		[ModLoader.ModCallback(ModLoader.EModCallbackType.OnConnectionScreenDone, "welremex.client.loadfirstperson")]
		private static void LoadFirstPerson()
		{
			// The menu and connecting scenes are unloaded first; the unload is asynchronous, so it
			// may still be in progress while the first-person scene loads.
			ClearScenes();
			SceneManager.LoadScene(SceneNames.FirstPersonMenu, LoadSceneMode.Additive);
			stateGeneral = SceneStateGeneral.Ingame;
			stateIngame = SceneStateIngame.FirstPerson;
		}

		/// <summary>
		/// Escape in game: closes the escape menu's sub-menu or the menu itself, or opens it.
		/// </summary>
		public static void OnEscape()
		{
			// The escape menu is a flag bit on top of FirstPerson, so the check masks it out
			// instead of comparing the whole state.
			if ((stateIngame & SceneStateIngame.EscapeMenu) == 0)
			{
				SceneManager.LoadScene(SceneNames.EscapeMenu, LoadSceneMode.Additive);
				stateIngame |= SceneStateIngame.EscapeMenu;
				Ingame.EscapeMenu.ManagementObject.OnLoad();
			}
			else if (Ingame.EscapeMenu.ManagementObject.OnEscape())
			{
				UnloadEscapeMenu();
			}
		}

		public static void UnloadEscapeMenu()
		{
			// Calling this while the menu is closed does nothing, so ClearAll can call it without
			// checking.
			if ((stateIngame & SceneStateIngame.EscapeMenu) != 0)
			{
				Ingame.EscapeMenu.ManagementObject.Clear();
				stateIngame &= ~SceneStateIngame.EscapeMenu;
				Ingame.EscapeMenu.ManagementObject.OnUnload();
			}
		}

		public static void ClearScenes()
		{
			for (int i = 0; i < scenes.Length; i++)
			{
				// Unloading is requested only for scenes that are loaded at this moment.
				if (SceneManager.GetSceneByName(scenes[i]).isLoaded)
				{
					SceneManager.UnloadSceneAsync(scenes[i]);
				}
			}
		}

		public static void ClearAll()
		{
			// The escape menu is released while its flag is still set; after the state reset
			// below, UnloadEscapeMenu would skip it.
			UnloadEscapeMenu();
			ClearScenes();
			stateGeneral = SceneStateGeneral.None;
			stateIngame = SceneStateIngame.None;
		}
	}
}
