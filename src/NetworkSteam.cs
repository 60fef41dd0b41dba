/*
 * Runs a client connection to a game server over Steam peer-to-peer networking. Both constructors
 * send the client version in an initial packet and start a background thread that polls for
 * packets and queues them in messageQueueIn. The server's reply goes to OnConnectionMade, which
 * checks the version and answers with an auth ticket or -1, and SetAuthorized then advertises the
 * game when no ticket was required and sets rich presence. Close cancels the ticket, sends a
 * disconnect and sets the state back to None, which ends the receive thread.
 */
using Welremex;
using Scenes.ConnectionScreen;
using System;
using Steamworks;
using General.Networking;
using General.Networking.Statistics;
using System.Threading;

public class NetworkSteam : NetworkAbstracter
{
	enum ConnectionState
	{
		None,
		Authorizing,
		Authorized,
	};
	ConnectionState gameServerConnection;
	gameserveritem_t serverDescription;
	ulong serverID;
	bool sentTicket;
	bool requiredTicket = false;
	uint ip = 0;
	ushort port = 0;
	bool toFlushBuffer = false;
	HAuthTicket ticket;
	/// <summary>
	/// Sent by FlushBuffers as a reliable message after any send that asked for buffering.
	/// </summary>
	byte[] flushMessage = BitConverter.GetBytes((ushort)ServerMessageType.BufferFlush);

	public NetworkSteam(gameserveritem_t server)
	{
		serverDescription = server;
		Log.Write("Set Server to name: [{0}] with ID = {1}", serverDescription.GetServerName(), ServerID);
		SendInitialPacket();
	}
	public NetworkSteam(ulong steamID)
	{
		serverID = steamID;
		Log.Write("Set Server to ID = {0}", serverID);
		SendInitialPacket();
	}

	CSteamID ServerID { get { return serverDescription != null ? serverDescription.m_steamID : new CSteamID(serverID); } }

	public void FlushBuffers()
	{
		if (toFlushBuffer)
		{
			Send(flushMessage, NetworkMessageReliability.Reliable);
			toFlushBuffer = false;
		}
	}

	public void SetAuthorized()
	{
		gameServerConnection = ConnectionState.Authorized;
		if (!requiredTicket)
		{
			SteamUser.AdvertiseGame(ServerID, ip, port);
		}
		SteamFriends.SetRichPresence("connect", string.Format("_ID:{0}", ServerID.m_SteamID));
	}

	public void OnConnectionMade(ByteReader r)
	{
		// Handled once per connection; Close resets the flag.
		if (sentTicket)
		{
			return;
		}
		sentTicket = true;

		// Any other length is refused without reading; the fields read below take 19 bytes.
		if (r.Length != 21)
		{
			ConnectionScreenManager.OnRefused(ConnectionRefusalReason.VersionMismatchFromClient);
		}
		else
		{
			var version = new VersionTracker.Version(r.ReadS32(), r.ReadS32(), r.ReadS32());
			requiredTicket = r.ReadBool();
			ip = r.ReadU32();
			port = r.ReadU16();
			if (VersionTrackerClient.IsConnectable(version))
			{
				if (requiredTicket)
				{
					byte[] authTicket = new byte[1024];
					uint resSize = 0;
					ticket = SteamUser.GetAuthSessionTicket(authTicket, 1024, out resSize);
					using (var message = ByteBuilder.Get())
					{
						message.Write((ushort)ServerMessageType.SteamTicket);
						message.Write((int)resSize);
						message.Write(authTicket, 0, (int)resSize);
						// The length is the ticket size plus 6 bytes for the ushort type and int
						// size, so a 234-byte ticket goes out as 240 bytes.
						SteamNetworking.SendP2PPacket(ServerID, message.ToArray(), resSize + 6, EP2PSend.k_EP2PSendReliable);
					}
				}
				else
				{
					using (var message = ByteBuilder.Get())
					{
						message.Write((ushort)ServerMessageType.SteamTicket);
						// -1 takes the place of the ticket size; 2 bytes of type and 4 of int make
						// the 6 sent.
						message.Write(-1);
						SteamNetworking.SendP2PPacket(ServerID, message.ToArray(), 6, EP2PSend.k_EP2PSendReliable);
					}
				}
			}
			else
			{
				ConnectionScreenManager.OnRefused(ConnectionRefusalReason.VersionMismatchFromClient);
			}
		}
	}

	public override void Send(byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
	{
		if (reliability == NetworkMessageReliability.ReliableWithBuffering)
		{
			toFlushBuffer = true;
		}
		SendSteam(data, reliability);
	}

	public override void Close()
	{
		// Does nothing once the state is None, so a second Close has no effect.
		if (gameServerConnection > ConnectionState.None)
		{
			if (gameServerConnection == ConnectionState.Authorized)
			{
				Log.Write("Canceling ticket {0}", ticket.m_HAuthTicket);
				if (ticket.m_HAuthTicket != 0)
				{
					SteamUser.CancelAuthTicket(ticket);
					ticket = default(HAuthTicket);
				}
			}

			using (var b = ByteBuilder.Get())
			{
				b.Write((ushort)ServerMessageType.ClientDisconnect);
				Send(b.ToArray(), NetworkMessageReliability.UnreliableNoDelay);
			}
			SteamFriends.ClearRichPresence();
			Thread.Sleep(20);
			SteamNetworking.CloseP2PSessionWithUser(ServerID);
			gameServerConnection = ConnectionState.None;
			sentTicket = false;
		}
	}

	void SendInitialPacket()
	{
		// The state must leave None before the thread starts, because ReceivePackets loops only
		// while it is above None.
		gameServerConnection = ConnectionState.Authorizing;
		new Thread(ReceivePackets).Start();

		using (var b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.InitialPacket);
			b.Write(VersionTrackerClient.CurrentVersion.Major);
			b.Write(VersionTrackerClient.CurrentVersion.Minor);
			b.Write(VersionTrackerClient.CurrentVersion.Build);
			Send(b.ToArray(), NetworkMessageReliability.Reliable);
		}
	}

	void SendSteam(byte[] data, NetworkMessageReliability reliability)
	{
		// The cast needs NetworkMessageReliability's values to match EP2PSend's.
		SteamNetworking.SendP2PPacket(ServerID, data, (uint)data.Length, (EP2PSend)reliability);
	}

	void ReceivePackets()
	{
		try
		{
			uint pcbMsgSize = 0;
			while (!General.Application.IsQuiting && gameServerConnection > ConnectionState.None)
			{
				while (gameServerConnection > ConnectionState.None && SteamNetworking.IsP2PPacketAvailable(out pcbMsgSize))
				{
					// A fresh buffer per packet, since each buffer is kept by the queued Message.
					var buffer = new byte[pcbMsgSize];
					CSteamID senderID;
					if (SteamNetworking.ReadP2PPacket(buffer, pcbMsgSize, out pcbMsgSize, out senderID))
					{
						NetworkStatistics.ReceiveBytes((int)pcbMsgSize);
						messageQueueIn.Enqueue(new Message(buffer, new NetworkID(senderID)));
					}
				}
				// Polls about every millisecond; an exception ends the thread, and the warning in
				// finally is logged however it stops.
				Thread.Sleep(1);
			}
		}
		catch (Exception e)
		{
			Log.WriteException("Exception receiving steam packets:", e);
		}
		finally
		{
			Log.WriteWarning("SteamManager.ReceivePackets stopped");
		}
	}
}
