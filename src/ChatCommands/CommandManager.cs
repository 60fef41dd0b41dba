using System;
using System.Collections.Generic;

namespace ChatCommands
{
	/// <summary>
	/// Holds the server's chat commands; the first one whose IsCommand matches a chat line runs it.
	/// </summary>
	public static class CommandManager
	{
		static List<IChatCommand> commands = new List<IChatCommand>();

		public static void Initialize()
		{
			commands = new List<IChatCommand>();
			commands.Add(new Implementations.WhiteBlackList());
			commands.Add(new Implementations.SetFlight());
		}

		/// <summary>
		/// Returns what the matching command returned, or false if none matched.
		/// </summary>
		public static bool TryProcess(Players.Player player, string chat)
		{
			for (int i = 0; i < commands.Count; i++)
			{
				if (commands[i].IsCommand(chat))
				{
					return commands[i].TryDoCommand(player, chat);
				}
			}
			return false;
		}

		/// <summary>
		/// Splits on spaces into at most maxParts parts; the last part keeps the rest of the line.
		/// </summary>
		public static string[] SplitCommand(string chat, int maxParts)
		{
			return chat.Split(new char[] { ' ' }, maxParts, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
