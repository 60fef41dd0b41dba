/*
 * Holds the server's version numbers, registers the save-format updaters with VersionTracker, and
 * then checks the stored version. IsConnectable compares a client's version with CurrentVersion.
 * CheckVersion registers a chain of from-to updater steps ending at CurrentVersion, then calls
 * VersionTracker.CheckVersion on serverversion.json. Only the first step does any work; the others
 * pass null.
 */
using System;
using Welremex.JSON;

public static class VersionTrackerServer
{
    /// <summary>
    /// The updater chain in CheckVersion ends at 0.5.0, matching this value.
    /// </summary>
    public static VersionTracker.Version CurrentVersion = new VersionTracker.Version(0, 5, 0);

    /// <summary>
    /// A separate four-part string, not derived from CurrentVersion, so the two are changed
    /// independently.
    /// </summary>
    public static string SteamMatchmakingVersion = "0.5.0.0";

    /// <summary>
    /// Uses the Version &gt;= operator: with the server at 0.5.0, a client at 0.4.5 gets false,
    /// while 0.5.0 or 0.5.1 gets true.
    /// </summary>
    public static bool IsConnectable(VersionTracker.Version version)
    {
        return version >= CurrentVersion;
    }

    public static void CheckVersion()
    {
        // Unlike the single steps below, this one spans 0.0.0 straight to CurrentVersion. It
        // deletes server.json if present and adds an entry recording the deletion to the node it
        // is given.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 0), CurrentVersion, node => {
            if(System.IO.File.Exists("gamedata/savegames/server.json"))
            {
                System.IO.File.Delete("gamedata/savegames/server.json");
                node.AddToArray(new JSONNode(NodeType.Object).SetAs("Deleted gamedata/savegames/server.json"));
            }
        });
        // A null action moves the version forward without changing any file.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 0, 1), new VersionTracker.Version(0, 1, 0), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 0), new VersionTracker.Version(0, 1, 1), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 1), new VersionTracker.Version(0, 1, 2), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 2), new VersionTracker.Version(0, 1, 3), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 3), new VersionTracker.Version(0, 1, 4), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 4), new VersionTracker.Version(0, 1, 5), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 5), new VersionTracker.Version(0, 1, 6), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 6), new VersionTracker.Version(0, 1, 7), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 7), new VersionTracker.Version(0, 1, 8), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 8), new VersionTracker.Version(0, 1, 9), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 9), new VersionTracker.Version(0, 1, 10), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 10), new VersionTracker.Version(0, 1, 11), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 11), new VersionTracker.Version(0, 1, 12), null);
        // There is no 0.1.13 step; 0.1.12 goes straight to 0.1.14.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 12), new VersionTracker.Version(0, 1, 14), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 14), new VersionTracker.Version(0, 1, 15), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 15), new VersionTracker.Version(0, 1, 16), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 16), new VersionTracker.Version(0, 1, 17), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 17), new VersionTracker.Version(0, 1, 18), null);
        // Minor-version boundaries go straight from the last patch, as 0.1.18 does to 0.2.0 here.
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 1, 18), new VersionTracker.Version(0, 2, 0), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 0), new VersionTracker.Version(0, 2, 1), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 1), new VersionTracker.Version(0, 2, 2), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 2), new VersionTracker.Version(0, 2, 3), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 3), new VersionTracker.Version(0, 2, 4), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 4), new VersionTracker.Version(0, 2, 5), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 5), new VersionTracker.Version(0, 2, 6), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 6), new VersionTracker.Version(0, 2, 7), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 2, 7), new VersionTracker.Version(0, 3, 0), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 3, 0), new VersionTracker.Version(0, 3, 1), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 3, 1), new VersionTracker.Version(0, 4, 0), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 0), new VersionTracker.Version(0, 4, 1), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 1), new VersionTracker.Version(0, 4, 2), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 2), new VersionTracker.Version(0, 4, 3), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 3), new VersionTracker.Version(0, 4, 4), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 4), new VersionTracker.Version(0, 4, 5), null);
        VersionTracker.RegisterUpdater(new VersionTracker.Version(0, 4, 5), new VersionTracker.Version(0, 5, 0), null);

        // Runs last, so every step above is registered when the stored version is compared with
        // CurrentVersion.
        VersionTracker.CheckVersion("gamedata/savegames/serverversion.json", CurrentVersion);
    }
}
