/*
 * Handles the four chat commands that add or remove a numeric Steam ID on the server whitelist or
 * blacklist. TryDoCommand picks a handler by prefix. Each handler splits the text, checks the
 * caller's permission and parses the third part as a ulong. It then rejects IDs that Steamworks
 * does not see as valid individual accounts, tells the caller whether the ID belongs to a player
 * the server knows, and updates BlackAndWhitelisting. Only blacklisting also acts on a connected
 * player, who is disconnected before the ID is stored.
 */
using System;

using Permissions;
using Steamworks;
using Welremex;

namespace ChatCommands.Implementations
{
    public class WhiteBlackList : IChatCommand
    {
        public WhiteBlackList() { }

        /// <summary>
        /// This is a bare prefix test with no word boundary, so '/whitelisted', or '/blacklist'
        /// with no verb, is also claimed here and ends at the help message in TryDoCommand.
        /// </summary>
        public bool IsCommand(string chatItem)
        {
            return chatItem.StartsWith("/whitelist") || chatItem.StartsWith("/blacklist");
        }

        /// <summary>
        /// The prefixes are matched together with their verb and trailing space. So '/whitelist add
        /// 123' reaches ProcessWhiteListAdd, while '/whitelist' alone or '/whitelist clear' falls
        /// through to the help text. The handlers return true whether or not the change went
        /// through, and only the help case returns false.
        /// </summary>
        public bool TryDoCommand(Players.Player player, string chatItem)
        {
            if (chatItem.StartsWith("/whitelist add"))
            {
                return ProcessWhiteListAdd(player, chatItem);
            }
            if (chatItem.StartsWith("/whitelist remove"))
            {
                return ProcessWhiteListRemove(player, chatItem);
            }
            if (chatItem.StartsWith("/blacklist add"))
            {
                return ProcessBlackListAdd(player, chatItem);
            }
            if (chatItem.StartsWith("/blacklist remove"))
            {
                return ProcessBlackListRemove(player, chatItem);
            }
            else
            {
                Welremex.Chatting.Chat.Send(player, "Supported commands: /whitelist add, /whitelist remove, /blacklist add, /blacklist remove", Welremex.Chatting.ChatSenderType.Server);
            }
            return false;
        }

