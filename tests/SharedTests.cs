using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using General;
using General.Settings;
using UnityEngine;
using Welremex;
using Welremex.JSON;
using Welremex.Threading;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[AutoVariable]
public class TestSettings : VariablesHelper
{
	[AutoVariable("7")]
	public int Count;

	[AutoVariable("Late")]
	public TestMode Mode;

	public string Name;

	public TestSettings(string file, string subfile) : base(file, subfile)
	{
	}
}

public enum TestMode
{
	Early,
	Late
}

[ModLoader.ModManager]
public static class TestCallbacks
{
	public static List<string> Order = new List<string>();

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnAutoSaveWorld, "test.first")]
	[ModLoader.ModCallbackDependsOn("test.second")]
	private static void First()
	{
		Order.Add("first");
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnAutoSaveWorld, "test.second")]
	public static void Second()
	{
		Order.Add("second");
	}

	[ModLoader.ModCallback(ModLoader.EModCallbackType.OnAutoSaveWorld, "test.third")]
	[ModLoader.ModCallbackProvidesFor("test.second")]
	private static void Third()
	{
		Order.Add("third");
	}
}

public class SharedTests
{
	[Fact]
	public void SettingsReadSavedValuesDefaultsAndMissingFile()
	{
		string dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
		string file = Path.Combine(dir, "settings.json");
		Directory.CreateDirectory(dir);
		File.WriteAllText(file, "{\"Other\": {\"Count\": 1}, \"Mine\": {\"Name\": \"saved\", \"Mode\": \"Early\"}}");

		TestSettings settings = new TestSettings(file, "Mine");
		Assert.Equal("saved", settings.Name);
		Assert.Equal(TestMode.Early, settings.Mode);
		Assert.Equal(7, settings.Count);

		settings.Count = 12;
		settings.AutoSerialize();
		JSONNode written = JSON.Deserialize(file);
		Assert.Equal(12, written.GetAs<int>("Count"));
		Assert.Equal("Early", written.GetAs<string>("Mode"));

		TestSettings missing = new TestSettings(Path.Combine(dir, "none.json"), null);
		Assert.Equal(7, missing.Count);
		Assert.Equal(TestMode.Late, missing.Mode);
		Assert.Null(missing.Name);
	}

	[Fact]
	public void ByteBuilderWritesReadBackInOrder()
	{
		byte[] data;
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)513);
			b.Write((byte)7);
			b.Write(true);
			b.Write(-5);
			b.Write(1.5f);
			b.Write(2.25);
			b.Write("häuser");
			b.WriteOptionalString(null);
			b.WriteOptionalString("x");
			b.Write(new Vector3(1f, -2f, 3.5f));
			b.Write(new Vector3Int(-17, 4, 33));
			b.Write(new JSONNode().SetAs("a", 3));
			NetworkID.LocalHost.GetBytes(b);
			b.Write(new byte[] { 9, 8, 7 }, 1, 2);
			data = b.ToArray();
		}
		using (ByteReader r = ByteReader.Get(data))
		{
			Assert.Equal(513, r.ReadU16());
			Assert.Equal(7, r.ReadU8());
			Assert.True(r.ReadBool());
			Assert.Equal(-5, r.ReadS32());
			Assert.Equal(1.5f, r.ReadF32());
			Assert.Equal(2.25, r.ReadF64());
			Assert.Equal("häuser", r.ReadString());
			Assert.Null(r.ReadOptionalString());
			Assert.Equal("x", r.ReadOptionalString());
			Assert.Equal(new Vector3(1f, -2f, 3.5f), r.ReadVector3Single());
			Assert.Equal(new Vector3Int(-17, 4, 33), r.ReadVector3Int());
			Assert.Equal(3, r.ReadJSON().GetAs<int>("a"));
			Assert.Equal(NetworkID.LocalHost, new NetworkID(r));
			byte[] raw = new byte[2];
			r.ReadBytes(raw, 0, 2);
			Assert.Equal(new byte[] { 8, 7 }, raw);
			Assert.True(r.AtEnd);
			Assert.ThrowsAny<Exception>(() => r.ReadU8());
		}
	}

	[Fact]
	public void ModCallbacksRunInDependencyOrder()
	{
		ModLoader.Initialize();
		TestCallbacks.Order.Clear();
		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnAutoSaveWorld);
		Assert.Equal(new[] { "third", "second", "first" }, TestCallbacks.Order);
	}

	[Fact]
	public void DelayedWorkRunsOnTheMainThreadAfterItsDelay()
	{
		ThreadManager.SetMainThread();
		int ranOn = -1;
		Thread other = new Thread(() => ThreadManager.InvokeOnMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId, 0.2));
		other.Start();
		other.Join();
		ThreadManager.ExecuteMainThread();
		Assert.Equal(-1, ranOn);
		Thread.Sleep(300);
		ThreadManager.ExecuteMainThread();
		Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
	}

	[Fact]
	public void QuitActionsRunInPriorityOrderAndWaitForAsyncQuits()
	{
		// Kill runs once a process, so this is the only test that quits.
		ModLoader.Initialize();
		List<string> order = new List<string>();
		bool asyncDone = false;
		General.Application.OnQuit(AppQuitPriority.Late, () => order.Add("late:" + asyncDone), "late");
		General.Application.OnQuit(AppQuitPriority.LateModCallbacks, () => ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitLate), "OnQuitLate");
		General.Application.OnQuit(AppQuitPriority.Default, () =>
		{
			order.Add("default");
			General.Application.StartAsyncQuitToComplete(() =>
			{
				Thread.Sleep(300);
				asyncDone = true;
			});
		}, "default");
		General.Application.OnQuit(AppQuitPriority.EarlyModCallbacks, () => order.Add("early"), "early");
		General.Application.Kill();
		Assert.Equal(new[] { "early", "default", "late:True" }, order);
		Assert.False(General.Application.IsAlive);
	}
}
