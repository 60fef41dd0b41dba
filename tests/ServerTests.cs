/*
 * Tests server behaviour that needs a process of its own: saving and reloading a world, keeping
 * item indices, refusing bad saves and connections, running a mod, and starting a colony. Each
 * test picks a fresh world name, starts a ServerProcess, connects a TestConnection and quits with
 * the termination signal. That signal makes the server save before a later start reads the same
 * world or the shared files under gamedata/savegames. The static helpers FoundColony, Place and
 * Items build a colony and decode item lists, and ConnectionTests uses them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using General.Networking;
using Welremex;
using Welremex.JSON;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

public class ServerTests
{
	[Fact]
	public void ServerStartsNewWorldSavesOnQuitAndLoadsItAgain()
	{
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Vector3Int spot;
		ushort before;
		// The extra flags set max players 3, seed 5 and UseVAC true; the test later checks that
		// server.json keeps them.
		using (ServerProcess server = new ServerProcess(world, extra: "+server.maxplayers 3 +server.seed 5 +server.usevac true"))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			using (TestConnection player = new TestConnection(server.Port, 76561197960287930UL, VersionTrackerServer.CurrentVersion))
			{
				Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
				spot = TestWorld.SurfaceBlock(player, out before);
				// The position update puts the player 2 above the spot, and it must be saved so
				// the reload can compare its x.
				player.Send(ServerMessageType.UpdatePlayerPosition, b =>
				{
					b.Write(new UnityEngine.Vector3(spot.x, spot.y + 2, spot.z));
					b.Write(90f);
				});
				// The same removal as in the connection tests: true with zero types clears the
				// block at spot.
				player.Send(ServerMessageType.ChangeBlock, b =>
				{
					b.Write(true);
					b.Write(spot);
					b.Write((byte)VoxelSide.yPlus);
					b.Write((ushort)0);
					b.Write((ushort)0);
				});
				ByteReader result = player.Receive(ClientMessageType.BlockChangeRequestResult);
				Assert.True(result.ReadBool(), server.Output);
			}
			// Quit must succeed and the log must report a save, or nothing below can be checked.
			Assert.True(server.Quit(), server.Output);
			Assert.Contains("Saved world", server.Output);
		}
		JSONNode settings = JSON.Deserialize(Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/server.json"));
		Assert.Equal(3, settings.GetAs<int>("MaxPlayerCount"));
		Assert.True(Directory.Exists(ServerProcess.SaveFolder(world)));
		JSONNode saved = JSON.Deserialize(Path.Combine(ServerProcess.SaveFolder(world), "players", "76561197960287930.json"));
		// The saved x must match spot.x to 1 decimal place.
		Assert.Equal(spot.x, saved["position"].ToVector3().x, 1);

		// Flags left out keep the stored settings.
		using (ServerProcess server = new ServerProcess(world, withIP: false))
		{
			// The second start omits the seed, max players and VAC flags, and also the IP flag.
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			using (TestConnection player = new TestConnection(server.Port, 76561197960287930UL, VersionTrackerServer.CurrentVersion))
			{
				Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
				// The removed block is still air after the reload, and it was not air before the
				// change.
				Assert.Equal((ushort)0, TestWorld.BlockAt(player, spot));
				Assert.NotEqual((ushort)0, before);
			}
			Assert.True(server.Quit(), server.Output);
		}
		settings = JSON.Deserialize(Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/server.json"));
		// Both the IP and UseVAC from the first run survived a start without those flags.
		Assert.Equal("127.0.0.1", settings.GetAs<string>("ServerIP"));
		Assert.True(settings.GetAs<bool>("UseVAC"));
		// UseVAC is written back as false because every later server in GameFolder reads this same
		// file.
		JSON.Serialize(Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/server.json"), settings.SetAs("UseVAC", false), 2);
	}

	[Fact]
	public void ItemTypesInheritFromTheirParentAndKeepTheirIndicesAcrossLoads()
	{
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		string first = null;
		// The same world is started twice so the second run loads what the first one saved.
		for (int run = 0; run < 2; run++)
		{
			using (ServerProcess server = new ServerProcess(world))
			{
				Assert.True(server.WaitFor("Listening for players"), server.Output);
				using (TestConnection player = new TestConnection(server.Port, 76561197960287931UL, VersionTrackerServer.CurrentVersion))
				{
					Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
					player.Send(ServerMessageType.RequestWorld);
					JSONNode mapping = player.Receive(ClientMessageType.ReceiveTypeMapping).ReadJSON();
					// The index for grasstaiga comes from the mapping and is then looked up among
					// the full type list.
					Assert.True(mapping.TryGetAs("grasstaiga", out ushort child));
					ByteReader types = player.Receive(ClientMessageType.ReceiveTypes);
					int count = types.ReadS32();
					ItemTypes.ItemType grasstaiga = null;
					for (int i = 0; i < count; i++)
					{
						ItemTypes.ItemType type = new ItemTypes.ItemType(types);
						if (type.ItemIndex == child)
						{
							grasstaiga = type;
						}
					}
					// grasstaiga must report grass as its parent and grass for all of its sides.
					Assert.Equal("grass", grasstaiga.ParentType);
					Assert.Equal("grass", grasstaiga.SideAll);
					// The type table file only has to exist on the second run, after the first has
					// quit and saved.
					Assert.True(File.Exists(Path.Combine(ServerProcess.SaveFolder(world), "itemTypeTable.json")) || run == 0);
					// The first run's mapping is kept and the second must match it text for text,
					// so no index moved.
					first = first ?? mapping.ToString();
					Assert.Equal(first, mapping.ToString());
				}
				Assert.True(server.Quit(), server.Output);
			}
		}
	}

	[Fact]
	public void AWorldWhoseItemTypeTableCannotBeReadIsNeitherOpenedNorSavedOver()
	{
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// A save folder is prepared by hand with a colonist file and an itemTypeTable.json the
		// server cannot read.
		string colonists = Path.Combine(ServerProcess.SaveFolder(world), "npcs.json");
		string saved = "{\"76561197960287935\": [{\"id\": 7, \"position\": {\"x\": 1, \"y\": 40, \"z\": 3}}]}";
		Directory.CreateDirectory(ServerProcess.SaveFolder(world));
		File.WriteAllText(colonists, saved);
		File.WriteAllText(Path.Combine(ServerProcess.SaveFolder(world), "itemTypeTable.json"), "{\"grass\": \"x\"}");
		using (ServerProcess server = new ServerProcess(world))
		{
			// The server must shut down without ever listening, and the colonist file must stay
			// byte for byte as written.
			Assert.True(server.WaitFor("OnQuit complete"), server.Output);
			Assert.DoesNotContain("Listening for players", server.Output);
		}
		Assert.Equal(saved, File.ReadAllText(colonists));
	}

	/// <summary>
	/// The content of tests/ServerMod, loaded as a mod is.
	/// </summary>
	[Fact]
	public void AModsProjectilesReachTheirTargetsAndItsOtherContentBreaksNothing()
	{
		// The child process copies this environment when started, so the variable is cleared right
		// after to keep later servers from loading the mod.
		Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", Path.Combine(ServerProcess.GameFolder, "ServerMod.dll"));
		using (ServerProcess server = new ServerProcess("test-" + Guid.NewGuid().ToString("N").Substring(0, 8)))
		{
			Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", null);
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			using (TestConnection player = new TestConnection(server.Port, 76561197960287936UL, VersionTrackerServer.CurrentVersion))
			{
				Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
				player.Send(ServerMessageType.RequestWorld);
				JSONNode types = player.Receive(ClientMessageType.ReceiveTypeMapping).ReadJSON();
				// These log lines come from the mod's own checks as the server starts; each must
				// appear with the expected value.
				Assert.True(server.WaitFor("servertests banner hits without colonists killed one: False"), server.Output);
				Assert.True(server.WaitFor("servertests bread crafted past its limit: False"), server.Output);
				Assert.True(server.WaitFor("servertests projectile hit at 2"), server.Output);
				Assert.True(server.WaitFor("servertests projectile hit at 8"), server.Output);
				Assert.DoesNotContain("Uncaught exception", server.Output);
				ushort ground;
				Vector3Int spot = TestWorld.SurfaceBlock(player, out ground);
				// A wheat block on the surface with the player moved above it makes the mod log
				// that it is not a growable of its own type.
				Place(player, types, spot, "wheatstage1");
				player.Send(ServerMessageType.UpdatePlayerPosition, b =>
				{
					b.Write(new UnityEngine.Vector3(spot.x, spot.y + 1, spot.z));
					b.Write(0f);
				});
				Assert.True(server.WaitFor("servertests growable of its own type: False"), server.Output);
				// Planks placed, removed and placed again: the first one's last update leaves the
				// second tracked.
				Vector3Int planks = TestWorld.SurfaceBlock(player, out ground, 2, 0);
				Place(player, types, planks, "planks");
				// The planks sit on top of planks, one above it, and are removed here before being
				// placed again.
				player.Send(ServerMessageType.ChangeBlock, b =>
				{
					b.Write(true);
					b.Write(planks.Add(0, 1, 0));
					b.Write((byte)VoxelSide.yPlus);
					b.Write((ushort)0);
					b.Write((ushort)0);
				});
				Assert.True(player.Receive(ClientMessageType.BlockChangeRequestResult).ReadBool());
				Place(player, types, planks, "planks");
				// The 5 second pause gives the first planks' last update time to run before the
				// player moves above the new planks.
				System.Threading.Thread.Sleep(5000);
				player.Send(ServerMessageType.UpdatePlayerPosition, b =>
				{
					b.Write(new UnityEngine.Vector3(planks.x, planks.y + 1, planks.z));
					b.Write(0f);
				});
				Assert.True(server.WaitFor("servertests growable of its own type: True"), server.Output);
				// The selection asks for a farmer job named servertests.nojob over a one-block
				// area.
				player.Send(ServerMessageType.SelectionMade, b =>
				{
					b.Write((ushort)SelectionType.MakeFarmer);
					b.Write("servertests.nojob");
					b.Write(spot);
					b.Write(spot);
				});
				Assert.True(server.WaitFor("servertests made no job"), server.Output);
				// The 3 second wait must end without a NullReferenceException in the log.
				Assert.False(server.WaitFor("NullReferenceException", 3000), server.Output);
			}
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void ConnectionsAreRefusedForAnOldVersionAndABlacklistedId()
	{
		string blacklist = Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/blacklist.txt");
		// The blacklist holds one id and is deleted in finally, so later servers are not affected.
		File.WriteAllText(blacklist, "76561197960287932\n");
		try
		{
			using (ServerProcess server = new ServerProcess("test-" + Guid.NewGuid().ToString("N").Substring(0, 8)))
			{
				Assert.True(server.WaitFor("Listening for players"), server.Output);
				// A client reporting version 0.4.5 is refused for a version mismatch before the
				// blacklist check is tested.
				using (TestConnection old = new TestConnection(server.Port, 76561197960287933UL, new VersionTracker.Version(0, 4, 5)))
				{
					Assert.Equal((ushort)ConnectionRefusalReason.VersionMismatchFromClient, old.Receive(ClientMessageType.ConnectionRefused).ReadU16());
				}
				using (TestConnection banned = new TestConnection(server.Port, 76561197960287932UL, VersionTrackerServer.CurrentVersion))
				{
					Assert.Equal((ushort)ConnectionRefusalReason.BlackListed, banned.Receive(ClientMessageType.ConnectionRefused).ReadU16());
				}
				Assert.True(server.Quit(), server.Output);
			}
		}
		finally
		{
			File.Delete(blacklist);
		}
	}

	[Fact]
	public void ANewPlayerGetsTheStartingItemsAndItsColonistEatsAndIsBackAfterARestart()
	{
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		using (ServerProcess server = new ServerProcess(world))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			using (TestConnection player = new TestConnection(server.Port, 76561197960287934UL, VersionTrackerServer.CurrentVersion))
			{
				Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
				// Inventory and stockpile are read before the colony is founded, so they show the
				// starting items.
				player.Send(ServerMessageType.RequestInventory);
				Dictionary<ushort, int> inventory = Items(player.Receive(ClientMessageType.InventoryUpdate));
				player.Send(ServerMessageType.RequestStockpile);
				Dictionary<ushort, int> stockpile = Items(player.Receive(ClientMessageType.StockpileUpdate));
				JSONNode types = FoundColony(player);
				Assert.Equal(1, inventory[types.GetAs<ushort>("bannertool")]);
				Assert.Equal(4, stockpile[types.GetAs<ushort>("bed")]);
				Assert.Equal(150, stockpile[types.GetAs<ushort>("bread")]);
				// 25 bread recruit the colonist, then it eats one.
				Assert.NotNull(player.Receive(ClientMessageType.StockpileUpdate, match: m =>
				{
					// The match reader starts at the id, which is skipped before the item list.
					m.ReadU16();
					return Items(m)[types.GetAs<ushort>("bread")] == 124;
				}));
			}
			Assert.True(server.Quit(), server.Output);
		}
		// The second start must log loading 1 colonist and report a colonist count of 1.
		using (ServerProcess server = new ServerProcess(world))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			Assert.Contains("Loaded 1 colonists", server.Output);
			using (TestConnection player = new TestConnection(server.Port, 76561197960287934UL, VersionTrackerServer.CurrentVersion))
			{
				Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
				player.Send(ServerMessageType.RequestColonistCount);
				Assert.Equal(1, player.Receive(ClientMessageType.DataColonistCount).ReadS32());
			}
			Assert.True(server.Quit(), server.Output);
		}
	}

	/// <summary>
	/// Places a banner on the surface at the origin and a bed above it, recruits a colonist and
	/// returns the type mapping.
	/// </summary>
	internal static JSONNode FoundColony(TestConnection player)
	{
		// Only the type mapping is read; the other world packets stay queued.
		player.Send(ServerMessageType.RequestWorld);
		JSONNode types = player.Receive(ClientMessageType.ReceiveTypeMapping).ReadJSON();
		ushort surface;
		Vector3Int spot = TestWorld.SurfaceBlock(player, out surface);
		// The bed goes 4 above and 2 along z from the banner's base block.
		foreach (KeyValuePair<Vector3Int, string> build in new Dictionary<Vector3Int, string> { { spot, "banner" }, { spot.Add(0, 4, 2), "bedx+" } })
		{
			Place(player, types, build.Key, build.Value);
		}
		player.Send(ServerMessageType.AddLaborer);
		return types;
	}

	/// <summary>
	/// Builds a block of the type on top of the hit block, which the server must accept.
	/// </summary>
	internal static void Place(TestConnection player, JSONNode types, Vector3Int hit, string type)
	{
		// false marks a build; the type index is written twice, in the two fields a removal fills
		// with zeros.
		player.Send(ServerMessageType.ChangeBlock, b =>
		{
			b.Write(false);
			b.Write(hit);
			b.Write((byte)VoxelSide.yPlus);
			b.Write(types.GetAs<ushort>(type));
			b.Write(types.GetAs<ushort>(type));
		});
		Assert.True(player.Receive(ClientMessageType.BlockChangeRequestResult).ReadBool());
	}

	/// <summary>
	/// The amounts by type of a stockpile or inventory update.
	/// </summary>
	internal static Dictionary<ushort, int> Items(ByteReader update)
	{
		Dictionary<ushort, int> items = new Dictionary<ushort, int>();
		// The list is a count then that many items; a type seen twice keeps its last amount.
		for (int i = update.ReadS32(); i > 0; i--)
		{
			InventoryItem item = new InventoryItem(update);
			items[item.Type] = item.Amount;
		}
		return items;
	}
}
