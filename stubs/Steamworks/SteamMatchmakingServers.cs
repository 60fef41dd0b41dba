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
			lock (pendingPings)
			{
				int query = nextQuery++;
				pendingPings.Add(query, pRequestServersResponse);
				return new HServerQuery(query);
			}
		}

		public static void CancelServerQuery(HServerQuery hServerQuery)
		{
			lock (pendingPings)
			{
				pendingPings.Remove(hServerQuery.m_HServerQuery);
			}
		}

		// Answers the pings made before this call; a ping cancelled by an earlier answer's callback is not answered.
		internal static void RunCallbacks()
		{
			int[] queries;
			lock (pendingPings)
			{
				queries = new int[pendingPings.Count];
				pendingPings.Keys.CopyTo(queries, 0);
			}
			foreach (int query in queries)
			{
				ISteamMatchmakingPingResponse response;
				lock (pendingPings)
				{
					if (!pendingPings.Remove(query, out response))
					{
						continue;
					}
				}
				response.FailedToRespond();
			}
		}
	}
}
