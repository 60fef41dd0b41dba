using System;
using System.Diagnostics;
using ColonySurvival.Client.Scenes;
using UnityEngine;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The client program in this process on the stand-in's player loop; the menus are driven as the
/// engine does on a click, by calling the buttons' handlers.
/// </summary>
public class ClientTests
{
	private static bool booted;

	private static void BootOnce()
	{
		if (!booted)
		{
			booted = true;
			Program.Boot();
		}
		Assert.True(RunUntil(() => SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.MainMenu, 10));
	}

	public static bool RunUntil(Func<bool> done, double seconds)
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
		GameObject go = GameObject.Find(name);
		Assert.NotNull(go);
		return go.GetComponent<T>();
	}

	[Fact]
	public void SingleplayerStartsTheServerAndGetsIntoTheWorld()
	{
		BootOnce();
		Find<ColonySurvival.Client.Scenes.MainMenu.Base.ManagementObject>("ManagementObject").OnButtonSingleplayer();
		PlayerLoopHost.Frame();
		Find<UnityEngine.UI.InputField>("WorldName").text = "client-" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Find<WorldGenerationSettings>("SinglePlayer").OnButtonPlay();
		Assert.True(RunUntil(() => SceneManagerWrapper.GetStateGeneral() == SceneManagerWrapper.SceneStateGeneral.Ingame, 60));
		ushort type = 0;
		Assert.True(RunUntil(() => Data.World != null && Data.World.TryGetTypeAt(new Vector3Int(0, 0, 0), out type), 60));
		Assert.Equal(BlockTypes.Builtin.BuiltinBlocks.StoneBlock, type);
	}
}
