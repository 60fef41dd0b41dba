/*
 * Keeps two lists of 64-bit player IDs in memory, one allowed in (whitelist) and one refused
 * (blacklist), each backed by a text file under gamedata/savegames. Reload is run by the mod
 * loader after item types are defined. It clears both lists and refills them from the files, or
 * writes a missing file with its help text. The Add and Remove methods change a list and rewrite
 * its whole file only when the list actually changed. The two IsAllowed checks treat an empty list
 * as that feature being off.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Welremex;
using Welremex.Helpers;
using Welremex.Threading;
using ModManagerAttribute = ModLoader.ModManagerAttribute;

[ModManager]
public static class BlackAndWhitelisting
{
    /// <summary>
    /// Filled by Reload and AddWhiteList; while it holds no IDs, IsAllowedWhiteList lets every
    /// player through.
    /// </summary>
    static List<UInt64> Whitelisted = new List<UInt64>();
    static List<UInt64> Blacklisted = new List<UInt64>();
    /// <summary>
    /// Heads a new file and every rewrite; its lines are not numbers, so the TryParse in Reload
    /// skips them.
    /// </summary>
    const string whiteListDefault = "Add steam ID's to this text file to whitelist them into the server.\n" +
        "If there are no ID's in this file, whitelisting is turned off.\n" +
        "ID's are mostly 17 numbers long; they seem to start with a 7 often.\n" +
        "You can use a tool like steamidfinder to find the ID.\n";

    const string blackListDefault = "Add steam ID's to this text file to blacklist from joining the server.\n" +
        "If there are no ID's in this file, blacklisting is turned off.\n" +
        "ID's are mostly 17 numbers long; they seem to start with a 7 often.\n" +
        "You can use a tool like steamidfinder to find the ID.\n";

    [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.blackandwhitelistingreload")]
    public static void Reload()
    {
        // With no world set, both lists keep what they held before and neither file is read or
        // written.
        if(ServerManager.WorldName == null)//quickfix for no profiles
        {
            return;
        }
        string whitelistLocation = "gamedata/savegames/whitelist.txt";
        string blacklistLocation = "gamedata/savegames/blacklist.txt";
        // Clearing first makes a reload a full replacement, so IDs deleted from a file stop
        // applying.
        Whitelisted.Clear();
        Blacklisted.Clear();
        if (File.Exists(whitelistLocation))
        {
            string[] IDs = File.ReadAllLines(whitelistLocation);
            for (int i = 0; i < IDs.Length; i++)
            {
                // A line that isn't an unsigned 64-bit number, such as help text, "abc" or "-5",
                // is skipped without error.
                if (UInt64.TryParse(IDs[i], out UInt64 ID))
                {
                    Whitelisted.Add(ID);
                }
            }
        }
        else
        {
            // The new file holds only help text, so this list stays empty and its check stays off
            // until IDs are added.
            IOHelper.CreateDirectoryFromFile(whitelistLocation);
            File.WriteAllText(whitelistLocation, whiteListDefault);
        }
        if (File.Exists(blacklistLocation))
        {
            string[] IDs = File.ReadAllLines(blacklistLocation);
            for (int i = 0; i < IDs.Length; i++)
            {
                if (UInt64.TryParse(IDs[i], out UInt64 ID))
                {
                    Blacklisted.Add(ID);
                }
            }
        }
        else
        {
            IOHelper.CreateDirectoryFromFile(blacklistLocation);
            File.WriteAllText(blacklistLocation, blackListDefault);
        }
    }

    /// <summary>
    /// Rebuilds the whole file from the list: help text first, then one ID per line in list order,
    /// replacing the file's current contents.
    /// </summary>
    static void WriteBlackList()
    {
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        SB.Append(blackListDefault);
        for (int i = 0; i < Blacklisted.Count; i++)
        {
            SB.AppendLine(Blacklisted[i].ToString());
        }
        IOHelper.CreateDirectoryFromFile("gamedata/savegames/blacklist.txt");
        File.WriteAllText("gamedata/savegames/blacklist.txt", SB.ToString());
    }
    static void WriteWhiteList()
    {
        System.Text.StringBuilder SB = new System.Text.StringBuilder();
        SB.Append(whiteListDefault);
        for (int i = 0; i < Whitelisted.Count; i++)
        {
            SB.AppendLine(Whitelisted[i].ToString());
        }
        IOHelper.CreateDirectoryFromFile("gamedata/savegames/whitelist.txt");
        File.WriteAllText("gamedata/savegames/whitelist.txt", SB.ToString());
    }

    /// <summary>
    /// Does nothing when the ID is already present, so the file is rewritten only on a real change.
    /// </summary>
    public static void AddBlackList(UInt64 ID)
    {
        if (!Blacklisted.Contains(ID))
        {
            Blacklisted.Add(ID);
            WriteBlackList();
        }
    }
    public static void AddWhiteList(UInt64 ID)
    {
        if (!Whitelisted.Contains(ID))
        {
            Whitelisted.Add(ID);
            WriteWhiteList();
        }
    }
    public static void RemoveBlackList(UInt64 ID)
    {
        // List.Remove returns false when the ID is absent, which skips the rewrite.
        if (Blacklisted.Remove(ID))
        {
            WriteBlackList();
        }
    }
    public static void RemoveWhiteList(UInt64 ID)
    {
        if (Whitelisted.Remove(ID))
        {
            WriteWhiteList();
        }
    }
    /// <summary>
    /// True for everyone while the whitelist is empty; otherwise true only for listed IDs.
    /// </summary>
    public static bool IsAllowedWhiteList(UInt64 ID)
    {
        if(Whitelisted.Count == 0)
        {
            return true;
        }
        return Whitelisted.Contains(ID);
    }
    /// <summary>
    /// Opposite sense to the whitelist: an empty list lets everyone in; otherwise any listed ID is
    /// refused.
    /// </summary>
    public static bool IsAllowedBlackList(UInt64 ID)
    {
        if (Blacklisted.Count == 0)
        {
            return true;
        }
        return !Blacklisted.Contains(ID);
    }
}
