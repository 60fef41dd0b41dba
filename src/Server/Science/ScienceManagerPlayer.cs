/*
 * Tracks one player's research as a list of per-topic progress entries plus a single active topic,
 * which is held outside the list and folded back into it by StoreProgress. Progress arrives
 * through AddActiveResearchProgress, which queues the player for the manager's batched send, while
 * Select sends at once. SendUpdate emits the full state the first time and afterwards only dirty
 * entries plus the active topic. Loading from JSON rebuilds the list, then replays completion
 * callbacks for finished topics with their dependencies first. SaveToJSON stores the active topic
 * before writing the list.
 */
using System.Collections.Generic;
using Welremex;
using Welremex.Chatting;
using Welremex.JSON;
using static ModLoader;

namespace Server.Science
{
    [ModManager]
    public class ScienceManagerPlayer
    {
        public Players.Player Player{
            get{ return player; }
        }

        readonly Players.Player player;

        /// <summary>
        /// Null until the first entry is stored or loaded; each entry holds the research, its
        /// progress count and a dirty flag for delta sends.
        /// </summary>
        List<ResearchProgress> inProgressResearch;

        /// <summary>
        /// Its progress reaches the list only through StoreProgress, so the list entry for the
        /// active topic can hold a smaller value.
        /// </summary>
        ResearchProgress activeResearch;
        public ResearchProgress ActiveResearch{
            get { return activeResearch; }
        }

        bool didSendInitial;

        public ScienceManagerPlayer(Players.Player player)
        {
            this.player = player;
        }

        public ScienceManagerPlayer(Players.Player player, JSONNode savedData)
        {
            this.player = player;
            if (savedData != null) {
                // Children are keyed by researchable key; unregistered keys are dropped, and when
                // several carry isActive the last one read wins.
                if (savedData.TryGetChild("welremex.research", out JSONNode researchNode)) {
                    foreach (KeyValuePair<string, JSONNode> pair in researchNode.LoopObject()) {
                        string key = pair.Key;
                        int progress = pair.Value.GetAsOrDefault ("progress", 0);
                        if (ScienceManager.TryGetResearchable (key, out ResolvedResearchable researchable)) {
                            ResearchProgress researchProgress = new ResearchProgress(researchable.researchable, progress);
                            if (inProgressResearch == null) {
                                inProgressResearch = new List<ResearchProgress>();
                            }
                            inProgressResearch.Add(researchProgress);
                            if (pair.Value.GetAsOrDefault("isActive", false)) {
                                activeResearch = researchProgress;
                            }
                        }
                    }
                    // Runs after the whole list is built, because CheckCompleteDependency searches
                    // the list and appends to it.
                    if (inProgressResearch != null) {
                        HashSet<string> seenObjects = seenObjectsSetPool.Get ();
                        for (int i = 0; i < inProgressResearch.Count; i++) {
                            ResearchProgress researchProgress = inProgressResearch [i];
                            if (researchProgress.IsCompleted) {
                                CheckCompleteDependency (seenObjects, researchProgress.research.GetKey ());
                            }
                        }
                        seenObjectsSetPool.Return (seenObjects);
                    }
                }
            }
        }

        /// <summary>
        /// Reusable key sets for the dependency walk; the pool's reset delegate clears each set.
        /// </summary>
        static ThreadedObjectPool<HashSet<string>> seenObjectsSetPool = new ThreadedObjectPool<HashSet<string>>(() => new HashSet<string>(), 2, (set) => set.Clear());

        /// <summary>
        /// Walks dependencies depth first so each dependency's OnResearchComplete fires before its
        /// dependent's, and the marked set stops repeats and cycles. Example: C saved complete, B
        /// saved at 3 of 5, B needs unsaved A: A is appended as complete, B is forced to 5 and
        /// fires ProgressCompleted, then C fires Loaded.
        /// </summary>
        void CheckCompleteDependency (HashSet<string> marked, string check)
        {
            if (marked.Add (check)) {
                for (int i = 0; i < inProgressResearch.Count; i++) {
                    ResearchProgress current = inProgressResearch [i];
                    if (current.research.GetKey () == check) {
                        IList<string> dependencies = current.research.GetDependencies ();
                        if (dependencies != null) {
                            for (int j = 0; j < dependencies.Count; j++) {
                                CheckCompleteDependency (marked, dependencies [j]);
                            }
                        }
                        // Complete entries fire with the Loaded reason; partial ones are forced to
                        // their iteration count, written back into the list and the active copy,
                        // and fire ProgressCompleted.
                        if (current.IsCompleted) {
                            current.research.OnResearchComplete (this, EResearchCompletionReason.Loaded);
                        } else {
                            current.progress = current.research.GetResearchIterationCount ();
                            current.research.OnResearchComplete (this, EResearchCompletionReason.ProgressCompleted);
                            inProgressResearch [i] = current;
                            if (activeResearch.research == current.research) activeResearch = current;
                        }
                        return;
                    }
                }
                // A needed key missing from the list is appended as fully complete without walking
                // its own dependencies; GetResearchable throws if the key is unregistered.
                ResolvedResearchable dependency = ScienceManager.GetResearchable (check);
                inProgressResearch.Add (new ResearchProgress (dependency.researchable, dependency.researchable.GetResearchIterationCount ()));
                dependency.researchable.OnResearchComplete (this, EResearchCompletionReason.ProgressCompleted);
            }
        }

