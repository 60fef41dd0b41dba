/*
 * Runs the server inside a Unity scene as one MonoBehaviour. Start sets up logging, mods,
 * subsystems and quit handlers, and when launched with +server.world it also loads or creates the
 * world and starts the network. Update drives the per-frame server tick. Shutdown is queued: code
 * calls Application.QueueKill, and the next Update sees IsQuitQueued, calls Application.Kill and
 * quits Unity. The other Unity messages (focus, pause, LateUpdate, FixedUpdate, OnGUI) are passed
 * on to mod callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using General.Networking;
using General;
using Welremex;
using NPC;
using Welremex.Helpers;
using Welremex.JSON;
using Welremex.Threading;
using Application = General.Application;
using ModManagerAttribute = ModLoader.ModManagerAttribute;

public class UnityWrapper : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so Instance is null until Start has run.
    /// </summary>
    private static UnityWrapper _Instance;
    /// <summary>
    /// Set only when +parentprocess names a process that can be found; Update then queues a
    /// shutdown once that process has exited.
    /// </summary>
    private static Process ParentProcess;

    public static UnityWrapper Instance { get { return _Instance; } }

    [SerializeField]
    private void OnApplicationQuit()
	{
        // Closing through Unity also goes through Application.Kill, not only a quit queued from
        // Update.
        General.Application.Kill();
    }

    [SerializeField]
    public void DumpHeapMemory()
    {
        UnityHeapDump.Create();
    }
    [SerializeField]
    public void FullGCCollect()
    {
        // GC.Collect with no arguments forces a collection of all generations.
        GC.Collect();
    }

    [SerializeField]
    private void Start()
    {
        // Registers the calling Unity thread as main; Update later runs queued main-thread work on
        // this same thread.
        ThreadManager.SetMainThread();
        // Runs before any relative path such as gamedata/ or logs/ is used, since those resolve
        // against the directory set here.
        FixWorkingDirectory();
        try
        {
            _Instance = this;

            // Caps the Unity loop at 50 frames a second, which sets how often Update, and so every
            // tracker tick, runs.
            UnityEngine.Application.targetFrameRate = 50;
            Log.AddExternalLog(ServerLog.LogAsyncMessage);
            Log.AddExternalExceptionLog(ServerLog.LogAsyncExceptionMessage);

            Log.Write("Current version: {0}", VersionTrackerServer.CurrentVersion);

            // Mods load before the quit handlers and AfterStartup below, so their callbacks are
            // known when those events fire.
            ModLoader.Initialize();
            // Each quit step gets a priority value that decides when it runs relative to the
            // others, and a label naming it.
            Application.OnQuit(AppQuitPriority.Default - 1, Players.DisconnectAll, "Disconnecting all players");
            Application.OnQuit(AppQuitPriority.Default, NetworkWrapper.Close, "Closing network wrapper");
            Application.OnQuit(AppQuitPriority.Default, Players.SavePlayers, "Saving player data");
            Application.OnQuit(AppQuitPriority.LocalPlayer, ServerManager.SaveWorld, "Saving world to storage");
            Application.OnQuit(AppQuitPriority.EarlyModCallbacks, () => { ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitEarly); }, "OnQuitEarly");
            Application.OnQuit(AppQuitPriority.Default, () => { ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuit); }, "OnQuit");
            Application.OnQuit(AppQuitPriority.LateModCallbacks, () => { ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitLate); }, "OnQuitLate");
            // Copies the Unity player log to logs/server/ under a timestamp name; on a platform
            // other than Windows or Linux there is no log path, so this step does nothing.
            Application.OnQuit(AppQuitPriority.Late, () => {
                string currentLog = null;

                if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    // Relative to the working directory set by FixWorkingDirectory.
                    currentLog = "colonyserver_Data/output_log.txt";
                }
                else if (UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer)
                {
                    currentLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"unity3d/Welremex/ColonySurvivalServer/Player.log");
                }
                if (currentLog == null)
                {
                    return;
                }

                try
                {
                    // A fresh file name for each quit, built from the full timestamp.
                    string storeLog = string.Format("logs/server/{0}.txt", Welremex.Time.FullTimeStamp());

                    IOHelper.CreateDirectoryFromFile(storeLog);

                    // File.Copy throws if the source is missing or the target exists; the empty
                    // catch below swallows that, so the failure goes no further.
                    File.Copy(currentLog, storeLog);
                }
                catch (Exception)
                {

                }
            }, "Backup log files");

            // These subsystems start and AfterStartup fires before any world is loaded, so mods
            // see AfterStartup even without a world argument.
            ChunkQueue.Initialize();
            ChatCommands.CommandManager.Initialize();
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.AfterStartup);
            Log.Write("Mod: AfterStartup");
            // Registers the save-format updaters and checks the stored server version.
            VersionTrackerServer.CheckVersion();
            // Can queue a delayed shutdown depending on the working directory.
            SillyCheck();
            Dictionary<string, string> launchSettings = ProcessLaunchArguments();
            // Without +server.world, Start ends here and this method starts no world or network.
            if (launchSettings.ContainsKey("+server.world"))
            {
                try
                {
                    Log.Write("Found +server.world argument, assuming world load/creation");
                    NetworkType networkingType;
                    // The value must name a NetworkType member; Enum.Parse throws on an unknown
                    // name, and the catch below logs it and queues a kill.
                    if (launchSettings.TryGetValue("+server.networktype", out string networkingValue))
                    {
                        networkingType = (NetworkType)Enum.Parse(typeof(NetworkType), networkingValue);
                    }
                    else
                    {
                        // A missing network type is fatal: the kill is queued and Update carries
                        // it out on the next frame.
                        Log.WriteError("Missing +server.networktype");
                        Application.QueueKill();
                        return;
                    }
                    ServerOptions options = new ServerOptions();

                    options.worldName = launchSettings["+server.world"];
                    if(launchSettings.TryGetValue("+parentprocess", out string parentProcessValue))
                    {
                        try {
                            // A non-numeric value or a process that no longer exists is only
                            // logged; ParentProcess stays null and Update skips the parent check.
                            ParentProcess = Process.GetProcessById(int.Parse(parentProcessValue));
                        }
                        catch(Exception e)
                        {
                            Log.WriteException("Failed to get parentprocess: ", e);
                        }
                    }

                    // GetOrFallback is given each variable's current value as the fallback, so a
                    // missing argument such as +server.maxplayers keeps the current count. A value
                    // that doesn't parse throws into the catch below.
                    ServerManager.Variables serverVariables = ServerManager.ServerVariables;

                    serverVariables.MaxPlayerCount = int.Parse(Helper.GetOrFallback(launchSettings, "+server.maxplayers", serverVariables.MaxPlayerCount.ToString()));
                    serverVariables.ServerGamePort = ushort.Parse(Helper.GetOrFallback(launchSettings, "+server.gameport", serverVariables.ServerGamePort.ToString()));
                    serverVariables.ServerIP = Helper.GetOrFallback(launchSettings, "+server.ip", serverVariables.ServerIP);
                    serverVariables.ServerName = Helper.GetOrFallback(launchSettings, "+server.name", serverVariables.ServerName);
                    serverVariables.ServerSteamPort = ushort.Parse(Helper.GetOrFallback(launchSettings, "+server.steamport", serverVariables.ServerSteamPort.ToString()));
                    serverVariables.UseVAC = bool.Parse(Helper.GetOrFallback(launchSettings, "+server.usevac", serverVariables.UseVAC.ToString()));
                    serverVariables.AutoSerialize();

                    // World options are read only when this world has no folder yet; for an
                    // existing world they stay at the struct defaults (false, null and 0). For a
                    // new world with no +server.seed, seedA is 1.
                    if (!Directory.Exists(string.Format("gamedata/savegames/{0}", options.worldName))) {
                        options.monstersOn = bool.Parse(Helper.GetOrFallback(launchSettings, "+server.monsterson", "true"));
                        options.initialSettingsType = Helper.GetOrFallback(launchSettings, "+server.initialsettings", "normal");
                        options.monstersDayTime = bool.Parse(Helper.GetOrFallback(launchSettings, "+server.monstersday", "false"));
                        options.monstersDoubled = bool.Parse(Helper.GetOrFallback(launchSettings, "+server.monstersdouble", "false"));

                        options.seedA = int.Parse(Helper.GetOrFallback(launchSettings, "+server.seed", "1"));
                    }

                    // A false return (the server lock taken, or the world failing to load) is
                    // logged and quits. The network is started only after the world has loaded.
                    if (ServerManager.Initialize(options))
                    {
                        ServerManager.InitializeNetwork(networkingType);
                    }
                    else
                    {
                        Log.WriteError("Failed to load world, likely to to taken server lock");
                        Application.QueueKill();
                    }
                }
                catch(Exception e)
                {
                    // Any parse error above, such as a non-numeric +server.gameport, ends here and
                    // queues a kill.
                    Log.WriteException("Exception processing commands: {0}", e, e);
				    Application.QueueKill();
				}
			}
        }
        catch (Exception e)
        {
            // Exceptions outside the world block are logged and rethrown to Unity; no kill is
            // queued for them.
            Log.WriteError("Uncaught exception in UnityWrapper.start: {0}", e);
            throw;
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnApplicationFocus, focus);
    }
    private void OnApplicationPause(bool pause)
    {
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnApplicationPause, pause);
    }
    private void LateUpdate()
    {
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnLateUpdate);
    }
    private void FixedUpdate()
    {
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnFixedUpdate);
    }
    private void OnGUI()
    {
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnGUI);
    }

    [SerializeField]
    private void Update()
    {
        try
        {
            // Both checks run every frame, and either one queues the kill that the IsQuitQueued
            // test below handles in the same frame.
            if(ParentProcess != null && ParentProcess.HasExited)
            {
                Application.QueueKill();
            }
            // A single-player server shuts itself down whenever no player is connected.
            if(NetworkWrapper.IsSinglePlayer && Players.CountConnected == 0)
            {
                Application.QueueKill();
            }
			// The return skips the rest of the tick, so no system updates once a quit is queued.
			if (Application.IsQuitQueued)
			{
				Application.Kill();
                UnityEngine.Application.Quit();
                return;
			}

            // Fires before the Scripts graph starts, so its time isn't counted there; OnUpdateEnd
            // fires before the graph stops and is counted.
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnUpdateStart);

            DebugStats.StartGraph(DebugStats.GraphType.Scripts);

            // Queued main-thread work runs here and again after the trackers, so work queued
            // during the tick still runs this frame.
            ThreadManager.ExecuteMainThread();

            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnUpdate);
            // Systems tick once per frame in this fixed order.
            SteamManager.Update();
            ChunkUpdating.Update();
            Water.Tick();
            NetworkWrapper.Update();
            Players.Update();
            JobTracker.Update();
            NPCTracker.Update();
            Server.Monsters.MonsterTracker.Update();
            Server.GuidedProjectiles.GuidedProjectileTracker.Update();

            // Sent after every tracker has run, so stockpile changes made earlier in this tick go
            // out this frame.
            Stockpile.SendDirtyStockpiles();

            Colony.CheckBanners();
            ThreadManager.ExecuteMainThread();

            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnUpdateEnd);

            DebugStats.StopGraph(DebugStats.GraphType.Scripts);

            SteamManager.FlushBuffers();

            // Recorded after the whole tick, so the stat reflects the chunk count once this
            // frame's updates are done.
            DebugStats.SetStat(DebugStats.NumberType.ActiveChunks, World.ChunkCount);
        }
        catch (Exception e)
		{
            Log.WriteException("Uncaught exception in UnityWrapper.Update:", e);
            throw;
        }
    }
    /// <summary>
    /// Turns arguments into key-value pairs. Any argument starting with + takes the next one as its
    /// value, and other arguments are skipped one at a time. For example, [exe, +server.world, W,
    /// -batchmode, +server.name, N] gives {+server.world: W, +server.name: N}. A final + key with
    /// no value is dropped by the loop bound, and a repeated key keeps its last value.
    /// </summary>
    public static Dictionary<string, string> ProcessLaunchArguments()
    {
        string[] cmdLineArgs = Environment.GetCommandLineArgs();
        int i = 0;
        Dictionary<string, string> passToServerStart = new Dictionary<string, string>();
        while (i < cmdLineArgs.Length - 1)//always expects a value after a key in cmdlineargs
        {
            if (cmdLineArgs[i].StartsWith("+"))
            {
                passToServerStart[cmdLineArgs[i]] = cmdLineArgs[i + 1];
                i += 2;
            }
            else
            {
                i++;
            }
        }
        return passToServerStart;
    }
    /// <summary>
    /// Queues a kill through the main-thread queue with a delay argument of 600 in one of three
    /// cases: the working directory contains a pattern built from CurrentVersion (ending in v0.5.0
    /// for version 0.5.0), a Profile folder holds a particular subfolder, or the directory contains
    /// a particular name. Only the first matching case runs, and it logs the directory with its
    /// case number 1, 2 or 3.
    /// </summary>
    private static void SillyCheck()
    {
        string currentDir = Environment.CurrentDirectory;
        string trigger = string.Format("Colony.Survival.v{0}.{1}.{2}", VersionTrackerServer.CurrentVersion.Major, VersionTrackerServer.CurrentVersion.Minor, VersionTrackerServer.CurrentVersion.Build);
        if (currentDir.Contains(trigger))
        {
            ThreadManager.InvokeOnMainThread(Application.QueueKill, 600);
            UnityEngine.Debug.LogFormat("Launched at {0} 1", Environment.CurrentDirectory);
        }
        else if (Directory.Exists("Profile") && Directory.Exists("Profile/IGGGames"))
        {
            ThreadManager.InvokeOnMainThread(Application.QueueKill, 600);
            UnityEngine.Debug.LogFormat("Launched at {0} 2", Environment.CurrentDirectory);
        }
        else if (currentDir.Contains("PiviGames"))
        {
            ThreadManager.InvokeOnMainThread(Application.QueueKill, 600);
            UnityEngine.Debug.LogFormat("Launched at {0} 3", Environment.CurrentDirectory);
        }
    }
    /// <summary>
    /// Moves the working directory to the folder holding the path in the first command-line
    /// argument, resolving a relative path against the old directory. Path.Combine keeps an
    /// absolute path as it is. From /home/a with argument bin/server, the new directory is
    /// /home/a/bin. The move is skipped when the path contains Unity.exe.
    /// </summary>
    private static void FixWorkingDirectory()
    {
        string[] cmdLineArgs = Environment.GetCommandLineArgs();

        UnityEngine.Debug.LogFormat("Current directory: {0}, launch arg: {1}", Environment.CurrentDirectory, cmdLineArgs[0]);

        if (cmdLineArgs[0].Contains("Unity.exe"))
        {
            UnityEngine.Debug.Log("Contains unity.exe, skipping fix working directory");
            return;
        }

        string wantedDirectory = Path.Combine(Environment.CurrentDirectory, cmdLineArgs[0]);

        wantedDirectory = Directory.GetParent(wantedDirectory).FullName;

        Environment.CurrentDirectory = wantedDirectory;
        UnityEngine.Debug.LogFormat("New current directory: {0}", wantedDirectory);
    }

    /// <summary>
    /// The Conditional attribute drops calls to this method when UNITY_EDITOR isn't defined. It
    /// only logs why AI data can't be shown at the local player's position: no DataList, no chunk,
    /// or the chunk's AIState.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void DEBUG_DrawAIData()
    {
        if (!World.Initialized)
            return;

        Players.Player localPlayer = Players.GetPlayer(NetworkID.LocalHost);

        if (localPlayer.ShouldSendData)
        {
            Welremex.Vector3Int position = localPlayer.VoxelPosition;

            if (Server.AI.AIManager.Loaded(position))
            {
                Server.AI.DataList dataList = Server.AI.AIManager.GetAssociatedList(position);

                if (dataList == null)
                {
                    Log.Write("Not visualizing path data; DataList == null");
                }
            }
            else
            {
                Chunk chunk = World.GetChunk(position.ToChunk());
                if (chunk == null)
                    Log.Write("Not visualizing path data; chunk == null");
                else
                    Log.Write("Not visualizig path data; chunk aistate insufficient @ {0}", chunk.AIState);
            }
        }
    }
}
