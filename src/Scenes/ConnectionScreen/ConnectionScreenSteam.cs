/*
 * Connects to a Steam server for the Steam connection type. Start stores the instance and starts
 * the manager's timeout; DoUpdate shows a message on its first call and starts one connection on
 * its second, choosing a queued IP address, then a queued server ID, then
 * ConnectionScreenManager.SteamServer. The static OnAuthorized and OnConnectionMade restart the
 * timeout as the connection advances, and OnAuthorized passes control to the manager through
 * OnConnectionAccepted.
 */
using System;
using System.Net.Sockets;
using Welremex;
using Welremex.Threading;
using Steamworks;
using UnityEngine;

namespace Scenes.ConnectionScreen
{
	public class ConnectionScreenSteam : MonoBehaviour
	{
		[SerializeField]
		private ConnectionScreenManager manager = null;

		private bool showedStartConnecting = false;

		private bool didStartConnecting = false;

		private static ConnectionScreenSteam Instance;

		private void Start()
		{
			Instance = this;
			// Gives CheckTimeout a started stopwatch before the first DoUpdate.
			ConnectionScreenManager.RestartTimeout();
		}

		public void DoUpdate()
		{
			if (!showedStartConnecting)
			{
				SetProgress("Trying to connect to steam server...");
				showedStartConnecting = true;
			}
			else if (!didStartConnecting)
			{
				if (GameManager.QueuedServerIP != null)
				{
					byte[] addressBytes = GameManager.QueuedServerIP.Address.GetAddressBytes();
					uint ip = (uint)((addressBytes[0] << 24) | (addressBytes[1] << 16) | (addressBytes[2] << 8) | addressBytes[3]);
					ushort port = (ushort)GameManager.QueuedServerIP.Port;
					Log.Write("Pinging {0}:{1} ({2})", ip, port, GameManager.QueuedServerIP);
					// The connection starts only from the ping reply's server data; a failed ping
					// only shows text, and the manager's timeout then ends the attempt.
					SteamMatchmakingServers.PingServer(ip, port, new ISteamMatchmakingPingResponse(delegate(gameserveritem_t server)
					{
						SetProgress("Ping returned, connecting via steam...");
						ClientWrapper.InitializeAsSteam(server);
					}, delegate
					{
						SetProgress("Ping to server failed");
					}));
					// Queued targets are cleared once used, so a later attempt does not reuse
					// them.
					GameManager.QueuedServerIP = null;
					GameManager.QueuedServerID = 0uL;
				}
				else if (GameManager.QueuedServerID != 0)
				{
					ClientWrapper.InitializeAsSteam(GameManager.QueuedServerID);
					GameManager.QueuedServerID = 0uL;
				}
				else
				{
					ClientWrapper.InitializeAsSteam(ConnectionScreenManager.SteamServer);
				}
				didStartConnecting = true;
			}
		}

		public static void OnAuthorized()
		{
			ConnectionScreenManager.RestartTimeout();
			ConnectionScreenManager.OnConnectionAccepted();
		}

		public static void OnConnectionMade(ByteReader r)
		{
			ConnectionScreenManager.RestartTimeout();
			(ClientWrapper.GetManager() as NetworkSteam).OnConnectionMade(r);
			// Instance may already be destroyed when a network message arrives, so the progress
			// text is written only to a live object.
			if ((bool)Instance)
			{
				Instance.SetProgress("Connection made with server...");
			}
		}

		private void SetProgress(string s)
		{
			manager.SetText(s);
		}
	}
}
