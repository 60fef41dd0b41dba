using UnityEngine;
using UnityEngine.SceneManagement;

namespace ColonySurvival.Client.Scenes.MainMenu.Base
{
	/// <summary>
	/// The main menu. Its buttons open one sub-menu scene at a time beside it; a sub-menu queued
	/// before the menu loads (the changelog after an update) opens when it starts.
	/// </summary>
	public class ManagementObject : MonoBehaviour
	{
		public static SceneStateMainMenu QueuedSubMenu = SceneStateMainMenu.Base;

		private static SceneStateMainMenu state = SceneStateMainMenu.Base;

		private void Start()
		{
			state = SceneStateMainMenu.Base;
			if (QueuedSubMenu != SceneStateMainMenu.Base)
			{
				Open(QueuedSubMenu);
				QueuedSubMenu = SceneStateMainMenu.Base;
			}
		}

		public void OnButtonSingleplayer()
		{
			Open(SceneStateMainMenu.Singleplayer);
		}

		public void OnButtonMultiplayer()
		{
			Open(SceneStateMainMenu.Multiplayer);
		}

		public void OnButtonSettings()
		{
			Open(SceneStateMainMenu.Settings);
		}

		public void OnButtonInfo()
		{
			Open(SceneStateMainMenu.Info);
		}

		public void OnButtonQuit()
		{
			General.Application.QueueKill();
		}

		private static void Open(SceneStateMainMenu menu)
		{
			if (state != SceneStateMainMenu.Base)
			{
				SceneManager.UnloadSceneAsync(GetSceneName(state));
			}
			SceneManager.LoadScene(GetSceneName(menu), LoadSceneMode.Additive);
			state = menu;
		}

		private static string GetSceneName(SceneStateMainMenu menu)
		{
			switch (menu)
			{
			case SceneStateMainMenu.Singleplayer:
				return SceneNames.MainMenuSinglePlayer;
			case SceneStateMainMenu.Multiplayer:
				return SceneNames.MainMenuMultiplayer;
			case SceneStateMainMenu.Settings:
				return SceneNames.SettingsMenu;
			default:
				return SceneNames.InfoMenu;
			}
		}
	}
}