        /// <summary>
        /// Reads one key string from the client message; an unregistered key is ignored.
        /// </summary>
        public void Select (ByteReader reader)
        {
            string key = reader.ReadString();
            if (ScienceManager.TryGetResearchable (key, out ResolvedResearchable researchable)) {
                Select (researchable);
                return;
            }
        }

        /// <summary>
        /// Does nothing without an active topic or once it is complete, so progress past completion
        /// is dropped and the completion callback fires only on the call that completes it.
        /// </summary>
        public void AddActiveResearchProgress(int progress)
        {
            if (activeResearch.research == null) {
                return;
            }
            if (activeResearch.IsCompleted) {
                return;
            }
            // Queued before adding, so the next batched send reports this change even when it does
            // not complete the topic.
            ScienceManager.QueueSend (this);
            activeResearch.AddProgress (progress);
            if (activeResearch.IsCompleted) {
                activeResearch.research.OnResearchComplete (this, EResearchCompletionReason.ProgressCompleted);
                if (player.ShouldSendData) {
                    ServerManager.SendAudio ("researchComplete", player);
                    Chat.Send (player, "You've completed some research!", ChatSenderType.Server);
                }
                // Storing puts the finished entry in the list, which HasCompleted reads, so
                // dependents can be selected right away instead of after a topic switch or save.
                StoreProgress (activeResearch.research, activeResearch.progress);
            }
        }

        /// <summary>
        /// Order matters: Select skips a key whose dependencies are not yet complete, so a key
        /// listed before its dependencies may stay incomplete.
        /// </summary>
        public void CompleteResearch ()
        {
            List<string> allKeys = ScienceManager.GetAllResearchableKeys ();
            for (int i = 0; i < allKeys.Count; i++) {
                ResolvedResearchable next = ScienceManager.GetResearchable (allKeys [i]);
                Select (next);
                AddActiveResearchProgress (10000000);
            }
        }

        public void Select (ResolvedResearchable newResolvedResearchable)
        {
            IResearchable researchable = newResolvedResearchable.researchable;
            // A topic with any incomplete dependency cannot be selected; a null dependency list
            // counts as met.
            if (!HasCompleted (newResolvedResearchable.dependencies)) {
                return;
            }
            // Re-selecting the active topic keeps it as it is; the stored copy may be older.
            if (activeResearch.research == researchable) {
                SendUpdate ();
                return;
            }
            // A stored entry resumes with its saved progress, and a completed one cannot become
            // active. The old active topic is stored first so its progress is kept.
            if (TryGetProgress (researchable, out ResearchProgress progress)) {
                if (progress.IsCompleted) {
                    return;
                }
                if (activeResearch.research != null) {
                    StoreProgress (activeResearch.research, activeResearch.progress);
                }
                activeResearch = progress;
            } else {
                // For a topic with no entry, the old topic is stored only if it has progress, so
                // an untouched selection leaves no zero entry behind.
                if (activeResearch.research != null && activeResearch.progress > 0) {
                    StoreProgress (activeResearch.research, activeResearch.progress);
                }
                activeResearch = new ResearchProgress (researchable, 0);
            }

            if (player.ShouldSendData) {
                SendUpdate ();
            }
        }

        /// <summary>
        /// Keeps the highest progress per topic, so a lower value never rolls one back. Example:
        /// stored 7, a call with 4 keeps 7, and a call with 9 sets 9 and marks the entry dirty. New
        /// entries are appended without setting the flag here.
        /// </summary>
        public void StoreProgress(IResearchable researchable, int progress)
        {
            if (inProgressResearch == null) {
                inProgressResearch = new List<ResearchProgress> ();
                inProgressResearch.Add (new ResearchProgress (researchable, progress));
                return;
            }
            for (int i = 0; i < inProgressResearch.Count; i++) {
                ResearchProgress research = inProgressResearch [i];
                if (research.research == researchable) {
                    int largest = Math.Max (research.progress, progress);
                    if (largest != research.progress) {
                        research.progress = largest;
                        research.isDirty = true;
                        inProgressResearch [i] = research;
                    }
                    return;
                }
            }
            inProgressResearch.Add (new ResearchProgress (researchable, progress));
        }

