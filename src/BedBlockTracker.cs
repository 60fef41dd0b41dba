using BlockTypes.Builtin;
using static ModLoader.Helpers;
using static ModLoader;
using Welremex.JSON;
using Welremex;
using System.Collections.Generic;
using Welremex.Threading;

[ModManager]
public static class BedBlockTracker
{
    #region Logic and data
    static BlockTracker<BedBlock> tracker;
   
    [ModCallback (ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadbedblocks")]
    [ModCallbackDependsOn ("welremex.server.loadbanners")]
    static void Load()
    {
        tracker = new BlockTracker<BedBlock>("bedblock");
    }

    [ModCallback (ModLoader.EModCallbackType.OnQuit, "welremex.server.savebedblocks")]
    [ModCallback (ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosavebedblocks")]
    static void Save()
    {
        if (tracker != null)
        {
            tracker.Save();
        }
    }

    // Returns whether the set could be done
    static bool SetBlockHelper(Vector3Int position, ushort newType)
    {
        ushort oldType;
        if (newType != 0 && World.TryGetTypeAt(position, out oldType) && oldType != 0)
        {
            // We shouldn't remove or replace things, if the block there isn't air, we cancel
            return false;
        }
        World.TrySetTypeAt(position, newType);
        ServerManager.SendBlockChange(position, newType);
        return true;
    }

    /// <summary>
    /// This method is called when a bed is added. It places the bed end next to it and tracks the bed; if the
    /// spot for the bed end is taken, the placement is undone and the bed is returned to the stockpile.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    /// <param name="player"></param>
    public static void OnAdd(Vector3Int position, ushort type, Players.Player player)
    {
        bool placed;
        if (type == BuiltinBlocks.BedXP)
        {
            placed = SetBlockHelper(position.Add(1, 0, 0), BuiltinBlocks.BedEndXN);
        }
        else if (type == BuiltinBlocks.BedXN)
        {
            placed = SetBlockHelper(position.Add(-1, 0, 0), BuiltinBlocks.BedEndXP);
        }
        else if (type == BuiltinBlocks.BedZP)
        {
            placed = SetBlockHelper(position.Add(0, 0, 1), BuiltinBlocks.BedEndZN);
        }
        else if (type == BuiltinBlocks.BedZN)
        {
            placed = SetBlockHelper(position.Add(0, 0, -1), BuiltinBlocks.BedEndZP);
        }
        else // This is just a 1x1 block
        {
            return;
        }
        if (placed)
        {
            tracker.Add(new BedBlock(position, player, type));
            SendCount(player);
            return;
        }
        // Runs on the main thread: removes the bed just placed and refunds one bed to the placer's
        // stockpile.
        ThreadManager.InvokeOnMainThread(() => { 
            ServerManager.TryChangeBlock (position, 0, ServerManager.SetBlockFlags.Default); 
            Stockpile stockpile = Stockpile.GetStockPile(player);
            stockpile.Add(BuiltinBlocks.Bed, 1);
        });
    }

    public static bool TryGet(Vector3Int position, out BedBlock block)
    {
        if (tracker.TryGetAt(position, out block))
        {
            return true;
        }
        block = null;
        return false;
    }


    /// <summary>
    /// This method is called when a bed or a bed end is removed. It removes the other half and stops tracking the bed.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    /// <param name="player"></param>
    public static void OnRemove(Vector3Int position, ushort type, Players.Player player)
    {
        // Clears the other half only when it is the matching piece facing back, so an unrelated
        // block is never removed.
        ushort oldType;
        if (type == BuiltinBlocks.BedXP)
        {
            if (World.TryGetTypeAt(position.Add(1, 0, 0), out oldType) && oldType == BuiltinBlocks.BedEndXN)
            {
                SetBlockHelper(position.Add(1, 0, 0), 0);
            }
        }
        else if (type == BuiltinBlocks.BedXN)
        {
            if (World.TryGetTypeAt(position.Add(-1, 0, 0), out oldType) && oldType == BuiltinBlocks.BedEndXP)
            {
                SetBlockHelper(position.Add(-1, 0, 0), 0);
            }            
        }
        else if (type == BuiltinBlocks.BedZP)
        {
            if (World.TryGetTypeAt(position.Add(0, 0, 1), out oldType) && oldType == BuiltinBlocks.BedEndZN)
            {
                SetBlockHelper(position.Add(0, 0, 1), 0);
            }            
        }
        else if (type == BuiltinBlocks.BedZN)
        {
            if (World.TryGetTypeAt(position.Add(0, 0, -1), out oldType) && oldType == BuiltinBlocks.BedEndZP)
            {
                SetBlockHelper(position.Add(0, 0, -1), 0);
            }            
        }
        else if (type == BuiltinBlocks.BedEndXP)
        {
            // For a bed end, position moves to the bed head, since beds are tracked at the head
            // position.
            position = position.Add(1, 0, 0);
            if (World.TryGetTypeAt(position, out oldType) && oldType == BuiltinBlocks.BedXN)
            {
                SetBlockHelper(position, 0);
            }
        }
        else if (type == BuiltinBlocks.BedEndXN)
        {
            position = position.Add(-1, 0, 0);
            if (World.TryGetTypeAt(position, out oldType) && oldType == BuiltinBlocks.BedXP)
            {
                SetBlockHelper(position, 0);
            }            
        }
        else if (type == BuiltinBlocks.BedEndZP)
        {
            position = position.Add(0, 0, 1);
            if (World.TryGetTypeAt(position, out oldType) && oldType == BuiltinBlocks.BedZN)
            {
                SetBlockHelper(position, 0);
            }            
        }
        else if (type == BuiltinBlocks.BedEndZN)
        {
            position = position.Add(0, 0, -1);
            if (World.TryGetTypeAt(position, out oldType) && oldType == BuiltinBlocks.BedZP)
            {
                SetBlockHelper(position, 0);
            }            
        }
        else
        {
            return;
        }

        // Tracking and the count update happen only if a bed was tracked at the head position; the
        // count goes to the bed owner.
        BedBlock bed;
        if (tracker.TryGetAt(position, out bed))
        {
            tracker.Remove(position);
            SendCount(bed.Owner);
        }
    }
    #endregion

    /// <summary>
    /// This returns the owner's unused, valid bed closest to the target stockpile position.
    /// </summary>
    /// <param name="networkID"></param>
    /// <param name="positionStockpileBase"></param>
    /// <returns></returns>
    public static BedBlock GetClosest(NetworkID networkID, Vector3Int positionStockpileBase)
    {
        // Used or invalid beds score float.MaxValue so they lose to any usable bed; squared
        // distance avoids a square root.
        return tracker.GetByOwnerWhereMinimum(networkID, bed => bed.IsUsed | !bed.IsValid ? float.MaxValue : (positionStockpileBase - bed.KeyLocation).SqrMagnitude);
    }

    /// <summary>
    /// This sends a packet to the target player to let them know how many beds they have.
    /// </summary>
    /// <param name="player"></param>
    public static void SendCount(Players.Player player)
    {
        if (player.ShouldSendData)
        {
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ClientMessageType.DataBedCount);
                builder.Write(tracker.GetCount(player));
                NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }

    public static int GetCount(Players.Player player)
    {
        return tracker.GetCount(player);
    }
}
