// Stand-in of Steamworks.NET's SteamMatchmakingServers: with no Steam running, every ping fails; the failure arrives through the response's callback on a later SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamMatchmakingServers
	{
		static readonly Dictionary<int, ISteamMatchmakingPingResponse> pendingPings = new Dictionary<int, ISteamMatchmakingPingResponse>();

		static int nextQuery;

		public static HServerQuery PingServer(uint unIP, ushort usPort, ISteamMatchmakingPingResponse pRequestServersResponse)
		{
			int query = nextQuery++;
			pendingPings.Add(query, pRequestServersResponse);
			return new HServerQuery(query);
		}

		public static void CancelServerQuery(HServerQuery hServerQuery)
		{
			pendingPings.Remove(hServerQuery.m_HServerQuery);
		}

		// Answers the pings made before this call; a ping cancelled by an earlier answer's callback is not answered.
		internal static void RunCallbacks()
		{
			foreach (int query in new List<int>(pendingPings.Keys))
			{
				if (pendingPings.Remove(query, out ISteamMatchmakingPingResponse response))
				{
					response.FailedToRespond();
				}
			}
		}
	}
}
