using System;
using Steamworks;

namespace Welremex
{
	/// <summary>
	/// Id of a connection (a player): a Steam id, or one of the reserved ids Server and LocalHost, whose
	/// numbers (1 and 2) are no valid Steam account. The default value is invalid.
	/// On the wire it is the Steam id as a little-endian uint64.
	/// </summary>
	public struct NetworkID : IEquatable<NetworkID>
	{
		public CSteamID steamID;

		public static readonly NetworkID Server = new NetworkID(new CSteamID(1UL));
		public static readonly NetworkID LocalHost = new NetworkID(new CSteamID(2UL));

		public NetworkID(CSteamID steamID)
		{
			this.steamID = steamID;
		}

		/// <summary>
		/// Reads what GetBytes writes.
		/// </summary>
		public NetworkID(ByteReader reader)
		{
			steamID = new CSteamID(reader.ReadU64());
		}

		public void GetBytes(ByteBuilder builder)
		{
			builder.Write(steamID.m_SteamID);
		}

		/// <summary>
		/// True unless this is Server, LocalHost or a valid Steam id.
		/// </summary>
		public bool IsInvalid
		{
			get { return this != Server && this != LocalHost && !steamID.IsValid(); }
		}

		public string ToStringReadable()
		{
			return this == LocalHost ? "LocalHost" : ToString();
		}

		/// <summary>
		/// The name used for this id's files: "Server", "Player" for LocalHost, else the Steam id number.
		/// </summary>
		public override string ToString()
		{
			if (this == Server)
			{
				return "Server";
			}
			if (this == LocalHost)
			{
				return "Player";
			}
			return steamID.m_SteamID.ToString();
		}

		public static bool operator ==(NetworkID a, NetworkID b)
		{
			return a.steamID.m_SteamID == b.steamID.m_SteamID;
		}

		public static bool operator !=(NetworkID a, NetworkID b)
		{
			return a.steamID.m_SteamID != b.steamID.m_SteamID;
		}

		public bool Equals(NetworkID other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is NetworkID && this == (NetworkID)obj;
		}

		public override int GetHashCode()
		{
			return steamID.m_SteamID.GetHashCode();
		}
	}
}
