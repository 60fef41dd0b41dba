// Stand-in of Steamworks.NET's SteamFriends: with no Steam running, no user is signed in, so there is no name and no rich presence is kept.
namespace Steamworks
{
	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			return string.Empty;
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			return false;
		}

		public static void ClearRichPresence()
		{
		}
	}
}
