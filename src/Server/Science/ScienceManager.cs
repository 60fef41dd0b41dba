/*
 * Holds the global table of researchables keyed by string, the per-player progress managers, and a
 * prebuilt network package describing all researchables. Load fires the OnAddResearchables
 * callbacks that register entries, then links their dependencies and serializes them all once into
 * researchPackage, which SendResearchables forwards unchanged. Managers whose state changed are
 * queued by QueueSend and flushed together from OnUpdate, no more than once per 1.5 seconds. The
 * connect, save and load callbacks keep each player's manager in step: early connect forces a full
 * resend, late connect queues it, and player JSON round-trips under the welremex.research child.
 */
using System.Collections.Generic;
using static ModLoader;
using Server.FileTable;
using Shared;
using Welremex;
using Welremex.JSON;

namespace Server.Science
{
    [ModManager]
    public static class ScienceManager
    {
        static Dictionary<string, ResolvedResearchable> researchableTree = new Dictionary<string, ResolvedResearchable>();

        static Dictionary<Players.Player, ScienceManagerPlayer> playerManagers = new Dictionary<Players.Player, ScienceManagerPlayer>();

        /// <summary>
        /// Keeps registration order for the package built in Load. A re-registered key keeps its
        /// first position and is never listed twice.
        /// </summary>
        static List<string> researchableKeys = new List<string>();

        /// <summary>
        /// Managers waiting for the next flush, kept free of duplicates by QueueSend and emptied
        /// after each flush.
        /// </summary>
        static List<ScienceManagerPlayer> playersToSend = new List<ScienceManagerPlayer>();
        static double lastDirtySend = 0;

        /// <summary>
        /// Built once in Load and sent as is to each player passed to SendResearchables.
        /// </summary>
        static byte[] researchPackage;

        #region API functions follow
        public static void RegisterResearchable(IResearchable researchable)
        {
            string icon = researchable.GetIcon();
            if (icon != null)
            {
                FileTable.FileTable.Register(icon, ECachedFileType.Icon);
            }
            string key = researchable.GetKey();
            // A repeated key replaces the stored node with a new, unresolved one but keeps its
            // single slot in researchableKeys.
            if(researchableTree.ContainsKey(key)) Log.Write("Overwriting research [{0}]!", key);
            else researchableKeys.Add(key);
            researchableTree[key] = new ResolvedResearchable(researchable);
        }

