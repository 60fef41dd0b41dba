/*
 * Wraps a socket connection with length-prefixed packets, where each packet is a 4-byte Int32
 * length written by BinaryWriter followed by the payload. Any failure in a constructor, send or
 * read calls OnError, which invokes the caller's callback and then disposes. Disposing nulls the
 * socket, so IsConnected turns false and IsClosedCleanly true. Reads poll Available rather than
 * block on the payload, growing the buffer as data arrives.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Welremex.Threading;

namespace Welremex.Networking
{
	public class TcpClient : IDisposable
	{
		public TcpClient(IPAddress address, int port, Action onError)
		{
			this.onErrorDelegate = onError;
			this.client = new global::System.Net.Sockets.TcpClient();
			try
			{
				this.client.Connect(address, port);
			}
			catch (SocketException ex)
			{
				// A refused connection is not logged but still reports through OnError.
				if (ex.ErrorCode != (int)SocketError.ConnectionRefused)
				{
					Log.WriteException("Failed creating TCPClient: {0}", ex, ex.ErrorCode);
				}
				this.OnError();
				return;
			}
			this.SetStream(this.client.GetStream());
		}

		public TcpClient(string address, int port, Action onError)
		{
			this.onErrorDelegate = onError;
			try
			{
				this.client = new global::System.Net.Sockets.TcpClient(address, port);
			}
			catch (SocketException ex)
			{
				if (ex.ErrorCode != (int)SocketError.ConnectionRefused)
				{
					Log.WriteException("Failed creating TCPClient: {0}", ex, ex.ErrorCode);
				}
				this.OnError();
				return;
			}
			this.SetStream(this.client.GetStream());
		}

		public TcpClient(global::System.Net.Sockets.TcpClient client, Action onError)
		{
			this.onErrorDelegate = onError;
			// The passed client is not stored on this path, so disposing this wrapper does not
			// close it.
			if (!client.Connected)
			{
				this.OnError();
				return;
			}
			this.client = client;
			this.SetStream(client.GetStream());
		}

		public bool IsConnected
		{
			get
			{
				try
				{
					global::System.Net.Sockets.TcpClient tcpClient = this.client;
					if (tcpClient != null)
					{
						return tcpClient.Connected;
					}
				}
				catch (Exception)
				{
				}
				return false;
			}
		}

		public bool PacketWaiting
		{
			get
			{
				try
				{
					// Needs six buffered bytes, more than the 4-byte length prefix alone.
					if (this.IsConnected && this.client.Available >= 4 + 2)
					{
						return true;
					}
				}
				catch (Exception)
				{
				}
				return false;
			}
		}

		public bool IsClosedCleanly
		{
			get
			{
				return this.client == null;
			}
		}

		public bool TrySendPacket(byte[] data)
		{
			if (this.IsConnected)
			{
				try
				{
					this.clientWriter.Write(data.Length);
					this.clientStream.Write(data, 0, data.Length);
					return true;
				}
				catch (Exception)
				{
				}
			}
			this.OnError();
			return false;
		}

		public bool TryReadPacket(out byte[] result)
		{
			if (this.IsConnected)
			{
				try
				{
					int packetLength = this.clientReader.ReadInt32();
					if (packetLength < 0)
					{
						throw new InvalidDataException("Invalid packet length");
					}
					// The buffer starts at what is already buffered, not the claimed length, so a
					// large prefix does not allocate up front; a zero length yields an empty
					// array.
					result = new byte[Math.Min(packetLength, Math.Max(this.client.Available, 1))];
					int bytesRead = 0;
					while (bytesRead < packetLength)
					{
						int available = this.client.Available;
						if (available > 0)
						{
							if (bytesRead == result.Length)
							{
								// Example: length 10000 with 1500 available gives a 1500-byte
								// buffer; once that is full and 3000 more arrive, it grows to
								// max(3000, 1500 + 3000) = 4500, capped at 10000.
								long grown = Math.Max((long)result.Length * 2L, (long)bytesRead + available);
								Array.Resize<byte>(ref result, (int)Math.Min(packetLength, grown));
							}
							bytesRead += this.clientStream.Read(result, bytesRead, Math.Min(available, result.Length - bytesRead));
						}
						else
						{
							// Readable with nothing available: the peer has closed mid-packet.
							if (this.client.Client.Poll(0, SelectMode.SelectRead) && this.client.Available == 0)
							{
								throw new EndOfStreamException();
							}
							// Otherwise the data is still in transit, so yield and check again.
							ThreadManager.Sleep(0);
						}
					}
					return true;
				}
				catch (Exception)
				{
				}
			}
			this.OnError();
			result = null;
			return false;
		}

		private void SetStream(NetworkStream s)
		{
			this.clientStream = s;
			this.clientWriter = new BinaryWriter(this.clientStream);
			this.clientReader = new BinaryReader(this.clientStream);
		}

		private void OnError()
		{
			// The callback runs before the socket is closed.
			if (this.onErrorDelegate != null)
			{
				this.onErrorDelegate();
			}
			this.Dispose();
		}

		public void Dispose()
		{
			// Later calls do nothing once client is null.
			if (this.client != null)
			{
				this.client.Close();
				this.client = null;
			}
		}

		private global::System.Net.Sockets.TcpClient client;

		private NetworkStream clientStream;

		private BinaryWriter clientWriter;

		private BinaryReader clientReader;

		private Action onErrorDelegate;
	}
}
