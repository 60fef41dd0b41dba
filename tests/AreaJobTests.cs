/*
 * Integration tests that start the server as a separate process on a fresh world, connect one
 * scripted player over the network protocol and act as a player would. Connect must run first in
 * each server run: it waits for the server to listen, completes the handshake and stores the
 * name-to-id type mapping that Type, and through it Change, Settle and WaitForBlock, all read.
 * Settle founds the colony, MakeFarm and AssertAreas create and check areas, and between two runs
 * on the same world EditSettings rewrites the save's settings.json while no server is running.
 */
using System;
using System.IO;
using General.Networking;
using Welremex;
using Welremex.JSON;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// A colony as a player makes it: a banner and a bed placed, food given, a colonist recruited; then
/// its areas, crops and the monsters that come for it.
/// </summary>
public class AreaJobTests
{
	private const ulong PlayerID = 76561197960287950UL;

	/// <summary>
	/// Set by every Connect and overwritten by the next one, so it always holds the mapping of the
	/// most recent server run.
	/// </summary>
	private static JSONNode types;

	private static TestConnection Connect(ServerProcess server)
	{
		// On timeout the server's captured output becomes the failure message, as in every
		// assertion below that passes it.
		Assert.True(server.WaitFor("Listening for players"), server.Output);
		TestConnection player = new TestConnection(server.Port, PlayerID, VersionTrackerServer.CurrentVersion);
		Assert.NotNull(player.Receive(ClientMessageType.ConnectionAccepted));
		// The type mapping is read only after RequestWorld is sent; until it arrives, Type cannot
		// be used.
		player.Send(ServerMessageType.RequestWorld);
		types = player.Receive(ClientMessageType.ReceiveTypeMapping).ReadJSON();
		return player;
	}

	private static ushort Type(string name)
	{
		return types.GetAs<ushort>(name);
	}

	private static void Change(TestConnection player, bool remove, Vector3Int hit, string type)
	{
		// The body is the remove flag, the clicked position, the clicked face (always the top
		// face) and the type id written twice; removals pass "air".
		player.Send(ServerMessageType.ChangeBlock, b =>
		{
			b.Write(remove);
			b.Write(hit);
			b.Write((byte)VoxelSide.yPlus);
			b.Write(Type(type));
			b.Write(Type(type));
		});
		// Every change in these tests must be accepted, so a refusal fails here instead of
		// surfacing later as a failed wait.
		Assert.True(player.Receive(ClientMessageType.BlockChangeRequestResult).ReadBool());
	}

	/// <summary>
	/// The first time a banner east of the origin and a bed north of it; then food for a colonist,
	/// who is recruited.
	/// </summary>
	private static Vector3Int Settle(TestConnection player, bool first)
	{
		// The player is moved to height 40 above the origin before any surface lookup or
		// placement.
		player.Send(ServerMessageType.UpdatePlayerPosition, b =>
		{
			b.Write(new UnityEngine.Vector3(0f, 40f, 0f));
			b.Write(0f);
		});
		Vector3Int banner = TestWorld.SurfaceBlock(player, out ushort ground, 3, 0);
		// Only the first call places banner and bed; after a restart the saved ones are reused,
		// and the call only feeds and recruits.
		if (first)
		{
			Change(player, false, banner, "banner");
			Change(player, false, TestWorld.SurfaceBlock(player, out ground, 0, 3), "bedx+");
		}
		// Neither the food nor the AddLaborer request waits for a reply; the food is sent first.
		player.Send(ServerMessageType.StockpileAddItems, b =>
		{
			b.Write(Type("bread"));
			b.Write(25);
		});
		player.Send(ServerMessageType.AddLaborer);
		// One block above the clicked surface block, which is where a block placed on its top face
		// goes; the monster test measures distances from this point.
		return banner.Add(0, 1, 0);
	}

