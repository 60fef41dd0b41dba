using System;
using System.Diagnostics;
using ColonySurvival.Client.UI.Ingame;
using General.Networking;
using Scenes.ConnectionScreen;
using Steamworks;
using Welremex;
using Welremex.JSON;

/// <summary>
/// The client's end of the connection: the transport to the server, and the dispatcher that hands
/// each message the server sends to the client code that reads it.
/// </summary>
[ModLoader.ModManager]
public static class ClientWrapper
{
	private static NetworkAbstracter manager;

	private static Action onAccepted;

	public static bool IsAlive
	{
		get
		{
			return manager != null;
		}
	}

	public static NetworkAbstracter GetManager()
	{
		return manager;
	}

	/// <summary>
	/// Connects to a server on this machine at its game port and makes the handshake: true when the
	/// server accepted; a refusal goes to the connection screen.
	/// </summary>
	public static bool InitializeAsLocal()
	{
		NetworkLocal local = new NetworkLocal(GetGamePort());
		if (!local.IsConnected)
		{
			return false;
		}
		manager = local;
		SendInitialPacket();
		Stopwatch waited = Stopwatch.StartNew();
		while (waited.Elapsed.TotalSeconds < 10.0)
		{
			if (local.MessagesInCount == 0)
			{
				System.Threading.Thread.Sleep(5);
				continue;
			}
			using (ByteReader r = ByteReader.Get(local.GetMessage().Packet))
			{
				ClientMessageType type = (ClientMessageType)r.ReadU16();
				if (type == ClientMessageType.ConnectionAccepted)
				{
					return true;
				}
				if (type == ClientMessageType.ConnectionRefused)
				{
					ConnectionScreenManager.OnRefused(r);
					break;
				}
			}
		}
		Release();
		return false;
	}

	/// <summary>
	/// Listens for the singleplayer server, which connects back and accepts this client.
	/// </summary>
	public static void InitializeAsSinglePlayer(Action onAccepted)
	{
		ClientWrapper.onAccepted = onAccepted;
		manager = new NetworkSinglePlayer(GetGamePort());
	}

	public static void InitializeAsSteam(gameserveritem_t server)
	{
		manager = new NetworkSteam(server);
	}

	public static void InitializeAsSteam(ulong server)
	{
		manager = new NetworkSteam(server);
	}

	public static void Send(byte[] data)
	{
		Send(data, NetworkMessageReliability.ReliableWithBuffering);
	}

	public static void Send(byte[] data, NetworkMessageReliability reliability)
	{
		if (manager != null)
		{
			manager.Send(data, reliability);
		}
	}

