// Stand-in of Steamworks.NET's SteamUser: with no Steam running, no user is signed in, so no ticket is issued and nothing is advertised.
namespace Steamworks
{
	public static class SteamUser
	{
		public static void AdvertiseGame(CSteamID steamIDGameServer, uint unIPServer, ushort usPortServer)
		{
		}

		public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
		{
			pcbTicket = 0;
			return default(HAuthTicket);
		}

		public static void CancelAuthTicket(HAuthTicket hAuthTicket)
		{
		}
	}
}
