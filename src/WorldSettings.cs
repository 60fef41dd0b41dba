/*
 * Holds per-world settings stored in gamedata/savegames/<world>/settings.json. The plain fields go
 * through LoadAutoVariables and ToJSON, and the two item lists are read and written by hand. The
 * constructor loads the file and registers the object with VariablesTracker.
 * ReloadSettingsExtension rebuilds the item lists from the root JSON node, and AutoSerialize
 * writes the plain fields plus both lists back.
 */
using General.Settings;
using System;
using System.Collections.Generic;
using Welremex.Helpers;
using Welremex;
using Welremex.JSON;

[AutoVariable]
public class WorldSettings : VariablesHelper
{
    [AutoVariable("true")]
    public bool ZombiesEnabled;

    [AutoVariable("false")]
    public bool MonstersDayTime;

    [AutoVariable("false")]
    public bool MonstersDoubled;

    public int SeedA;

    public DateTime Time;

    /// <summary>
    /// Left out of the automatic handling because they are JSON arrays of items, read in
    /// ReloadSettingsExtension and written in AutoSerialize.
    /// </summary>
    [NonAutoVariable]
    public List<InventoryItem> InitialStockpile;

    [NonAutoVariable]
    public List<InventoryItem> InitialInventory;

    public WorldSettings(string worldName)
    {
        file = string.Format("gamedata/savegames/{0}/settings.json", worldName);
        subfile = null;
        ReloadSettings();
        VariablesTracker.Add(this);
    }

    public override void ReloadSettings()
    {
        LoadFile(file, subfile);
        LoadAutoVariables(this);
        ReloadSettingsExtension();
    }

    public override void ReloadSettingsExtension()
    {
        // New lists on every call, so a reload drops earlier entries; with no root node or no
        // matching keys, both lists end up empty, not null.
        InitialInventory = new List<InventoryItem>();
        InitialStockpile = new List<InventoryItem>();
        if(rootSettingsNode != null)
        {
            if (rootSettingsNode.TryGetChild("InitialStockpile", out JSONNode children))
            {
                foreach (JSONNode node in children.LoopArray())
                {
                    InitialStockpile.Add(new InventoryItem(node));
                }
            }
            if (rootSettingsNode.TryGetChild("InitialInventory", out children))
            {
                foreach (JSONNode node in children.LoopArray())
                {
                    InitialInventory.Add(new InventoryItem(node));
                }
            }
        }
    }

    /// <summary>
    /// Reads the item lists again once the item types are registered; a new world takes them from
    /// its initial settings type in gamedata/settings/initialsettings.json.
    /// </summary>
    public void LoadInitialItems(bool isNew, string initialSettingsType)
    {
        if (isNew)
        {
            // The root node is replaced by the named template entry (for example "normal", the
            // launch default), so a new world's item lists come from that template.
            rootSettingsNode = JSON.Deserialize("gamedata/settings/initialsettings.json")[initialSettingsType];
        }
        ReloadSettingsExtension();
    }

    public override void AutoSerialize()
    {
        // The two arrays are stored under the same keys ReloadSettingsExtension reads, so a saved
        // file loads back the same lists.
        JSONNode node = ToJSON();

        JSONNode itemNode = new JSONNode(NodeType.Array);
        node["InitialStockpile"] = itemNode;
        foreach (InventoryItem item in InitialStockpile)
        {
            itemNode.AddToArray(item.GetJSON());
        }

        itemNode = new JSONNode(NodeType.Array);
        node["InitialInventory"] = itemNode;
        foreach (InventoryItem item in InitialInventory)
        {
            itemNode.AddToArray(item.GetJSON());
        }

        JSON.Serialize(file, node, 2);
    }
}
