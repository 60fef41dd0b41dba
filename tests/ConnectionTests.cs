/*
 * Runs end-to-end checks against one real server process that every test in ConnectionTests shares
 * through an xUnit class fixture. RunningServer starts the server, waits for its listening line
 * and connects two players, each of whose acceptance must arrive before any test runs. Each test
 * then drives those players with Send and reads replies with Receive, which takes only the first
 * queued packet of the asked type. The fixture is shared, so tests see the world changes and stray
 * packets that earlier tests left behind. That is why they look for one packet type or pass a
 * match predicate instead of expecting a clean stream. Dispose closes both connections before
 * asking the server to quit.
 */
using System;
using System.Collections.Generic;
using General.Networking;
using Welremex;
using Welremex.JSON;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// One LAN server for the class, and two players connected to it as clients connect.
/// </summary>
public sealed class RunningServer : IDisposable
{
	/// <summary>
	/// A world name of "test-" plus the first 8 hex digits of a new GUID gives each fixture its own
	/// save folder, so no world saved by another run gets loaded.
	/// </summary>
	public readonly ServerProcess Server = new ServerProcess("test-" + Guid.NewGuid().ToString("N").Substring(0, 8));

	public readonly TestConnection First;

	public readonly TestConnection Second;

	public RunningServer()
	{
		// Connecting before this line appears would fail; on timeout the whole server log becomes
		// the assertion message.
		Assert.True(this.Server.WaitFor("Listening for players"), this.Server.Output);
		// The two ids differ, so the server tracks First and Second as separate players.
		this.First = Connect(76561197960287940UL);
		this.Second = Connect(76561197960287941UL);
	}

	private TestConnection Connect(ulong id)
	{
		// The constructor already sends the handshake with the current version, so only the
		// acceptance needs waiting for.
		TestConnection player = new TestConnection(this.Server.Port, id, VersionTrackerServer.CurrentVersion);
		// Receiving ConnectionAccepted both proves the handshake worked and removes that packet
		// from the queue before tests start reading.
		Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
		return player;
	}

	public void Dispose()
	{
		// Connections close first; Quit then sends the termination signal, and Dispose only
		// force-kills a server that is still running after that.
		this.First.Dispose();
		this.Second.Dispose();
		this.Server.Quit();
		this.Server.Dispose();
	}
}

/// <summary>
/// Every Fact here gets the same RunningServer instance, so state such as the stockpile, inventory
/// and placed blocks carries over between tests.
/// </summary>
public class ConnectionTests : IClassFixture<RunningServer>
{
	private readonly RunningServer running;

	public ConnectionTests(RunningServer running)
	{
		this.running = running;
	}

	[Fact]
	public void ABlockChangedByOnePlayerReachesTheOther()
	{
		ushort type;
		// SurfaceBlock fills type through its out parameter; only the returned position is used
		// here.
		Vector3Int spot = TestWorld.SurfaceBlock(this.running.First, out type);
		// Second looks up the same spot before the change, so both players have touched it when
		// First removes the block.
		TestWorld.BlockAt(this.running.Second, spot);
		// The leading true with two zero types, against Place's false with the new type written
		// twice, makes this a removal of the block at spot, seen from its top side.
		this.running.First.Send(ServerMessageType.ChangeBlock, b =>
		{
			b.Write(true);
			b.Write(spot);
			b.Write((byte)VoxelSide.yPlus);
			b.Write((ushort)0);
			b.Write((ushort)0);
		});
		// A true result means the server accepted the removal, which must happen before any
		// BlockChange is sent on.
		Assert.True(this.running.First.Receive(ClientMessageType.BlockChangeRequestResult).ReadBool());
		ByteReader change = this.running.Second.Receive(ClientMessageType.BlockChange);
		Assert.NotNull(change);
		Assert.Equal(spot, change.ReadVector3Int());
		// The change carries the position and then the block's new type, which is the 0 this
		// request wrote.
		Assert.Equal(0, change.ReadU16());
	}

	[Fact]
	public void RequestWorldSendsEverythingTheClientLoads()
	{
		this.running.First.Send(ServerMessageType.RequestWorld);
		// Receive scans the whole queue, so these packets may arrive in any order; each must still
		// come within its own 20 second wait.
		foreach (ClientMessageType type in new[] { ClientMessageType.ReceiveTextureMapping, ClientMessageType.ReceiveServerPerClientSettings, ClientMessageType.ReceiveTypeMapping, ClientMessageType.ReceiveTypes, ClientMessageType.ReceiveCraftingRecipes, ClientMessageType.ReceiveLimitMapping, ClientMessageType.ReceiveResearchables, ClientMessageType.ReceiveWorldData, ClientMessageType.ReceiveBannerPosition, ClientMessageType.SetNetworkedName, ClientMessageType.ReceiveAudioMapping, ClientMessageType.MeshedObjectTable, ClientMessageType.ReceiveBiomeData })
		{
			// A missing type fails with its name and the server log.
			Assert.True(this.running.First.Receive(type) != null, type + " missing\n" + this.running.Server.Output);
		}
	}

