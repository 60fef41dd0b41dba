// Stand-in of Steamworks.NET's game server P2P networking: with no Steam running, no packet ever arrives and none can be sent.
namespace Steamworks
{
	public enum EP2PSend
	{
		k_EP2PSendUnreliable = 0,
		k_EP2PSendUnreliableNoDelay = 1,
		k_EP2PSendReliable = 2,
		k_EP2PSendReliableWithBuffering = 3
	}

	public static class SteamGameServerNetworking
	{
		public static bool IsP2PPacketAvailable(out uint msgSize)
		{
			msgSize = 0;
			return false;
		}

		public static bool ReadP2PPacket(byte[] dest, uint cubDest, out uint msgSize, out CSteamID remote)
		{
			msgSize = 0;
			remote = default(CSteamID);
			return false;
		}

		public static bool SendP2PPacket(CSteamID remote, byte[] data, uint cubData, EP2PSend sendType)
		{
			return false;
		}

		public static bool CloseP2PSessionWithUser(CSteamID remote)
		{
			return false;
		}
	}
}
