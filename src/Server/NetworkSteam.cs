/*
 * Carries player traffic as Steam game-server P2P packets. One background thread polls for
 * packets. Packets from ids in the accepted set go straight into messageQueueIn, and any other
 * packet goes to Handshake on the main thread. Handshake answers InitialPacket using the shared
 * NetworkLocal.CheckConnection. For a SteamTicket it adds the id to accepted and connects the
 * player. OnDisconnect removes the id again and closes its Steam session.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using General.Networking;
using Steamworks;
using Welremex;
using Welremex.Threading;

/// <summary>
/// The server's Steam transport over P2P packets. A new player sends InitialPacket (s32 major,
/// minor, build) and is answered with ConnectionMade (s32 ×3 version, bool ticketRequired, u32 ip,
/// u16 port) or ConnectionRefused; its SteamTicket (s32 length, -1 for none, then the ticket) is
/// answered with ConnectionAccepted, after which its packets are its messages.
/// </summary>
public class NetworkSteam : NetworkAbstracter
{
	/// <summary>
	/// Read by the polling thread and written on the main thread, so every access locks it.
	/// </summary>
	private readonly HashSet<NetworkID> accepted = new HashSet<NetworkID>();

	private bool running = true;

	public NetworkSteam()
	{
		new Thread(this.ReceivePackets) { IsBackground = true }.Start();
	}

	private void ReceivePackets()
	{
		// One 64 KiB buffer is reused for every read; each packet is copied out at its own size
		// because the queued message outlives the next read.
		byte[] buffer = new byte[1 << 16];
		while (this.running)
		{
			uint size;
			CSteamID remote;
			if (!SteamGameServerNetworking.IsP2PPacketAvailable(out size) || !SteamGameServerNetworking.ReadP2PPacket(buffer, (uint)buffer.Length, out size, out remote))
			{
				// Sleeping 1 ms when no packet is waiting keeps the poll from spinning.
				Thread.Sleep(1);
				continue;
			}
			byte[] packet = new byte[size];
			Array.Copy(buffer, packet, size);
			NetworkID id = new NetworkID(remote);
			bool isAccepted;
			lock (this.accepted)
			{
				isAccepted = this.accepted.Contains(id);
			}
			if (isAccepted)
			{
				this.messageQueueIn.Enqueue(new Message(packet, id));
			}
			else
			{
				// packet and id are declared inside the loop, so each queued delegate keeps its
				// own values.
				ThreadManager.InvokeOnMainThread(delegate()
				{
					this.Handshake(id, packet);
				});
			}
		}
	}

	private void Handshake(NetworkID id, byte[] packet)
	{
		using (ByteReader r = ByteReader.Get(packet))
		using (ByteBuilder b = ByteBuilder.Get())
		{
			ServerMessageType type = (ServerMessageType)r.ReadU16();
			if (type == ServerMessageType.InitialPacket)
			{
				ConnectionRefusalReason reason = NetworkLocal.CheckConnection(new VersionTracker.Version(r.ReadS32(), r.ReadS32(), r.ReadS32()), id);
				if (reason != ConnectionRefusalReason.Invalid)
				{
					b.Write((ushort)ClientMessageType.ConnectionRefused);
					b.Write((ushort)reason);
				}
				else
				{
					b.Write((ushort)ClientMessageType.ConnectionMade);
					b.Write(VersionTrackerServer.CurrentVersion.Major);
					b.Write(VersionTrackerServer.CurrentVersion.Minor);
					b.Write(VersionTrackerServer.CurrentVersion.Build);
					b.Write(ServerManager.ServerVariables.UseVAC);
					// The address field is always written as 0; only the port carries a value.
					b.Write(0u);
					b.Write(ServerManager.ServerVariables.ServerGamePort);
				}
			}
			else if (type == ServerMessageType.SteamTicket)
			{
				// With UseVAC on, a length of 0 or -1 is refused, and the ticket bytes themselves
				// are not read; with UseVAC off the length is not read at all.
				if (ServerManager.ServerVariables.UseVAC && r.ReadS32() <= 0)
				{
					b.Write((ushort)ClientMessageType.ConnectionRefused);
					b.Write((ushort)ConnectionRefusalReason.Incompatible);
				}
				else
				{
					lock (this.accepted)
					{
						// The id is added before the reply, so the client's next packets are
						// queued as messages instead of coming back to Handshake.
						this.accepted.Add(id);
					}
					b.Write((ushort)ClientMessageType.ConnectionAccepted);
					this.Send(b.ToArray(), id, NetworkMessageReliability.Reliable);
					Players.Connect(id);
					return;
				}
			}
			else
			{
				// Any other message from an id that is not accepted gets no reply.
				return;
			}
			this.Send(b.ToArray(), id, NetworkMessageReliability.Reliable);
		}
	}

	public override void Send(byte[] data, NetworkID goal, NetworkMessageReliability reliability)
	{
		// The reliability value is cast straight to EP2PSend, so its numbers must match Steam's
		// send types.
		SteamGameServerNetworking.SendP2PPacket(goal.steamID, data, (uint)data.Length, (EP2PSend)reliability);
	}

	public override void OnDisconnect(NetworkID id)
	{
		lock (this.accepted)
		{
			this.accepted.Remove(id);
		}
		SteamGameServerNetworking.CloseP2PSessionWithUser(id.steamID);
	}

	public override void Close()
	{
		// The polling thread sees running as false at its next loop check and ends.
		this.running = false;
		base.Close();
	}
}