	private static bool WaitForBlock(TestConnection player, Vector3Int position, string type)
	{
		// Polls at most 60 times, 500 ms apart, so about 30 seconds before giving up.
		for (int i = 0; i < 60 && TestWorld.BlockAt(player, position) != Type(type); i++)
		{
			System.Threading.Thread.Sleep(500);
		}
		// Checked once more after the loop, so the result is the block's state at the end and not
		// the loop counter's.
		return TestWorld.BlockAt(player, position) == Type(type);
	}

	private static void AssertAreas(TestConnection player, params Vector3Int[] positions)
	{
		// The reply must list exactly the given areas, in order: for a farm at (4, 12, -7) it
		// reads a 1, then (4, 12, -7) as min and again as max; after the last one a 0 must follow,
		// so an extra or missing area fails.
		player.Send(ServerMessageType.RequestAreaData);
		ByteReader areas = player.Receive(ClientMessageType.ReceiveAreaData);
		foreach (Vector3Int position in positions)
		{
			Assert.Equal((byte)1, areas.ReadU8());
			Assert.Equal(position, areas.ReadVector3Int());
			Assert.Equal(position, areas.ReadVector3Int());
		}
		Assert.Equal((byte)0, areas.ReadU8());
	}

	private static void MakeFarm(TestConnection player, string key, Vector3Int min, Vector3Int max)
	{
		// No reply is awaited; AssertAreas is the only check of whether the area was made.
		player.Send(ServerMessageType.SelectionMade, b =>
		{
			b.Write((ushort)SelectionType.MakeFarmer);
			b.Write(key);
			b.Write(min);
			b.Write(max);
		});
	}

	private static void EditSettings(string world, Action<JSONNode> edit)
	{
		// Reads the save's settings.json if it exists or starts from an empty node, applies the
		// edit and writes it back; used before the first run it creates the save folder, so the
		// server starts with those settings.
		string file = Path.Combine(ServerProcess.SaveFolder(world), "settings.json");
		JSONNode settings = File.Exists(file) ? JSON.Deserialize(file) : new JSONNode();
		edit(settings);
		Directory.CreateDirectory(ServerProcess.SaveFolder(world));
		JSON.Serialize(file, settings, 2);
	}

