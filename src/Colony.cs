/*
 * Keeps one Colony per player, created on the first Get and looked up by network ID, holding that
 * player's colonists and food state. Recruiting checks beds, food and a banner before it spends
 * food. RemoveNPC, recruiting, siege changes and Reset end in SendUpdate, which sends the owner
 * the colonist count, the free laborers and the daily food use. Siege mode starts when a colony
 * with colonists has no banner, or when monster spawns keep failing, and it multiplies food use
 * until it ends.
 */
using Welremex;
using Welremex.Chatting;
using System;
using System.Collections.Generic;

public class Colony
{

    /// <summary>
    /// This is filled only through Get, and CheckBanners walks all of it.
    /// </summary>
    public static Dictionary<NetworkID, Colony> collection = new Dictionary<NetworkID, Colony>(1);

    List<NPC.NPCBase> followers = new List<NPC.NPCBase>(1);
    /// <summary>
    /// Times of recent monster hits on the banner, oldest at the front; TakeMonsterHit reads and
    /// trims it.
    /// </summary>
    Queue<long> bannerPunches = new Queue<long>();
    private readonly Players.Player owner;
    private int failedZombieSpawns;
    private bool inSiegeMode;
    private float foodUsePerHour;

    public double LastSiegeModeSpawn
    {
        get;
        set;
    }

    public float FoodUsePerHour
    {
        get
        {
            return foodUsePerHour;
        }
        set
        {
            foodUsePerHour = value;
        }
    }

    public bool InSiegeMode
    {
        get
        {
            return inSiegeMode;
        }
    }

    public Colony(Players.Player player)
    {
        owner = player;
        // Starts at the server's base rate; SetSiegeMode scales it up and back down.
        foodUsePerHour = ServerManager.ServerVariables.NPCFoodUsePerHour;
    }

    public List<NPC.NPCBase> Followers
    {
        get
        {
            return followers;
        }
    }

    public int FollowerCount
    {
        get
        {
            return followers.Count;
        }
    }

    public Players.Player Owner
    {
        get
        {
            return owner;
        }
    }

    public Stockpile UsedStockpile
    {
        get
        {
            return Stockpile.GetStockPile(owner);
        }
    }

