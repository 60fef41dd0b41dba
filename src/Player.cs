/*
 * Keeps the server's registry of players. Every known player lives in a thread-safe dictionary
 * keyed by network id, whether loaded from the world's JSON save files at startup or created on
 * first contact. A separate list holds only the players now connected. Connect and Disconnect move
 * players into and out of that list, and the broadcast, proximity, nearest-player and
 * chunk-keepalive helpers walk only that list. Mod-loader callbacks tie the class into saving,
 * death, respawn and left-click punching of NPCs, while Update, when called, regenerates health on
 * a timer. The nested Player holds per-player state and marks itself for saving when its name,
 * health or position changes.
 */
using System;
using System.Collections.Generic;
using Welremex;
using Welremex.JSON;
using General.Networking;
using NPC;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

[ModLoader.ModManager]
public static class Players
{
    /// <summary>
    /// Holds every player ever seen this session, connected or not, so a reconnecting player gets
    /// back the same Player object with its loaded save data.
    /// </summary>
    static Welremex.Collections.Threadsafe.ThreadedDictionary<NetworkID, Player> playerDatabaseDict = new Welremex.Collections.Threadsafe.ThreadedDictionary<NetworkID, Player> (16);
    /// <summary>
    /// Holds only the currently connected players; each player appears at most once because Connect
    /// checks Contains before adding.
    /// </summary>
    static List<Player> playersConnected = new List<Player> ();
    /// <summary>
    /// Time of the last health-regeneration pass; it starts at zero, so the first Update call after
    /// start-up runs once the timer interval has passed since start.
    /// </summary>
    static long lastUpdate;

    public static float PlayerPunchDamage = 35f;
    public static long PlayerPunchCooldownMS = 500L;
    public static float PlayerPunchIronSwordMultiplier = 1.7142857f;
    /// <summary>
    /// Maps each player to the time of their last punch that was accepted, read and written only by
    /// OnPlayerClicked to enforce PlayerPunchCooldownMS.
    /// </summary>
    public static Dictionary<Player, long> LastPunches = new Dictionary<Player, long> ();

    static Variables variables = new Variables ();

    public static int CountConnected {
        get {
            return playersConnected.Count;
        }
    }

    public static Welremex.Collections.Threadsafe.ThreadedDictionary<NetworkID, Player> PlayerDatabase {
        get {
            return playerDatabaseDict;
        }
    }

    public static Player GetConnectedByIndex (int index)
    {
        // Indexes the connected list directly, so valid indexes run from 0 to CountConnected minus
        // one, and the order changes as players disconnect.
        return playersConnected [index];
    }

    public static bool TryMatchName (string name, out Player player)
    {
        // Searches all known players, including disconnected ones, and matches names ignoring
        // case; an empty name matches a player whose name is unset, because Name returns an empty
        // string then.
        return playerDatabaseDict.TryFindFirstWhere (p => string.Equals (name, p.Name, StringComparison.InvariantCultureIgnoreCase), out player);
    }

