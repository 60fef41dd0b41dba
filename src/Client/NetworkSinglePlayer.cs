using System.Net;
using System.Net.Sockets;
using System.Threading;
using Welremex;

/// <summary>
/// The client's singleplayer transport: it listens on 127.0.0.1 at the server's game port before the
/// server program is started, and takes the connection that the server makes back to it.
/// </summary>
public class NetworkSinglePlayer : NetworkLocal
{
	private TcpListener listener;

	public NetworkSinglePlayer(int port)
	{
		this.listener = new TcpListener(IPAddress.Loopback, port);
		this.listener.Start();
		Log.Write("Listening for the singleplayer server on {0}", this.listener.LocalEndpoint);
		new Thread(delegate()
		{
			try
			{
				this.connection = new Welremex.Networking.TcpClient(this.listener.AcceptTcpClient(), null);
			}
			catch (SocketException)
			{
				return;
			}
			this.listener.Stop();
			this.StartReceiving();
		}) { IsBackground = true }.Start();
	}

	public override void Close()
	{
		this.listener.Stop();
		base.Close();
	}
}