	/// <summary>
	/// The worked wheat farm keeps its colonist over the restart, though a hollyhock farm made later
	/// waits for one.
	/// </summary>
	[Fact]
	public void AWheatFarmIsPlantedGrowsOverARestartAndItsHarvestReachesTheStockpile()
	{
		// The first 8 hex digits of a new GUID give every test its own save folder.
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Vector3Int farm;
		Vector3Int waiting;
		Vector3Int removed;
		using (ServerProcess server = new ServerProcess(world, extra: "+server.seed 5"))
		{
			TestConnection player = Connect(server);
			Settle(player, true);
			farm = TestWorld.SurfaceBlock(player, out ushort ground).Add(0, 1, 0);
			MakeFarm(player, "welremex.wheatfarm", farm, farm);
			// This flax farm overlaps the wheat farm's block; the later area lists hold only the
			// wheat and hollyhock farms, so the overlapping request is never kept.
			MakeFarm(player, "welremex.flaxfarm", farm, farm.Add(1, 0, 0));
			removed = TestWorld.SurfaceBlock(player, out ground, -3, 0);
			Change(player, false, removed, "wheatstage1");
			// The hand-placed wheat lands on top of the clicked block, so the removal targets the
			// block one higher; after the restart that spot must still read 0.
			removed = removed.Add(0, 1, 0);
			Change(player, true, removed, "air");
			Assert.True(WaitForBlock(player, farm, "wheatstage1"), server.Output);
			waiting = TestWorld.SurfaceBlock(player, out ground, 0, -3).Add(0, 1, 0);
			// A second area made at a free spot; it stays in the list across the restart.
			MakeFarm(player, "welremex.hollyhockfarm", waiting, waiting);
			Vector3Int deleted = TestWorld.SurfaceBlock(player, out ground, 0, -6).Add(0, 1, 0);
			// Made and then deleted by its position, so it must be absent from the list below.
			MakeFarm(player, "welremex.hollyhockfarm", deleted, deleted);
			player.Send(ServerMessageType.SelectionMade, b =>
			{
				b.Write((ushort)SelectionType.AreaDeletion);
				b.Write(deleted);
			});
			AssertAreas(player, farm, waiting);
			// The connection is closed before the server is asked to quit, so the world is saved
			// with no player attached.
			player.Dispose();
			Assert.True(server.Quit(), server.Output);
		}
		// The saved clock moves 48 hours forward while no server runs, written back in the
		// sortable "s" format, so the crops grow over the restart.
		EditSettings(world, s => s.SetAs("Time", s.GetAs<DateTime>("Time").AddHours(48).ToString("s")));

		using (ServerProcess server = new ServerProcess(world))
		{
			TestConnection player = Connect(server);
			AssertAreas(player, farm, waiting);
			Assert.Equal((ushort)0, TestWorld.BlockAt(player, removed));
			int wheat = 0;
			// Asks for the stockpile up to 60 times, 500 ms apart, and stops at the first reply
			// with nonzero wheat.
			for (int i = 0; i < 60 && wheat == 0; i++)
			{
				System.Threading.Thread.Sleep(500);
				player.Send(ServerMessageType.RequestStockpile);
				ByteReader stockpile = player.Receive(ClientMessageType.StockpileUpdate);
				// Each reply is an item count followed by that many items; the last wheat entry
				// read sets the amount.
				for (int count = stockpile.ReadS32(); count > 0; count--)
				{
					InventoryItem item = new InventoryItem(stockpile);
					wheat = item.Type == Type("wheat") ? item.Amount : wheat;
				}
			}
			// The harvest must be exactly 2 wheat, neither less nor more.
			Assert.Equal(2, wheat);
			player.Dispose();
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void MonstersComeAtNightOnlyWhenOnAndAKilledOneFalls()
	{
		string world = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		// Written before the first start: monsters off, a fixed seed and a saved clock at 23:30,
		// so the first run begins at night.
		EditSettings(world, s => s.SetAs("ZombiesEnabled", false).SetAs("SeedA", 5).SetAs("Time", "2000-06-01T23:30:00"));
		// Reads the NPCPosition body in order: two 16-bit values that must both be nonzero, then a
		// 32-bit id that must be a zombie id; && stops reading at the first failing check.
		Func<ByteReader, bool> zombie = m => m.ReadU16() > 0 && m.ReadU16() > 0 && NPC.ZombieID.IsZombieID(m.ReadS32());
		using (ServerProcess server = new ServerProcess(world))
		{
			TestConnection player = Connect(server);
			Settle(player, true);
			// With monsters off, no zombie position may arrive within the 15000 wait.
			Assert.Null(player.Receive(ClientMessageType.NPCPosition, 15000, zombie));
			player.Dispose();
			Assert.True(server.Quit(), server.Output);
		}
		// Only the flag changes; the seed and the saved time stay as the first run left them.
		EditSettings(world, s => s.SetAs("ZombiesEnabled", true));

		using (ServerProcess server = new ServerProcess(world))
		{
			TestConnection player = Connect(server);
			Vector3Int banner = Settle(player, false);
			ByteReader position = player.Receive(ClientMessageType.NPCPosition, 60000, zombie);
			Assert.NotNull(position);
			position.ReadU16();
			int id = position.ReadS32();
			Vector3Int at = new Vector3Int(position.ReadVector3Single());
			// Measured on the largest axis of the difference: a zombie at an offset of (30, -2, 5)
			// from the point above the banner gives 30, which is within 20 to 45.
			Assert.InRange((at - banner).MaxPartAbs, 20, 45);
			player.Send(ServerMessageType.ProjectileHit, b =>
			{
				b.Write((byte)ProjectileType.Matchlock);
				b.Write(id);
			});
			// The ragdoll message must carry the same id as the zombie that was hit.
			Assert.NotNull(player.Receive(ClientMessageType.NPCRagdoll, 10000, m => m.ReadU16() > 0 && m.ReadS32() == id));
			player.Dispose();
			Assert.True(server.Quit(), server.Output);
		}
	}
}
