using Welremex;
using Welremex.Chatting;

namespace Permissions
{
	/// <summary>
	/// There are no permission files or groups: the server itself and the host hold every
	/// permission, and nobody else holds any. The host is the local host id, or any player of a
	/// single player game (only the host joins one).
	/// </summary>
	public static class PermissionsManager
	{
		public struct Permission
		{
			public readonly string name;

			public Permission(string name)
			{
				this.name = name;
			}

			public static explicit operator Permission(string name)
			{
				return new Permission(name);
			}
		}

		/// <summary>
		/// Tells the player in chat when it lacks the permission.
		/// </summary>
		public static bool CheckAndWarnPermission(Players.Player player, Permission permission)
		{
			if (player.ID == NetworkID.Server || player.ID == NetworkID.LocalHost || NetworkWrapper.IsSinglePlayer)
			{
				return true;
			}
			Chat.Send(player, string.Format("You do not have the permission [{0}]", permission.name), ChatSenderType.Server);
			return false;
		}
	}
}
