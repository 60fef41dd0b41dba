// Stand-in of Steamworks.NET's HAuthTicket: the handle of an auth session ticket; 0 is no ticket.
namespace Steamworks
{
	public struct HAuthTicket
	{
		public uint m_HAuthTicket;
	}
}