        /// <summary>
        /// Reads only the list, not the active copy; a null or empty argument yields true.
        /// </summary>
        public bool HasCompleted (IList<ResolvedResearchable> researchables)
        {
            if (researchables != null) {
                for (int i = 0, iCount = researchables.Count; i < iCount; i++) {
                    if (!TryGetProgress (researchables [i].researchable, out ResearchProgress progress) || !progress.IsCompleted) {
                        return false;
                    }
                }
            }
            return true;
        }

        public bool HasCompleted (ResolvedResearchable researchable)
        {
            if (researchable != null) {
                if (!TryGetProgress (researchable.researchable, out ResearchProgress progress) || !progress.IsCompleted) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Nothing is sent while ShouldSendData is false, and didSendInitial stays unset, so the
        /// player's first actual send is a full one.
        /// </summary>
        public void SendUpdate ()
        {
            if (player.ShouldSendData) {
                if (didSendInitial) {
                    SendDeltaUpdate ();
                } else {
                    SendInitialUpdate ();
                }
            }
        }

        public void ResetDeltaUpdates ()
        {
            didSendInitial = false;
        }

        public bool TryGetProgress (IResearchable researchable, out ResearchProgress progress)
        {
            if (inProgressResearch != null) {
                for (int i = 0; i < inProgressResearch.Count; i++) {
                    ResearchProgress current = inProgressResearch [i];
                    if (current.research == researchable) {
                        progress = current;
                        return true;
                    }
                }
            }
            progress = default;
            return false;
        }

        public void SaveToJSON (JSONNode node)
        {
            // Storing the active topic first makes sure its progress is saved, and marks its entry
            // dirty if the progress grew.
            if (activeResearch.research != null) {
                StoreProgress (activeResearch.research, activeResearch.progress);
            }
            if (inProgressResearch != null) {
                for (int i = 0; i < inProgressResearch.Count; i++) {
                    ResearchProgress progress = inProgressResearch [i];
                    if (progress.research != null) {
                        JSONNode progressNode = new JSONNode (NodeType.Object)
                            .SetAs ("progress", progress.progress);
                        // Only the entry for the active topic gets isActive, which the loading
                        // constructor reads back to restore the selection.
                        if (progress.research == activeResearch.research) {
                            progressNode.SetAs ("isActive", true);
                        }
                        node [progress.research.GetKey ()] = progressNode;
                    }
                }
            }
        }

        void SendInitialUpdate ()
        {
            // Set first so later sends become deltas until ResetDeltaUpdates clears it.
            didSendInitial = true;

            using (ByteBuilder builder = ByteBuilder.Get ()) {
                // Layout: message type, state byte, a Progress record with key and value per
                // entry, an optional ActiveResearch record, then an EOF byte.
                builder.Write ((ushort)General.Networking.ClientMessageType.ReceiveResearchablesPersonal);
                builder.Write ((byte)ResearchMessage.PlayerScienceStateInitial);

                if (inProgressResearch != null) {
                    for (int i = 0; i < inProgressResearch.Count; i++) {
                        ResearchProgress progress = inProgressResearch [i];
                        builder.Write ((byte)ResearchMessage.Progress);
                        builder.Write (progress.research.GetKey ());
                        builder.Write (progress.progress);
                    }
                }

                if (activeResearch.research != null) {
                    builder.Write ((byte)ResearchMessage.ActiveResearch);
                    builder.Write (activeResearch.research.GetKey());
                    builder.Write (activeResearch.progress);
                }

                builder.Write ((byte)ResearchMessage.EOF);

                NetworkWrapper.Send (builder.ToArray (), player, NetworkMessageReliability.ReliableWithBuffering);
            }
        }

        void SendDeltaUpdate ()
        {
            using (ByteBuilder builder = ByteBuilder.Get ()) {
                builder.Write ((ushort)General.Networking.ClientMessageType.ReceiveResearchablesPersonal);
                builder.Write ((byte)ResearchMessage.PlayerScienceStateDelta);

                if (inProgressResearch != null) {
                    for (int i = 0; i < inProgressResearch.Count; i++) {
                        ResearchProgress progress = inProgressResearch [i];
                        // Only dirty entries are written; the cleared flag is stored back into the
                        // list so each change goes out once.
                        if (progress.isDirty) {
                            builder.Write ((byte)ResearchMessage.Progress);
                            builder.Write (progress.research.GetKey ());
                            builder.Write (progress.progress);
                            progress.isDirty = false;
                            inProgressResearch [i] = progress;
                        }
                    }
                }

                // The active topic is always sent, since its progress grows without setting any
                // dirty flag in the list.
                if (activeResearch.research != null) {
                    builder.Write ((byte)ResearchMessage.ActiveResearch);
                    builder.Write (activeResearch.research.GetKey());
                    builder.Write (activeResearch.progress);
                }

                builder.Write ((byte)ResearchMessage.EOF);

                NetworkWrapper.Send (builder.ToArray (), player, NetworkMessageReliability.ReliableWithBuffering);
            }
        }
    }
}
