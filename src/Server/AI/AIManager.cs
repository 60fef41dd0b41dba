/*
 * Runs one background thread that works through AI precalculation jobs queued from other threads:
 * pre-rendering a chunk, resolving a data list's neighbours, or marking a chunk ready to its
 * neighbours. Producers enqueue under a spin lock, with a set of pending objects so that an object
 * waits in the queue at most once, and then signal an AutoResetEvent to wake the thread. Chunks
 * can also be batched in a thread-safe list that is flushed into the queue on each late update.
 * Mod callbacks start the thread after startup, install one shared default path finder after world
 * load, and wake the thread on quit so it can exit. Static helpers answer whether blocks can be
 * stood on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welremex;
using static ModLoader;
using Welremex.Collections.Threadsafe;
using Welremex.Collections;

namespace Server.AI
{
    [ModManager]
    public static class AIManager
    {
        enum EAIPrecalculationJobType : byte
        {
            PreRenderChunk = 0,
            UpdateNeighbours = 1,
            MarkDataReady = 2
        }
        struct AIPrecalculationJob
        {
            public object obj;
            public EAIPrecalculationJobType type;

            public AIPrecalculationJob(object obj, EAIPrecalculationJobType type)
            {
                this.obj = obj;
                this.type = type;
            }
        }

        //managing the thread
        static bool threadActive = false;
        /// <summary>
        /// True while the thread is working, and false only while it waits for the event; IsBusy
        /// reports it.
        /// </summary>
        static bool threadBusy = false;
        static readonly AutoResetEvent threadEvent = new AutoResetEvent(false);
        static Welremex.Threading.SpinLock jobsLock = new Welremex.Threading.SpinLock();
        /// <summary>
        /// High-water mark of the queue length, used to decide when to trim the queue and the
        /// lookup after a large burst.
        /// </summary>
        static int maxJobsCapacity = 0;
        static Queue<AIPrecalculationJob> jobsQueue = new Queue<AIPrecalculationJob>();
        /// <summary>
        /// Keyed by the object alone, so while any job for a chunk is pending, a job of another
        /// type for that same chunk is dropped.
        /// </summary>
        static HashSet<object> jobsLookup = new HashSet<object>();
        static ThreadedList<Chunk> batchedPreRenderChunk = new ThreadedList<Chunk>(16); //hold off on actually pre rendering the chunk till after the function returns, so we can batch-queue the other jobs
        /// <summary>
        /// Both path finders are set to the same DefaultPathFinder instance after world load.
        /// </summary>
        public static IPathFinder NPCPathFinder;
        public static IPathFinder ZombiePathFinder;

        public static void QueuePreRenderChunk(Chunk chunk)
        {
            QueueJob(EAIPrecalculationJobType.PreRenderChunk, chunk);
        }
        public static void QueuePreRenderChunkBatched(Chunk chunk)
        {
            batchedPreRenderChunk.TryAddUnique(chunk);
        }
        public static void QueueUpdateNeighbours(DataList list)
        {
            QueueJob(EAIPrecalculationJobType.UpdateNeighbours, list);
        }
        public static void QueueDataReady(Chunk chunk)
        {
            QueueJob(EAIPrecalculationJobType.MarkDataReady, chunk);
        }
        
        private static void QueueJob(EAIPrecalculationJobType type, object obj)
        {
            jobsLock.Enter();
            try
            {
                if (!jobsLookup.Add(obj))
                {
                    return;
                }

                jobsQueue.Enqueue(new AIPrecalculationJob(obj, type));
                maxJobsCapacity = Welremex.Math.Max(jobsQueue.Count, maxJobsCapacity);
            }
            finally
            {
                jobsLock.Exit();
            }
            // Signalled after the lock is released. Several signals before the thread wakes
            // collapse into one, which is enough because the thread drains the whole queue before
            // it waits again.
            threadEvent.Set();
        }

        public static bool IsBusy()
        {
            return threadBusy; //if queue is empty but the thread is still busy with an entry
        }

        /// <summary>
        /// Returns if the position is loaded with full AI data
        /// </summary>
        public static bool Loaded(Vector3Int pos)
        {
            Chunk chunk = World.GetChunk(pos.ToChunk());
            return chunk != null && chunk.AIState == Chunk.ChunkAIState.Full;
        }

        /// <summary>
        /// Returns if the position is walkable at this position. No climbing is taken into account.
        /// </summary>
        public static bool CanStandAt(Vector3Int pos)
        {
            bool isSolid;
            // Needs a solid block under the feet and two open blocks for the body; if any lookup
            // fails, the position counts as not standable.
            return World.TryIsSolid(pos.Add(0, -1, 0), out isSolid) && isSolid &&            // ground
                   World.TryIsSolid(pos, out isSolid)               && !isSolid &&
                   World.TryIsSolid(pos.Add(0, 1, 0), out isSolid)  && !isSolid;     // air above
        }

        public static bool CanStandNear(Vector3Int pos)
        {
            // Tries only the four horizontal neighbours on the same level, not diagonals or other
            // heights.
            return CanStandAt(pos) || //also check adjacent cardinal positions
                CanStandAt(pos.Add(1, 0, 0)) || CanStandAt(pos.Add(-1, 0, 0)) ||
                CanStandAt(pos.Add(0, 0, -1)) || CanStandAt(pos.Add(0, 0, 1));
        }

        /// <summary>
        /// Returns goalPos if it is standable, else the first standable of its four horizontal
        /// neighbours, tried in order of how far each faces toward currentPos, else
        /// Vector3Int.invalidPos.
        /// </summary>
        public static Vector3Int ClosestPosition(Vector3Int goalPos, Vector3Int currentPos)
        {
            if (CanStandAt(goalPos))
            {
                return goalPos;
            }

            // The vector's y component holds the z difference; a zero difference counts as
            // positive in the signs below.
            Vector2Int direction = new Vector2Int(currentPos.x - goalPos.x, currentPos.z - goalPos.z);

            Vector3Int position1, position2, position3, position4;

            int signX = direction.x >= 0 ? 1 : -1;
            int signZ = direction.y >= 0 ? 1 : -1;

            // When the x distance is larger, the order is x toward currentPos, z toward, z away, x
            // away; a tie takes the z-first branch. Goal (0,0,0) with current (5,0,2) gives 5 > 2,
            // so the order is (1,0,0), (0,0,1), (0,0,-1), (-1,0,0).
            if (signX * direction.x > signZ * direction.y)
            {
                position1 = goalPos.Add(signX, 0, 0);
                position2 = goalPos.Add(0, 0, signZ);
                position3 = goalPos.Add(0, 0, -signZ);
                position4 = goalPos.Add(-signX, 0, 0);
            }
            else
            {
                position1 = goalPos.Add(0, 0, signZ);
                position2 = goalPos.Add(signX, 0, 0);
                position3 = goalPos.Add(-signX, 0, 0);
                position4 = goalPos.Add(0, 0, -signZ);
            }

            if (CanStandAt(position1))
            {
                return position1;
            }

            if (CanStandAt(position2))
            {
                return position2;
            }

            if (CanStandAt(position3))
            {
                return position3;
            }

            if (CanStandAt(position4))
            {
                return position4;
            }

            return Vector3Int.invalidPos;
        }

        public static DataList GetAssociatedList(Vector3Int position)
        {
            Chunk chunk = World.GetChunk(position.ToChunk());
            // Null when the position's chunk is not loaded; otherwise the chunk resolves the
            // chunk-local position.
            return chunk == null ? null : chunk.GetAssociatedList(position.ToChunkLocal(), null);
        }

        [ModCallback(ModLoader.EModCallbackType.OnLateUpdate, "welremex.server.ai.aimanager.queuebatchedchunks")]
        static void QueueBatchedChunks()
        {
            // Chunks batched since the last late update enter the queue together, and QueueJob
            // still dedupes each one.
            batchedPreRenderChunk.ForeachAndClear(QueuePreRenderChunk);
        }

        static void ProcessBatchedPreRender(Chunk chunk)
        {
            // The state is changed under the chunk's AI write lock, which is released before
            // queueing, so the spin lock is never taken while the chunk lock is held on this path.
            chunk.LockWriteAI();
            try
            {
                chunk.AIState = Chunk.ChunkAIState.QueuedUpdate;
            }
            finally
            {
                chunk.UnlockWriteAI();
            }
            QueuePreRenderChunk(chunk);
        }

        [ModCallback(ModLoader.EModCallbackType.AfterStartup, "welremex.server.ai.aimanager.startthread")]
        static void Initialize()
        {
            // threadActive is set only after Start; OnQuit checks it before signalling.
            _thread = new Thread(ThreadLoop);
            _thread.Start();
            threadActive = true;
        }

        [ModCallback(ModLoader.EModCallbackType.AfterWorldLoad, "welremex.server.ai.aimanager.defaultpathfinder")]
        static void DefaultNPCPathfinder()
        {
            DefaultPathFinder pathFinder = new DefaultPathFinder();
            NPCPathFinder = pathFinder;
            ZombiePathFinder = pathFinder;
        }

        private static Thread _thread;

        [ModCallback(ModLoader.EModCallbackType.OnQuit, "welremex.server.ai.aimanager.quitthread")]
        static void OnQuit()
        {
            if(threadActive)
            {
                // Waking the thread lets it leave WaitOne, see that the application is quitting
                // and exit its loop.
                threadEvent.Set();
            }
        }

        private static void ThreadLoop()
        {
            try
            {
                threadBusy = true;
                // One traversability buffer is created for the thread and reused for every
                // pre-render job.
                TraversabilityBuffer buffer = TraversabilityBuffer.New();
                DebugStats.StartGraph(DebugStats.GraphType.AIGeneration);
                while (!General.Application.IsQuiting) //AI thread loop
                {
                    // The count is read without the lock as a quick test and checked again once
                    // the lock is held.
                    while (!General.Application.IsQuiting && jobsQueue.Count > 0)
                    {
                        DebugStats.StartGraph(DebugStats.GraphType.AIGeneration);
                        AIPrecalculationJob job;
                        jobsLock.Enter();
                        try
                        {
                            if (jobsQueue.Count == 0)
                            {
                                // After a burst of more than 100,000 queued jobs, an empty queue
                                // lets both collections shrink and resets the mark; the continue
                                // still runs the finally, so the lock is released.
                                if(maxJobsCapacity > 100000)
                                {
                                    jobsLookup.TrimExcess();
                                    jobsQueue.TrimExcess();
                                    maxJobsCapacity = 0;
                                }
                                continue;
                            }
                            job = jobsQueue.Dequeue();
                            // Removing the object from the lookup as it is dequeued lets it be
                            // queued again while this job runs.
                            jobsLookup.Remove(job.obj);
                        }
                        finally
                        {
                            jobsLock.Exit();
                        }

                        DebugStats.SetStat(DebugStats.NumberType.AIJobs, jobsQueue.Count);

                        try
                        {
                            switch (job.type)
                            {
                                case EAIPrecalculationJobType.PreRenderChunk:
                                    Chunk chunk = (Chunk)job.obj;
                                    // A chunk whose data is not full is dropped here, not
                                    // requeued.
                                    if (chunk.DataState == Chunk.ChunkDataState.DataFull)
                                    {
                                        chunk.PreRender(buffer);
                                    }

                                    break;
                                case EAIPrecalculationJobType.UpdateNeighbours:
                                    DataList dl = (DataList)job.obj;
                                    if (dl.IsAlive)
                                    {
                                        dl.ResolveNeighbours(false);
                                    }

                                    break;
                                case EAIPrecalculationJobType.MarkDataReady:
                                    Chunk chunkM = (Chunk)job.obj;
                                    chunkM.MarkReadyToNeighbours(true);
                                    break;
                                default:
                                    break;
                            }

                        }
                        catch (Exception e)
                        {
                            // An exception in one job is logged, and the loop moves on to the next
                            // job.
                            Log.WriteException("Exception in AIThreadLoop:", e);
                        }
                        DebugStats.StopGraph(DebugStats.GraphType.AIGeneration);
                    }

                    if(!General.Application.IsQuiting)
                    {
                        // A Set that arrives between the queue check and WaitOne leaves the event
                        // signalled, so WaitOne returns at once and no queued job is missed.
                        threadBusy = false;
                        threadEvent.WaitOne();
                        threadBusy = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the thread; the finally logs a warning unless the
                // application is quitting and clears threadActive, so OnQuit no longer signals.
                Log.WriteException("AI thread exception:", e);
            }
            finally
            {
                if(!General.Application.IsQuiting)
                {
                    Log.WriteWarning("AI thread stopped.");
                }
                threadActive = false;
                DebugStats.StopGraph(DebugStats.GraphType.AIGeneration);
            }
        }
    }
}
