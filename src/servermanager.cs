/*
 * Acts as a static hub for the server. It lazily loads the server config and the chosen world's
 * settings. It builds network messages with ByteBuilder for audio, forces and block changes, and
 * applies block changes from server code or from client requests after mod callbacks approve them.
 * Initialize must run before world work: it takes a lock file, sets WorldName, then loads item
 * types, initial items, stockpile and the FileSaver in stages, with mod callbacks fired between
 * them. The client block-request path reuses static request and drop objects, so each call
 * overwrites the previous call's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using General;
using General.Networking;
using General.Settings;
using Welremex;
using Welremex.Helpers;
using Welremex.JSON;
using UnityEngine;

[ModLoader.ModManager]
public static class ServerManager
{
    /// <summary>
    /// Created on first access. If loading failed, the current values are written back out, so a
    /// missing or unreadable file gets replaced.
    /// </summary>
    public static Variables ServerVariables
    {
        get
        {
            if (_serverVariables == null)
            {
                _serverVariables = new Variables("gamedata/savegames/server.json");

                if (!_serverVariables.LoadedSuccesfully)
                    _serverVariables.AutoSerialize();
            }

            return _serverVariables;
        }
    }

    /// <summary>
    /// Stays null until Initialize sets WorldName. After that it caches one WorldSettings, which is
    /// not rebuilt if WorldName later changes.
    /// </summary>
    public static WorldSettings WorldSettings
    {
        get
        {
            if (WorldName == null)
                return null;

            if (worldSettings == null)
            {
                worldSettings = new WorldSettings(WorldName);
            }

            return worldSettings;
        }
    }

    public static FileSaver fileSaver;
    public static string WorldName;
    private static Variables _serverVariables = null;

    /// <summary>
    /// Message layout is the ushort message type, then the position, then the audio name. It goes
    /// to players within 30 of the block containing the position.
    /// </summary>
    public static void SendAudio(Vector3 position, string type)
    {
        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.PlayAudio);
            b.Write(position);
            b.Write(type);
            Players.SendToNearby(new Vector3Int(position), b.ToArray(), 30,
                NetworkMessageReliability.ReliableWithBuffering);
        }
    }
    /// <summary>
    /// Targets one player with a zero position, and only when that player is flagged to receive
    /// data.
    /// </summary>
    public static void SendAudio(string type, Players.Player player)
    {
        if (player.ShouldSendData)
        {
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)ClientMessageType.PlayAudio);
                b.Write(Vector3.zero);
                b.Write(type);
                NetworkWrapper.Send(b.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }


    public static void SendAudioToAllBut(Vector3 position, string type, Players.Player player)
    {
        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.PlayAudio);
            b.Write(position);
            b.Write(type);
            Players.SendToNearbyBut(new Vector3Int(position), b.ToArray(), player, 30,
                NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    public static void SendForce(NetworkID id, Vector3 force)
    {
        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.ReceiveForce);
            b.Write(force);
            NetworkWrapper.Send(b.ToArray(), id);
        }
    }

    /// <summary>
    /// Block changes use a radius of 300, much wider than the audio radius of 30.
    /// </summary>
    public static void SendBlockChange(Vector3Int position, ushort type)
    {
        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.BlockChange);
            b.Write(position);
            b.Write(type);
            Players.SendToNearby(position, b.ToArray(), 300, NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    public static void SendBlockChange(Vector3Int position, ushort type, Players.Player exception)
    {
        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.BlockChange);
            b.Write(position);
            b.Write(type);
            Players.SendToNearbyBut(position, b.ToArray(), exception, 300, NetworkMessageReliability.ReliableWithBuffering);
        }
    }

    /// <summary>
    /// The disconnect event fires only when Players.Disconnect returns true.
    /// </summary>
    public static void Disconnect(Players.Player player)
    {
        if (Players.Disconnect(player))
        {
            NetworkWrapper.InvokePlayerDisconnect(player.ID);
        }
    }

    /// <summary>
    /// Returns false if the position can't be read or written. Returns true with no event or
    /// message when the type is already typeNew. A typeNew of 0 counts as removal, so the audio
    /// comes from the removed type.
    /// </summary>
    public static bool TryChangeBlock(Vector3Int position, ushort typeNew, SetBlockFlags flags = SetBlockFlags.Default)
    {
        ushort typeCurrent;
        if (!World.TryGetTypeAt(position, out typeCurrent))
        {
            return false;
        }

        if (typeCurrent == typeNew)
        {
            return true;
        }

        if (!World.TrySetTypeAt(position, typeNew))
        {
            return false;
        }
        ItemTypesServer.OnChange(position, typeCurrent, typeNew, null);

        // Default has the same value as SendToPlayers, so this tests the send bit. For example,
        // DefaultAudio (3) passes both this check and the audio check.
        if ((flags & SetBlockFlags.Default) != SetBlockFlags.None)
        {
            ServerManager.SendBlockChange(position, typeNew);
        }

        if ((flags & SetBlockFlags.SendAudioToPlayers) != SetBlockFlags.None)
        {
            string audio;
            if (typeNew == 0)
            {
                audio = ItemTypes.GetType(typeCurrent).OnRemoveAudio;
            }
            else
            {
                audio = ItemTypes.GetType(typeNew).OnPlaceAudio;
            }
            if (audio != null)
            {
                SendAudio(position.Vector, audio);
            }
        }
        return true;
    }
    /// <summary>
    /// The change goes ahead only when the mod callback chain returns true. Others hear the audio
    /// but not the requester, while the block change goes to everyone nearby, requester included.
    /// </summary>
    public static void TryChangeBlockUserRequest(ByteReader reader, Players.Player causedBy)
    {
        var data = RequestDataPool.Get();

        data.position = reader.ReadVector3Int();
        data.requestedBy = causedBy;
        data.typeNew = reader.ReadU16();
        // An unreadable position ends the request silently, with no reply to the client.
        if (!World.TryGetTypeAt(data.position, out data.typeTillNow))
            return;
        if (ModLoader.TriggerCallbacksWhileTrue<ModLoader.OnTryChangeBlockUserRequestData>(ModLoader.EModCallbackType.OnTryChangeBlockUserRequest, data))
        {
            //check again, since a mod may have changed it in the callback
            if(data.typeNew == data.typeTillNow)
                return;
            if (!World.TrySetTypeAt(data.position, data.typeNew))
                return;
            ItemTypesServer.OnChange(data.position, data.typeTillNow, data.typeNew, data.requestedBy);

            string audio = null;
            if (data.typeNew == 0)
                audio = ItemTypes.GetType(data.typeTillNow).OnRemoveAudio;
            else
                audio = ItemTypes.GetType(data.typeNew).OnPlaceAudio;
            if (audio != null)
                ServerManager.SendAudioToAllBut(data.position.Vector, audio, data.requestedBy);
            ServerManager.SendBlockChange(data.position, data.typeNew);
        }
    }
    private static ThreadedObjectPool<ModLoader.OnTryChangeBlockUserRequestData> RequestDataPool = new ThreadedObjectPool<ModLoader.OnTryChangeBlockUserRequestData>(() =>
    {
        return new ModLoader.OnTryChangeBlockUserRequestData();
    },
    5); 
    /// <summary>
    /// Static objects reused by every TryChangeBlockUser call and shared with
    /// TryChangeBlockUserInternal. The drop list is cleared at the start of each call.
    /// </summary>
    private static ModLoader.OnTryChangeBlockUserData tryChangeBlockUserData = new ModLoader.OnTryChangeBlockUserData();
    private static List<InventoryItem> onDropResultsData = new List<InventoryItem>();
    public static bool TryChangeBlockUser(ByteReader reader, Players.Player causedBy)
    {
        onDropResultsData.Clear();

        
        // The read order (bool, Vector3Int, byte side, two ushorts) must match the order in which
        // the client wrote the request.
        tryChangeBlockUserData.isPrimaryAction = reader.ReadBool();
        tryChangeBlockUserData.requestedBy = causedBy;
        tryChangeBlockUserData.voxelHit = reader.ReadVector3Int();
        tryChangeBlockUserData.voxelHitSide = (VoxelSide)reader.ReadU8();
        tryChangeBlockUserData.typeSelected = reader.ReadU16();
        tryChangeBlockUserData.typeToBuild = reader.ReadU16();

        // Captured before the callbacks run, so the check below can tell whether a mod changed the
        // resulting type.
        var typeNew = tryChangeBlockUserData.TypeNew;

        if(!World.TryGetTypeAt(tryChangeBlockUserData.VoxelToChange, out tryChangeBlockUserData.typeTillNow))
            return false;
        var changeAccepted = TryChangeBlockUserInternal();

        using (ByteBuilder b = ByteBuilder.Get())
        {
            b.Write((ushort)ClientMessageType.BlockChangeRequestResult);
            b.Write(changeAccepted);
            // The conditional's type is int, so an int is written in both cases: -1 when accepted,
            // otherwise the unchanged block type.
            b.Write(changeAccepted ? -1 : tryChangeBlockUserData.typeTillNow);
            // The count goes first so the reader knows how many serialized drop items follow.
            b.Write(onDropResultsData.Count);
            for (int i = 0; i < onDropResultsData.Count; i++)
            {
                onDropResultsData[i].ToBytes(b);
            }
            NetworkWrapper.Send(b.ToArray(), causedBy, NetworkMessageReliability.ReliableWithBuffering);
        }

        if (changeAccepted)
        {
            //a mod changed the resulting type, so correct the requesting client
            if (typeNew != tryChangeBlockUserData.TypeNew)
            {
                using (ByteBuilder b = ByteBuilder.Get())
                {
                    b.Write((ushort)ClientMessageType.BlockChange);
                    b.Write(tryChangeBlockUserData.VoxelToChange);
                    b.Write(tryChangeBlockUserData.TypeNew);
                    NetworkWrapper.Send(b.ToArray(), causedBy, NetworkMessageReliability.ReliableWithBuffering);
                }
            }
        }

        return changeAccepted;
    }

    /// <summary>
    /// Does nothing when no world is selected, including after a failed item-type load clears
    /// WorldName.
    /// </summary>
    [ModLoader.ModCallback(ModLoader.EModCallbackType.OnQuitLate, "welremex.server.saveworldsettings")]
    static void SaveWorldSettings()
    {
        if(ServerManager.WorldSettings != null)
            ServerManager.WorldSettings.AutoSerialize();
    }

    /// <summary>
    /// Returns true without writing anything when callbacks leave TypeNew equal to the current
    /// type. A primary action counts as removal: each drop is added when the random roll is at most
    /// its chance, so a chance of 1 always drops. The block change skips the requester, who gets
    /// the result message from TryChangeBlockUser instead.
    /// </summary>
    static bool TryChangeBlockUserInternal()
    {
        if (!ModLoader.TriggerCallbacksWhileTrue<ModLoader.OnTryChangeBlockUserData>(ModLoader.EModCallbackType.OnTryChangeBlockUser, tryChangeBlockUserData))
        {
            //a mod refused the change, so restore the old block on the requesting client
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)ClientMessageType.BlockChange);
                b.Write(tryChangeBlockUserData.VoxelToChange);
                b.Write(tryChangeBlockUserData.typeTillNow);
                NetworkWrapper.Send(b.ToArray(), tryChangeBlockUserData.requestedBy, NetworkMessageReliability.ReliableWithBuffering);
            }
            return false;
        }

        if (tryChangeBlockUserData.TypeNew == tryChangeBlockUserData.typeTillNow)
            return true;
        if (!World.TrySetTypeAt(tryChangeBlockUserData.VoxelToChange, tryChangeBlockUserData.TypeNew))
            return false;
        ItemTypesServer.OnChange(tryChangeBlockUserData.VoxelToChange, tryChangeBlockUserData.typeTillNow, tryChangeBlockUserData.TypeNew, tryChangeBlockUserData.requestedBy);

        string audio;
        if (tryChangeBlockUserData.isPrimaryAction)
        {
            ItemTypes.ItemType removedType = ItemTypes.GetType(tryChangeBlockUserData.typeTillNow);
            audio = removedType.OnRemoveAudio;
            List<ItemTypes.ItemTypeDrops> drops = removedType.OnRemoveItems;
            for (int i = 0; i < drops.Count; i++)
            {
                if (Welremex.Random.NextDouble() <= drops[i].chance)
                    onDropResultsData.Add(drops[i].item);
            }
        }
        else
        {
            audio = ItemTypes.GetType(tryChangeBlockUserData.TypeNew).OnPlaceAudio;
        }
        if (audio != null)
            ServerManager.SendAudioToAllBut(tryChangeBlockUserData.VoxelToChange.Vector, audio, tryChangeBlockUserData.requestedBy);
        ServerManager.SendBlockChange(tryChangeBlockUserData.VoxelToChange, tryChangeBlockUserData.TypeNew, tryChangeBlockUserData.requestedBy);
        return true;
    }

    /// <summary>
    /// A non-null serverLock means an earlier call succeeded. Opening the lock file with
    /// FileShare.None makes any other open of it fail with IOException, which returns false before
    /// WorldName is set. isNewWorld is decided before anything writes the world directory. Failures
    /// while loading settings, items or the stockpile are only logged, but failures reading item
    /// types or creating the FileSaver abort the start. World.Initialized is set only once
    /// everything has loaded.
    /// </summary>
    public static bool Initialize(ServerOptions options)
    {
        if (serverLock != null)
        {
            Log.WriteError("Already Initialized? Not initializing again. Serverlock was not null.");
            return false;
        }

        try
        {
            IOHelper.CreateDirectoryFromFile("gamedata/savegames/serverlock");
            serverLock = File.Open("gamedata/savegames/serverlock", FileMode.Create, FileAccess.Write, FileShare.None);
        }
        catch (IOException)
        {
            return false;
        }

        WorldName = options.worldName;

        bool isNewWorld = !Directory.Exists(string.Format("gamedata/savegames/{0}", options.worldName));

        try
        {
            if (isNewWorld)
            {
                // This property access creates worldSettings, so the lines below that use the
                // field directly see the same object.
                WorldSettings.ZombiesEnabled = options.monstersOn;
                WorldSettings.SeedA = options.seedA;
                WorldSettings.Time = TimeCycle.variables.StartDate;
                worldSettings.MonstersDayTime = options.monstersDayTime;
                worldSettings.MonstersDoubled = options.monstersDoubled;
            }
        }
        catch (Exception ex)
        {
            Log.WriteException(ex);
        }

        // Keeps the lock held until quit, then closes it in the quit handler.
        General.Application.OnQuit(50, delegate()
        {
            if (serverLock != null)
            {
                serverLock.Close();
            }
        }, "Exiting server lock");

        Log.Write("[Initializing] Making/Loading world named [{0}]", options.worldName);


		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterSelectedWorld);
		Log.Write("Mod: AfterSelectedWorld");

		try
        {
            ItemTypesServer.ReadTypesServer(WorldName,isNewWorld);
        }
        catch(Exception ex){
            Log.WriteException(ex);
            // Nothing of the world is loaded, so the quit that follows must save nothing over it.
            WorldName = null;
            return false;
        }

		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterItemTypesDefined);
		Log.Write("Mod: AfterItemTypesDefined");

		try {
			WorldSettings.LoadInitialItems (isNewWorld, options.initialSettingsType);
			Inventory.LoadInitial (isNewWorld, options.initialSettingsType);
		} catch (Exception ex) {
			Log.WriteException (ex);
		}

		try{
			Stockpile.LoadInitial(isNewWorld, options.initialSettingsType);
		}
		catch(Exception ex){
			Log.WriteException(ex);
		}

        try
        {
            if (isNewWorld)
            {
                WorldSettings.AutoSerialize();
            }
        }
        catch (Exception ex)
        {
            Log.WriteException(ex);
        }

        try
        {
            fileSaver = new FileSaver(ref options);
        }
        catch (Exception ex)
        {
            Log.WriteException("Failed loading world;", ex);
            return false;
        }

		World.Initialized = true;

		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterWorldLoad);
        Log.Write("Mod: AfterWorldLoad");

        Log.Write("Initialized ServerManager");

        return true;
    }

    /// <summary>
    /// Invalid only logs an error. The Steam types defer SetType until SteamManager completes, and
    /// the handler is attached before Initialize runs so the completion is caught.
    /// </summary>
    public static void InitializeNetwork(NetworkType type)
    {
        Log.Write("Initializing networking of type: {0}", type);
        switch (type)
        {
            case NetworkType.Invalid:
                Log.WriteError("NetworkType selected is invalid.");
                break;
            case NetworkType.Singleplayer:
            case NetworkType.LAN:
                NetworkWrapper.SetType(type);
                break;
            case NetworkType.SteamLAN:
            case NetworkType.SteamOnline:
                SteamManager.OnComplete += delegate ()
                {
                    NetworkWrapper.SetType(type);
                };
                SteamManager.Initialize(type);
                break;
        }
    }

    /// <summary>
    /// Does nothing before a FileSaver exists. Saving all regions is queued after World.SaveAll,
    /// and WaitTillDone blocks the caller until the saver finishes.
    /// </summary>
    public static void SaveWorld()
    {
        if (fileSaver != null)
        {
            Log.Write("Saving world...");
            World.SaveAll();
            fileSaver.QueueJob(FileSaver.JobType.SaveAllRegions, Vector3Int.zero);

            fileSaver.WaitTillDone();
            Log.Write("Saved world");
        }
    }

    [Flags]
    public enum SetBlockFlags
    {
        None = 0,
        /// <summary>
        /// Refers to members declared below it, which C# allows: Default is 1 and DefaultAudio is
        /// 3.
        /// </summary>
        Default = SendToPlayers,
        DefaultAudio = Default | SendAudioToPlayers,
        SendToPlayers = 1 << 0,
        SendAudioToPlayers = 1 << 1
    }

    [AutoVariable]
    public class Variables : VariablesHelper
    {
        /// <summary>
        /// With no default attribute, ReloadSettings fills this from the machine name and saves,
        /// for example "Server from HOST1".
        /// </summary>
        public string ServerName; //default null is intended to be a setting that SHOULD get autopopulated when loading unloadsuccessfull.
        [AutoVariable("0.0.0.0")]
        public string ServerIP;
        [AutoVariable("27016")]
        public ushort ServerGamePort;
        [AutoVariable("27017")]
        public ushort ServerSteamPort;
        [AutoVariable("false")]
        public bool UseVAC;

        [NonAutoVariable]
        public bool LoadedSuccesfully;

        [AutoVariable("50")]
        public float LaborerCost;

        [AutoVariable("0.208333")]
        public float NPCFoodUsePerHour;
        [AutoVariable("6.0")]
        public float NPCfoodUseMultiplierSiegeMode;
        [AutoVariable("50")]
        public int SiegeModeThreshold;
        [AutoVariable("10")]
        public int MaxPlayerCount;

        /// <summary>
        /// The file must be set before ReloadSettings, which reads it.
        /// </summary>
        public Variables(string path)
        {
            this.file = path;
            ReloadSettings();
            VariablesTracker.Add(this);
        }

        public override void ReloadSettings()
        {
            LoadedSuccesfully = JSON.Deserialize(file, out rootSettingsNode, false);
            
            // The file is written back when LoadAutoVariables returns true or when no ServerName
            // was loaded.
            if (LoadAutoVariables(this, false) || ServerName == null)
            {
                ServerName = ServerName ?? string.Format("Server from {0}", Environment.MachineName);
                AutoSerialize();
            }
        }
    }

    //-------------------------[PRIVATE STATIC CRAP]---------------------------------------------
    private static WorldSettings worldSettings;
    /// <summary>
    /// Holds the open lock file for the life of the process. Being non-null also marks that
    /// Initialize has taken the lock.
    /// </summary>
    private static System.IO.Stream serverLock;
}
