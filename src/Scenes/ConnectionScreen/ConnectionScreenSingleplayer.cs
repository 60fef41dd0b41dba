/*
 * Starts a singleplayer game on the client side, one step per call from ConnectionScreenManager.
 * It shows a message, starts listening with OnConnectionAccepted as the callback, shows another
 * message, then starts the server. Acceptance comes through that callback, not through a return
 * value here. If the server cannot start, one retry is allowed after five seconds; a second
 * failure schedules a return to the main menu.
 */
using Welremex;
using Welremex.Threading;
using UnityEngine;

namespace Scenes.ConnectionScreen
{
	public class ConnectionScreenSingleplayer : MonoBehaviour
	{
		[SerializeField]
		private ConnectionScreenManager manager = null;

		private bool showedStartingServer = false;

		private bool didStartingServer = false;

		private bool showedStartingListening = false;

		private bool didStartingListening = false;

		private bool hadStartingError;

		public void DoUpdate()
		{
			if (!showedStartingListening)
			{
				SetProgress("Start listening for singeplayer server...");
				showedStartingListening = true;
			}
			else if (!didStartingListening)
			{
				ClientWrapper.InitializeAsSinglePlayer(ConnectionScreenManager.OnConnectionAccepted);
				didStartingListening = true;
			}
			else if (!showedStartingServer)
			{
				SetProgress("Starting up server...");
				showedStartingServer = true;
			}
			else if (!didStartingServer)
			{
				if (GameManager.StartServer())
				{
					SetProgress("Started server");
				}
				else if (!hadStartingError)
				{
					SetProgress("A server for this install is already running. It may still be quiting. Will retry in 5 seconds.");
					hadStartingError = true;
					// Resetting the flag after 5 s makes a later call try StartServer again;
					// hadStartingError sends a second failure to the branch below.
					ThreadManager.InvokeOnMainThread(delegate
					{
						didStartingServer = false;
					}, 5.0);
				}
				else
				{
					SetProgress("A server is already running. Quit it manually (possibly via task manager). To play singleplayer while hosting a server, copy the server to another folder..");
					ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 5.0);
					ConnectionScreenManager.connectionState = EConnectionState.WaitingOnReloadToMenu;
				}
				// Set on every outcome, so StartServer is not called each frame while the retry
				// delay runs.
				didStartingServer = true;
			}
		}

		private void SetProgress(string s)
		{
			manager.SetText(s);
		}
	}
}
