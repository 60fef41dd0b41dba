/*
 * Runs the client program inside the test process, booted once by the static constructor, and
 * advances it frame by frame with PlayerLoopHost.Frame, mostly inside RunUntil waits; menu steps
 * call the buttons' handlers directly, and each server is a separate ServerProcess on a fresh
 * world. The tests share the booted client, its scene state and the static log, so they run one at
 * a time in name order, each starting from the main menu and returning to it. The test whose name
 * sorts last quits the client, so nothing can run after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ColonySurvival.Client.Scenes;
using General.Networking;
using ColonySurvival.Client.UI.Ingame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Welremex;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Shared;
using Vector3Int = Welremex.Vector3Int;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("ByName", "ClientTests")]

/// <summary>
/// Runs this class's tests by name: the last one quits the client, which happens once a process.
/// </summary>
public class ByName : ITestCaseOrderer
{
	public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
	{
		List<TTestCase> sorted = new List<TTestCase>(testCases);
		// Ordinal, so it compares character codes: "SingleplayerStarts…" sorts after
		// "SettingsMenu…" because 'i' comes after 'e', and the quitting test runs last.
		sorted.Sort((a, b) => string.CompareOrdinal(a.TestMethod.Method.Name, b.TestMethod.Method.Name));
		return sorted;
	}
}

/// <summary>
/// The client program in this process on the stand-in's player loop; the menus are driven as the
/// engine does on a click, by calling the buttons' handlers.
/// </summary>
public class ClientTests
{
	/// <summary>
	/// Every log payload since boot or since the last Clear; the callback adds under a lock, and
	/// tests Clear it just before the step whose messages they look for.
	/// </summary>
	private static readonly List<string> log = new List<string>();

	static ClientTests()
	{
		Log.AddExternalLog(message =>
		{
			lock (log)
			{
				log.Add(message.payload);
			}
		});
		// Booted after the log hook is added, so messages from boot are collected as well.
		Program.Boot();
	}

	/// <summary>
	/// The condition is checked before each frame, so one already true costs no frame; false comes
	/// from the timeout or from Frame returning false. RunUntil(() =&gt; false, n) therefore just
	/// runs frames for n seconds.
	/// </summary>
	private static bool RunUntil(Func<bool> done, double seconds)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done())
		{
			if (watch.Elapsed.TotalSeconds > seconds || !PlayerLoopHost.Frame())
			{
				return false;
			}
		}
		return true;
	}

	private static T Find<T>(string name) where T : Component
	{
		// A missing object fails the test here; a missing component on a found object still gives
		// null.
		GameObject go = GameObject.Find(name);
		Assert.NotNull(go);
		return go.GetComponent<T>();
	}

	private static string NewWorld()
	{
		return "client-" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	private static void InMainMenu()
	{
		// Both the scene state and the menu's ManagementObject are required, since the next steps
		// look that object up by name.
		Assert.True(RunUntil(() => SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.MainMenu && GameObject.Find("ManagementObject") != null, 20));
	}

	private static void InGameWithTheWorld()
	{
		Assert.True(RunUntil(() => SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame, 60));
		ushort type = 0;
		// type is filled by the out argument inside the lambda, so after the wait it holds the
		// last lookup's result.
		Assert.True(RunUntil(() => Data.World != null && Data.World.TryGetTypeAt(new Vector3Int(0, 0, 0), out type), 60));
		// A stone block at the origin is the sign that the server's world data has reached the
		// client.
		Assert.Equal(BlockTypes.Builtin.BuiltinBlocks.StoneBlock, type);
	}

	private static void LocalHost()
	{
		InMainMenu();
		Find<ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject>("ManagementObject").OnButtonMultiplayer();
		// One frame between the two clicks lets the multiplayer menu object appear before it is
		// looked up.
		PlayerLoopHost.Frame();
		Find<ColonySurvival.Client.Scenes.MainMenu.Multiplayer.ManagementObject>("Multiplayer").OnButtonLocalHost();
	}

	[Fact]
	public void ConnectsToALocalHostServerAndReturnsToTheMainMenu()
	{
		using (ServerProcess server = new ServerProcess(NewWorld()))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			LocalHost();
			InGameWithTheWorld();
			// A second scripted player joins with the client's version to send a chat line that
			// the in-process client must show.
			using (TestConnection other = new TestConnection(server.Port, 76561197960287960UL, VersionTrackerClient.CurrentVersion))
			{
				Assert.NotNull(other.Receive(ClientMessageType.ConnectionAccepted));
				other.Send(ServerMessageType.Chat, b => b.Write("hello from the other player"));
				// Searches every Text under the chat box, inactive ones included, for the line.
				Assert.True(RunUntil(() => Array.Exists(GameObject.Find("InGameMenu").GetComponentInChildren<ColonySurvival.Client.UI.Ingame.ChatBox>(true).GetComponentsInChildren<Text>(true), t => t.text != null && t.text.Contains("hello from the other player")), 20), server.Output);
			}
			SceneManagerWrapper.OnEscape();
			Find<ColonySurvival.Client.Scenes.Ingame.EscapeMenu.ManagementObject>("EscapeMenu").OnButtonReturnToMainMenu();
			InMainMenu();
			// Leaving the game must also drop the client's world data.
			Assert.Null(Data.World);
			// The server names the in-process client's player LocalHost when it disconnects.
			Assert.True(server.WaitFor("Disconnected player: LocalHost"), server.Output);
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void FileTableDownloadsOnlyTheFilesMissingFromTheCache()
	{
		// The client's download cache, shared by all tests in this folder.
		string cache = Path.Combine(ServerProcess.GameFolder, "gamedata", "cache");
		using (ServerProcess server = new ServerProcess(NewWorld()))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			string[] cached = Directory.GetFiles(cache, "*", SearchOption.AllDirectories);
			Assert.NotEmpty(cached);
			// Deleting one cached file should make exactly one hash differ, hence the "1" in the
			// log line below.
			File.Delete(cached[0]);
			log.Clear();
			LocalHost();
			InGameWithTheWorld();
			Assert.Contains("Sending 1 hashes back", log);
			// The deleted file was downloaded again into the same path.
			Assert.True(File.Exists(cached[0]));
			GameManager.ReloadToMainMenu();
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void InventoryMenuCraftsFillsTheStockpileGridSetsALimitAndSelectsResearch()
	{
		// Set only while the ServerProcess is constructed and cleared right after, so only a
		// process started in that window inherits the startup hook.
		Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", Path.Combine(ServerProcess.GameFolder, "ClientMod.dll"));
		using (ServerProcess server = new ServerProcess(NewWorld()))
		{
			Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", null);
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			LocalHost();
			InGameWithTheWorld();
			ushort logs = ItemTypes.IndexLookup.GetIndex("logtemperate"), planks = ItemTypes.IndexLookup.GetIndex("planks");
			// Three logs in the first inventory slot, the input for the planks recipe.
			Inventory.SetAt(0, logs, 3);
			ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("Inventory");
			PlayerLoopHost.Frame();
			PointerEventData click = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
			Find<ListEntry>("planks").OnPointerClick(click);
			// One click crafts once: 3 logs become 2 and 4 planks are held as dragged items.
			Assert.Equal(new InventoryItem(planks, 4), Stockpile.DraggedItems);
			Assert.Equal(2, Inventory.GetAmount(logs));
			Transform grid = GameObject.Find("Grid").transform;
			// Clicking the first grid cell drops the dragged planks into the stockpile.
			grid.GetChild(0).GetComponent<StockpileItem>().OnPointerClick(click);
			Assert.True(RunUntil(() => Stockpile.GetAmount(planks) == 4, 20), server.Output);
			int slot = 0;
			// Has no bound of its own; it relies on the wait above having found planks in the
			// stockpile.
			while (Stockpile.GetAt(slot).Type != planks)
			{
				slot++;
			}
			Assert.True(RunUntil(() => grid.GetChild(slot).GetComponentInChildren<Text>().text == "4", 20));

			InGameMenu.Instance.GetPopup<InventoryMenu>().SetTabIndex(1);
			Assert.True(RunUntil(() => GameObject.Find("test.research") != null, 20), server.Output);
			Find<ListEntry>("test.research").OnPointerClick(click);
			// The entry shows progress 0 of 10 and that it is now the active research.
			Assert.True(RunUntil(() => GameObject.Find("test.research").GetComponent<Text>().text == "test.research: 0/10 (active)", 20), server.Output);

			ColonySurvival.Client.UI.Ingame.PopupCraftingLimit.SetDesiredType("test.bench");
			ColonySurvival.Client.Scenes.Ingame.FirstPerson.ManagementObject.ActivatePopup("CraftingLimits");
			Assert.True(RunUntil(() => GameObject.Find("test.planks") != null, 20), server.Output);
			InputField limit = Find<InputField>("Limit");
			limit.text = "7";
			// onEndEdit is raised by hand, as the engine does when editing ends; assigning text
			// does not raise it.
			limit.onEndEdit.Invoke(limit.text);
			Assert.True(RunUntil(() => InGameMenu.Instance.GetPopup("CraftingLimits").GetComponentInChildren<Text>().text.Contains("test.planks: limit 7, priority 0"), 20), server.Output);
			GameManager.ReloadToMainMenu();
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void RefusedForItsVersionItEndsBackInTheMainMenu()
	{
		VersionTracker.Version current = VersionTrackerClient.CurrentVersion;
		using (ServerProcess server = new ServerProcess(NewWorld()))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			// An older version so the server refuses the client; the finally restores the real one
			// for the tests that follow.
			VersionTrackerClient.CurrentVersion = new VersionTracker.Version(0, 4, 5);
			try
			{
				log.Clear();
				LocalHost();
				Assert.True(RunUntil(() => log.Contains("Connection refused, version mismatch according to the client.\nReturning to main menu in 5 seconds."), 20));
				InMainMenu();
			}
			finally
			{
				VersionTrackerClient.CurrentVersion = current;
			}
			Assert.True(server.Quit(), server.Output);
		}
	}

	[Fact]
	public void SettingsMenuChangesTheMasterVolumeAndTheJumpKey()
	{
		InMainMenu();
		Find<ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject>("ManagementObject").OnButtonSettings();
		PlayerLoopHost.Frame();
		// Each pair is the input field's name and the value typed into it.
		foreach (string[] change in new[] { new[] { "MasterVolume", "-12" }, new[] { "Jump", "J" } })
		{
			InputField input = Find<InputField>(change[0]);
			input.text = change[1];
			input.onEndEdit.Invoke(input.text);
		}
		PlayerLoopHost.Frame();
		float volume;
		// Reads the private mixerRoot field to check the volume on the mixer itself.
		UnityEngine.Audio.AudioMixer mixer = (UnityEngine.Audio.AudioMixer)typeof(AudioManager).GetField("mixerRoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Find<AudioManager>("AudioManager"));
		Assert.True(mixer.GetFloat("MasterVolume", out volume));
		Assert.Equal(-12f, volume);
		Welremex.JSON.JSONNode saved;
		// The new values must also be saved to client.json, the volume as -12 and the jump key
		// inside "controls".
		Assert.True(Welremex.JSON.JSON.Deserialize(Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/client.json"), out saved, false));
		Assert.Equal(-12f, saved.GetAs<float>("MasterVolume"));
		Assert.Equal("J", saved["controls"].GetAs<string>("Jump"));
		using (ServerProcess server = new ServerProcess(NewWorld()))
		{
			Assert.True(server.WaitFor("Listening for players"), server.Output);
			LocalHost();
			InGameWithTheWorld();
			// Three seconds of frames let the player come to rest before its height is taken.
			RunUntil(() => false, 3);
			float ground = PlayerBody.PositionReal.y;
			PlayerLoopHost.SetKey(KeyCode.J, true);
			// Holding J, the jump key set above, must lift the player more than 0.2 above that
			// height within 5 seconds.
			Assert.True(RunUntil(() => PlayerBody.PositionReal.y > ground + 0.2f, 5));
			PlayerLoopHost.SetKey(KeyCode.J, false);
			GameManager.ReloadToMainMenu();
			PlayerLoopHost.Frame();
			Assert.True(server.Quit(), server.Output);
		}
		// Restores the defaults for later tests; this runs only if every assertion above passed.
		SavedVariables.Get.Set("MasterVolume", "0");
		SavedVariables.Get.Set("Jump", "Space");
	}

	private static void Singleplayer()
	{
		InMainMenu();
		Find<ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject>("ManagementObject").OnButtonSingleplayer();
		PlayerLoopHost.Frame();
		// A fresh world name, so singleplayer starts a new save each time.
		Find<InputField>("WorldName").text = NewWorld();
		Find<WorldGenerationSettings>("SinglePlayer").OnButtonPlay();
		InGameWithTheWorld();
	}

	private static bool ServerGone()
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (watch.Elapsed.TotalSeconds < 30)
		{
			try
			{
				// Opening serverlock with FileShare.None succeeds only once no other process holds
				// it; OpenOrCreate also succeeds when the file is absent, which counts as gone
				// too. Retries every 100 ms for up to 30 seconds.
				File.Open(Path.Combine(ServerProcess.GameFolder, "gamedata/savegames/serverlock"), FileMode.OpenOrCreate, FileAccess.Read, FileShare.None).Close();
				return true;
			}
			catch (IOException)
			{
				System.Threading.Thread.Sleep(100);
			}
		}
		return false;
	}

	private static void Place(Vector3Int at, ushort type)
	{
		// Both type fields get the same block, and the ray-cast hit is the target position.
		PlayerClickedData data = new PlayerClickedData { typeSelected = type, typeToBuild = type };
		data.rayCastHit.voxelHit = at;
		GameAction.MakeBlock(ref data, false);
	}

	private static void Press(KeyCode key)
	{
		// Key down for one frame and up for the next, so the client sees a single press.
		PlayerLoopHost.SetKey(key, true);
		PlayerLoopHost.Frame();
		PlayerLoopHost.SetKey(key, false);
		PlayerLoopHost.Frame();
	}

	/// <summary>
	/// In singleplayer: the saved field of view and its keys, a placed torch's sound for the placer and its light's
	/// shadow texture filled by the camera's pass, under an audio mapping whose forest ambience and torch files
	/// failed to load (it loads, the desert ambience plays and the torch's loop stays silent), and an arrow shot at a recruited colonist, which
	/// the server takes as a hit (the colonist dies) and which stays stuck in its body.
	/// </summary>
	[Fact]
	public void InSingleplayerTheViewKeysTorchAndArrowWork()
	{
		// Saved as 70 before the world starts, so the camera must take it up.
		SavedVariables.Get.FieldOfView = 70;
		Singleplayer();
		Assert.Equal(70f, Camera.main.fieldOfView);
		Press(KeyCode.KeypadPlus);
		// Each keypad plus or minus moves the view by 5: 70 to 75, then twice down to 65, which is
		// also saved.
		Assert.Equal(75f, Camera.main.fieldOfView);
		Press(KeyCode.KeypadMinus);
		Press(KeyCode.KeypadMinus);
		Assert.Equal(65, SavedVariables.Get.FieldOfView);
		// KeypadMultiply gives 60 whatever the value before, here 65.
		Press(KeyCode.KeypadMultiply);
		Assert.Equal(60f, Camera.main.fieldOfView);

		Vector3Int at = new Vector3Int(PlayerBody.PositionReal);
		using (ByteBuilder mapping = ByteBuilder.Get())
		{
			// The forest ambience and the torch point at a file that fails to load, the desert
			// ambience at one that loads.
			mapping.Write("[{\"clipCollectionName\": \"ambientTemperateForest\", \"ambientBiomes\": [{\"time\": 3, \"biome\": \"TemperateForest\"}], \"fileList\": [{\"path\": \"gamedata/audio/missing.ogg\"}]}, "
				+ "{\"clipCollectionName\": \"ambientDesert\", \"ambientBiomes\": [{\"time\": 3, \"biome\": \"Desert\"}], \"fileList\": [{\"path\": \"gamedata/audio/blank.ogg\"}]}, "
				+ "{\"clipCollectionName\": \"torch\", \"fileList\": [{\"path\": \"gamedata/audio/missing.ogg\"}]}]");
			AudioManager.Initialize(ByteReader.Get(mapping.ToArray()));
		}
		// The desert ambience is set up even though the forest entry before it failed.
		Assert.NotNull(GameObject.Find("AmbientDesert3"));
		Place(at.Add(2, 0, 0), BlockTypes.Builtin.BuiltinBlocks.Torch);
		Transform sources = (Transform)typeof(AudioManager).GetField("pooledParent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
		// A pooled source in the BlockEditing group must sit at the torch's position, converted
		// with FloatingOrigin.RealToFake.
		Assert.Contains(sources.GetComponentsInChildren<AudioSource>(true), s => s.outputAudioMixerGroup.name == "BlockEditing" && s.transform.position == FloatingOrigin.RealToFake(at.Add(2, 0, 0).Vector));
		System.Reflection.MethodInfo slice = typeof(Texture2DArray).GetMethod("Slice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// Reads slice 0 of the light's shadow texture array through the private Slice method; one
		// light list must exist and that slice must contain at least one byte of 255.
		Assert.True(RunUntil(() => CustomLightSystem.Instance.Lists.Count == 1 && Array.IndexOf((byte[])slice.Invoke(CustomLightSystem.Instance.Lists[0].texArray, new object[] { 0 }), byte.MaxValue) >= 0, 10));
		// With the torch's clip missing, the audio update must still not throw.
		Assert.Null(Record.Exception(() => AudioManager.Update()));

		Place(at.Add(0, 0, 3), BlockTypes.Builtin.BuiltinBlocks.Banner);
		Place(at.Add(-3, 0, 0), BlockTypes.Builtin.BuiltinBlocks.BedXP);
		// 100 bread so the banner can recruit the colonist.
		Stockpile.Add(new InventoryItem(BlockTypes.Builtin.BuiltinBlocks.Bread, 100));
		GameObject.Find("InGameMenu").GetComponentInChildren<ColonySurvival.Client.UI.Ingame.PopupBanner>(true).RecruitColonist();
		// The recruited colonist is the first NPC, named NPCID:1.
		Assert.True(RunUntil(() => GameObject.Find("NPCID:1") != null, 20));
		Transform body = GameObject.Find("NPCID:1").transform;
		// Shot from 3 above the colonist straight down, so it hits the body.
		Projectile.New(ProjectileType.Arrow, body.position + new Vector3(0f, 3f, 0f), new Vector3(0f, -30f, 0f));
		Assert.True(RunUntil(() => !NPC.NPCManager.Exists(1), 10));
		// The arrow's transform must end up under the colonist's body.
		Assert.Contains(GameObject.Find("projectile").transform, body.GetComponentsInChildren<Transform>(true));
		GameManager.ReloadToMainMenu();
		// Returning to the menu must also end the singleplayer server and release its lock.
		Assert.True(ServerGone());
	}

	/// <summary>
	/// In singleplayer, the save tool's first corner and a hover past it: the blocks between the corners are
	/// highlighted with a material.
	/// </summary>
	[Fact]
	public void InSingleplayerTheSaveToolHighlightsTheBlocksBetweenItsCorners()
	{
		Singleplayer();
		Vector3Int at = new Vector3Int(PlayerBody.PositionReal);
		// The first corner 3 below and behind the player, the hover point 3 ahead and 1 up, so the
		// box spans 7 by 5 by 7 blocks.
		Welremex.Tools.SaveTool.SetPosition(at.Add(-3, -3, -3));
		Welremex.Tools.SaveTool.SetHover(at.Add(3, 1, 3));
		// The private static material is set once there is a highlight to draw.
		Assert.NotNull(typeof(Welremex.Tools.SaveTool).GetField("material", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
		GameManager.ReloadToMainMenu();
		Assert.True(ServerGone());
	}

	[Fact]
	public void SingleplayerStartsTheServerGetsIntoTheWorldAndQuitEndsBothPrograms()
	{
		Singleplayer();
		SceneManagerWrapper.OnEscape();
		Find<ColonySurvival.Client.Scenes.Ingame.EscapeMenu.ManagementObject>("EscapeMenu").OnButtonQuitToDesktop();
		// RunUntil with a false condition ends either on timeout or because Frame stopped; only
		// HasQuit tells that the client actually quit.
		Assert.True(RunUntil(() => false, 10) == false && PlayerLoopHost.HasQuit);
		Assert.True(ServerGone());
	}
}
