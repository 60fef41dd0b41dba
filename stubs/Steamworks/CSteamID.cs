// Stand-in of Steam's API (Steamworks.NET): a Steam id is a plain 64-bit number here.
namespace Steamworks
{
	public struct CSteamID : System.IEquatable<CSteamID>
	{
		public CSteamID(ulong id)
		{
			this.m_SteamID = id;
		}

		public bool IsValid()
		{
			// Checks only for a nonzero id and a valid account type; Steamworks.NET also checks
			// the universe and the per-type rules.
			return this.m_SteamID != 0UL && this.GetEAccountType() != EAccountType.k_EAccountTypeInvalid;
		}

		public EAccountType GetEAccountType()
		{
			return (EAccountType)((this.m_SteamID >> 52) & 0xF);
		}

		public bool Equals(CSteamID other)
		{
			return this.m_SteamID == other.m_SteamID;
		}

		public override bool Equals(object obj)
		{
			return obj is CSteamID && this.Equals((CSteamID)obj);
		}

		public override int GetHashCode()
		{
			return this.m_SteamID.GetHashCode();
		}

		public static bool operator ==(CSteamID a, CSteamID b)
		{
			return a.m_SteamID == b.m_SteamID;
		}

		public static bool operator !=(CSteamID a, CSteamID b)
		{
			return a.m_SteamID != b.m_SteamID;
		}

		public override string ToString()
		{
			return this.m_SteamID.ToString();
		}

		public ulong m_SteamID;
	}

	public enum EAccountType
	{
		k_EAccountTypeInvalid = 0,
		k_EAccountTypeIndividual = 1
	}
}
