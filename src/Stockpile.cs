/*
 * Keeps the client's copy of a shared stockpile: the list of items the server last sent, plus one
 * item held by the cursor while the player drags it. Add, AddWithCallback and SendGrabDragging
 * send a message and put the drag state into WaitingServer. SetGrabbingItems takes the server's
 * reply, stores it as the dragged item and returns the state to Dragging. RequestServer clears the
 * dragged item, forces Dragging and asks for the stockpile again. LoadFromBytes replaces the whole
 * list, updates Steam stats and refreshes the menu, food and ammo displays.
 */
using System.Collections.Generic;
using ColonySurvival.Client.UI.Ingame;
using Welremex;

public static class Stockpile
{
    /// <summary>
    /// In Dragging, SetDragging and ClearDragging change the dragged item; in WaitingServer they
    /// only log a warning, and SetGrabbingItems is the state in which a server reply is accepted.
    /// </summary>
    private enum EDraggingState
    {
        Invalid,
        Dragging,
        WaitingServer
    }

    /// <summary>
    /// Each outgoing message begins with one of these ids, followed by that message's fields.
    /// </summary>
    private const ushort ToServerEvent_StockpileRequest = (ushort)General.Networking.ServerMessageType.RequestStockpile;
    private const ushort ToServerEvent_StockpileAddItems = (ushort)General.Networking.ServerMessageType.StockpileAddItems;
    private const ushort ToServerEvent_StockpileGrabItems = (ushort)General.Networking.ServerMessageType.StockpileGrabIndex;
    private const ushort ToServerEvent_StockpileAddItemsWithCallback = (ushort)General.Networking.ServerMessageType.StockpileAddItemsWithCallback;

    /// <summary>
    /// Entries are kept in the order the server sent them, so an index from GetAt is the same index
    /// SendGrabDragging sends back; LoadFromBytes replaces the whole list.
    /// </summary>
    private static readonly List<InventoryItem> spots = new List<InventoryItem>();

    /// <summary>
    /// Holds default(InventoryItem) when nothing is being dragged.
    /// </summary>
    private static InventoryItem Dragging;

    /// <summary>
    /// Starts in Dragging, so local SetDragging works before any server message has been sent.
    /// </summary>
    private static EDraggingState DraggingState = EDraggingState.Dragging;

    public static int Count
    {
        get { return spots.Count; }
    }

    public static bool IsWaitingForServer
    {
        get { return DraggingState == EDraggingState.WaitingServer; }
    }

    public static InventoryItem DraggedItems
    {
        get { return Dragging; }
    }

    /// <summary>
    /// Sums nutritional value times amount over every entry, e.g. 10 of a 2.5 item plus 4 of a 1.0
    /// item gives 29; LoadFromBytes passes the result to the food display.
    /// </summary>
    private static float TotalFoodValue
    {
        get
        {
            float total = 0f;
            for (int i = 0; i < spots.Count; i++)
            {
                total += ItemTypes.GetType(spots[i].Type).NutritionalValue*spots[i].Amount;
            }
            return total;
        }
    }

    /// <summary>
    /// Sends the item to add together with the item to hold afterwards; a warning about an earlier
    /// pending send is only logged, and sending goes ahead.
    /// </summary>
    public static void AddWithCallback(InventoryItem toAdd, InventoryItem newDraggedOnSuccess)
    {
        if (DraggingState == EDraggingState.WaitingServer)
        {
            Log.WriteWarning("Stockpile dragged items already waiting for server");
        }
        // An entry with zero amount or type 0 counts as empty: nothing is sent, the state is left
        // as it is, and newDraggedOnSuccess becomes the dragged item at once without any state
        // check.
        if (toAdd.Amount > 0 && toAdd.Type > 0)
        {
            DraggingState = EDraggingState.WaitingServer;
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                builder.Write(ToServerEvent_StockpileAddItemsWithCallback);
                builder.Write(toAdd.Type);
                builder.Write(toAdd.Amount);
                builder.Write(newDraggedOnSuccess.Type);
                builder.Write(newDraggedOnSuccess.Amount);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }
        else
        {
            Dragging = newDraggedOnSuccess;
        }
    }

