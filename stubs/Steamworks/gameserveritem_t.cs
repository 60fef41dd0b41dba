// Stand-in of Steamworks.NET's gameserveritem_t: the description of a game server that a server query answered with.
namespace Steamworks
{
	public class gameserveritem_t
	{
		public CSteamID m_steamID;

		string m_szServerName;

		public string GetServerName()
		{
			return this.m_szServerName;
		}
	}
}
