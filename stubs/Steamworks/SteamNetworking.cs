// Stand-in of Steamworks.NET's client P2P networking: with no Steam running, no packet ever arrives and none can be sent.
namespace Steamworks
{
	public static class SteamNetworking
	{
		public static bool IsP2PPacketAvailable(out uint pcubMsgSize)
		{
			pcubMsgSize = 0;
			return false;
		}

		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote)
		{
			pcubMsgSize = 0;
			psteamIDRemote = default(CSteamID);
			return false;
		}

		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType)
		{
			return false;
		}

		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
		{
			return false;
		}
	}
}
