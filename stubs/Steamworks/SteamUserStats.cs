// Stand-in of Steamworks.NET's SteamUserStats: with no Steam running, no stats are loaded, so none can be set or stored.
namespace Steamworks
{
	public static class SteamUserStats
	{
		public static bool RequestCurrentStats()
		{
			return false;
		}

		public static bool SetStat(string pchName, int nData)
		{
			return false;
		}

		public static bool StoreStats()
		{
			return false;
		}
	}
}
