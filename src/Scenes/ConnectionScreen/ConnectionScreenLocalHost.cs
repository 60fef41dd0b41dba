/*
 * Finds a game server on this computer for the LocalHost connection type. ConnectionScreenManager
 * calls DoUpdate once per frame, and each call does one step, guarded by flags: show a message,
 * try a direct local connection, then ping a Steam server on this machine at the port read from
 * server.json, then wait until the ping callback records a result. A found server is handed to the
 * Steam path; otherwise a return to the main menu is scheduled. OnDisable cancels a ping that is
 * still pending.
 */
using Welremex;
using Welremex.JSON;
using Welremex.Threading;
using Steamworks;
using UnityEngine;

namespace Scenes.ConnectionScreen
{
	public class ConnectionScreenLocalHost : MonoBehaviour
	{
		[SerializeField]
		private ConnectionScreenManager manager = null;

		private bool showedGettingConnection = false;

		private bool triedConnectingLocal = false;

		private bool triedPingSteam = false;

		private bool gotResultSteam = false;

		private bool steamWasSuccess = false;

		private gameserveritem_t foundServer;

		private HServerQuery query = HServerQuery.Invalid;

		public void DoUpdate()
		{
			// Each message is set one call before the step it announces.
			if (!showedGettingConnection)
			{
				SetProgress("Finding server running on this computer...");
				showedGettingConnection = true;
			}
			else if (!triedConnectingLocal)
			{
				// On success the manager leaves its default state and stops calling DoUpdate; on
				// failure the next call moves on to the Steam ping.
				if (ClientWrapper.InitializeAsLocal())
				{
					ConnectionScreenManager.OnConnectionAccepted();
				}
				triedConnectingLocal = true;
			}
			else if (!triedPingSteam)
			{
				// 27016 is used when the file is missing, and reset after a failed TryGetAs, since
				// that may overwrite the out value.
				int result = 27016;
				if (JSON.Deserialize("gamedata/savegames/server.json", out var node, errorIfMissing: false) && !node.TryGetAs("ServerGamePort", out result))
				{
					result = 27016;
				}
				// Both callbacks mark that a result arrived and drop the query handle, so
				// OnDisable does not cancel a query that has already finished.
				query = SteamMatchmakingServers.PingServer(2130706433u, (ushort)result, new ISteamMatchmakingPingResponse(delegate(gameserveritem_t server)
				{
					gotResultSteam = true;
					steamWasSuccess = true;
					foundServer = server;
					query = HServerQuery.Invalid;
				}, delegate
				{
					gotResultSteam = true;
					steamWasSuccess = false;
					query = HServerQuery.Invalid;
				}));
				SetProgress("Trying to ping local steam server...");
				triedPingSteam = true;
			}
			else
			{
				// Polls across frames until one of the ping callbacks runs.
				if (!gotResultSteam)
				{
					return;
				}
				if (steamWasSuccess)
				{
					ConnectionScreenManager.SteamServer = foundServer;
					// On success the type switches to Steam, so ConnectionScreenSteam takes over
					// on the next frame, using SteamServer.
					ConnectionScreenManager.connectionType = EConnectionType.Steam;
				}
				else
				{
					SetProgress("Failed to find steam/singleplayer server running on this computer.\nReloading to main menu in 5 seconds.");
					ThreadManager.InvokeOnMainThread(delegate
					{
						GameManager.ReloadToMainMenu();
					}, 5.0);
					// Stops the manager's default branch from running this component or checking
					// the timeout again while the reload waits.
					ConnectionScreenManager.connectionState = EConnectionState.WaitingOnReloadToMenu;
				}
			}
		}

		private void SetProgress(string s)
		{
			manager.SetText(s);
		}

		private void OnDisable()
		{
			// Only a ping still in flight is cancelled.
			if (query != HServerQuery.Invalid)
			{
				SteamMatchmakingServers.CancelServerQuery(query);
				query = HServerQuery.Invalid;
			}
		}
	}
}
