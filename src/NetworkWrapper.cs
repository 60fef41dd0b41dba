/*
 * Routes server networking through one static NetworkAbstracter chosen by SetType, which must run
 * before Update or Send do anything. Update drains the queued incoming messages. It reads each as
 * a ushort message type followed by a payload and dispatches it, with the sending player, to game
 * subsystems through one large switch. Outgoing bytes go through Send, which drops data when no
 * transport exists or the player should not receive data. Chunk requests, position updates and
 * projectile hits are decoded in private helpers that read the rest of the payload in a fixed
 * order.
 */
using System;
using Welremex;
using General.Networking;
using Server.Monsters;
using Server.NPCs;
using Server.Science;
using Server.FileTable;
using Shared;

public static class NetworkWrapper {
    /// <summary>
    /// The active transport. It is null until SetType picks a known network type, and null again
    /// after Close.
    /// </summary>
    private static NetworkAbstracter instance = null;
    /// <summary>
    /// Cached NPC type number used when relaying player positions. It is looked up on the first
    /// position update, and 0 means it has not been found yet.
    /// </summary>
    private static ushort playerNPCType = 0;

    public static bool IsSinglePlayer {
        get {
            return instance != null && instance is NetworkSinglePlayer;
        }
    }

    public static void InvokePlayerDisconnect(NetworkID id)
    {
        instance.OnDisconnect(id);
    }

