/*
 * Registers a chain of client data migrations, each keyed by a version range, then hands the
 * stored version file and CurrentVersion to VersionTracker.CheckVersion. Each updater delegate
 * receives a JSONNode and appends one string entry for each change it makes, such as deleting the
 * cache folder, old settings files or saved control bindings. Ranges with nothing to do are
 * registered without a delegate. This keeps the chain from 0.0.1 up to 0.5.0 free of gaps: each
 * range ends where the next begins, except that 0.1.12 jumps straight to 0.1.14. Several updaters
 * call QueueChangelog, which writes shared static fields on three menu classes.
 */
using System;
using System.IO;
using Welremex.JSON;
using ColonySurvival.Client.Scenes.MainMenu.Base;

public static class VersionTrackerClient
{
    /// <summary>
    /// The running client version. It is the upper bound of the first updater, the version passed
    /// to VersionTracker.CheckVersion and the threshold in IsConnectable, and it equals the end of
    /// the last registered range. Because it is a mutable static field, assigning to it changes all
    /// three uses.
    /// </summary>
    public static VersionTracker.Version CurrentVersion = new VersionTracker.Version(0, 5, 0);

    /// <summary>
    /// Uses Version's &gt;= operator, so a version equal to CurrentVersion passes and any version
    /// that compares lower is rejected.
    /// </summary>
    public static bool IsConnectable(VersionTracker.Version v)
    {
        return v >= CurrentVersion;
    }