    public static void SendNames (Player sendToPlayer)
    {
        // Builds one message with a header followed by an id and a name for each connected player
        // except the recipient; with no other players it still sends the header alone.
        using (var builder = ByteBuilder.Get ())
        {
            builder.Write ((ushort)ClientMessageType.SetNetworkedName);
            for (int i = 0; i < playersConnected.Count; i++)
            {
                Player other = playersConnected [i];
                if (other != sendToPlayer)
                {
                    other.ID.GetBytes (builder);
                    builder.Write (other.Name);
                }
            }
            NetworkWrapper.Send (builder.ToArray (), sendToPlayer, NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    public static void SendToNearby (Vector3Int position, byte[] data, int range, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
    {
        SendToNearbyBut (position, data, null, range, reliability);
    }

    public static void SendToNearbyBut (Vector3Int position, byte[] data, Player exception, int range, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
    {
        for (int i = 0; i < playersConnected.Count; i++)
        {
            Player player = playersConnected [i];
            // Proximity is the largest absolute axis difference, and the test is strict. With
            // range 10, an offset of (9, -3, 2) is sent and (10, 0, 0) is not.
            if (player != exception && (player.VoxelPosition - position).MaxPartAbs < range)
            {
                NetworkWrapper.Send (data, player, reliability);
            }
        }
    }

    public static void SendToAll (byte[] data, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
    {
        SendToAllBut (data, null, reliability);
    }

    public static void SendToAllBut (byte[] data, Player exception, NetworkMessageReliability reliability = NetworkMessageReliability.ReliableWithBuffering)
    {
        for (int i = 0; i < playersConnected.Count; i++)
        {
            Player player = playersConnected [i];
            if (player != exception)
            {
                NetworkWrapper.Send (data, player, reliability);
            }
        }
    }

    public static bool FindClosestAlive (Vector3 pos, out Player player, out double distanceSqr)
    {
        // Starts at double.MaxValue so the first living candidate always wins; if none is alive,
        // the out values stay null and MaxValue and the method returns false.
        distanceSqr = double.MaxValue;
        player = null;
        for (int i = 0; i < playersConnected.Count; i++)
        {
            Player candidate = playersConnected [i];
            // Players at zero or negative health are skipped, unlike TryFindClosest, which
            // considers dead players too.
            if (candidate.Health > 0f)
            {
                double distance = (candidate.Position - pos).sqrMagnitude;
                // The comparison is strict, so on equal distances the player earlier in the
                // connected list is kept.
                if (distance < distanceSqr)
                {
                    player = candidate;
                    distanceSqr = distance;
                }
            }
        }
        return player != null;
    }

    public static bool TryFindClosest (Vector3 pos, out Player player)
    {
        player = null;
        double closestSqr = double.MaxValue;
        for (int i = 0; i < playersConnected.Count; i++)
        {
            Player candidate = playersConnected [i];
            double distance = (candidate.Position - pos).sqrMagnitude;
            if (distance < closestSqr)
            {
                player = candidate;
                closestSqr = distance;
            }
        }
        return player != null;
    }

    public static bool ShouldKeepChunkAlive (Vector3Int chunk)
    {
        for (int i = 0; i < playersConnected.Count; i++)
        {
            // Unlike SendToNearbyBut this bound is inclusive: an axis difference of exactly 320
            // still keeps the chunk alive.
            if ((playersConnected [i].VoxelPosition - chunk).MaxPartAbs <= 320)
            {
                return true;
            }
        }
        return false;
    }

    public static Player LoadPlayer (NetworkID id, JSONNode savedNode)
    {
        // The Player is built from the saved node, so it starts with ShouldSave false until one of
        // its tracked fields changes.
        Player player = new Player (id, savedNode);
        playerDatabaseDict.Add (id, player);
        return player;
    }

    [ModLoader.ModCallback (ModLoader.EModCallbackType.OnQuit, "welremex.server.saveplayers")]
    [ModLoader.ModCallback (ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosaveplayers")]
    public static void SavePlayers ()
    {
        // Each player is saved inside its own try block, so one failing save is logged and the
        // rest still run; players not marked ShouldSave are skipped.
        playerDatabaseDict.ForeachValue (p =>
        {
            try
            {
                if (p != null && p.ShouldSave)
                {
                    ServerManager.fileSaver.SaveDataOnQuit (p);
                }
            } catch (Exception e)
            {
                Log.WriteException ("Exception saving player:", e);
            }
        });
    }

    public static void SetName (Player player, ByteReader data)
    {
        // Reads a single string from the message and applies it unchanged, which also marks the
        // player for saving.
        string newName = data.ReadString ();
        player.Name = newName;
        Log.Write ("Set name of {0} to [{1}]", player, newName);
        // Announces the player as connected to everyone else, so setting the name doubles as the
        // join notice.
        Welremex.Chatting.Chat.SendToAllBut (player, string.Format ("Connected {0}", newName), Welremex.Chatting.ChatSenderType.Server);
    }

    [ModLoader.ModCallback (ModLoader.EModCallbackType.OnPlayerDeath, "welremex.server.onplayerdeath")]
    public static void OnDeath (Player player)
    {
        // Forces health to exactly zero so that FindClosestAlive and Update's regeneration treat
        // the player as dead until respawn.
        player.Health = 0f;
        ServerManager.SendAudioToAllBut (player.Position, "grunt", player);
        // The whole inventory is cleared on death.
        Inventory.GetInventory (player).Clear (true);
        Log.Write ("Player {0} died.", player);
    }

    [ModLoader.ModCallback (ModLoader.EModCallbackType.OnPlayerRespawn, "welremex.server.onplayerrespawn")]
    public static void OnDeathReset (Player player)
    {
        ChatCommands.Implementations.Teleport.TeleportToBase (player);
        // Restores HealthMax and sends the health packet so the client sees full health right
        // after being moved to its base.
        SetHealth (player, player.HealthMax, true);
        Log.Write ("Player {0} respawned.", player);
    }

    public static Player GetPlayer (NetworkID sender)
    {
        Player player;
        // Looks up an existing record first; only an unseen id gets a new Player, which starts
        // with StartingHealth at a spawn location and is marked for saving.
        if (playerDatabaseDict.TryGetValue (sender, out player))
        {
            return player;
        }
        player = new Player (sender);
        playerDatabaseDict.Add (sender, player);
        return player;
    }

    public static bool TryGetPlayer (NetworkID goal, out Player result)
    {
        return playerDatabaseDict.TryGetValue (goal, out result);
    }

    public static void TakeHit (Player player, float damage, bool sendToPlayer = false)
    {
        // Damage is boxed so that OnPlayerHit callbacks can change it in place; the changed value
        // is read back before the box returns to the pool.
        Box<float> boxedDamage = Box<float>.CreatePooled (damage);
        ModLoader.TriggerCallbacks (ModLoader.EModCallbackType.OnPlayerHit, player, boxedDamage);
        damage = boxedDamage.item1;
        Box<float>.ReturnPooled (boxedDamage);
        // Health is reduced by the adjusted damage with no lower bound, so it can fall below zero.
        player.Health -= damage;
        // The audio threshold is checked against the adjusted damage, so a callback that lowers a
        // hit below HealthAudioThreshold also silences the grunt.
        if (damage > variables.HealthAudioThreshold)
        {
            ServerManager.SendAudio (player.Position, "grunt");
        }
        if (sendToPlayer)
        {
            player.SendHealthPacket ();
        }
    }

    public static void SetHealth (Player player, float health, bool sendToPlayer = false)
    {
        player.Health = health;
        if (sendToPlayer)
        {
            player.SendHealthPacket ();
        }
    }

    public static void Connect (NetworkID id)
    {
        // Uses GetPlayer so a returning id reuses its loaded record and an unknown id gets a fresh
        // one.
        Player player = GetPlayer (id);
        player.IsConnected = true;
        player.IsDisconnecting = false;
        // The Contains check keeps a repeated connect from adding the same player to the list
        // twice.
        if (!playersConnected.Contains (player))
        {
            playersConnected.Add (player);
        }
        DebugStats.SetStat (DebugStats.NumberType.PlayerCount, playersConnected.Count);
        Log.Write ("Connected player: {0} (previously named {1})", id.ToStringReadable (), player.Name);
        ModLoader.TriggerCallbacks (ModLoader.EModCallbackType.OnPlayerConnectedEarly, player);
    }

    public static bool Disconnect (Player player)
    {
        using (var builder = ByteBuilder.Get ())
        {
            builder.Write ((ushort)ClientMessageType.OnDisconnect);
            byte[] data = builder.ToArray ();
            // The disconnect message goes out three times over an unreliable, undelayed channel,
            // which gives more chances for at least one copy to arrive.
            NetworkWrapper.SendDisconnect (data, player, NetworkMessageReliability.UnreliableNoDelay);
            NetworkWrapper.SendDisconnect (data, player, NetworkMessageReliability.UnreliableNoDelay);
            NetworkWrapper.SendDisconnect (data, player, NetworkMessageReliability.UnreliableNoDelay);
        }
        // Saving happens before the connected check, so a player not in the list is still notified
        // and saved even though the method then returns false.
        if (player.ShouldSave)
        {
            ServerManager.fileSaver.SaveData (player);
        }
        // When the player was not connected, the flags, chat notice, stats and
        // OnPlayerDisconnected callbacks are all skipped.
        if (!playersConnected.Remove (player))
        {
            return false;
        }
        player.IsConnected = false;
        player.IsDisconnecting = false;
        Log.Write ("Disconnected player: {0} (named {1})", player.ID.ToStringReadable (), player.Name);
        Welremex.Chatting.Chat.SendToAll (string.Format ("Disconnected {0}", player.Name), Welremex.Chatting.ChatSenderType.Server);
        DebugStats.SetStat (DebugStats.NumberType.PlayerCount, playersConnected.Count);
        ModLoader.TriggerCallbacks (ModLoader.EModCallbackType.OnPlayerDisconnected, player);
        return true;
    }

    public static void DisconnectAll ()
    {
        using (var builder = ByteBuilder.Get ())
        {
            builder.Write ((ushort)ClientMessageType.OnDisconnect);
            byte[] data = builder.ToArray ();
            // Each player is handled in its own try block so one failure does not stop the others;
            // this path does not save players.
            for (int i = 0; i < playersConnected.Count; i++)
            {
                try
                {
                    NetworkWrapper.Send (data, playersConnected [i], NetworkMessageReliability.ReliableWithBuffering);
                    Player player = playersConnected [i];
                    player.IsConnected = false;
                    player.IsDisconnecting = false;
                    ModLoader.TriggerCallbacks (ModLoader.EModCallbackType.OnPlayerDisconnected, player);
                } catch (Exception e)
                {
                    Log.WriteException ("Exception disconnecting players:", e);
                }
            }
            // The list is cleared only after the loop, so OnPlayerDisconnected callbacks run while
            // every player is still counted as connected.
            playersConnected.Clear ();
            DebugStats.SetStat (DebugStats.NumberType.PlayerCount, playersConnected.Count);
        }
    }

    public static void Update ()
    {
        long now = Welremex.Time.MillisecondsSinceStart;
        // Throttles regeneration to one pass per HealthUpdateTimerMS, however often Update is
        // called.
        if (now - lastUpdate < variables.HealthUpdateTimerMS)
        {
            return;
        }
        lastUpdate = now;
        for (int i = 0; i < playersConnected.Count; i++)
        {
            Player player = playersConnected [i];
            // Per-player temp values can override the regeneration cap and speed; otherwise the
            // Variables defaults apply.
            float regenMax = player.GetTempValues ().GetOrDefault<float> ("welremex.healthregenmax", variables.HealthRegenerateMax);
            if (player.Health > 0f && player.Health < regenMax)
            {
                float regenSpeed = player.GetTempValues ().GetOrDefault<float> ("welremex.healthregenspeed", variables.HealthRegenerationSpeed);
                // Adds at most the gap to the cap. For example, a cap of 100, health of 95 and
                // speed of 10 add 5, giving 100. Dead players and players at or above the cap are
                // skipped, and only healed players get a health packet.
                player.Health += Welremex.Math.Min (regenMax - player.Health, regenSpeed);
                player.SendHealthPacket ();
            }
        }
    }

    [ModLoader.ModCallback (ModLoader.EModCallbackType.OnPlayerClicked, "welremex.server.players.hitnpc")]
    static void OnPlayerClicked (Player player, Box<Shared.PlayerClickedData> boxedData)
    {
        Shared.PlayerClickedData data = boxedData.item1;
        Shared.VoxelRayCastHit hit = data.rayCastHit;
        // Acts only on unconsumed left clicks that hit an NPC; anything else is left for other
        // callbacks.
        if (data.IsConsumed || hit.rayHitType != Shared.RayHitType.NPC || data.clickType != Shared.PlayerClickedData.ClickType.Left)
        {
            return;
        }

        long now = Welremex.Time.MillisecondsSinceStart;
        long lastPunch;
        // A click inside the cooldown returns before the click is marked consumed, so it is
        // neither counted nor claimed.
        if (LastPunches.TryGetValue (player, out lastPunch) && now - lastPunch < PlayerPunchCooldownMS)
        {
            return;
        }
        LastPunches [player] = now;
        // Writes through the box rather than the local copy, because the local copy of the click
        // data would not carry the change back to the caller.
        boxedData.item1.consumedType = Shared.PlayerClickedData.ConsumedType.UsedByMod;

        float damage = PlayerPunchDamage;
        if (data.typeSelected == BlockTypes.Builtin.BuiltinBlocks.IronSword)
        {
            // With the defaults, 35 times 1.7142857 gives about 60 damage for the iron sword.
            damage *= PlayerPunchIronSwordMultiplier;
        }

        // Zombie ids are looked up in the monster tracker and other ids in the NPC tracker; if the
        // lookup fails, no damage is dealt but the cooldown has already been set.
        if (ZombieID.IsZombieID (hit.hitNPCID))
        {
            Server.Monsters.IMonster monster;
            if (Server.Monsters.MonsterTracker.TryGetMonsterByID (hit.hitNPCID, out monster))
            {
                monster.OnHit (damage);
                ServerManager.SendAudio (monster.PositionToAimFor, "punch");
            }
        } else
        {
            NPCBase npc;
            if (NPCTracker.TryGetNPC (hit.hitNPCID, out npc))
            {
                npc.OnHit (damage);
                ServerManager.SendAudio (npc.Position.Vector, "punch");
            }
        }
    }

    /// <summary>
    /// Player file names: "Server" or "0" is the server, "Player" the local host, else a Steam id.
    /// False (and an invalid id) when the name is none of these and not a number.
    /// </summary>
    public static bool TryGetIDFromFileName (string fileName, out NetworkID id)
    {
        if (fileName == "Server" || fileName == "0")
        {
            id = NetworkID.Server;
            return true;
        }
        if (fileName == "Player")
        {
            id = NetworkID.LocalHost;
            return true;
        }
        ulong steamID;
        bool isNumber = ulong.TryParse (fileName, out steamID);
        // TryParse leaves steamID at 0 when parsing fails, so an id is still built and only the
        // return value tells whether it is usable.
        id = new NetworkID (new Steamworks.CSteamID (steamID));
        return isNumber;
    }

    [ModLoader.ModCallback (ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadplayers")]
    static void InitializePlayerData ()
    {
        // Player saves are per world; the folder is created first so that GetFiles does not fail
        // on a fresh world.
        string folder = string.Format ("gamedata/savegames/{0}/players/", ServerManager.WorldName);
        Welremex.Helpers.IOHelper.CreateDirectoryFromFile (folder);
        string[] files = System.IO.Directory.GetFiles (folder, "*.json");

        List<Action> completeAsyncs = new List<Action> ();
        int started = 0;
        int completed = 0;

        for (int i = 0; i < files.Length; i++)
        {
            try
            {
                string file = files [i];
                // Work that touches shared game state is wrapped in this action and run later on
                // the calling thread, so only file reading and JSON parsing happen on pool
                // threads.
                Action<NetworkID, JSONNode> syncComplete = (id, node) =>
                {
                    Player player = LoadPlayer (id, node);
                    JSONNode child;
                    if (node.TryGetChild ("inventory", out child))
                    {
                        Inventory.Load (player, child);
                    }
                    if (node.TryGetChild ("stockpile", out child))
                    {
                        Stockpile.Load (player, child);
                    }
                    ModLoader.TriggerCallbacks (ModLoader.EModCallbackType.OnLoadingPlayer, node, player);
                };

                // Each loop pass declares its own file variable, so every queued work item reads
                // its own path.
                System.Threading.ThreadPool.QueueUserWorkItem (obj =>
                {
                    try
                    {
                        NetworkID networkID = NetworkID.LocalHost;
                        string fileName = System.IO.Path.GetFileNameWithoutExtension (file);
                        // File names map to ids: "Server" or "0" is the server, "Player" is the
                        // local host, and any other name must parse as a 64-bit Steam id.
                        // A file whose name is not a number is skipped without logging.
                        if (!TryGetIDFromFileName (fileName, out networkID))
                        {
                            return;
                        }

                        JSONNode root;
                        if (!JSON.Deserialize (file, out root, true))
                        {
                            Log.Write ("Couldn't parse {0} as json.", file);
                            return;
                        }

                        // Pool threads finish in any order, so the list is locked while adding,
                        // and completion order need not follow file order.
                        lock (completeAsyncs)
                        {
                            completeAsyncs.Add (() => syncComplete (networkID, root));
                        }
                    } finally
                    {
                        // Counting in finally means skipped, unparsable or throwing files still
                        // count as finished, which lets the wait loop below end.
                        System.Threading.Interlocked.Increment (ref completed);
                    }
                });
                // Counted only after queueing succeeds, so a file whose queueing throws is never
                // waited for.
                started++;
            } catch (Exception e)
            {
                Log.WriteException ("Error loading a player file:", e);
            }
        }

        // Blocks the calling thread, polling every 50 ms, until every queued file has been
        // processed.
        while (completed < started)
        {
            Log.Write ("Waiting to load {0} players...", started - completed);
            System.Threading.Thread.Sleep (50);
        }

        // Runs each completion on this thread in turn; one failing player is logged without
        // stopping the rest.
        foreach (Action complete in completeAsyncs)
        {
            try
            {
                complete ();
            } catch (Exception e)
            {
                Log.WriteException ("Error completing player load:", e);
            }
        }
    }

    public class Player
    {
        readonly NetworkID id;
        Vector3 position;
        Vector3Int voxelPosition;
        JSONNode savegameNode;
        string name;
        readonly string idString;
        float health;
        bool shouldSave;
        Welremex.Collections.BoxedDictionary tempValues;

        /// <summary>
        /// A new player gets StartingHealth and is marked for saving; assigning Position goes
        /// through the setter, so the voxel position is computed too.
        /// </summary>
        public Player (NetworkID owner)
        {
            health = variables.StartingHealth;
            id = owner;
            idString = id.ToString ();
            ShouldSave = true;
            Position = Server.TerrainGeneration.TerrainGenerator.UsedGenerator.GetSpawnLocation (this);
        }

        public Player (NetworkID owner, JSONNode node)
        {
            savegameNode = node;

            // A missing health entry falls back to StartingHealth, and a missing name leaves name
            // null, which Name then reports as an empty string.
            if (!node.TryGetAs<float> ("health", out health))
            {
                health = variables.StartingHealth;
            }

            id = owner;
            idString = id.ToString ();
            node.TryGetAs<string> ("name", out name);
            // Position is required in the save and is snapped to whole voxels, so a loaded player
            // starts at the voxel's coordinates rather than the exact saved ones.
            voxelPosition = new Vector3Int (node ["position"].ToVector3 ());
            position = voxelPosition.Vector;
            // Loaded players start unmarked, so SavePlayers skips them until a tracked field
            // changes.
            shouldSave = false;
        }

        public NetworkID ID {
            get {
                return id;
            }
        }

        public string IDString {
            get {
                return idString;
            }
        }

        public bool IsConnected { get; set; }

        public bool IsDisconnecting { get; set; }

        public bool ShouldSendData {
            get {
                // A player is sent data only while connected and not in the middle of
                // disconnecting.
                return IsConnected && !IsDisconnecting;
            }
        }

        public JSONNode SavegameNode {
            get {
                // Players created without a save node get an empty object node on first access,
                // which is then reused.
                return savegameNode == null ? savegameNode = new JSONNode (NodeType.Object) : savegameNode;
            }
        }

        public bool IsValid {
            get {
                return !(id.IsInvalid);
            }
        }

        public bool ShouldSave {
            get {
                return shouldSave;
            }
            set {
                shouldSave = value;
            }
        }

        public Vector3 Position {
            get {
                return position;
            }
            set {
                position = value;
                // Every position update marks the player for saving.
                ShouldSave = true;
                // X and Z are rounded but Y is truncated toward zero. For example, (3.6, 2.9,
                // -1.4) becomes (4, 2, -1).
                voxelPosition = new Vector3Int (
                    Welremex.Math.RoundToInt (position.x),
                    (int)position.y,
                    Welremex.Math.RoundToInt (position.z));
            }
        }

        public Quaternion Rotation {
            get {
                // Only yaw is modelled, so Forward always lies flat in the horizontal plane.
                return Quaternion.Euler (0, YAngle, 0);
            }
        }

        public Vector3 Forward {
            get {
                return Rotation * Vector3.forward;
            }
        }

        public float YAngle { get; set; }

        public string Name {
            get {
                return name == null ? string.Empty : name;
            }
            set {
                name = value;
                ShouldSave = true;
            }
        }

        public float Health {
            get {
                return health;
            }
            set {
                health = value;
                ShouldSave = true;
            }
        }

        public float HealthMax {
            get {
                // The per-player "welremex.healthmax" temp value overrides the maximum; otherwise
                // StartingHealth is used.
                return tempValues.GetOrDefault<float> ("welremex.healthmax", variables.StartingHealth);
            }
        }

        public Vector3Int VoxelPosition {
            get {
                return voxelPosition;
            }
        }

        public Welremex.Collections.BoxedDictionary GetTempValues (bool allocateIfNull = false)
        {
            // The backing dictionary, with a small initial capacity, is created only when the
            // caller asks for it; plain reads may return a wrapper with no dictionary.
            if (allocateIfNull && tempValues.BaseDictionary == null)
            {
                tempValues.BaseDictionary = new System.Collections.Generic.Dictionary<string, object> (3);
            }
            return tempValues;
        }

        public void SetTempValues (Welremex.Collections.BoxedDictionary dict)
        {
            // Replaces the whole set of temp values, which also replaces any overrides that Update
            // and HealthMax read.
            tempValues = dict;
        }

        public void SendHealthPacket ()
        {
            using (var builder = ByteBuilder.Get ())
            {
                builder.Write ((ushort)ClientMessageType.SetPlayerHealth);
                // The packet carries current health and then HealthMax, both as floats, after the
                // message type.
                builder.Write (health);
                builder.Write (HealthMax);
                NetworkWrapper.Send (builder.ToArray (), this, NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        public override string ToString ()
        {
            // Falls back to the readable network id when no name has been set, which is what the
            // log lines show for unnamed players.
            return name == null ? id.ToStringReadable () : name;
        }
    }

    [General.Settings.AutoVariable]
    public class Variables : General.Settings.VariablesHelper
    {
        /// <summary>
        /// The base constructor is given the server settings file and the "Player" section name.
        /// </summary>
        public Variables () : base ("gamedata/settings/server.json", "Player") { }
        /// <summary>
        /// StartingHealth sets the health of new players, the fallback for saves without health,
        /// and the default HealthMax.
        /// </summary>
        public float StartingHealth;
        public float HealthAudioThreshold;
        public long HealthUpdateTimerMS;
        public float HealthRegenerateMax;
        public float HealthRegenerationSpeed;
    }
}
