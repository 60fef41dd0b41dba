/*
 * Runs the connection screen as a state machine on the static connectionState, one step per
 * Update. In the states before acceptance it hands each frame to the component for connectionType
 * and checks the timeout. After acceptance it asks for the file table, waits for ReceiveFileTable,
 * polls until the table is done, then sends the world and data requests, and on one final frame
 * fires the mod callbacks. The statics are shared with those components and with network handlers,
 * which move the state on; Escape, a timeout or a refusal schedules a reload to the main menu and
 * then parks in WaitingOnReloadToMenu.
 */
using System.Collections.Generic;
using System.Diagnostics;
using General.Networking;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Threading;
using Welremex.Tools;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ConnectionScreen
{
	public class ConnectionScreenManager : MonoBehaviour
	{
		/// <summary>
		/// Seconds allowed since the last RestartTimeout before the attempt is abandoned.
		/// </summary>
		public static double Timeout = 60.0;

		[SerializeField]
		private List<Text> texts = null;

		[SerializeField]
		private ConnectionScreenLocalHost connectionLocal = null;

		[SerializeField]
		private ConnectionScreenSingleplayer connectionSingle = null;

		[SerializeField]
		private ConnectionScreenSteam connectionSteam = null;

		private static ConnectionScreenManager Instance;

		/// <summary>
		/// Static, so it lasts past this screen; SetConnection resets it along with the type, the
		/// server and the packet counts.
		/// </summary>
		public static EConnectionState connectionState;

		public static EConnectionType connectionType;

		public static gameserveritem_t SteamServer;

		/// <summary>
		/// Must have been started through RestartTimeout before CheckTimeout runs, as that reads it
		/// directly.
		/// </summary>
		public static Stopwatch TimeoutStart;

		public static int TotalPackets;

		public static int ReceivedPackets;

		private void Awake()
		{
			Instance = this;
		}

		private void Update()
		{
			// Ignored once a reload is pending, so no second reload is scheduled.
			if (Input.GetKeyDown(KeyCode.Escape) && connectionState != EConnectionState.WaitingOnReloadToMenu)
			{
				connectionState = EConnectionState.TriggerReload;
			}
			switch (connectionState)
			{
			// Covers every state not listed below, which includes None as set by SetConnection.
			default:
				switch (connectionType)
				{
				case EConnectionType.Steam:
					connectionSteam.DoUpdate();
					break;
				case EConnectionType.Singleplayer:
					connectionSingle.DoUpdate();
					break;
				case EConnectionType.LocalHost:
					connectionLocal.DoUpdate();
					break;
				}
				CheckTimeout();
				break;
			case EConnectionState.TriggerReload:
				// Clears the queued targets so a later connection attempt starts without them.
				SteamServer = null;
				GameManager.QueuedServerIP = null;
				GameManager.QueuedServerID = 0uL;
				ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 0.1);
				connectionState = EConnectionState.WaitingOnReloadToMenu;
				break;
			case EConnectionState.TriggerTimeOut:
				SteamServer = null;
				GameManager.QueuedServerIP = null;
				GameManager.QueuedServerID = 0uL;
				ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 5.0);
				for (int i = 0; i < texts.Count; i++)
				{
					SetText(null, i);
				}
				SetText($"Connecting timed out after {Timeout} seconds of inactivity.\nReturning to main menu in 5 seconds.");
				connectionState = EConnectionState.WaitingOnReloadToMenu;
				break;
			case EConnectionState.WaitingOnReloadToMenu:
				break;
			case EConnectionState.ConnectionAccepted:
				// The state moves on first, so the file table request goes out once and the next
				// frames only check the timeout.
				connectionState = EConnectionState.RequestedFileTable;
				ToolJobs.Reset();
				ToolConstruction.Reset();
				using (ByteBuilder byteBuilder = ByteBuilder.Get())
				{
					byteBuilder.Write((ushort)ServerMessageType.RequestFileTable);
					ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.Reliable);
				}
				SetText("Requested file table, waiting for response");
				CheckTimeout();
				break;
			case EConnectionState.RequestedFileTable:
				CheckTimeout();
				break;
			case EConnectionState.FillingFileTable:
				if (Client.FileTable.FileTable.IsDone)
				{
					SetText("Requesting world to load...");
					SetText(null, 1);
					SetText(null, 2);
					OnConnectionComplete();
					break;
				}
				// With 30 of 120 packets the share is 0.25, shown by P1 as 25.0%; with no total
				// known it shows 100%.
				SetText($"Downloaded {ReceivedPackets}/{TotalPackets} packets ({((TotalPackets > 0) ? ((float)ReceivedPackets / TotalPackets) : 1f):P1})", 1);
				SetText($"Loading {Client.FileTable.FileTable.LoadingFromDisk} files from cache...", 2);
				CheckTimeout();
				break;
			// Reached one frame after OnConnectionComplete, then Done for good, so the mod
			// callbacks fire once.
			case EConnectionState.FinalFrame:
				connectionState = EConnectionState.Done;
				ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnConnectionScreenDone);
				break;
			case EConnectionState.Done:
				break;
			}
		}

		private static void CheckTimeout()
		{
			// With Timeout at 60, a stopwatch at 61 s moves to TriggerTimeOut, which the next
			// Update handles.
			if (TimeoutStart.Elapsed.TotalSeconds > Timeout)
			{
				connectionState = EConnectionState.TriggerTimeOut;
			}
		}

		public void SetText(string text, int index = 0)
		{
			if (index == 0)
			{
				Log.Write(text);
			}
			texts[index].text = text;
		}

		public static void ReceiveFileTable(ByteReader reader)
		{
			// A reply counts as progress, so the timeout window starts again.
			RestartTimeout();
			Instance.SetText("Received file table, loading...");
			connectionState = EConnectionState.FillingFileTable;
			Client.FileTable.FileTable.ReInitialize(reader);
		}

		/// <summary>
		/// Must be called before a new attempt so the state starts at None and the counters at
		/// zero.
		/// </summary>
		public static void SetConnection(EConnectionType type, gameserveritem_t server = null)
		{
			connectionType = type;
			connectionState = EConnectionState.None;
			SteamServer = server;
			ReceivedPackets = 0;
			TotalPackets = 0;
		}

		public static void RestartTimeout()
		{
			TimeoutStart = Stopwatch.StartNew();
		}

		public static void OnConnectionAccepted()
		{
			connectionState = EConnectionState.ConnectionAccepted;
			Instance.SetText("Connection is set up...");
			RestartTimeout();
		}

		public static void OnConnectionComplete()
		{
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((ushort)ServerMessageType.RequestWorld);
				// The remaining requests use ReliableWithBuffering, unlike the file table request,
				// which is sent Reliable.
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			Stockpile.RequestServer();
			Inventory.RequestServer();
			AreaTracker.RequestUpdate();
			using (ByteBuilder byteBuilder = ByteBuilder.Get())
			{
				byteBuilder.Write((ushort)ServerMessageType.RequestBedCount);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				// One builder is reused, reset before each message so each send carries a single
				// message type.
				byteBuilder.Reset();
				byteBuilder.Write((ushort)ServerMessageType.RequestColonistCount);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				byteBuilder.Reset();
				byteBuilder.Write((ushort)ServerMessageType.RequestLaborerCount);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
				byteBuilder.Reset();
				byteBuilder.Write((ushort)ServerMessageType.RequestFoodUsage);
				ClientWrapper.Send(byteBuilder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			if (SteamManager.IsSteam)
			{
				SteamManager.SendName();
			}
			// FinalFrame delays the mod callback to the next Update.
			connectionState = EConnectionState.FinalFrame;
		}

		public static void OnRefused(ByteReader r)
		{
			// The reason is sent as a ushort.
			OnRefused((ConnectionRefusalReason)r.ReadU16());
		}

		public static void OnRefused(ConnectionRefusalReason reason)
		{
			// Acts only while a manager object is alive and no reload is pending, so one reload is
			// scheduled even if several refusals arrive.
			if ((bool)Instance && connectionState != EConnectionState.WaitingOnReloadToMenu)
			{
				connectionState = EConnectionState.WaitingOnReloadToMenu;
				switch (reason)
				{
				case ConnectionRefusalReason.MaxPlayerCount:
					Instance.SetText("Connection refused, server is full.\nReturning to main menu in 5 seconds.");
					break;
				case ConnectionRefusalReason.BlackListed:
					Instance.SetText("Connection refused, you are blacklisted.\nReturning to main menu in 5 seconds.");
					break;
				case ConnectionRefusalReason.NotOnWhiteList:
					Instance.SetText("Connection refused, you are not whitelisted.\nReturning to main menu in 5 seconds.");
					break;
				case ConnectionRefusalReason.VersionMismatchFromClient:
					Instance.SetText("Connection refused, version mismatch according to the client.\nReturning to main menu in 5 seconds.");
					break;
				case ConnectionRefusalReason.Incompatible:
					Instance.SetText("Connection refused, server deemed it incompatible.\nReturning to main menu in 5 seconds.");
					break;
				case ConnectionRefusalReason.VersionMismatchFromServer:
					Instance.SetText("Connection refused, version mismatch according to the server.\nReturn to main menu in 5 seconds.");
					break;
				default:
					Instance.SetText("Connection refused, unknown reason.\nReturning to main menu in 5 seconds.");
					break;
				}
				ThreadManager.InvokeOnMainThread(GameManager.ReloadToMainMenu, 5.0);
			}
		}
	}
}
