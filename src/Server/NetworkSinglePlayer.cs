using System.Net;
using Welremex;

/// <summary>
/// The singleplayer server's transport: the client listens on 127.0.0.1:ServerGamePort before it
/// starts the server, which connects back to it as the local host player, so that player is
/// connected before the server's first Update.
/// </summary>
public class NetworkSinglePlayer : NetworkLocal
{
	public NetworkSinglePlayer() : base(new Welremex.Networking.TcpClient(IPAddress.Loopback, ServerManager.ServerVariables.ServerGamePort, () => Log.WriteError("Could not connect to the singleplayer client")), NetworkID.LocalHost)
	{
	}
}
