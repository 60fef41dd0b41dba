/*
 * Runs the TCP side of player connections across several threads. A background accept loop hands
 * each socket to a thread of its own for the handshake. The version and id check, the refusal and
 * the acceptance then run on the main thread through ThreadManager. Accept records the connection
 * in the shared connections map, disposing any earlier one for the same id, and starts a reader
 * thread. That thread queues packets into messageQueueIn until the socket closes. Send,
 * OnDisconnect and Close reach connections only through that map and under its lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using General.Networking;
using Welremex;
using Welremex.Threading;

/// <summary>
/// The server's LAN transport: listens on ServerIP:ServerGamePort, one TCP connection per player.
/// A connection's first packet is InitialPacket (s32 major, minor, build, u64 id); it is answered
/// with ConnectionAccepted or ConnectionRefused (u16 reason), then its packets are queued as that
/// player's messages.
/// </summary>
public class NetworkLocal : NetworkAbstracter
{
	private TcpListener listener;

	/// <summary>
	/// Used by the accept, reader, main and sending threads, and touched only under
	/// lock(connections).
	/// </summary>
	protected readonly Dictionary<NetworkID, Welremex.Networking.TcpClient> connections = new Dictionary<NetworkID, Welremex.Networking.TcpClient>();

	public NetworkLocal()
	{
		this.listener = new TcpListener(IPAddress.Parse(ServerManager.ServerVariables.ServerIP), ServerManager.ServerVariables.ServerGamePort);
		this.listener.Start();
		Log.Write("Listening for players on {0}", this.listener.LocalEndpoint);
		// A background thread, so the accept loop does not keep the process alive.
		new Thread(this.AcceptConnections) { IsBackground = true }.Start();
	}

	/// <summary>
	/// Wraps one already-open connection without a listener, so no accept loop runs and Close skips
	/// the listener.
	/// </summary>
	protected NetworkLocal(Welremex.Networking.TcpClient connection, NetworkID id)
	{
		this.Accept(id, connection);
	}

	private void AcceptConnections()
	{
		// Close stops the listener and sets it to null; the stop makes AcceptTcpClient throw,
		// which ends the loop through the catch.
		while (this.listener != null)
		{
			System.Net.Sockets.TcpClient socket;
			try
			{
				socket = this.listener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			// Each handshake gets its own thread, so a client that is slow to send InitialPacket
			// does not hold up accepting others.
			new Thread(delegate()
			{
				this.ReceiveHandshake(new Welremex.Networking.TcpClient(socket, null));
			}) { IsBackground = true }.Start();
		}
	}

	private void ReceiveHandshake(Welremex.Networking.TcpClient connection)
	{
		byte[] packet;
		// A connection that closes or fails before its first packet ends the handshake here.
		if (!connection.TryReadPacket(out packet))
		{
			return;
		}
		VersionTracker.Version version;
		NetworkID id;
		try
		{
			using (ByteReader r = ByteReader.Get(packet))
			{
				if ((ServerMessageType)r.ReadU16() != ServerMessageType.InitialPacket)
				{
					throw new InvalidOperationException("first packet is not InitialPacket");
				}
				version = new VersionTracker.Version(r.ReadS32(), r.ReadS32(), r.ReadS32());
				// NetworkID reads its id from the same reader, right after the three version
				// numbers.
				id = new NetworkID(r);
			}
		}
		catch (Exception e)
		{
			Log.WriteException("Dropped a connection with a bad initial packet: ", e);
			connection.Dispose();
			return;
		}
		// The check and Accept run on the main thread, where Players is read and changed; this
		// handshake thread ends once the work is queued.
		ThreadManager.InvokeOnMainThread(delegate()
		{
			ConnectionRefusalReason reason = NetworkLocal.CheckConnection(version, id);
			// Invalid is the pass value: any other reason refuses the connection.
			if (reason != ConnectionRefusalReason.Invalid)
			{
				Log.Write("Refused connection of {0}: {1}", id.ToStringReadable(), reason);
				using (ByteBuilder b = ByteBuilder.Get())
				{
					b.Write((ushort)ClientMessageType.ConnectionRefused);
					b.Write((ushort)reason);
					// The refusal is sent before Dispose, so the client can learn the reason.
					connection.TrySendPacket(b.ToArray());
				}
				connection.Dispose();
				return;
			}
			this.Accept(id, connection);
		});
	}

	public static ConnectionRefusalReason CheckConnection(VersionTracker.Version version, NetworkID id)
	{
		// The checks run in this order, and the first failure decides the reason: version,
		// blacklist, whitelist, then player count.
		if (!VersionTrackerServer.IsConnectable(version))
		{
			return ConnectionRefusalReason.VersionMismatchFromClient;
		}
		if (!BlackAndWhitelisting.IsAllowedBlackList(id.steamID.m_SteamID))
		{
			return ConnectionRefusalReason.BlackListed;
		}
		if (!BlackAndWhitelisting.IsAllowedWhiteList(id.steamID.m_SteamID))
		{
			return ConnectionRefusalReason.NotOnWhiteList;
		}
		Players.Player player;
		// A reconnecting id replaces its own connection, so it is not counted against the maximum.
		if (Players.CountConnected >= ServerManager.ServerVariables.MaxPlayerCount && !(Players.TryGetPlayer(id, out player) && player.IsConnected))
		{
			return ConnectionRefusalReason.MaxPlayerCount;
		}
		return ConnectionRefusalReason.Invalid;
	}

	protected void Accept(NetworkID id, Welremex.Networking.TcpClient connection)
	{
		Welremex.Networking.TcpClient old;
		lock (this.connections)
		{
			// A second connection for the same id disposes the first. The old reader thread then
			// ends, sees in ReceivePackets that it no longer owns the map entry, and does not
			// disconnect the player.
			if (this.connections.TryGetValue(id, out old))
			{
				old.Dispose();
			}
			this.connections[id] = connection;
		}
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ClientMessageType.ConnectionAccepted);
			// ConnectionAccepted is sent before Players.Connect and before the reader thread
			// starts.
			connection.TrySendPacket(b.ToArray());
		}
		Players.Connect(id);
		new Thread(delegate()
		{
			this.ReceivePackets(id, connection);
		}) { IsBackground = true }.Start();
	}

	private void ReceivePackets(NetworkID id, Welremex.Networking.TcpClient connection)
	{
		byte[] packet;
		// The loop ends when TryReadPacket returns false, which is how a closed or failed socket
		// shows up here.
		while (connection.TryReadPacket(out packet))
		{
			this.messageQueueIn.Enqueue(new Message(packet, id));
		}
		ThreadManager.InvokeOnMainThread(delegate()
		{
			Welremex.Networking.TcpClient current;
			lock (this.connections)
			{
				// Only the connection still registered for the id causes a disconnect. One that
				// Accept replaced, or that OnDisconnect already removed, returns here.
				if (!this.connections.TryGetValue(id, out current) || current != connection)
				{
					return;
				}
			}
			Log.Write("Connection of {0} dropped", id.ToStringReadable());
			ServerManager.Disconnect(Players.GetPlayer(id));
			this.OnDisconnect(id);
		});
	}

	public override void Send(byte[] data, NetworkID goal, NetworkMessageReliability reliability)
	{
		Welremex.Networking.TcpClient connection;
		lock (this.connections)
		{
			if (!this.connections.TryGetValue(goal, out connection))
			{
				// An unknown or already removed id drops the data silently; this transport does
				// not use reliability.
				return;
			}
		}
		// Locking the connection object keeps sends from several threads from interleaving on one
		// stream.
		lock (connection)
		{
			connection.TrySendPacket(data);
		}
	}

	public override void OnDisconnect(NetworkID id)
	{
		Welremex.Networking.TcpClient connection;
		lock (this.connections)
		{
			if (!this.connections.TryGetValue(id, out connection))
			{
				return;
			}
			// The entry is removed before Dispose, so the reader's ownership check fails
			// afterwards and the player is not disconnected twice.
			this.connections.Remove(id);
		}
		connection.Dispose();
	}

	public override void Close()
	{
		if (this.listener != null)
		{
			this.listener.Stop();
			// Setting the listener to null also ends the AcceptConnections loop.
			this.listener = null;
		}
		lock (this.connections)
		{
			foreach (Welremex.Networking.TcpClient connection in this.connections.Values)
			{
				connection.Dispose();
			}
			this.connections.Clear();
		}
		base.Close();
	}
}