	[Fact]
	public void TheFileTableAndItsMissingFilesAreSent()
	{
		this.running.First.Send(ServerMessageType.RequestFileTable);
		ByteReader table = this.running.First.Receive(ClientMessageType.ReceiveCacheTable);
		// The table starts with an entry count that must be positive; the byte skipped next comes
		// before the first entry's hash.
		Assert.True(table.ReadS32() > 0);
		table.ReadU8();
		string hash = table.ReadString();
		// Reporting a count of 1 and that one hash tells the server the client lacks exactly that
		// file.
		this.running.First.Send(ServerMessageType.ClientFileTableDifference, b =>
		{
			b.Write(1);
			b.Write(hash);
		});
		ByteReader part = this.running.First.Receive(ClientMessageType.ReceiveCacheFile);
		Assert.NotNull(part);
		// The file reply echoes the count and the same hash that was asked for.
		Assert.Equal(1, part.ReadS32());
		Assert.Equal(hash, part.ReadString());
	}

	[Fact]
	public void ChatReachesTheOtherPlayer()
	{
		this.running.First.Send(ServerMessageType.Chat, b => b.Write("hello there"));
		// The match predicate gets its own reader from byte 0 of the packet, so it first skips the
		// two-byte message id and then one byte before the text. The returned reader is left
		// untouched.
		ByteReader chat = this.running.Second.Receive(ClientMessageType.Chat, match: m =>
		{
			m.ReadU16();
			m.ReadU8();
			return m.ReadString().Contains("hello there");
		});
		Assert.NotNull(chat);
	}

	[Fact]
	public void StockpileAddAndGrab()
	{
		// The planks index comes from the server's type mapping, not a fixed number, because
		// indices are assigned by the server.
		ushort planks = 0;
		// Only the type mapping is read; the other world packets stay queued on Second.
		this.running.Second.Send(ServerMessageType.RequestWorld);
		Assert.True(this.running.Second.Receive(ClientMessageType.ReceiveTypeMapping).ReadJSON().TryGetAs("planks", out planks));
		// The payload is the type index and then an amount of 5.
		this.running.Second.Send(ServerMessageType.StockpileAddItems, b =>
		{
			b.Write(planks);
			b.Write(5);
		});
		// The server answers the add with a SetGrabbingItems packet, which must arrive before the
		// stockpile is requested.
		Assert.NotNull(this.running.Second.Receive(ClientMessageType.SetGrabbingItems));
		this.running.Second.Send(ServerMessageType.RequestStockpile);
		ByteReader stockpile = this.running.Second.Receive(ClientMessageType.StockpileUpdate);
		// The update is a count followed by that many items; the planks entry must hold exactly
		// the 5 just added, and its position becomes the grab index.
		int count = stockpile.ReadS32();
		int index = -1;
		for (int i = 0; i < count; i++)
		{
			InventoryItem item = new InventoryItem(stockpile);
			if (item.Type == planks)
			{
				Assert.Equal(5, item.Amount);
				index = i;
			}
		}
		// Grabbing takes 3 from the stack at that index, so the grabbed stack must be planks with
		// amount 3.
		this.running.Second.Send(ServerMessageType.StockpileGrabIndex, b =>
		{
			b.Write(index);
			b.Write(3);
		});
		InventoryItem grabbed = new InventoryItem(this.running.Second.Receive(ClientMessageType.SetGrabbingItems));
		Assert.Equal(new InventoryItem(planks, 3), grabbed);
	}

	[Fact]
	public void BadPacketsAreLoggedAndTheServerGoesOn()
	{
		// 999 is not a message type the server knows, and the ChangeBlock that follows carries
		// only its first field.
		this.running.First.Send((ServerMessageType)999);
		this.running.First.Send(ServerMessageType.ChangeBlock, b => b.Write(true));
		// The "(?)" in the expected log text is matched literally by Contains, not as a pattern.
		Assert.True(this.running.Server.WaitFor("Received unknown message of type (?) 999"), this.running.Server.Output);
		// A reply to a normal request after both bad packets shows the connection and server still
		// work.
		this.running.First.Send(ServerMessageType.RequestBedCount);
		Assert.NotNull(this.running.First.Receive(ClientMessageType.DataBedCount));
	}

	[Fact]
	public void ADisconnectingPlayerIsToldAndTheOtherSeesIt()
	{
		// A third, short-lived player is used so the fixture's two players stay connected for the
		// other tests.
		using (TestConnection third = new TestConnection(this.running.Server.Port, 76561197960287942UL, VersionTrackerServer.CurrentVersion))
		{
			Assert.NotNull(third.Receive(ClientMessageType.ConnectionAccepted));
			third.Send(ServerMessageType.ClientDisconnect);
			Assert.NotNull(third.Receive(ClientMessageType.OnDisconnect));
		}
		// The server's log and a chat line beginning "Disconnected" on First both confirm the
		// disconnect.
		Assert.True(this.running.Server.WaitFor("Disconnected player: 76561197960287942"), this.running.Server.Output);
		Assert.NotNull(this.running.First.Receive(ClientMessageType.Chat, match: m =>
		{
			m.ReadU16();
			m.ReadU8();
			return m.ReadString().StartsWith("Disconnected");
		}));
	}