        /// <summary>
        /// Every outcome after the split returns true, including a refused permission, a bad number
        /// and an invalid account, so the caller treats the message as handled. Parse and account
        /// errors are reported back by chat.
        /// </summary>
        private bool ProcessWhiteListAdd(Players.Player player, string chatItem)
        {
            // The part at index 2 is taken as the ID. With fewer than three parts the handler
            // skips to the format hint below.
            string[] commands = CommandManager.SplitCommand(chatItem, 3);
            if (commands.Length > 2)
            {
                // The permission check comes after the argument count check, so a caller without
                // permission who leaves out the ID still gets the format hint.
                if (!PermissionsManager.CheckAndWarnPermission(player, (PermissionsManager.Permission)"whitelist.add"))
                {
                    return true;
                }
                ulong steamIDNumber;
                // TryParse fails on text, on negative numbers and on values above ulong.MaxValue.
                // For example, '/whitelist add abc' answers 'Failed to parse [abc] as ID' and
                // changes nothing.
                if (!ulong.TryParse(commands[2], out steamIDNumber))
                {
                    Welremex.Chatting.Chat.Send(player, string.Format("Failed to parse [{0}] as ID", commands[2]), Welremex.Chatting.ChatSenderType.Server);
                }
                else
                {
                    NetworkID networkID = new NetworkID(new CSteamID(steamIDNumber));
                    // A number can parse and still be refused here. Any ID that Steamworks marks
                    // invalid, or whose account type is not individual (such as a group or game
                    // server ID), is rejected before the list is touched.
                    if (!networkID.steamID.IsValid() || networkID.steamID.GetEAccountType() != EAccountType.k_EAccountTypeIndividual)
                    {
                        Welremex.Chatting.Chat.Send(player, string.Format("ID {0} was not a valid user account ID", networkID.steamID.m_SteamID), Welremex.Chatting.ChatSenderType.Server);
                    }
                    else
                    {
                        Players.Player foundPlayer;
                        // The lookup only chooses the wording of the reply. The ID is whitelisted
                        // whether or not the server has a player with it.
                        if (Players.TryGetPlayer(networkID, out foundPlayer))
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Whitelisting {0} (named {1})", steamIDNumber, foundPlayer.Name), Welremex.Chatting.ChatSenderType.Server);
                        }
                        else
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Whitelisting {0} (not connected before)", steamIDNumber), Welremex.Chatting.ChatSenderType.Server);
                        }
                        BlackAndWhitelisting.AddWhiteList(steamIDNumber);
                    }
                }
            }
            else
            {
                // Sent when the split has fewer than three parts; all four handlers use this same
                // hint text.
                Welremex.Chatting.Chat.Send(player, "Expected format: /list add/remove id, missed ID", Welremex.Chatting.ChatSenderType.Server);
            }
            return true;
        }

        /// <summary>
        /// Mirrors ProcessWhiteListAdd step for step, but needs the 'whitelist.remove' permission
        /// and ends with RemoveWhiteList.
        /// </summary>
        private bool ProcessWhiteListRemove(Players.Player player, string chatItem)
        {
            string[] commands = CommandManager.SplitCommand(chatItem, 3);
            if (commands.Length > 2)
            {

                if (!PermissionsManager.CheckAndWarnPermission(player, (PermissionsManager.Permission)"whitelist.remove"))
                {
                    return true;
                }
                ulong steamIDNumber;
                if (!ulong.TryParse(commands[2], out steamIDNumber))
                {
                    Welremex.Chatting.Chat.Send(player, string.Format("Failed to parse [{0}] as ID", commands[2]), Welremex.Chatting.ChatSenderType.Server);
                }
                else
                {

                    NetworkID networkID = new NetworkID(new CSteamID(steamIDNumber));
                    if (!networkID.steamID.IsValid() || networkID.steamID.GetEAccountType() != EAccountType.k_EAccountTypeIndividual)
                    {
                        Welremex.Chatting.Chat.Send(player, string.Format("ID {0} was not a valid user account ID", networkID.steamID.m_SteamID), Welremex.Chatting.ChatSenderType.Server);
                    }
                    else
                    {
                        Players.Player foundPlayer;
                        if (Players.TryGetPlayer(networkID, out foundPlayer))
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Removing {0} (named {1}) from the whitelist", steamIDNumber, foundPlayer.Name), Welremex.Chatting.ChatSenderType.Server);
                        }
                        else
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Removing {0} (not connected before) from the whitelist", steamIDNumber), Welremex.Chatting.ChatSenderType.Server);
                        }
                        // This runs for any valid individual ID, including one the whitelist does
                        // not hold, because nothing here checks membership first.
                        BlackAndWhitelisting.RemoveWhiteList(steamIDNumber);
                    }
                }
            }
            else
            {
                Welremex.Chatting.Chat.Send(player, "Expected format: /list add/remove id, missed ID", Welremex.Chatting.ChatSenderType.Server);
            }
            return true;
        }

        /// <summary>
        /// Follows the same validation path as the whitelist handlers and needs 'blacklist.add'.
        /// Unlike them, it also disconnects the target if that player is currently being sent data.
        /// </summary>
        private bool ProcessBlackListAdd(Players.Player player, string chatItem)
        {
            string[] commands = CommandManager.SplitCommand(chatItem, 3);
            if (commands.Length > 2)
            {

                if (!PermissionsManager.CheckAndWarnPermission(player, (PermissionsManager.Permission)"blacklist.add"))
                {
                    return true;
                }
                ulong steamIDNumber;
                if (!ulong.TryParse(commands[2], out steamIDNumber))
                {
                    Welremex.Chatting.Chat.Send(player, string.Format("Failed to parse [{0}] as ID", commands[2]), Welremex.Chatting.ChatSenderType.Server);
                }
                else
                {
                    NetworkID networkID = new NetworkID(new CSteamID(steamIDNumber));
                    if (!networkID.steamID.IsValid() || networkID.steamID.GetEAccountType() != EAccountType.k_EAccountTypeIndividual)
                    {
                        Welremex.Chatting.Chat.Send(player, string.Format("ID {0} was not a valid user account ID", networkID.steamID.m_SteamID), Welremex.Chatting.ChatSenderType.Server);
                    }
                    else
                    {
                        Players.Player foundPlayer;
                        if (Players.TryGetPlayer(networkID, out foundPlayer))
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Blacklisting {0} (named {1})", steamIDNumber, foundPlayer.Name), Welremex.Chatting.ChatSenderType.Server);
                            // ShouldSendData gates the disconnect. A player who is known but not
                            // currently receiving data is only named in the reply and then
                            // blacklisted.
                            if (foundPlayer.ShouldSendData)
                            {
                                ServerManager.Disconnect(foundPlayer);
                            }
                        }
                        else
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Blacklisting {0} (not connected before)", steamIDNumber), Welremex.Chatting.ChatSenderType.Server);
                        }
                        // The ID is stored after any disconnect, and also for IDs that never
                        // connected, so they are listed before they first join.
                        BlackAndWhitelisting.AddBlackList(steamIDNumber);
                    }
                }
            }
            else
            {
                Welremex.Chatting.Chat.Send(player, "Expected format: /list add/remove id, missed ID", Welremex.Chatting.ChatSenderType.Server);
            }
            return true;
        }

        /// <summary>
        /// Mirrors ProcessBlackListAdd without the disconnect; it needs 'blacklist.remove' and ends
        /// with RemoveBlackList.
        /// </summary>
        private bool ProcessBlackListRemove(Players.Player player, string chatItem)
        {
            string[] commands = CommandManager.SplitCommand(chatItem, 3);
            if (commands.Length > 2)
            {
                if (!PermissionsManager.CheckAndWarnPermission(player, (PermissionsManager.Permission)"blacklist.remove"))
                {
                    return true;
                }
                ulong steamIDNumber;
                if (!ulong.TryParse(commands[2], out steamIDNumber))
                {
                    Welremex.Chatting.Chat.Send(player, string.Format("Failed to parse [{0}] as ID", commands[2]), Welremex.Chatting.ChatSenderType.Server);
                }
                else
                {

                    NetworkID networkID = new NetworkID(new CSteamID(steamIDNumber));
                    if (!networkID.steamID.IsValid() || networkID.steamID.GetEAccountType() != EAccountType.k_EAccountTypeIndividual)
                    {
                        Welremex.Chatting.Chat.Send(player, string.Format("ID {0} was not a valid user account ID", networkID.steamID.m_SteamID), Welremex.Chatting.ChatSenderType.Server);
                    }
                    else
                    {
                        Players.Player foundPlayer;
                        if (Players.TryGetPlayer(networkID, out foundPlayer))
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Removing {0} (named {1}) from the blacklist", steamIDNumber, foundPlayer.Name), Welremex.Chatting.ChatSenderType.Server);
                        }
                        else
                        {
                            Welremex.Chatting.Chat.Send(player, string.Format("Removing {0} (not connected before) from the blacklist", steamIDNumber), Welremex.Chatting.ChatSenderType.Server);
                        }
                        BlackAndWhitelisting.RemoveBlackList(steamIDNumber);
                    }
                }
            }
            else
            {
                Welremex.Chatting.Chat.Send(player, "Expected format: /list add/remove id, missed ID", Welremex.Chatting.ChatSenderType.Server);
            }
            return true;
        }
    }
}
