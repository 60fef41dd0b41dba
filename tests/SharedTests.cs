/*
 * Tests shared library code inside the test process itself: settings files, the byte writer and
 * reader, the packet socket, the graph widget, mod callback order, main-thread dispatch and
 * quitting. Test parallelization is turned off for the whole assembly. Several of these tests
 * touch process-wide static state in ModLoader, ThreadManager and General.Application, and the
 * server tests share files in the game folder. TestSettings and TestCallbacks are found through
 * their attributes: the first maps JSON fields onto its fields, the second registers three
 * OnAutoSaveWorld callbacks whose dependency attributes fix their order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using General;
using General.Settings;
using UnityEngine;
using UnityEngine.UI;
using Welremex;
using Welremex.JSON;
using Welremex.Threading;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[AutoVariable]
public class TestSettings : VariablesHelper
{
	/// <summary>
	/// The attribute's string is the default used when the file or section lacks the value: 7 here,
	/// Late for Mode.
	/// </summary>
	[AutoVariable("7")]
	public int Count;

	[AutoVariable("Late")]
	public TestMode Mode;

	/// <summary>
	/// Name has no default, so a missing file leaves it null.
	/// </summary>
	public string Name;

	/// <summary>
	/// subfile names the top-level JSON object these settings read and write.
	/// </summary>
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
	/// <summary>
	/// Filled by the callbacks as they run; the test clears it before triggering.
	/// </summary>
	public static List<string> Order = new List<string>();

	/// <summary>
	/// First depends on test.second, so it runs after Second.
	/// </summary>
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

	/// <summary>
	/// Third provides for test.second, so it runs before Second, giving third, second, first.
	/// </summary>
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
		// Other and Mine are separate sections, so writing Mine must leave Other untouched.
		File.WriteAllText(file, "{\"Other\": {\"Count\": 1}, \"Mine\": {\"Name\": \"saved\", \"Mode\": \"Early\"}}");

		TestSettings settings = new TestSettings(file, "Mine");
		Assert.Equal("saved", settings.Name);
		Assert.Equal(TestMode.Early, settings.Mode);
		// Mine has no Count, so the default of 7 applies.
		Assert.Equal(7, settings.Count);

		settings.Count = 12;
		// AutoSerialize rewrites Mine with the new Count and the kept Mode, and leaves Other's
		// Count of 1 as it was.
		settings.AutoSerialize();
		JSONNode written = JSON.Deserialize(file);
		Assert.Equal(12, written["Mine"].GetAs<int>("Count"));
		Assert.Equal("Early", written["Mine"].GetAs<string>("Mode"));
		Assert.Equal(1, written["Other"].GetAs<int>("Count"));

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
			// Writes 2 bytes starting at index 1, so 8 and 7 are read back.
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
			// All data is consumed, and one more read must throw.
			Assert.True(r.AtEnd);
			Assert.ThrowsAny<Exception>(() => r.ReadU8());
		}
	}

	[Fact]
	public void PacketReadFailsWhenThePeerClosesMidPacket()
	{
		System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		using (Welremex.Networking.TcpClient client = new Welremex.Networking.TcpClient(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)listener.LocalEndpoint).Port, null))
		{
			using (System.Net.Sockets.TcpClient peer = listener.AcceptTcpClient())
			{
				// The peer sends a four-byte prefix and three more bytes, then closes before the
				// packet it starts can be completed.
				peer.GetStream().Write(new byte[] { 10, 0, 0, 0, 1, 2, 3 }, 0, 7);
			}
			listener.Stop();
			bool read = true;
			// The read runs on its own thread so a hang fails Join after 5 seconds instead of
			// blocking the test run.
			Thread reader = new Thread(() => read = client.TryReadPacket(out byte[] packet)) { IsBackground = true };
			reader.Start();
			Assert.True(reader.Join(5000));
			Assert.False(read);
		}
	}

	[Fact]
	public void GraphDrawsANegativeValueAsAWhiteColumn()
	{
		Graph graph = new GameObject("graph", typeof(RectTransform), typeof(RawImage)).AddComponent<Graph>();
		graph.Start();
		graph.Update();
		// A negative value is added after the first Update and drawn by the second.
		graph.AddValue(-0.5);
		graph.Update();
		// Column 1, row 0: three white bytes.
		Assert.Equal(new byte[] { 255, 255, 255 }, ((Texture2D)graph.GetComponent<RawImage>().texture).GetRawTextureData()[3..6]);
	}

	[Fact]
	public void ModCallbacksRunInDependencyOrder()
	{
		// Order is cleared after Initialize so only the triggered run is recorded.
		ModLoader.Initialize();
		TestCallbacks.Order.Clear();
		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnAutoSaveWorld);
		Assert.Equal(new[] { "third", "second", "first" }, TestCallbacks.Order);
	}

	[Fact]
	public void DelayedWorkRunsOnTheMainThreadAfterItsDelay()
	{
		// Marks the test thread as the main thread that ExecuteMainThread runs work on.
		ThreadManager.SetMainThread();
		int ranOn = -1;
		// Another thread queues the work with a delay of 0.2 seconds.
		Thread other = new Thread(() => ThreadManager.InvokeOnMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId, 0.2));
		other.Start();
		other.Join();
		// Run right away, before the delay is over, so nothing may execute yet.
		ThreadManager.ExecuteMainThread();
		Assert.Equal(-1, ranOn);
		// After 300 ms, past the 200 ms delay, the work must run on this thread.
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
		// Actions are registered out of order; Kill runs them by priority, not by registration.
		General.Application.OnQuit(AppQuitPriority.Late, () => order.Add("late:" + asyncDone), "late");
		General.Application.OnQuit(AppQuitPriority.LateModCallbacks, () => ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitLate), "OnQuitLate");
		General.Application.OnQuit(AppQuitPriority.Default, () =>
		{
			order.Add("default");
			// Late runs only after this async work finishes, so it records late:True.
			General.Application.StartAsyncQuitToComplete(() =>
			{
				Thread.Sleep(300);
				asyncDone = true;
			});
		}, "default");
		General.Application.OnQuit(AppQuitPriority.EarlyModCallbacks, () => order.Add("early"), "early");
		General.Application.Kill();
		Assert.Equal(new[] { "early", "default", "late:True" }, order);
		// After Kill the application reports it is no longer alive.
		Assert.False(General.Application.IsAlive);
	}
}