    /// <summary>
    /// Every updater is registered before the VersionTracker.CheckVersion call at the end, so the
    /// check runs only after the full set exists.
    /// </summary>
    public static void CheckVersion()
    {
        //Do stuff on updates from 0.0.0 to the current version
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 0), CurrentVersion, delegate (JSONNode node)
        {
            //Deletes the gamedata/cache folder and outdated client files
            if (Directory.Exists("gamedata/cache"))
            {
                // This range spans 0.0.0 to CurrentVersion, so it overlaps every later range and
                // repeats deletions that the 0.1.0 and 0.1.2 updaters also do. The Exists checks
                // make a repeat harmless, because a missing target is skipped with no log entry.
                // Passing true removes the folder with its contents, since Directory.Delete throws
                // on a non-empty folder without it. All paths are relative to the process working
                // directory.
                Directory.Delete("gamedata/cache", true);
                // Wraps the message in a new node and appends it to node, building the list of
                // changes made during this update.
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/cache"));
            }
            if (File.Exists("gamedata/savegames/client.json"))
            {
                File.Delete("gamedata/savegames/client.json");
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/savegames/client.json"));
            }
            if (File.Exists("gamedata/savegames/donotshowquickstart"))
            {
                File.Delete("gamedata/savegames/donotshowquickstart");
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/savegames/donotshowquickstart"));
            }
        });

        //Do stuff on updates from 0.0.1 to 0.0.2
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 1), new VersionTracker.Version(0, 0, 2), delegate (JSONNode node)
        {
            // Writes the new timeout into the saved client settings and persists it through
            // Serialize before the message is logged.
            SavedVariables.Get.NPCUpdateTimeout = 5;
            SavedVariables.Get.Serialize();
            node.AddToArray(new JSONNode(NodeType.Object).SetAs("Changed NPCUpdateTimeout in gamedata/savegames/client.json to 5"));
        });

        // Nothing of 0.0.2 to 0.1.0
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 2), new VersionTracker.Version(0, 1, 0));

        //Do stuff on updates from 0.1.0 to 0.1.1
        //Deletes the quickstart flag file
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 0), new VersionTracker.Version(0, 1, 1), delegate (JSONNode node)
        {
            if (File.Exists("gamedata/savegames/donotshowquickstart"))
            {
                File.Delete("gamedata/savegames/donotshowquickstart");
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/savegames/donotshowquickstart"));
            }
        });

        // Nothing of 0.1.1 to 0.1.2
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 1), new VersionTracker.Version(0, 1, 2));

        //Do stuff on updates from 0.1.2 to 0.1.3
        //Resets the client settings
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 2), new VersionTracker.Version(0, 1, 3), delegate (JSONNode node)
        {
            if (File.Exists("gamedata/savegames/client.json"))
            {
                File.Delete("gamedata/savegames/client.json");
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/savegames/client.json"));
            }
        });

        // Nothing of 0.1.3 to 0.1.4
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 3), new VersionTracker.Version(0, 1, 4));

        // Nothing of 0.1.4 to 0.1.5
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 4), new VersionTracker.Version(0, 1, 5));

        // Nothing of 0.1.5 to 0.1.6
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 5), new VersionTracker.Version(0, 1, 6));

        // Nothing of 0.1.6 to 0.1.7
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 6), new VersionTracker.Version(0, 1, 7));

        // Nothing of 0.1.7 to 0.1.8
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 7), new VersionTracker.Version(0, 1, 8));

        // Nothing of 0.1.8 to 0.1.9
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 8), new VersionTracker.Version(0, 1, 9));

        // Do stuff on updates from 0.1.9 to 0.1.10
        // F7 has been changed, so removed settings here
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 9), new VersionTracker.Version(0, 1, 10), delegate (JSONNode node) {
            JSONNode save, controls;
            // Both conditions must hold: the file must parse, and it must contain a controls
            // child. If either fails, nothing is changed, nothing is written and no message is
            // added.
            if (
                        JSON.Deserialize("gamedata/savegames/client.json", out save, false) &&
                        save.TryGetChild("controls", out controls)
                    )
            {
                // Removes the saved bindings for these six keys; the log message below states that
                // they then default to other keys.
                controls.RemoveChild("ToggleInterface");
                controls.RemoveChild("ToggleStats");
                controls.RemoveChild("ToggleDevMenu");
                controls.RemoveChild("ToggleAutoFocus");
                controls.RemoveChild("ToggleExtraSmoothMouse");
                controls.RemoveChild("ToggleFocusPoint");
                // Writes the modified tree back to the same file it was read from, keeping every
                // other control binding as it was.
                JSON.Serialize("gamedata/savegames/client.json", save, 2);
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Resetted dev buttons of F2-F7 so they default to F4-F9"));
            }
        });

        // Nothing of 0.1.10 to 0.1.11
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 10), new VersionTracker.Version(0, 1, 11));

        // Nothing of 0.1.11 to 0.1.12
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 11), new VersionTracker.Version(0, 1, 12));

        // Nothing of 0.1.12 to 0.1.14
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 12), new VersionTracker.Version(0, 1, 14));

        // Nothing of 0.1.14 to 0.1.15
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 14), new VersionTracker.Version(0, 1, 15));

        // Nothing of 0.1.15 to 0.1.16
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 15), new VersionTracker.Version(0, 1, 16));

        // Nothing of 0.1.16 to 0.1.17
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 16), new VersionTracker.Version(0, 1, 17));

        // Nothing of 0.1.17 to 0.1.18
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 17), new VersionTracker.Version(0, 1, 18));

        // Do stuff on updates from 0.1.18 to 0.2.0
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 18), new VersionTracker.Version(0, 2, 0), delegate (JSONNode node) {
            // Updaters that only queue a changelog change no files and add no entry to node.
            QueueChangelog("0.2.0");
        });

        // Nothing of 0.2.0 to 0.2.1
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 0), new VersionTracker.Version(0, 2, 1));

        // Nothing of 0.2.1 to 0.2.2
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 1), new VersionTracker.Version(0, 2, 2));

        // Nothing of 0.2.2 to 0.2.3
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 2), new VersionTracker.Version(0, 2, 3));

        // Nothing of 0.2.3 to 0.2.4
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 3), new VersionTracker.Version(0, 2, 4));

        // Nothing of 0.2.4 to 0.2.5
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 4), new VersionTracker.Version(0, 2, 5));

        // Nothing of 0.2.5 to 0.2.6
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 5), new VersionTracker.Version(0, 2, 6));

        // Nothing of 0.2.6 to 0.2.7
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 6), new VersionTracker.Version(0, 2, 7));

        // Do stuff on updates from 0.2.7 to 0.3.0
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 7), new VersionTracker.Version(0, 3, 0), delegate (JSONNode node) {
            QueueChangelog("0.3.0");
        });

        // Nothing of 0.3.0 to 0.3.1
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 3, 0), new VersionTracker.Version(0, 3, 1));

        // Do stuff on updates from 0.3.1 to 0.4.0
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 3, 1), new VersionTracker.Version(0, 4, 0), delegate (JSONNode node) {
            QueueChangelog("0.4.0");
        });

        // Nothing of 0.4.0 to 0.4.1
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 0), new VersionTracker.Version(0, 4, 1));
        // Nothing of 0.4.1 to 0.4.2
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 1), new VersionTracker.Version(0, 4, 2));

        // Do stuff on updates from 0.4.2 to 0.4.3
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 2), new VersionTracker.Version(0, 4, 3), delegate (JSONNode node) {
            QueueChangelog("0.4.3");
        });

        // Nothing of 0.4.3 to 0.4.4
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 3), new VersionTracker.Version(0, 4, 4));

        // Nothing of 0.4.4 to 0.4.5
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 4), new VersionTracker.Version(0, 4, 5));

        // Do stuff on updates from 0.4.5 to 0.5.0
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 5), new VersionTracker.Version(0, 5, 0), delegate (JSONNode node) {
            QueueChangelog("0.5.0");
        });

        // Runs after all registrations, taking the file that stores the last seen client version
        // and the version to compare it against.
        VersionTracker.CheckVersion("gamedata/savegames/clientversion.json", CurrentVersion);
    }

    /// <summary>
    /// Queues the info submenu and the changelog for version by writing three static fields. Each
    /// call overwrites the same fields, so if more than one changelog updater runs in a single
    /// pass, only the last call's version remains.
    /// </summary>
    private static void QueueChangelog(string version)
    {
        InfoMenuManager.QueuedOpen = 2;
        ChangelogMenuManager.QueuedLog = version;
        ManagementObject.QueuedSubMenu = SceneStateMainMenu.Info;
    }
}
