// Stand-in of Steamworks.NET's AppId_t: a Steam application id.
namespace Steamworks
{
	public struct AppId_t
	{
		public AppId_t(uint value)
		{
			this.m_AppId = value;
		}

		public uint m_AppId;
	}
}
