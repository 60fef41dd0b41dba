// Stand-in of Steamworks.NET's HServerQuery: the handle of a server query; Invalid is -1.
namespace Steamworks
{
	/// <summary>
	/// Unlike Steamworks.NET's HServerQuery, this stub overrides no ToString, so it prints the type
	/// name.
	/// </summary>
	public struct HServerQuery : System.IEquatable<HServerQuery>
	{
		public static readonly HServerQuery Invalid = new HServerQuery(-1);

		public HServerQuery(int value)
		{
			this.m_HServerQuery = value;
		}

		public bool Equals(HServerQuery other)
		{
			return this.m_HServerQuery == other.m_HServerQuery;
		}

		public override bool Equals(object obj)
		{
			return obj is HServerQuery && this.Equals((HServerQuery)obj);
		}

		public override int GetHashCode()
		{
			return this.m_HServerQuery.GetHashCode();
		}

		public static bool operator ==(HServerQuery a, HServerQuery b)
		{
			return a.m_HServerQuery == b.m_HServerQuery;
		}

		public static bool operator !=(HServerQuery a, HServerQuery b)
		{
			return a.m_HServerQuery != b.m_HServerQuery;
		}

		public int m_HServerQuery;
	}
}
