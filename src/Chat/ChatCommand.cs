/*
 * Chat keeps a list of commands and offers each chat line to them in registration order, stopping
 * at the first that accepts it. ChatCommand accepts a line that starts with its Header and hands
 * it to ProcessCommand. A base Header of null matches nothing.
 */
namespace Chat
{
    using System.Collections.Generic;
    using Welremex;

    public static class Chat
    {
        private static List<IChatCommand> registeredCommands = new List<IChatCommand>();

        public static void RegisterCommand(IChatCommand command)
        {
            registeredCommands.Add(command);
        }

        public static void Initialize()
        {
            RegisterCommand(new Implementations.ReloadVariablesClient());
        }

        public static bool TryIfCommand(string chatItem)
        {
            // An exact "/cheats on" in single player sets a Steam stat, and the line still goes on
            // to the commands.
            if (chatItem == "/cheats on" && ClientWrapper.GetManager() is NetworkSinglePlayer)
            {
                SteamManager.StatsManager.SetStat("EnabledCheats", 1);
            }
            foreach(IChatCommand command in registeredCommands)
            {
                if (command.TryIfCommand(chatItem))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
    
namespace Chat
{
    public class ChatCommand : IChatCommand
    {
        public virtual string Header
        {
            get
            {
                return null;
            }
        }

        public virtual bool TryIfCommand(string chatItem)
        {
            string header;
            // A prefix match, so any longer line that begins with the header is also accepted.
            if ((header = Header) != null && chatItem.StartsWith(header))
            {
                ProcessCommand(chatItem);
                return true;
            }
            return false;
        }

        public virtual void ProcessCommand(string chatItem)
        {
        }
    }
}
