/*
 * Launches the built server executable as a child process and gives tests a client connection to
 * it. ServerProcess picks a free loopback port and starts the server with world, network type and
 * port flags. It gathers every stdout line into a locked list, and WaitFor blocks on that list
 * until a matching line appears, the time runs out or the process exits. TestConnection sends the
 * handshake packet in its constructor, then a background thread queues each incoming packet.
 * Receive scans that queue under its lock. Both types pair their lock with Monitor.PulseAll so
 * waiters wake as soon as new data arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using General.Networking;
using Welremex;

/// <summary>
/// The built server program run as a server admin runs it, in the game folder.
/// </summary>
public sealed class ServerProcess : IDisposable
{
	/// <summary>
	/// Found once per test run by walking up from the test output folder.
	/// </summary>
	public static readonly string GameFolder = FindGameFolder();

	/// <summary>
	/// Each instance gets its own port, so two servers in one test never collide.
	/// </summary>
	public readonly int Port = FreePort();

	private readonly Process process;

	private readonly List<string> lines = new List<string>();

	public ServerProcess(string world, string networkType = "LAN", string extra = "", bool withIP = true)
	{
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(GameFolder, "colonyserver.x86_64"));
		info.Arguments = string.Format("-batchmode -nographics +server.world {0} +server.networktype {1}{4} +server.gameport {2} {3}", world, networkType, this.Port, extra, withIP ? " +server.ip 127.0.0.1" : "");
		info.WorkingDirectory = Path.GetTempPath();
		// Redirecting stdout requires UseShellExecute to be false.
		info.RedirectStandardOutput = true;
		info.UseShellExecute = false;
		this.process = Process.Start(info);
		// The handler runs on a pool thread; the null Data that marks end of stream is skipped.
		this.process.OutputDataReceived += (sender, e) =>
		{
			if (e.Data != null)
			{
				lock (this.lines)
				{
					this.lines.Add(e.Data);
					// Wakes any WaitFor blocked on the list so it rechecks at once.
					Monitor.PulseAll(this.lines);
				}
			}
		};
		// Asynchronous reading starts only after the handler is attached, so no line is missed.
		this.process.BeginOutputReadLine();
	}

	public string Output
	{
		get
		{
			lock (this.lines)
			{
				// Returns a snapshot of every line so far, joined with newlines, for assertion
				// messages.
				return string.Join("\n", this.lines);
			}
		}
	}

	/// <summary>
	/// Lines printed before the call still count, because the whole list is searched each time.
	/// </summary>
	public bool WaitFor(string text, int milliseconds = 30000)
	{
		DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
		lock (this.lines)
		{
			while (!this.lines.Exists(l => l.Contains(text)))
			{
				TimeSpan left = end - DateTime.UtcNow;
				// The loop ends when the time is up, or when the process has exited and a further
				// 200 ms passes with no new line; a final search then decides the result.
				if (left <= TimeSpan.Zero || this.process.HasExited && !Monitor.Wait(this.lines, 200))
				{
					return this.lines.Exists(l => l.Contains(text));
				}
				// Waits at most 200 ms at a time so an exit is noticed, and releases the lock so
				// the output handler can add lines.
				Monitor.Wait(this.lines, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
			}
			return true;
		}
	}

	/// <summary>
	/// Stops the server the way its README says: a termination signal, which quits and saves.
	/// </summary>
	public bool Quit()
	{
		// The external kill command delivers SIGTERM; the method returns false if the server has
		// not exited within 60 seconds.
		Process.Start("kill", "-TERM " + this.process.Id).WaitForExit();
		return this.process.WaitForExit(60000);
	}

	public void Dispose()
	{
		// After a successful Quit this does nothing; otherwise the server is killed without its
		// quit steps.
		if (!this.process.HasExited)
		{
			this.process.Kill();
			this.process.WaitForExit();
		}
	}

	public static string SaveFolder(string world)
	{
		return Path.Combine(GameFolder, "gamedata", "savegames", world);
	}

	private static int FreePort()
	{
		// Binding to port 0 makes the system choose a free port, which is read back and released.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	private static string FindGameFolder()
	{
		string dir = AppContext.BaseDirectory;
		// Climbs parent folders until one holds Game.sln; the game lives in its "game" subfolder.
		while (!File.Exists(Path.Combine(dir, "Game.sln")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return Path.Combine(dir, "game");
	}
}

/// <summary>
/// A player's connection to a running server over LAN, as a client makes it.
/// </summary>
public sealed class TestConnection : IDisposable
{
	private readonly Welremex.Networking.TcpClient connection;

	/// <summary>
	/// Raw packets as read, each still starting with its two-byte message id.
	/// </summary>
	private readonly List<byte[]> received = new List<byte[]>();

	public TestConnection(int port, ulong id, VersionTracker.Version version)
	{
		this.connection = new Welremex.Networking.TcpClient(IPAddress.Loopback, port, null);
		// The handshake carries the version's major, minor and build numbers, then the network id
		// built from the given Steam id.
		this.Send(ServerMessageType.InitialPacket, b =>
		{
			b.Write(version.Major);
			b.Write(version.Minor);
			b.Write(version.Build);
			new NetworkID(new Steamworks.CSteamID(id)).GetBytes(b);
		});
		// The reader thread runs until TryReadPacket fails; as a background thread it never keeps
		// the test process alive.
		new Thread(() =>
		{
			byte[] packet;
			while (this.connection.TryReadPacket(out packet))
			{
				lock (this.received)
				{
					this.received.Add(packet);
					Monitor.PulseAll(this.received);
				}
			}
		}) { IsBackground = true }.Start();
	}

	/// <summary>
	/// Every packet is the message type as a ushort followed by whatever write adds.
	/// </summary>
	public void Send(ServerMessageType type, Action<ByteBuilder> write = null)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)type);
			if (write != null)
			{
				write(b);
			}
			this.connection.TrySendPacket(b.ToArray());
		}
	}

	/// <summary>
	/// The next packet of this type, without its id; null when none came in time.
	/// </summary>
	public ByteReader Receive(ClientMessageType type, int milliseconds = 20000, Func<ByteReader, bool> match = null)
	{
		// Packets are scanned oldest first, and those of other types or failing match stay queued
		// for later calls.
		DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
		lock (this.received)
		{
			while (true)
			{
				for (int i = 0; i < this.received.Count; i++)
				{
					ByteReader r = ByteReader.Get(this.received[i]);
					// r has already consumed the id when returned. match gets a second reader from
					// byte 0, so predicates must skip the id themselves.
					if (r.ReadU16() == (ushort)type && (match == null || match(ByteReader.Get(this.received[i]))))
					{
						this.received.RemoveAt(i);
						return r;
					}
				}
				TimeSpan left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
				{
					return null;
				}
				// Waits for the remaining time but wakes on every new packet to rescan.
				Monitor.Wait(this.received, left);
			}
		}
	}

	public void Dispose()
	{
		this.connection.Dispose();
	}
}