    /// <summary>
    /// Same as AddWithCallback but sends only type and amount, and on empty input does nothing,
    /// leaving the dragged item unchanged.
    /// </summary>
    public static void Add(InventoryItem a)
    {
        if (DraggingState == EDraggingState.WaitingServer)
        {
            Log.WriteWarning("Stockpile dragged items already waiting for server");
        }
        if (a.Amount > 0 & a.Type > 0)
        {
            DraggingState = EDraggingState.WaitingServer;
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                builder.Write(ToServerEvent_StockpileAddItems);
                builder.Write(a.Type);
                builder.Write(a.Amount);
                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
    /// </summary>
    public static InventoryItem GetAt(int index)
    {
        return spots[index];
    }

    /// <summary>
    /// Outside the Dragging state the dragged item is kept and only a warning is logged.
    /// </summary>
    public static void ClearDragging()
    {
        if (DraggingState == EDraggingState.Dragging)
        {
            Dragging = default(InventoryItem);
        }
        else
        {
            Log.WriteWarning("Attempted to clear dragging while state wasn't dragging; it was: " + DraggingState);
        }
    }

    public static void SetDragging(InventoryItem spot)
    {
        if (DraggingState == EDraggingState.Dragging)
        {
            Dragging = spot;
        }
        else
        {
            Log.WriteWarning("Attempted set dragging to spot while state was wrong: " + DraggingState);
        }
    }

    /// <summary>
    /// Reads an Int32 count and then that many items; clearing first makes each call a full
    /// snapshot, and a negative count makes the Capacity assignment throw, since Count is 0 by
    /// then.
    /// </summary>
    public static void LoadFromBytes(ByteReader data)
    {
        spots.Clear();
        int count = data.ReadS32();
        spots.Capacity = count;
        int carpetTotal = 0;
        int lanternCount = 0;
        int scienceBagTotal = 0;
        // Single-type stats are set from each matching entry in turn, so with duplicate entries
        // the last one's amount is the final call; carpets and science bags are summed across
        // entries instead.
        for (int i = 0; i < count; i++)
        {
            InventoryItem inventoryItem = new InventoryItem(data);
            if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.Flax)
            {
                SteamManager.StatsManager.SetStat("StockpileFlax", inventoryItem.Amount);
            }
            else
            {
                if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.GoldCoin)
                {
                    SteamManager.StatsManager.SetStat("StockpileCoinsGold", inventoryItem.Amount);
                }
                else
                {
                    if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.Snow)
                    {
                        SteamManager.StatsManager.SetStat("StockpileSnow", inventoryItem.Amount);
                    }
                    else
                    {
                        if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CoatedPlanks)
                        {
                            SteamManager.StatsManager.SetStat("StockpileCoatedPlanks", inventoryItem.Amount);
                        }
                        else
                        {
                            if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CherrySapling)
                            {
                                SteamManager.StatsManager.SetStat("StockpileCherrySapling", inventoryItem.Amount);
                            }
                            else
                            {
                                if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.ScienceLab)
                                {
                                    SteamManager.StatsManager.SetStat("StockpileScienceLab", inventoryItem.Amount);
                                }
                                else
                                {
                                    // Blue, red and yellow carpet amounts are added together, e.g.
                                    // 3 + 0 + 5 gives a carpet total of 8.
                                    if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CarpetBlue ||
                                        inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CarpetRed ||
                                        inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CarpetYellow)
                                    {
                                        carpetTotal += inventoryItem.Amount;
                                    }
                                    else
                                    {
                                        if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.ScienceBagBasic ||
                                            inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.ScienceBagLife)
                                        {
                                            scienceBagTotal += inventoryItem.Amount;
                                        }
                                        else
                                        {
                                            if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.BronzeArrow)
                                            {
                                                SteamManager.StatsManager.SetStat("StockpileBronzeArrows",
                                                    inventoryItem.Amount);
                                            }
                                            else
                                            {
                                                if (inventoryItem.Type == BlockTypes.Builtin.BuiltinBlocks.CrossbowBolt)
                                                {
                                                    SteamManager.StatsManager.SetStat("StockpileCrossbowBolts",
                                                        inventoryItem.Amount);
                                                }
                                                else
                                                {
                                                    if (inventoryItem.Type ==
                                                        BlockTypes.Builtin.BuiltinBlocks.GunpowderPouch)
                                                    {
                                                        SteamManager.StatsManager.SetStat("StockpileGunpowderPouch",
                                                            inventoryItem.Amount);
                                                    }
                                                    else
                                                    {
                                                        // Counts matching entries, not amounts; one entry of
                                                        // 50 red lanterns adds just 1.
                                                        if (inventoryItem.Type ==
                                                            BlockTypes.Builtin.BuiltinBlocks.LanternRed ||
                                                            inventoryItem.Type ==
                                                            BlockTypes.Builtin.BuiltinBlocks.LanternGreen ||
                                                            inventoryItem.Type ==
                                                            BlockTypes.Builtin.BuiltinBlocks.LanternBlue)
                                                        {
                                                            lanternCount++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            spots.Add(inventoryItem);
        }
        // The count is exactly 3 when, for example, there is one entry each of red, green and blue
        // lanterns. Three red entries give 3 as well. Only then is the stat set, and always with
        // the value 3.
        if (lanternCount == 3)
        {
            SteamManager.StatsManager.SetStat("StockpileLanterns", lanternCount);
        }
        // Both totals are set even when zero, so they follow the latest snapshot.
        SteamManager.StatsManager.SetStat("StockpileScienceBagTotal", scienceBagTotal);
        SteamManager.StatsManager.SetStat("StockpileCarpetTotal", carpetTotal);
        // These run after the list has been fully rebuilt, so the menu, food value and ammo count
        // all read the new contents.
        InventoryStockpileMenu.SetDirty();
        FirstPersonData.SetFoodCount(TotalFoodValue);
        FirstPersonData.RefreshAmmoCount();
    }

    /// <summary>
    /// Resets the drag state without checking it, which discards any pending WaitingServer; a reply
    /// that arrives later is then rejected by SetGrabbingItems.
    /// </summary>
    public static void RequestServer()
    {
        Dragging = default(InventoryItem);
        DraggingState = EDraggingState.Dragging;
        using (ByteBuilder builder = ByteBuilder.Get())
        {
            builder.Write(ToServerEvent_StockpileRequest);
            ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    /// <summary>
    /// The index refers to the current spots list and is not checked locally; the state becomes
    /// WaitingServer whatever it was before.
    /// </summary>
    public static void SendGrabDragging(int index, int amount)
    {
        DraggingState = EDraggingState.WaitingServer;
        using (ByteBuilder builder = ByteBuilder.Get())
        {
            builder.Write(ToServerEvent_StockpileGrabItems);
            builder.Write(index);
            builder.Write(amount);
            ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    /// <summary>
    /// The dragged item is read from data only when a reply is expected; otherwise nothing is read,
    /// so the reader's position stays where it was.
    /// </summary>
    public static void SetGrabbingItems(ByteReader data)
    {
        if (DraggingState == EDraggingState.WaitingServer)
        {
            Dragging = new InventoryItem(data);
            DraggingState = EDraggingState.Dragging;
            InventoryStockpileMenu.UpdateDragged();
        }
        else
        {
            Log.WriteWarning("Received 'grabbing items' from server, but wasn't expecting it!");
        }
    }

    /// <summary>
    /// Adds the amounts of every entry of this type, e.g. entries of 5 and 7 give 12; a type not in
    /// the stockpile gives 0.
    /// </summary>
    public static int GetAmount(ushort type)
    {
        int amount = 0;
        for (int i = 0; i < spots.Count; i++)
        {
            if (spots[i].Type == type)
            {
                amount += spots[i].Amount;
            }
        }
        return amount;
    }
}
