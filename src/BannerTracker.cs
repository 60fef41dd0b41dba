using System;
using static ModLoader.Helpers;
using static ModLoader;
using Welremex.JSON;
using Welremex;
using System.Collections.Generic;
using Welremex.Threading;

[ModManager]
public static class BannerTracker
{
    #region Logic and data
    static BlockTracker<Banner> tracker;
    
    [ModCallback (ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadbanners")]
    [ModCallbackDependsOn ("welremex.server.loadplayers")]
    static void Load()
    {
        tracker = new BlockTracker<Banner>("banner");
    }

    [ModCallback (ModLoader.EModCallbackType.OnQuit, "welremex.server.savebanners")]
    [ModCallback (ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosavebanners")]
    static void Save()
    {
        if (tracker != null)
        {
            tracker.Save();
        }
    }

    public static int GetCount(Players.Player player)
    {
        return tracker.GetCount(player);
    }
    #endregion

    public static Welremex.Collections.SortedList<Vector3Int, Banner> GetBanners()
    {
        return tracker.BorrowedListByPosition;
    }
    
    // Network functions

    #region Network and player

    /// <summary>
    /// This function is called to construct the packet sent to the client, holding the safe radius
    /// and the positions of all banners of the player
    /// </summary>
    /// <param name="player"></param>
    public static void SendPacket(Players.Player player)
    {
        if (player.ShouldSendData)
        {
            using (Welremex.ByteBuilder builder = Welremex.ByteBuilder.Get())
            {
                // Banner Addition Network Message
                builder.Write((ushort)General.Networking.ClientMessageType.ReceiveBannerPosition);
                // The safe radius is always written, then the banner count, with 0 written for a
                // player with no list so the client format stays fixed.
                builder.Write(Banner.GetSafeRadius(player));
                var list = tracker.GetList(player);
                if (list == null)
                {
                    builder.Write(0);
                }
                else
                {
                    var count = list.Count;
                    builder.Write(count);
                    for (int i = 0; i < count; i++)
                        builder.Write(list.GetKeyAtIndex(i));
                }
                NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }

    #endregion

    /// <summary>
    /// This method is called to add a banner and send the updated banner data to the player.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    /// <param name="player"></param>
    public static void Add(Vector3Int position, ushort type, Players.Player player)
    {
        tracker.Add(new Banner(position, player));
        SendPacket(player);
    }

    /// <summary>
    /// True when the position lies within LoadedRadius on every axis of some banner whose colony
    /// has at least one follower; banners of colonies with no followers never keep chunks loaded.
    /// </summary>
    public static bool ShouldKeepChunk(Vector3Int position)
    {
        var banners = tracker.BorrowedListByPosition;
        for (int i = 0; i < banners.Count; i++)
        {
            if ((position - banners.GetKeyAtIndex(i)).MaxPartAbs <= Banner.LoadedRadius)
            {
                var owner = banners.GetValueAtIndex(i).Owner;
                var colony = Colony.Get(owner);
                if (colony.FollowerCount > 0)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This removes the banner at the position, and sends the updated banner data to its owner if there was one
    /// </summary>
    /// <param name="position"></param>
    /// <param name="type"></param>
    /// <param name="player"></param>
    public static void Remove(Vector3Int position, ushort type, Players.Player player)
    {
        // The owner is read before removal so the packet goes to the banner's owner, not to the
        // player passed in.
        Banner banner;
        if (tracker.TryGetAt(position, out banner))
        {
            tracker.Remove(position);
            SendPacket(banner.Owner);
        }
        else
        {
            tracker.Remove(position);
        }
    }

    #region Convenience functions

    /// <summary>
    /// Returns the first banner for the player
    /// </summary>
    /// <param name="player"></param>
    /// <returns></returns>
    public static Banner Get(Players.Player player)
    {
        return tracker.GetByOwner(player.ID);
    }

    /// <summary>
    /// This tells us whether any player has a banner at the target position
    /// </summary>
    /// <param name="position"></param>
    public static bool Contains(Vector3Int position)
    {
        return tracker.Contains(position);
    }

    /// <summary>
    /// This checks whether a given player has a banner at a certain position
    /// </summary>
    /// <param name="player"></param>
    /// <param name="position"></param>
    public static bool Contains(Players.Player player, Vector3Int position)
    {
        return tracker.Contains(player, position);
    }

    /// <summary>
    /// This returns the banner closest to the target position, and null if the player has no banners
    /// </summary>
    /// <param name="player"></param>
    /// <param name="position"></param>
    /// <returns></returns>
    public static Banner GetClosest(Players.Player player, Vector3Int position)
    {
        var list = tracker.GetList(player);
        if (list == null || list.Count == 0)
        {
            return null;
        }

        // Distance is the sum of absolute axis differences; ties keep the earlier banner in list
        // order.
        var closest = list.GetValueAtIndex(0);
        var closestSumAbs = (list.GetKeyAtIndex(0) - position).SumAbs;
        for (int i = 1; i < list.Count; i++)
        {
            var distance = (list.GetKeyAtIndex(i) - position).SumAbs;
            if (distance < closestSumAbs)
            {
                closest = list.GetValueAtIndex(i);
                closestSumAbs = distance;
            }
        }
        return closest;
    }
    #endregion

    /// <summary>
    /// Queues the chunks within the loaded radius around each of the player's banners on the main thread.
    /// </summary>
    /// <param name="player"></param>
    public static void LoadAround(Players.Player player)
    {
        var list = tracker.GetList(player);
        if (list == null || list.Count == 0)
        {
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            Vector3Int bannerPosition;
            Banner banner;
            // Copies the position into a per-iteration local so each queued lambda captures its
            // own banner.
            list.GetAtIndex(i, out bannerPosition, out banner);
            ThreadManager.InvokeOnMainThread(() =>
                {
                    var center = bannerPosition.ToChunk();
                    // Steps 16 blocks per chunk from the banner's chunk; chunks below y 0 are
                    // skipped, and corners beyond LoadedRadius on any axis from the banner itself
                    // are dropped.
                    for (int dy = -Banner.LoadedRadius; dy <= Banner.LoadedRadius; dy += Chunk.HEIGHT)
                    {
                        if (center.y + dy < 0)
                            continue;
                        for (int dx = -Banner.LoadedRadius; dx <= Banner.LoadedRadius; dx += Chunk.LENGTH)
                        {
                            for (int dz = -Banner.LoadedRadius; dz <= Banner.LoadedRadius; dz += Chunk.LENGTH)
                            {
                                var chunk = center.Add(dx, dy, dz);
                                if ((chunk - bannerPosition).MaxPartAbs > Banner.LoadedRadius)
                                {
                                    continue;
                                }
                                ChunkQueue.AddChunk(new ChunkToSend(chunk), false);
                            }
                        }
                    }
                    // Wakes the chunk sender once after all chunks for this banner are queued.
                    ChunkQueue.PokeThread();
                });
        }
    }
}    