	public static void Release()
	{
		if (manager != null)
		{
			manager.Close();
			manager = null;
		}
		onAccepted = null;
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnQuit, "welremex.client.closeconnection")]
	private static void OnQuit()
	{
		Release();
	}

	public static void Update()
	{
		// Replies to the world request wait while the connection screen hands over to the game scene.
		while (manager != null && manager.MessagesInCount > 0 && ConnectionScreenManager.connectionState != EConnectionState.FinalFrame)
		{
			try
			{
				using (ByteReader r = ByteReader.Get(manager.GetMessage().Packet))
				{
					Process((ClientMessageType)r.ReadU16(), r);
				}
			}
			catch (Exception e)
			{
				Log.WriteException(e);
			}
		}
	}

	private static void SendInitialPacket()
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.InitialPacket);
			b.Write(VersionTrackerClient.CurrentVersion.Major);
			b.Write(VersionTrackerClient.CurrentVersion.Minor);
			b.Write(VersionTrackerClient.CurrentVersion.Build);
			NetworkID.LocalHost.GetBytes(b);
			Send(b.ToArray(), NetworkMessageReliability.Reliable);
		}
	}

	private static int GetGamePort()
	{
		JSONNode node;
		int port;
		if (JSON.Deserialize("gamedata/savegames/server.json", out node, false) && node.TryGetAs("ServerGamePort", out port))
		{
			return port;
		}
		return 27016;
	}

	private static void Process(ClientMessageType type, ByteReader r)
	{
		switch (type)
		{
		case ClientMessageType.ReceiveChunk:
			World.ReceiveChunk(r);
			break;
		case ClientMessageType.ReceiveWorldData:
			World.ReceiveWorldData(r);
			break;
		case ClientMessageType.ReceivePosition:
			PlayerBody.SetPosition(r.ReadVector3Single());
			break;
		case ClientMessageType.ReceiveTimeData:
			TimeCycle.UpdateTime((long)r.ReadU64());
			break;
		case ClientMessageType.BlockChange:
			World.ReceiveBlockChange(r);
			break;
		case ClientMessageType.PlayerUpdate:
			NetworkBody.UpdateBytes(r);
			break;
		case ClientMessageType.StockpileUpdate:
			Stockpile.LoadFromBytes(r);
			break;
		case ClientMessageType.InventoryUpdate:
			Inventory.ReceiveUpdate(r);
			break;
		case ClientMessageType.PlayAudio:
			AudioManager.Play(r);
			break;
		case ClientMessageType.NPCPosition:
			NPC.NPCManager.UpdatePosition(r);
			break;
		case ClientMessageType.NPCRemoval:
			NPC.NPCManager.Remove(new NPC.NPCIdentifier(r.ReadS32()));
			break;
		case ClientMessageType.NPCIndicator:
			NPCIndicator.Process(r);
			break;
		case ClientMessageType.NPCRagdoll:
			NPC.NPCManager.Ragdoll(new NPC.NPCIdentifier(r.ReadS32()));
			break;
		case ClientMessageType.ReceiveAreaData:
			Welremex.AI.Areas.AreaTracker.ReceiveData(r);
			break;
		case ClientMessageType.Chat:
			ChatBox.AddText(r);
			break;
		case ClientMessageType.ConnectionAccepted:
			if (manager is NetworkSteam)
			{
				(manager as NetworkSteam).SetAuthorized();
				ConnectionScreenSteam.OnAuthorized();
			}
			else if (onAccepted != null)
			{
				onAccepted();
			}
			break;
		case ClientMessageType.ConnectionMade:
			ConnectionScreenSteam.OnConnectionMade(r);
			break;
		case ClientMessageType.ConnectionRefused:
			ConnectionScreenManager.OnRefused(r);
			break;
		case ClientMessageType.Dummy:
		case ClientMessageType.BufferFlush:
			break;
		case ClientMessageType.DataBedCount:
			FirstPersonData.ReceiveBedCount(r);
			break;
		case ClientMessageType.DataColonistCount:
			FirstPersonData.ReceiveColonistCount(r);
			break;
		case ClientMessageType.DataLaborerCount:
			FirstPersonData.ReceiveLaborerCount(r);
			break;
		case ClientMessageType.DataFoodUsage:
			FirstPersonData.ReceiveFoodUsage(r);
			break;
		case ClientMessageType.ReceiveLimits:
			PopupCraftingLimit.ReceiveLimits(r);
			break;
		case ClientMessageType.ReceiveLimitMapping:
			ToolActionManager.ParseCraftingInterfaceMapping(r);
			break;
		case ClientMessageType.SetGrabbingItems:
			Stockpile.SetGrabbingItems(r);
			break;
		case ClientMessageType.ReceiveBiomeData:
			AudioManager.SetBiomes(r);
			break;
		case ClientMessageType.SetPlayerHealth:
			PlayerBody.SetHealth(r.ReadF32(), r.ReadF32());
			break;
		case ClientMessageType.ReceiveForce:
			PlayerBody.AddForce(r.ReadVector3Single());
			break;
		case ClientMessageType.ReceiveTypeMapping:
			ItemTypes.Reset();
			ItemTypes.ReadTypesMapping(r);
			break;
		case ClientMessageType.ReceiveTypes:
			ItemTypes.ReadTypes(r);
			ToolActionManager.InitializeTools();
			break;
		case ClientMessageType.ReceiveBannerPosition:
			Client.Rendering.BannerRenderer.SetBanners(r);
			break;
		case ClientMessageType.SetFlight:
			PlayerController.AllowsFlight = r.ReadBool();
			break;
		case ClientMessageType.SetNetworkedName:
			NetworkBody.ProcessNames(r);
			break;
		case ClientMessageType.OnDisconnect:
			Log.Write("The server ended the connection");
			Release();
			GameManager.ReloadToMainMenu();
			break;
		case ClientMessageType.ReceiveCraftingRecipes:
			Crafting.Recipe.ReceiveRecipes(r);
			break;
		case ClientMessageType.ReceiveServerPerClientSettings:
			ServerProvidedSettings.Initialize(r);
			break;
		case ClientMessageType.ReceiveTextureMapping:
			TerrainMaterial.ReceiveTextureMapping(r);
			break;
		case ClientMessageType.ReceiveNPCTypes:
			Client.NPCs.NPCType.ParseSettings(r);
			break;
		case ClientMessageType.BlockChangeRequestResult:
			GameAction.ReceiveBlockChangeResult(r);
			break;
		case ClientMessageType.ReceiveResearchables:
			GameManager.Instance.ScienceManager.ReceiveResearchables(r);
			break;
		case ClientMessageType.ReceiveResearchablesPersonal:
			GameManager.Instance.ScienceManager.ReceivePersonal(r);
			break;
		case ClientMessageType.MeshedObjectUpdate:
			Client.ControlledMeshes.ControlledMeshes.ReceiveUpdate(r);
			break;
		case ClientMessageType.MeshedObjectTable:
			Client.ControlledMeshes.ControlledMeshes.ReceiveTable(r);
			break;
		case ClientMessageType.ReceiveCacheTable:
			ConnectionScreenManager.ReceiveFileTable(r);
			break;
		case ClientMessageType.ReceiveCacheFile:
			Client.FileTable.FileTable.ReceiveFilePart(r);
			break;
		case ClientMessageType.ReceiveAudioMapping:
			AudioManager.Initialize(r);
			break;
		case ClientMessageType.ReceiveLocalization:
			Welremex.UI.Localization.Locale.ReceiveLocalization(r);
			break;
		default:
			Log.Write("Received unknown message of type (?) {0}; did nothing", type);
			break;
		}
	}
}