	/// <summary>
	/// The banner tool, used up by the banner, is back in the inventory after the reset, and a new
	/// banner recruits again.
	/// </summary>
	[Fact]
	public void ResetColonyLeavesNoColonistsNoBannerAndTheInitialStockpileAndInventory()
	{
		// The colony is founded on the shared world, and types is the mapping used for all later
		// lookups.
		JSONNode types = ServerTests.FoundColony(this.running.First);
		// A count of 0 is written as the new inventory.
		this.running.First.Send(ServerMessageType.SetInventory, b => b.Write(0));
		// The predicate reads from byte 0, so ReadU16 consumes the message id (always above 0) and
		// the next int is the colonist count that must reach 1.
		Assert.NotNull(this.running.First.Receive(ClientMessageType.DataColonistCount, match: m => m.ReadU16() > 0 && m.ReadS32() == 1));
		ByteReader banners;
		// Banner updates are read until one whose second int is 1, skipping any older banner
		// packets still queued.
		do
		{
			banners = this.running.First.Receive(ClientMessageType.ReceiveBannerPosition);
			banners.ReadS32();
		} while (banners.ReadS32() != 1);
		// After the reset, the colonist count must drop to 0 and the next banner update must show
		// 0 in the same field.
		this.running.First.Send(ServerMessageType.ResetColony);
		Assert.NotNull(this.running.First.Receive(ClientMessageType.DataColonistCount, match: m => m.ReadU16() > 0 && m.ReadS32() == 0));
		banners = this.running.First.Receive(ClientMessageType.ReceiveBannerPosition);
		banners.ReadS32();
		Assert.Equal(0, banners.ReadS32());
		// The stockpile must hold exactly two types: 150 bread and 4 beds.
		Assert.NotNull(this.running.First.Receive(ClientMessageType.StockpileUpdate, match: m =>
		{
			m.ReadU16();
			Dictionary<ushort, int> items = ServerTests.Items(m);
			return items.Count == 2 && items[types.GetAs<ushort>("bread")] == 150 && items[types.GetAs<ushort>("bed")] == 4;
		}));
		// The banner tool comes back even though the inventory was emptied before the reset.
		Assert.Equal(1, ServerTests.Items(this.running.First.Receive(ClientMessageType.InventoryUpdate))[types.GetAs<ushort>("bannertool")]);
		ushort surface;
		// A fresh banner on the surface plus AddLaborer must bring the colonist count back to 1.
		ServerTests.Place(this.running.First, types, TestWorld.SurfaceBlock(this.running.First, out surface), "banner");
		this.running.First.Send(ServerMessageType.AddLaborer);
		Assert.NotNull(this.running.First.Receive(ClientMessageType.DataColonistCount, match: m => m.ReadU16() > 0 && m.ReadS32() == 1));
	}

	[Fact]
	public void QuitServerFromAPlayerWithoutThePermissionLeavesTheServerRunning()
	{
		// Second lacks the quitserver permission and is told so by chat; the server must still
		// answer First afterwards.
		this.running.Second.Send(ServerMessageType.QuitServer);
		Assert.NotNull(this.running.Second.Receive(ClientMessageType.Chat, match: m =>
		{
			m.ReadU16();
			m.ReadU8();
			return m.ReadString().Contains("permission [quitserver]");
		}));
		this.running.First.Send(ServerMessageType.RequestBedCount);
		Assert.NotNull(this.running.First.Receive(ClientMessageType.DataBedCount));
	}

	[Fact]
	public void SetFlightReachesTheHostAndOthersLackThePermission()
	{
		// The connection with id 2 is allowed /setflight and gets a SetFlight reply of true;
		// Second sending the same command only gets a permission chat.
		using (TestConnection host = new TestConnection(this.running.Server.Port, 2UL, VersionTrackerServer.CurrentVersion))
		{
			Assert.NotNull(host.Receive(ClientMessageType.ConnectionAccepted));
			host.Send(ServerMessageType.Chat, b => b.Write("/setflight true"));
			Assert.True(host.Receive(ClientMessageType.SetFlight).ReadBool());
		}
		this.running.Second.Send(ServerMessageType.Chat, b => b.Write("/setflight true"));
		Assert.NotNull(this.running.Second.Receive(ClientMessageType.Chat, match: m =>
		{
			m.ReadU16();
			m.ReadU8();
			return m.ReadString().Contains("permission [setflight]");
		}));
	}
}
