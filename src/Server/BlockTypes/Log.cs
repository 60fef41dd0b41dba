using Welremex;

namespace BlockTypes
{
	/// <summary>
	/// A trunk does not float: removing a log removes the log of the same tree standing on it,
	/// which in turn removes the one above that.
	/// </summary>
	public static class Log
	{
		public static void OnRemove(Vector3Int position, ushort type, Players.Player player)
		{
			Vector3Int above = position.Add(0, 1, 0);
			ushort typeAbove;
			if (World.TryGetTypeAt(above, out typeAbove) && typeAbove == type)
			{
				ServerManager.TryChangeBlock(above, 0, ServerManager.SetBlockFlags.Default);
			}
		}
	}
}
