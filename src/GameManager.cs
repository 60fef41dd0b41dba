/*
 * Drives the client's lifetime from one Unity component. Start fixes the working directory, loads
 * client settings, registers ordered quit handlers, initializes mods and chat, then loads the main
 * menu. Update, FixedUpdate and LateUpdate call the per-frame subsystems in a fixed order, and
 * ThreadManager main-thread work is run twice in each Update. LateUpdate also takes a screenshot
 * whenever the static TakeScreenShot flag is set. Static helpers launch a local server process
 * guarded by a lock file, parse a queued server address, and release world and subsystem state
 * when the main menu loads again.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Text;
using ColonySurvival.Client;
using ColonySurvival.Client.UI.Ingame;
using ColonySurvival.Client.Physics;
using General;
using General.Networking;
using General.Settings;
using Welremex;
using Welremex.Helpers;
using Welremex.Threading;
using Welremex.Tools;
using Welremex.UI;
using Welremex.UI.Localization;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ColonySurvival.Client.Scenes;
using Client.NPCs;
using Client.Science;

[ModLoader.ModManager]
public class GameManager : MonoBehaviour
{
    [SerializeField]
    private void Start()
    {
        // Copies the player log to logs/client/<timestamp>.txt at quit. On platforms other than
        // the Windows and Linux players no path is chosen and nothing is copied.
        General.Application.OnQuit(400, delegate ()
        {
            string path = null;
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)
            {
                // Relative path, so it resolves against the working directory that
                // FixWorkingDirectory sets.
                path = "colonyclient_Data/output_log.txt";
            }
            else if (UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer)
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d/Welremex/Colony Survival/Player.log");
            }
            if (path == null)
            {
                return;
            }
            // Any failure is swallowed so that quitting is never interrupted. This includes a
            // missing log or a backup file that already exists, since File.Copy does not
            // overwrite.
            try
            {
                string backupPath = string.Format("logs/client/{0}.txt", Welremex.Time.FullTimeStamp());
                IOHelper.CreateDirectoryFromFile(backupPath);
                File.Copy(path, backupPath);
            }
            catch (Exception)
            {
            }
        }, "Backup log files");
        // Must run before anything reads a relative path, starting with the settings file on the
        // next line.
        FixWorkingDirectory();
        // LateUpdate reads its screenshot options from this helper by key, so Start must have run
        // before any screenshot is taken.
        variables = new VariablesHelper("gamedata/settings/client.json", "Screenshots");
        SillyCheck();
        SetVersionToAPI();
        VersionTrackerClient.CheckVersion();
        // Set before mods initialize, because callbacks such as OnMainMenuLoaded below dereference
        // GameManager.Instance.
        GameManager.Instance = this;
        // OnQuitEarly
        General.Application.OnQuit(-200, delegate ()
        {
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitEarly);
        }, "OnQuitEarly");
        // OnQuit
        General.Application.OnQuit(0, delegate ()
        {
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuit);
        }, "OnQuit");
        // OnQuitLate
        General.Application.OnQuit(100, delegate ()
        {
            ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnQuitLate);
        }, "OnQuitLate");
        // Mods are initialized after the quit callbacks are registered and before the main menu
        // loads, so OnMainMenuLoaded callbacks can fire.
        ModLoader.Initialize();
        Chat.Chat.Initialize();
        SceneManagerWrapper.LoadMainMenu();
    }

    /// <summary>
    /// Moves the working directory to the folder that holds the launched executable, taken from the
    /// first command-line argument. For example, launching from /home as game/client gives
    /// /home/game/client, whose parent /home/game becomes current. If the argument is already
    /// absolute, Path.Combine returns it unchanged.
    /// </summary>
    private static void FixWorkingDirectory()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        UnityEngine.Debug.LogFormat("Current directory: {0}, launch arg: {1}", new object[]
        {
            Environment.CurrentDirectory,
            commandLineArgs[0]
        });
        // When launched inside the Unity editor, the executable path is the editor's, so the
        // directory is left alone.
        if (commandLineArgs[0].Contains("Unity.exe"))
        {
            UnityEngine.Debug.Log("Contains unity.exe, skipping fix working directory");
            return;
        }
        string path = Path.Combine(Environment.CurrentDirectory, commandLineArgs[0]);
        UnityEngine.Debug.LogFormat("Combined launch dir: {0}", new object[]
        {
            path
        });
        path = Directory.GetParent(path).FullName;
        UnityEngine.Debug.LogFormat("New current directory: {0}", new object[]
        {
            path
        });
        Environment.CurrentDirectory = path;
    }

    /// <summary>
    /// Looks in the working directory for files matching three name patterns. It logs every match
    /// and queues an application kill if any pattern matches. It never returns early, so all three
    /// patterns are always checked.
    /// </summary>
    private static void SillyCheck()
    {
        string[] files = Directory.GetFiles(Environment.CurrentDirectory, "*IGG-GAMES*");
        if (files.Length != 0)
        {
            for (int i = 0; i < files.Length; i++)
            {
                UnityEngine.Debug.Log(files[i]);
            }
            General.Application.QueueKill();
        }
        files = Directory.GetFiles(Environment.CurrentDirectory, "*SmartSteamEmu*");
        if (files.Length != 0)
        {
            for (int j = 0; j < files.Length; j++)
            {
                UnityEngine.Debug.Log(files[j]);
            }
            General.Application.QueueKill();
        }
        files = Directory.GetFiles(Environment.CurrentDirectory, "*GAMESTORRENT*");
        if (files.Length != 0)
        {
            for (int k = 0; k < files.Length; k++)
            {
                UnityEngine.Debug.Log(files[k]);
            }
            General.Application.QueueKill();
        }
    }

    /// <summary>
    /// Mirrors Unity's focus events into a static flag other code can poll.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        GameManager.IsFocused = focus;
    }

    [SerializeField]
    private void OnApplicationQuit()
    {
        // Runs the General.Application shutdown when Unity quits.
        General.Application.Kill();
    }

    private VariablesHelper variables;

    public static float ScreenshotMultiplier = 2f;

    public static int StockCrateSize = 50;

    public static int StockInitSize = 100;

    public static bool IsFocused = true;

    public static GameManager Instance;

    public List<Material> LastMadeMaterial;

    public Texture2D Crosshair;

    public GameObject Arrow;

    public Mesh RotationMesh;

    public Material VoxelSelectionMaterial;

    public Material BannerRenderingMaterial;

    public Mesh VoxelSelectionMesh;

    public ScienceManager ScienceManager;

    public Material UIDefault;

    public Material UIGrayScale;

    [SerializeField]
    private Text VersionText;

    [SerializeField]
    public Mesh UnitySphere;

    [SerializeField]
    public Mesh UnityCube;

    public static IPEndPoint QueuedServerIP;

    public static ulong QueuedServerID;

    /// <summary>
    /// A request flag for one screenshot. LateUpdate clears it before capturing, so each request
    /// produces at most one file.
    /// </summary>
    public static bool TakeScreenShot;

    [SerializeField]
    private void Update()
    {
        // Once a quit is queued, for example by SillyCheck, the frame skips all other work and
        // shuts down.
        if (General.Application.IsQuitQueued)
        {
            General.Application.Kill();
            UnityEngine.Application.Quit();
            return;
        }
        DebugStats.StartGraph(DebugStats.GraphType.Scripts);
        CursorWrapper.CheckState();
        DebugStats.StartGraph(DebugStats.GraphType.UnityThread);
        // The second run after the input, network and audio updates lets work queued during them
        // execute in the same frame.
        Welremex.Threading.ThreadManager.ExecuteMainThread();
        DebugStats.StopGraph(DebugStats.GraphType.UnityThread);
        ColonySurvival.Client.RagdollTracker.Update();
        SteamManager.Update();
        InputManager.Update();
        ClientWrapper.Update();
        AudioManager.Update();
        // Hover tracking only runs in game with a loaded player body.
        if (PlayerBody.IsLoaded && ColonySurvival.Client.Scenes.SceneManagerWrapper.GetStateGeneral() == ColonySurvival.Client.Scenes.SceneManagerWrapper.SceneStateGeneral.Ingame)
        {
            Welremex.Tools.Hovering.Update();
        }
        DebugStats.StartGraph(DebugStats.GraphType.UnityThread);
        Welremex.Threading.ThreadManager.ExecuteMainThread();
        DebugStats.StopGraph(DebugStats.GraphType.UnityThread);
        NetworkBody.AllExtraPolate();
        NPCIndicator.UpdateInstances();
        NPC.NPCManager.UpdateVisualPositions();
        // Runs last in the frame, so whatever this frame's updates queued on the Steam connection
        // is flushed.
        if (ClientWrapper.GetManager() is NetworkSteam)
        {
            (ClientWrapper.GetManager() as NetworkSteam).FlushBuffers();
        }
        DebugStats.StopGraph(DebugStats.GraphType.Scripts);
    }

    [SerializeField]
    private void FixedUpdate()
    {
        DebugStats.StartGraph(DebugStats.GraphType.Scripts);
        // World updates follow the player's Unity-space position, the one FloatingOrigin offsets
        // from world space.
        if (PlayerBody.Exists && Data.World != null)
        {
            Data.World.UpdatePosition(PlayerBody.PositionFake);
        }
        ColliderGeneration.Update();
        // Any ambient reflection setting above Off refreshes nearby meshes each physics step.
        if (Data.World != null && Welremex.UI.SettingsMenu.SettingsVideo.AmbientReflections > Welremex.UI.SettingsMenu.SettingsVideo.AmbientReflectionType.Off)
        {
            Data.World.UpdateCloseMeshes();
        }
        DebugStats.StopGraph(DebugStats.GraphType.Scripts);
    }

    [SerializeField]
    private void LateUpdate()
    {
        DebugStats.StartGraph(DebugStats.GraphType.Scripts);
        WorldRenderer.Render();
        ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnLateUpdate);
        if (TakeScreenShot)
        {
            TakeScreenShot = false;
            IOHelper.CreateDirectoryFromFile("gamedata/screenshots/");
            // The with-interface path captures the whole screen, scaled by the configured
            // multiplier, and always uses a .png name.
            if (variables.GetAs<bool>("CaptureInterface"))
            {
                string path = string.Format("gamedata/screenshots/screen_{0}.png", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
                UnityEngine.Application.CaptureScreenshot(path, variables.GetAs<int>("CaptureInterfaceSizeMultiplier"));
                Log.Write("Captured screenshot with interface: {0}", path);
            }
            else
            {
                // The file extension comes straight from the configured type. An unsupported type
                // still builds a path, but nothing is written.
                string path = string.Format("gamedata/screenshots/screen_{0}.{1}", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"), variables.GetAs<string>("NoInterfaceFileType"));
                int width = variables.GetAs<int>("NoInterfaceResolutionX");
                int height = variables.GetAs<int>("NoInterfaceResolutionY");
                // The main camera alone renders into a temporary texture at the configured
                // resolution, so the UI is left out of the image.
                RenderTexture temporary = RenderTexture.GetTemporary(width, height);
                UnityEngine.Camera.main.targetTexture = temporary;
                UnityEngine.Camera.main.Render();
                RenderTexture.active = temporary;
                // RGB24 keeps no alpha channel in the saved image.
                Texture2D texture2D = new Texture2D(width, height, TextureFormat.RGB24, false);
                // ReadPixels copies from RenderTexture.active, which is why the temporary texture
                // was made active just before.
                texture2D.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
                // Restored before release so neither the camera nor later reads target a freed
                // texture.
                UnityEngine.Camera.main.targetTexture = null;
                RenderTexture.active = null;
                RenderTexture.ReleaseTemporary(temporary);
                byte[] bytes = null;
                if (variables.GetAs<string>("NoInterfaceFileType") == "png")
                {
                    bytes = texture2D.EncodeToPNG();
                }
                else if (variables.GetAs<string>("NoInterfaceFileType") == "jpg")
                {
                    bytes = texture2D.EncodeToJPG(variables.GetAs<int>("NoInterfaceJPGQuality"));
                }
                else
                {
                    Log.WriteWarning("Unknown screenshot type: {0}, available are [png, jpg]", variables.GetAs<string>("NoInterfaceFileType"));
                }
                // Destroyed on every path, including the unknown-type one, once the bytes are
                // encoded.
                UnityEngine.Object.Destroy(texture2D);
                if (bytes != null)
                {
                    File.WriteAllBytes(path, bytes);
                    Log.Write("Captured screenshot without interface: {0}", path);
                }
            }
        }
        DebugStats.StopGraph(DebugStats.GraphType.Scripts);
    }

    /// <summary>
    /// Fills the version label with the client version, the Steam build id or a "Steam not loaded"
    /// note, the graphics API, and the platform. It then adds four capability flags for 2D array
    /// textures, 3D textures, compute shaders and instancing.
    /// </summary>
    public void SetVersionToAPI()
    {
        VersionText.text = string.Format("{0}\n{1}\n{2}\n{3}\nSupports essentials:\n{4},{5},{6},{7}",
            new object[] {
                VersionTrackerClient.CurrentVersion,
                SteamManager.IsSteam ? SteamAppList.GetAppBuildId(new AppId_t(366090U)).ToString() : "Steam not loaded",
                UnityEngine.SystemInfo.graphicsDeviceVersion, 
                UnityEngine.Application.platform,
                UnityEngine.SystemInfo.supports2DArrayTextures,
                UnityEngine.SystemInfo.supports3DTextures,
                UnityEngine.SystemInfo.supportsComputeShaders,
                UnityEngine.SystemInfo.supportsInstancing
            }
        );
    }

    public void ClearVersion()
    {
        VersionText.text = string.Empty;
    }

    public static void ReloadToMainMenu()
    {
        ColonySurvival.Client.Scenes.SceneManagerWrapper.ClearAll();
        ColonySurvival.Client.Scenes.SceneManagerWrapper.LoadMainMenu();
    }

    /// <summary>
    /// Stores the chosen connection for the connection screen, clears the loaded scenes, then shows
    /// that screen.
    /// </summary>
    public static void StartNetworking(Scenes.ConnectionScreen.EConnectionType type, gameserveritem_t server = null)
    {
        Scenes.ConnectionScreen.ConnectionScreenManager.SetConnection(type, server);
        SceneManagerWrapper.ClearScenes();
        SceneManagerWrapper.LoadConnectingScreen();
    }

    public static void SetCursorLock(bool state)
    {
        CursorWrapper.SetLock(state);
    }

    /// <summary>
    /// Starts a local server process for singleplayer. It returns false without launching if the
    /// save lock file cannot be opened exclusively. It throws on platforms other than Linux and
    /// Windows.
    /// </summary>
    public static bool StartServer()
    {
        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        if (UnityEngine.Application.platform == RuntimePlatform.LinuxPlayer || UnityEngine.Application.platform == RuntimePlatform.LinuxEditor)
        {
            processStartInfo.FileName = "colonyserver.x86_64";
        }
        else if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
        {
            processStartInfo.FileName = "colonyserver.exe";
        }
        else
        {
            throw new InvalidOperationException("Unsupported platform");
        }
        try
        {
            IOHelper.CreateDirectoryFromFile("gamedata/savegames/serverlock");
            // The lock is opened with FileShare.None and closed at once, so this only checks that
            // no other process holds it open right now.
            File.Open("gamedata/savegames/serverlock", FileMode.OpenOrCreate, FileAccess.Read, FileShare.None).Close();
        }
        catch (IOException)
        {
            return false;
        }
        int id;
        using (Process currentProcess = Process.GetCurrentProcess())
        {
            id = currentProcess.Id;
        }
        StringBuilder stringBuilder = new StringBuilder(256);
        stringBuilder.Append("-batchmode -nographics ");
        stringBuilder.AppendFormat("+server.world \"{0}\" ", EscapeArgument(WorldGenerationSettings.GetWorldName()));
        // Passes this client's process id to the server as its parent.
        stringBuilder.AppendFormat("+parentprocess {0} ", id);
        stringBuilder.AppendFormat("+server.networktype {0} ", NetworkType.Singleplayer);
        // Generation options are only sent when creating a new world. An existing world is opened
        // with just its name, parent and network type.
        if (WorldGenerationSettings.IsNewWorld)
        {
            stringBuilder.AppendFormat("+server.monsterson {0} ", WorldGenerationSettings.MonstersEnabled);
            stringBuilder.AppendFormat("+server.initialsettings \"{0}\" ", WorldGenerationSettings.InitialSettings);
            stringBuilder.AppendFormat("+server.monstersday {0} ", WorldGenerationSettings.MonstersDayTime);
            stringBuilder.AppendFormat("+server.monstersdouble {0} ", WorldGenerationSettings.MonstersDoubled);
            stringBuilder.AppendFormat("+server.seed {0} ", WorldGenerationSettings.GetSeed());
        }
        // Made absolute against the working directory, which FixWorkingDirectory set at startup.
        processStartInfo.FileName = Path.Combine(Environment.CurrentDirectory, processStartInfo.FileName);
        processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
        processStartInfo.Arguments = stringBuilder.ToString();
        try
        {
            Process.Start(processStartInfo);
        }
        catch (Exception e)
        {
            Log.WriteException(e);
            // Any start failure is logged, then rethrown as FileNotFoundException naming the file
            // and directory tried.
            throw new FileNotFoundException(string.Format("fileName: {0}, workingDir: {1}", processStartInfo.FileName, processStartInfo.WorkingDirectory));
        }
        return true;
    }

    /// <summary>
    /// Escapes a value that the caller wraps in double quotes, following Windows command-line
    /// parsing rules. Backslashes are buffered until the next character is known. Before a quote
    /// they are doubled and one more is added, and at the end they are doubled so the closing quote
    /// stays a quote. For example, a\"b becomes a\\\"b and dir\ becomes dir\\. A null value is
    /// returned as null.
    /// </summary>
    private static string EscapeArgument(string value)
    {
        if (value == null)
        {
            return value;
        }
        StringBuilder escaped = new StringBuilder(value.Length + 8);
        int backslashes = 0;
        foreach (char c in value)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            if (c == '"')
            {
                escaped.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                escaped.Append('\\', backslashes);
            }
            backslashes = 0;
            escaped.Append(c);
        }
        escaped.Append('\\', backslashes * 2);
        return escaped.ToString();
    }

    public static void SetQueuedServer(string server)
    {
        if (server.StartsWith("_ID:"))
        {
            QueuedServerID = ulong.Parse(server.Remove(0, 4));
        }
        else
        {
            string[] parts = server.Split(new char[] { ':' });
            QueuedServerIP = new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
        }
    }

    [ModLoader.ModCallback(ModLoader.EModCallbackType.OnMainMenuLoaded, "welremex.client.refreshlocale")]
    private static void RefreshLocale()
    {
        Locale.RefreshLocaleFromDisk();
    }

    /// <summary>
    /// Runs each time the main menu loads, releasing per-session client state so the next game
    /// starts empty.
    /// </summary>
    [ModLoader.ModCallback(ModLoader.EModCallbackType.OnMainMenuLoaded, "welremex.client.gamemanagerclear")]
    private static void OnMainMenuLoaded()
    {
        ItemTypesClient.Clear();
        CustomLightSystem.Instance.Clear();
        NPCType.Reset();
        GameAction.Reset();
        NetworkBody.Clear();
        ChunkManager.Release();
        ClientWrapper.Release();
        LightWrappers.Release();
        SaveTool.Reset();
        NPC.NPCManager.Release();
        Welremex.AI.Areas.AreaTracker.Release();
        WorldRenderer.Release();
        Inventory.Release();

        if (Data.World != null)
        {
            Data.World.Release();
            // Nulling the world makes FixedUpdate and FloatingOrigin.ShiftOrigin skip it until a
            // new one is created.
            Data.World = null;
        }

        ToolActionManager.Clear();
        // Relies on Instance having been set in Start.
        GameManager.Instance.ScienceManager = null;
    }
}
