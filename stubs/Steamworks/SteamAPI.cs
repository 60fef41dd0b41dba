// Stand-in of Steamworks.NET's SteamAPI: Steam is never running here, so Init fails.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return false;
		}

		// Delivers the answers of the server queries made since the last call.
		public static void RunCallbacks()
		{
			SteamMatchmakingServers.RunCallbacks();
		}

		public static void Shutdown()
		{
		}
	}
}