        public static bool TryGetResearchable(string key, out ResolvedResearchable result){
            return researchableTree.TryGetValue(key, out result);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown key, unlike TryGetResearchable.
        /// </summary>
        public static ResolvedResearchable GetResearchable(string key){
            return researchableTree[key];
        }

        public static List<string> GetAllResearchableKeys(){
            return researchableKeys;
        }

        public static bool TryRemoveResearchable(string key){
            if (researchableTree.Remove(key)) {
                researchableKeys.Remove (key);
                return true;
            }
            return false;
        }

        public static bool TryGetPlayerManager(Players.Player player, out ScienceManagerPlayer manager){
            return playerManagers.TryGetValue(player, out manager);
        }

        /// <summary>
        /// Creates and stores a manager on the first request, so later calls for the same player
        /// return that instance until SetPlayerManager replaces it.
        /// </summary>
        public static ScienceManagerPlayer GetPlayerManager(Players.Player player){
            if (!playerManagers.TryGetValue (player, out ScienceManagerPlayer manager)) {
                manager = new ScienceManagerPlayer (player);
                playerManagers [player] = manager;
            }
            return manager;
        }

        public static void SetPlayerManager(Players.Player player, ScienceManagerPlayer manager){
            playerManagers[player] = manager;
        }
        public static void SendResearchables (Players.Player player)
        {
            NetworkWrapper.Send (researchPackage, player.ID);
        }

        /// <summary>
        /// Players with ShouldSendData false are never queued, and a manager already queued is not
        /// added again, so one flush sends it only once.
        /// </summary>
        public static void QueueSend (ScienceManagerPlayer manager)
        {
            if (manager.Player.ShouldSendData) {
                if (!playersToSend.Contains (manager)) {
                    playersToSend.Add (manager);
                }
            }
        }
        #endregion

        [ModCallback (EModCallbackType.AfterItemTypesDefined, "welremex.server.loadresearchables")]
        [ModCallbackProvidesFor("welremex.server.loadplayers")]
        static void Load()
        {
            // Registration must finish before resolving, because Resolve looks up dependency keys
            // in researchableTree.
            ModLoader.TriggerCallbacks(EModCallbackType.OnAddResearchables);
            foreach (ResolvedResearchable resolvedResearchable in researchableTree.Values)
            {
                resolvedResearchable.Resolve ();
            }
            using (ByteBuilder builder = ByteBuilder.Get ()) {
                builder.Write ((ushort)General.Networking.ClientMessageType.ReceiveResearchables);
                for (int i = 0; i < researchableKeys.Count; i++) {
                    // Each entry is preceded by true and the list ends with false, so no count is
                    // written up front. Per entry: key, icon, iteration count, requirement count
                    // with type and amount pairs, then dependency count and keys.
                    builder.Write (true);
                    IResearchable current = GetResearchable(researchableKeys[i]).researchable;
                    builder.Write(current.GetKey());
                    builder.Write(current.GetIcon());
                    builder.Write(current.GetResearchIterationCount());
                    IList<InventoryItem> scienceNeeded = current.GetScienceRequirements();
                    builder.Write(scienceNeeded.Count);
                    for (int j = 0; j < scienceNeeded.Count; j++) {
                        InventoryItem item = scienceNeeded[j];
                        builder.Write(item.Type);
                        builder.Write(item.Amount);
                    }
                    IList<string> dependencies = current.GetDependencies();
                    // A null dependency list is written as count 0, giving the same layout as an
                    // empty list.
                    if (dependencies == null) {
                        builder.Write(0);
                    } else {
                        builder.Write (dependencies.Count);
                        for (int j = 0; j < dependencies.Count; j++) {
                            builder.Write (dependencies [j]);
                        }
                    }
                }
                builder.Write (false);
                researchPackage = builder.ToArray ();
            }
        }

        [ModCallback (EModCallbackType.OnUpdate, "welremex.server.senddirtyscience")]
        static void OnUpdate ()
        {
            // Example: with lastDirtySend at 10.0, an update at 11.4 does nothing, while one at
            // 11.6 flushes the queue and moves the mark to 11.6.
            if (Time.SecondsSinceStartDouble - lastDirtySend > 1.5) {
                lastDirtySend = Time.SecondsSinceStartDouble;
                for (int i = 0; i < playersToSend.Count; i++)
                {
                    playersToSend [i].SendUpdate();
                }
                playersToSend.Clear();
            }
        }

        [ModCallback (EModCallbackType.OnPlayerConnectedEarly, "welremex.server.resetsciencedeltaupdates")]
        static void OnPlayerConnectedEarly (Players.Player player)
        {
            // Clearing the sent flag makes this player's next SendUpdate carry the full state
            // rather than only dirty entries.
            if (TryGetPlayerManager (player, out ScienceManagerPlayer manager)) {
                manager.ResetDeltaUpdates ();
            }
        }

        [ModCallback (EModCallbackType.OnPlayerConnectedLate, "welremex.server.queueinitialsend")]
        static void OnPlayerConnectedLate (Players.Player player)
        {
            if (TryGetPlayerManager (player, out ScienceManagerPlayer manager)) {
                QueueSend (manager);
            }
        }

        [ModCallback (EModCallbackType.OnSavingPlayer, "welremex.server.saveplayerscience")]
        static void OnPlayerSave (Welremex.JSON.JSONNode node, Players.Player player)
        {
            if (TryGetPlayerManager(player, out ScienceManagerPlayer manager)) {
                // The research child is created on the first save and reused afterwards;
                // SaveToJSON writes one member per key, replacing members with the same key.
                if (!node.TryGetChild("welremex.research", out JSONNode researchJson)) {
                    researchJson = new JSONNode (NodeType.Object);
                    node["welremex.research"] = researchJson;
                }
                manager.SaveToJSON(researchJson);
            }
        }

        [ModCallback (EModCallbackType.OnLoadingPlayer, "welremex.server.loadplayerscience")]
        static void OnPlayerLoad (Welremex.JSON.JSONNode node, Players.Player player)
        {
            // Replaces any existing manager; the constructor reads the welremex.research child
            // from this same node.
            SetPlayerManager (player, new ScienceManagerPlayer (player, node));
        }
    }
}
