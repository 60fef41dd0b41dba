// Stand-in of Steamworks.NET's SteamAppList: with no Steam running, no application is known, so its build id is 0.
namespace Steamworks
{
	public static class SteamAppList
	{
		public static int GetAppBuildId(AppId_t nAppID)
		{
			return 0;
		}
	}
}
