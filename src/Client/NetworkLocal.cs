/*
 * Carries the client's messages over one TCP connection on the loopback address: a background
 * thread reads each framed packet, counts its bytes and queues it in messageQueueIn as from the
 * server, while Send writes under a lock and Close tells the server before disposing.
 */
using System;
using System.Net;
using System.Threading;
using General.Networking;
using Welremex;

/// <summary>
/// The client's LAN transport: one TCP connection to a server on this machine, framed by
/// Welremex.Networking.TcpClient. Every packet that comes in is a message of the server.
/// </summary>
public class NetworkLocal : NetworkAbstracter
{
	protected Welremex.Networking.TcpClient connection;

	public NetworkLocal(int port)
	{
		this.connection = new Welremex.Networking.TcpClient(IPAddress.Loopback, port, null);
		if (this.connection.IsConnected)
		{
			this.StartReceiving();
		}
	}

	/// <summary>
	/// Leaves connection null, so Send does nothing and IsConnected is false until a subclass sets
	/// it and calls StartReceiving.
	/// </summary>
	protected NetworkLocal()
	{
	}

	public bool IsConnected
	{
		get
		{
			return this.connection != null && this.connection.IsConnected;
		}
	}

	protected void StartReceiving()
	{
		// The thread keeps the connection it started with and stops once TryReadPacket returns
		// false.
		Welremex.Networking.TcpClient receiving = this.connection;
		new Thread(delegate()
		{
			byte[] packet;
			while (receiving.TryReadPacket(out packet))
			{
				General.Networking.Statistics.NetworkStatistics.ReceiveBytes(packet.Length);
				this.messageQueueIn.Enqueue(new Message(packet, NetworkID.Server));
			}
		}) { IsBackground = true }.Start();
	}

	public override void Send(byte[] data, NetworkMessageReliability reliability)
	{
		if (this.connection == null)
		{
			return;
		}
		lock (this.connection)
		{
			this.connection.TrySendPacket(data);
			General.Networking.Statistics.NetworkStatistics.SendBytes(data.Length);
		}
	}

	public override void Close()
	{
		if (this.connection != null)
		{
			using (ByteBuilder b = ByteBuilder.Get())
			{
				// Sent before Dispose, while the connection is still open.
				b.Write((ushort)ServerMessageType.ClientDisconnect);
				this.Send(b.ToArray(), NetworkMessageReliability.Reliable);
			}
			this.connection.Dispose();
		}
		base.Close();
	}
}