    public static void SetType(NetworkType type)
    {
        // Both Steam variants share one transport class. For an undefined type only an error is
        // logged, and instance keeps whatever value it had before.
        switch (type)
        {
            case NetworkType.SteamOnline:
            case NetworkType.SteamLAN:
                instance = new NetworkSteam();
                break;
            case NetworkType.LAN:
                instance = new NetworkLocal();
                break;
            case NetworkType.Singleplayer:
                instance = new NetworkSinglePlayer();
                break;
            default:
                Log.WriteError("Trying to initialize network to some undefined state.");
                break;
        }

        // Runs after instance is assigned, so these callbacks see the new transport. It also runs
        // when the type was undefined.
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterNetworkSetup);
        Log.Write ("Mod: AfterNetworkSetup");
    }

    /// <summary>
    /// Cleanly shutdown the network
    /// </summary>
    public static void Close()
    {
        if (instance != null)
        {
            instance.Close();
            // Clearing instance makes IsSinglePlayer false and turns Send and Update into no-ops
            // until SetType is called again.
            instance = null;
        }
    }

    public static void ProcessMessage(Message message)
    {
        // The first two bytes of every packet are the message type. The same reader, now
        // positioned after them, is passed on as the payload.
        using (ByteReader r = ByteReader.Get(message.Packet))
        {
            ProcessMessage((ServerMessageType)r.ReadU16(), Players.GetPlayer(message.Sender), r);
        }
    }

    /// <summary>
    /// Each case reads from data only what its handler needs, so the payload layout for a message
    /// type is set by the method it calls. Unread trailing bytes are left behind.
    /// </summary>
    public static void ProcessMessage(ServerMessageType type, Players.Player sender, ByteReader data)
    {
        switch (type)
        {
            // Carries nothing to act on. Listing it keeps it from falling into the unknown-message
            // log.
            case ServerMessageType.BufferFlush:
                break;
            case ServerMessageType.RequestChunkBox:
                RequestChunkBox(sender, data, false);
                break;
            case ServerMessageType.RequestChunkBoxMasked:
                RequestChunkBox(sender, data, true);
                break;
            case ServerMessageType.QuitServer:
                // The application is queued to quit only when the sender passes the quitserver
                // permission check; otherwise nothing else happens here.
                if (Permissions.PermissionsManager.CheckAndWarnPermission(sender, (Permissions.PermissionsManager.Permission)"quitserver"))
                    General.Application.QueueKill();
                break;
            case ServerMessageType.RequestWorld:
                // Sends item types, recipes, limits and researchables before the world data, then
                // banners and names. OnPlayerConnectedLate fires only after all of these sends
                // have been issued.
                ItemTypesServer.WriteTo(sender);
                RecipePlayer.SendRecipes(sender);
                RecipeStorage.SendLimitsMapping(sender);
                ScienceManager.SendResearchables(sender);
                Send(World.GetData(sender), sender, NetworkMessageReliability.ReliableWithBuffering);
                BannerTracker.SendPacket(sender);
                Players.SendNames(sender);
                ModLoader.TriggerCallbacks<Players.Player>(ModLoader.EModCallbackType.OnPlayerConnectedLate, sender);
                break;
            case ServerMessageType.RequestBlockChange:
                ServerManager.TryChangeBlockUserRequest(data, sender);
                break;
            case ServerMessageType.ChangeBlock:
                ServerManager.TryChangeBlockUser(data, sender);
                break;
            case ServerMessageType.UpdatePlayerPosition:
                UpdatePlayer(data, sender);
                break;
            case ServerMessageType.AddLaborer:
                Colony.Get(sender).TryAddLaborer();
                break;
            case ServerMessageType.ResetColony:
                Colony.Get(sender).Reset();
                break;
            case ServerMessageType.RequestStockpile:
                Stockpile.GetStockPile(sender).SendUpdate();
                break;
            case ServerMessageType.RequestInventory:
                Inventory.GetInventory(sender).SendUpdate();
                break;
            case ServerMessageType.SelectionMade:
                ProcessSelection(data, sender);
                break;
            case ServerMessageType.ClientDisconnect:
                ServerManager.Disconnect(sender);
                break;
            case ServerMessageType.SetInventory:
                Inventory.GetInventory(sender).ReceiveUpdate(data);
                break;
            case ServerMessageType.Chat:
                Welremex.Chatting.Chat.Receive(sender, data);
                break;
            case ServerMessageType.RequestAreaData:
                AreaJobTracker.SendData(sender);
                break;
            case ServerMessageType.SetName:
                Players.SetName(sender, data);
                // After storing the new name, it is broadcast to every other player as
                // SetNetworkedName followed by the sender's ID and name. The sender is left out.
                using (ByteBuilder bytes = ByteBuilder.Get())
                {
                    bytes.Write((ushort)ClientMessageType.SetNetworkedName);
                    sender.ID.GetBytes(bytes);
                    bytes.Write(sender.Name);
                    Players.SendToAllBut(bytes.ToArray(), sender, NetworkMessageReliability.ReliableWithBuffering);
                }
                break;
            case ServerMessageType.RequestBedCount:
                BedBlockTracker.SendCount(sender);
                break;
            case ServerMessageType.RequestLaborerCount:
                Colony.SendLaborerCount(sender);
                break;
            case ServerMessageType.RequestColonistCount:
                Colony.SendColonistCount(sender);
                break;
            case ServerMessageType.RequestFoodUsage:
                Colony.SendFoodUsage(sender);
                break;
            // The three stockpile messages hand the raw payload to the sender's stockpile, which
            // reads its own fields.
            case ServerMessageType.StockpileAddItems:
                Stockpile.GetStockPile(sender).ClientAdd(data);
                break;case ServerMessageType.StockpileAddItemsWithCallback:
                Stockpile.GetStockPile(sender).ClientAddWithCallback(data);
                break;case ServerMessageType.StockpileGrabIndex:
                Stockpile.GetStockPile(sender).ClientGrab(data);
                break;
            case ServerMessageType.RequestLimits:
                // The payload is a single string, passed on to pick which limits to send.
                RecipeStorage.SendLimits(sender, data.ReadString());
                break;
            case ServerMessageType.TakePlayerDamage:
                // The damage amount comes from the client as a 32-bit float.
                Players.TakeHit(sender, data.ReadF32(), true);
                break;
            case ServerMessageType.OnPlayerDeath:
                ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnPlayerDeath, sender);
                break;
            case ServerMessageType.OnPlayerDeathReset:
                ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnPlayerRespawn, sender);
                break;
            case ServerMessageType.SetCraftingLimit:
                // Reads the recipe name, then two ints. C# evaluates constructor arguments left to
                // right, so the first int read becomes the first RecipeSetting argument.
                string recipeName = data.ReadString();
                RecipeStorage.RecipeSetting setting = new RecipeStorage.RecipeSetting(data.ReadS32(), data.ReadS32());
                RecipeStorage.GetPlayerStorage(sender).SetRecipeSetting(recipeName, setting);
                break;
            case ServerMessageType.RequestPersonalScience:
                ScienceManager.GetPlayerManager(sender).SendUpdate();
                break;
            case ServerMessageType.RequestNPCTypes:
                Send(NPCType.GetServerPacket(), sender, NetworkMessageReliability.ReliableWithBuffering);
                break;
            case ServerMessageType.SetSelectedResearch:
                ScienceManager.GetPlayerManager(sender).Select(data);
                break;
            case ServerMessageType.RequestFileTable:
                FileTable.SendTable(sender);
                break;
            case ServerMessageType.ClientFileTableDifference:
                FileTable.SendDifference(sender, data);
                break;
            case ServerMessageType.RequestLocale:
                Server.Localization.Localization.LocaleRequest(sender, data);
                break;
            case ServerMessageType.PlayerClicked:
                // The click data is wrapped in a pooled box for the callbacks. The box goes back
                // to the pool as soon as the callbacks return.
                Box<PlayerClickedData> boxedData = Box<PlayerClickedData>.CreatePooled(PlayerClickedData.FromByte(data));
                ModLoader.TriggerCallbacks<Players.Player, Box<PlayerClickedData>>(ModLoader.EModCallbackType.OnPlayerClicked, sender, boxedData);
                Box<PlayerClickedData>.ReturnPooled(boxedData);
                break;
            case ServerMessageType.ProjectileHit:
                HandleProjectileHit(sender, data);
                break;
            default:
                Log.Write("Received unknown message of type (?) {0}; did nothing", type);
                break;
        }
    }

    /// <summary>
    /// The payload starts with a ushort SelectionType. MakeFarmer then reads an area identifier and
    /// two corner positions, and AreaDeletion reads one position. Any other type is ignored, and
    /// its remaining bytes stay unread.
    /// </summary>
    private static void ProcessSelection(ByteReader data, Players.Player player)
    {
        SelectionType type = (SelectionType)data.ReadU16();
        switch (type)
        {
            case SelectionType.MakeFarmer:
                string identifier = data.ReadString();
                Vector3Int start = data.ReadVector3Int();
                Vector3Int end = data.ReadVector3Int();
                AreaJobTracker.CreateNewAreaJob(identifier, player, start, end);
                return;
            case SelectionType.AreaDeletion:
                AreaJobTracker.RemoveJobAt(data.ReadVector3Int());
                return;
        }
    }
    
    /// <summary>
    /// Sends some bytes to the specified player. You should try and use WriteTo or toArray() on a ByteBuilder.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="player"></param>
    public static void SendDisconnect(byte[] data, Players.Player player, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
    {
        // Unlike Send, this does not check ShouldSendData, so the bytes go out whenever a
        // transport exists.
        if (instance != null)
        {
            instance.Send(data, player.ID, reliability);
        }
    }

    public static void Send(byte[] data, Players.Player player, NetworkMessageReliability reliability= NetworkMessageReliability.ReliableWithBuffering)
    {
        // Silently drops the data when there is no transport or when the player's ShouldSendData
        // is false.
        if (instance != null && player.ShouldSendData)
        {
            instance.Send(data, player.ID, reliability);
        }
    }
    /// <summary>
    /// Sends some bytes to the specified network ID. You should try and use WriteTo or toArray() on a ByteBuilder.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="owner"></param>
    public static void Send(byte[] data, NetworkID owner)
    {
        // Resolves the ID to a player first, then always uses ReliableWithBuffering.
        Send(data, Players.GetPlayer(owner), NetworkMessageReliability.ReliableWithBuffering);
    }

    public static void Update()
    {
        if (instance == null)
            return;

        // Drains every queued message in one call. Each one is handled inside its own try, so an
        // exception in one handler is logged and the loop moves on to the next message.
        while (instance.MessagesInCount > 0)
        {
            try
            {
                ProcessMessage(instance.GetMessage());
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
        }
    }

    #region Server Functions

    /// <summary>
    /// Steps through the box in chunk-sized strides, with the start inclusive and the end
    /// exclusive, queueing one chunk per step. For example, an x range exactly two strides wide
    /// gives x values of boxStart.x and boxStart.x plus one stride. With useMask, one bool is read
    /// per step, in x, then y, then z nesting order, and only steps whose bool is true are queued.
    /// </summary>
    private static void RequestChunkBox(Players.Player player, ByteReader r, bool useMask)
    {
        Vector3Int boxStart = r.ReadVector3Int();
        Vector3Int boxEnd = r.ReadVector3Int();
        for (int x = boxStart.x; x < boxEnd.x; x += Chunk.LENGTH)
        {
            for (int y = boxStart.y; y < boxEnd.y; y += Chunk.HEIGHT)
            {
                for (int z = boxStart.z; z < boxEnd.z; z += Chunk.LENGTH)
                {
                    if (!useMask || r.ReadBool())
                    {
                        ChunkQueue.AddChunk(new ChunkToSend(new Vector3Int(x, y, z), player), true);
                    }
                }
            }
        }
        // Wakes the queue's thread once, after every chunk of the box has been added.
        ChunkQueue.PokeThread();
    }

    private static void UpdatePlayer(ByteReader data, Players.Player player)
    {
        UnityEngine.Vector3 position = data.ReadVector3Single();
        float yAngle = data.ReadF32();

        // Stores the reported position and heading as given. This happens before OnPlayerMoved
        // fires, so callbacks see the new values.
        player.Position = position;
        player.YAngle = yAngle;
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnPlayerMoved, player);

        // The lookup result is cached after it first succeeds. If the type resolves to 0, the
        // lookup repeats on every update.
        if(playerNPCType == 0)
        {
            playerNPCType = NPCType.GetByKeyNameOrDefault("welremex.networkplayer").Type;
        }

        // Relays the move as PlayerUpdate with the NPC type, position, angle and then the player's
        // ID. It goes unreliably to players within 150 of the new position, leaving out the mover.
        using (ByteBuilder bytes = ByteBuilder.Get())
        {
            bytes.Write((ushort)ClientMessageType.PlayerUpdate);
            bytes.Write(playerNPCType);
            bytes.Write(position);
            bytes.Write(yAngle);

            player.ID.GetBytes(bytes);

            Players.SendToNearbyBut(new Vector3Int(position), bytes.ToArray(), player, 150, NetworkMessageReliability.Unreliable);
        }
    }

    private static void HandleProjectileHit(Players.Player player, ByteReader data)
    {
        // The payload is a byte projectile type followed by an int target ID.
        ProjectileType type = (ProjectileType)data.ReadU8();
        int ID = data.ReadS32();
        // Projectile types not listed below keep this default of 50, the same as a sling.
        float damage = 50;

        switch(type)
        {
            case ProjectileType.Sling:
                damage = 50;
                break;
            case ProjectileType.Arrow:
                damage = 100;
                break;
            case ProjectileType.Crossbow:
                damage = 300;
                break;
            case ProjectileType.Matchlock:
                damage = 500;
                break;
        }

        // IDs inside the ZombieID range are looked up as monsters, and all others as NPCs. An ID
        // found in neither tracker is ignored without any sound.
        if(NPC.ZombieID.IsZombieID(ID))
        {
            //zombie
            IMonster zombie;
            if(MonsterTracker.TryGetMonsterByID(ID, out zombie))
            {
                zombie.OnHit(damage);
                // The hit sound plays at the monster's aim point. For NPCs it plays at their
                // position.
                ServerManager.SendAudio(zombie.PositionToAimFor, "fleshHit");
            }
        }
        else
        {
            NPC.NPCBase npc;
            if (NPC.NPCTracker.TryGetNPC(ID, out npc))
            {
                npc.OnHit(damage);
                ServerManager.SendAudio(npc.Position.Vector, "fleshHit");
            }
        }
    }

    #endregion
}