    public int LaborerCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < followers.Count; i++)
            {
                if (followers[i].NPCType.IsLaborer)
                {
                    count++;
                }
            }
            return count;
        }
    }

    public static void SendLaborerCount(Players.Player player)
    {
		if (player.ShouldSendData) {
	        using (ByteBuilder builder = ByteBuilder.Get()) {
				builder.Write((ushort)General.Networking.ClientMessageType.DataLaborerCount);
				// Free laborers are laborers minus open jobs. The value goes below zero when open
				// jobs outnumber laborers.
				builder.Write(Get(player).LaborerCount - NPC.JobTracker.GetOpenJobCount(player));
				NetworkWrapper.Send (builder.ToArray (), player, NetworkMessageReliability.ReliableWithBuffering);
			}
		}
    }

    /// <summary>
    /// Counts hits within the last totalRangeAllowed ms. At 8 of them, if there are colonists, a
    /// random one dies and the window is reset.
    /// </summary>
    public bool TakeMonsterHit(long timeHit, int totalRangeAllowed)
    {
        bannerPunches.Enqueue(timeHit);
        // When totalRangeAllowed is not negative, the hit just added is never older than the
        // window, so Peek always finds an entry. For example, with a 10000 ms window, a hit at
        // 25000 drops every earlier hit before 15000.
        while (bannerPunches.Peek() < timeHit - totalRangeAllowed)
        {
            bannerPunches.Dequeue();
        }
        if (bannerPunches.Count >= 8 && followers.Count > 0)
        {
            bannerPunches.Clear();
            followers[Welremex.Random.Next(0, followers.Count)].OnDeath();
            Chat.Send(owner, "<color=red>One of your colonists died because a monster is at your banner</color>", ChatSenderType.Server);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives each laborer its own standing spot around the owner's nearest banner. The offsets are
    /// tried in order, each standable one counts the laborer index down, and the spot where the
    /// index reaches zero is returned. For example, index 2 with offsets 0, 1 and 3 standable and
    /// offset 2 blocked returns offset 3. When too few offsets are standable the banner's key
    /// location is used; without a banner, the invalid position is returned.
    /// </summary>
    public Vector3Int GetLaborerPosition(NPC.NPCBase npc)
    {
        Banner closest = BannerTracker.GetClosest(owner, npc.Position);
        if (closest == null)
        {
            return Vector3Int.invalidPos;
        }
        int laborerIndex = GetLaborerIndex(npc);
        Vector3Int keyLocation = closest.KeyLocation;
        for (int i = 0; i < Colony.LaborerOffsets.Count; i++)
        {
            Vector3Int position = keyLocation + Colony.LaborerOffsets[i];
            if (Server.AI.AIManager.CanStandAt(position))
            {
                if (laborerIndex == 0)
                {
                    return position;
                }
                laborerIndex--;
            }
        }
        return keyLocation;
    }

    public void CheckBannerForSiegeMode()
    {
        // Leaving siege mode needs no colonists; entering it needs colonists and no banner for the
        // owner.
        if (followers.Count == 0 && inSiegeMode)
        {
            SetSiegeMode(false);
            return;
        }
        if (followers.Count > 0 && !inSiegeMode && BannerTracker.GetCount(owner) == 0)
        {
            SetSiegeMode(true);
        }
    }

    /// <summary>
    /// Returns the number of laborers listed before npc, so the first laborer gets 0. An NPC not in
    /// followers also gets 0 and so shares the first slot.
    /// </summary>
    public int GetLaborerIndex(NPC.NPCBase npc)
    {
        int index = 0;
        for (int i = 0; i < followers.Count; i++)
        {
            if (followers[i] == npc)
            {
                return index;
            }
            if (followers[i].NPCType.IsLaborer)
            {
                index++;
            }
        }
        return 0;
    }

    public void OnZombieSpawn(bool success)
    {
        if (success)
        {
            failedZombieSpawns = 0;
            if (inSiegeMode)
            {
                SetSiegeMode(false);
                return;
            }
        }
        else
        {
            if (inSiegeMode)
            {
                return;
            }
            // Failures are counted only outside siege mode, and any success resets them. Siege
            // starts on the failure that pushes the count past SiegeModeThreshold, so a threshold
            // of 3 needs 4 failures in a row.
            failedZombieSpawns++;
            if (failedZombieSpawns > ServerManager.ServerVariables.SiegeModeThreshold)
            {
                SetSiegeMode(true);
                return;
            }
        }
    }

    /// <summary>
    /// Food use is multiplied or divided on every call, so callers only call this when the mode
    /// would change, as the callers here do. For example, 2 per hour with a multiplier of 3 becomes
    /// 6, and leaving divides it back to 2.
    /// </summary>
    private void SetSiegeMode(bool val)
    {
        // Leaving is refused while colonists remain without a banner; inSiegeMode and food use
        // then stay as they were.
        if (!val && followers.Count > 0 && BannerTracker.GetCount(owner) == 0)
        {
            return;
        }
        inSiegeMode = val;
        if (val)
        {
            foodUsePerHour *= ServerManager.ServerVariables.NPCfoodUseMultiplierSiegeMode;
            Chat.Send(owner, "<color=red>Siege mode activated, food requirements increased because the banner is disconnected from the world</color>", ChatSenderType.Server);
        }
        else
        {
            foodUsePerHour /= ServerManager.ServerVariables.NPCfoodUseMultiplierSiegeMode;
            Chat.Send(owner, "<color=green>Siege mode deactivated.</color>", ChatSenderType.Server);
        }
        SendUpdate();
    }

    /// <summary>
    /// Prefers the nearest stockpile crate, then the nearest banner's key location, and otherwise
    /// returns the invalid position.
    /// </summary>
    public Vector3Int GetClosestStockpileCrate(Vector3Int org)
    {
        Vector3Int crate = Stockpile.GetStockPile(owner).ClosestCrate(org);
        if (crate.IsValid)
        {
            return crate;
        }
        Banner closest = BannerTracker.GetClosest(owner, org);
        if (closest != null)
        {
            return closest.KeyLocation;
        }
        return Vector3Int.invalidPos;
    }

    public static Colony Get(Players.Player player)
    {
        Colony colony;
        if (!Colony.collection.TryGetValue(player.ID, out colony))
        {
            colony = new Colony(player);
            Colony.collection[player.ID] = colony;
        }
        return colony;
    }

    public void RegisterNPC(NPC.NPCBase npc)
    {
        if (followers.Count == 0)
        {
            // The colony's first colonist triggers BannerTracker.LoadAround for the owner.
            BannerTracker.LoadAround(owner);
        }
        followers.Add(npc);
    }

    public void RemoveNPC(NPC.NPCBase npc)
    {
        followers.Remove(npc);
        SendUpdate();
    }

    public void TryAddLaborer()
    {
        // Each colonist needs a bed, so with 3 beds and 3 followers recruiting is refused.
        if (BedBlockTracker.GetCount(owner) <= followers.Count)
        {
            Chat.Send(owner, "<color=red>Could not recruit a new colonist; not enough free beds.</color>", ChatSenderType.Server);
            return;
        }
        // TotalFood is checked before the banner lookup, and TryRemoveFood checks again while
        // taking the food. Food is therefore only spent once a banner is known to exist.
        if (UsedStockpile.TotalFood < ServerManager.ServerVariables.LaborerCost)
        {
            Chat.Send(owner, "<color=red>Could not recruit a new colonist; not enough food in stockpile.</color>", ChatSenderType.Server);
            return;
        }
        Banner closest = BannerTracker.GetClosest(owner, owner.VoxelPosition);
        if (closest == null)
        {
            Chat.Send(owner, "<color=red>Could not recruit a new colonist; no banner placed.</color>", ChatSenderType.Server);
            return;
        }
        float removedFood = 0f;
        if (!UsedStockpile.TryRemoveFood(ref removedFood, ServerManager.ServerVariables.LaborerCost))
        {
            Chat.Send(owner, "<color=red>Could not recruit a new colonist; not enough food in stockpile.</color>", ChatSenderType.Server);
            return;
        }
        if (closest != null)
        {
            // The constructor is expected to register the NPC with this colony, because it is not
            // added to followers here.
            NPC.NPCBase npc = new NPC.NPCBase(Server.NPCs.NPCType.GetByKeyNameOrDefault("welremex.laborer"), closest.KeyLocation.Vector, this);
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnNPCRecruited, npc);
            SendUpdate();
        }
    }

    /// <summary>
    /// Starts the colony over: its colonists removed, its banners taken out of the world and the
    /// tracker, its stockpile back to the initial one; the owner is sent the new counts and banners.
    /// </summary>
    public void Reset()
    {
        // Walks from the end so that indices stay valid if OnDeath takes the NPC out of followers.
        for (int i = followers.Count - 1; i >= 0; i--)
        {
            followers[i].OnDeath();
        }
        Banner banner;
        while ((banner = BannerTracker.Get(owner)) != null)
        {
            ServerManager.TryChangeBlock(banner.KeyLocation, 0);
            BannerTracker.Remove(banner.KeyLocation, 0, owner);
        }
        UsedStockpile.Reset();
        Inventory.GetInventory(owner).Reset();
        SendUpdate();
        BannerTracker.SendPacket(owner);
    }

    public NPC.NPCBase FindLaborer()
    {
        return FindLaborer(0);
    }

    /// <summary>
    /// index is zero-based and counts laborers only. A negative index acts as 0, and an index past
    /// the last laborer returns null.
    /// </summary>
    public NPC.NPCBase FindLaborer(int index)
    {
        for (int i = 0; i < followers.Count; i++)
        {
            if (followers[i].NPCType.IsLaborer)
            {
                if (index <= 0)
                {
                    return followers[i];
                }
                index--;
            }
        }
        return null;
    }

    public static void CheckBanners()
    {
        foreach (KeyValuePair<NetworkID, Colony> current in Colony.collection)
        {
            current.Value.CheckBannerForSiegeMode();
        }
    }

	public static void SendColonistCount(Players.Player player) {
		if (player.ShouldSendData) {
			using (ByteBuilder builder = ByteBuilder.Get()) {
				builder.Write((ushort)General.Networking.ClientMessageType.DataColonistCount);
				builder.Write (Get (player).followers.Count);
				NetworkWrapper.Send (builder.ToArray (), player, NetworkMessageReliability.ReliableWithBuffering);
			}
		}
	}

	public void SendUpdate() {
		if (owner.ShouldSendData) {
			SendColonistCount (owner);
			SendLaborerCount (owner);
			SendFoodUsage (owner);
		}
	}

	public static void SendFoodUsage(Players.Player player) {
		if (player.ShouldSendData) {
			using (ByteBuilder builder = ByteBuilder.Get()) {
				Colony c = Colony.Get (player);
				builder.Write((ushort)General.Networking.ClientMessageType.DataFoodUsage);
				// This is the daily food use: 10 followers at 0.5 per hour send 10 * 24 * 0.5 =
				// 120, followed by the siege flag.
				builder.Write(c.followers.Count * 24f * c.foodUsePerHour);
				builder.Write(c.inSiegeMode);
				NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
			}
		}
	}

    /// <summary>
    /// Twenty spots on the banner's level, tried in this order by GetLaborerPosition. The four
    /// diagonal neighbours come first, then the four straight spots two blocks out, then the eight
    /// spots two out on one axis and one on the other, and last the four corners two out on both
    /// axes.
    /// </summary>
    private static readonly List<Vector3Int> LaborerOffsets = new List<Vector3Int>
    {
        new Vector3Int(-1, 0, -1),
        new Vector3Int(-1, 0, 1),
        new Vector3Int(1, 0, 1),
        new Vector3Int(1, 0, -1),
        new Vector3Int(-2, 0, 0),
        new Vector3Int(0, 0, 2),
        new Vector3Int(2, 0, 0),
        new Vector3Int(0, 0, -2),
        new Vector3Int(-2, 0, -1),
        new Vector3Int(-2, 0, 1),
        new Vector3Int(-1, 0, 2),
        new Vector3Int(1, 0, 2),
        new Vector3Int(2, 0, 1),
        new Vector3Int(2, 0, -1),
        new Vector3Int(-1, 0, -2),
        new Vector3Int(1, 0, -2),
        new Vector3Int(-2, 0, -2),
        new Vector3Int(-2, 0, 2),
        new Vector3Int(2, 0, 2),
        new Vector3Int(2, 0, -2)
    };

}
