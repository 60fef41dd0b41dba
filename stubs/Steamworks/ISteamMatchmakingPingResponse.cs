// Stand-in of Steamworks.NET's ISteamMatchmakingPingResponse: the two callbacks a server ping answers through.
namespace Steamworks
{
	public class ISteamMatchmakingPingResponse
	{
		public delegate void ServerResponded(gameserveritem_t server);

		public delegate void ServerFailedToRespond();

		readonly ServerFailedToRespond m_ServerFailedToRespond;

		public ISteamMatchmakingPingResponse(ServerResponded onServerResponded, ServerFailedToRespond onServerFailedToRespond)
		{
			this.m_ServerFailedToRespond = onServerFailedToRespond;
		}

		internal void FailedToRespond()
		{
			this.m_ServerFailedToRespond();
		}
	}
}
