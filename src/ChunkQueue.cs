/*
 * Sends chunks to players from one background thread, nearest requests first. Callers enqueue a
 * ChunkToSend with AddChunk and then call PokeThread, because only PokeThread and OnQuit set the
 * event the idle thread waits on. The thread drains the active min-heap by Desire and skips
 * requests whose player no longer needs data. It pauses while file saving or terrain generation
 * has too many jobs queued. After enough new requests, the pending entries are rescored with fresh
 * desires into the second heap, which then becomes the active one.
 */
using System;
using System.Threading;
using System.Diagnostics;

using Welremex;
using Welremex.Threading;
using Welremex.Collections.Threadsafe;
using Welremex.Collections;
using General.Settings;
using System.Runtime.CompilerServices;
using Server.TerrainGeneration;

public static class ChunkQueue
{

    /// <summary>
    /// Both heaps use the same min-first order (a &lt;= b), so the smallest Desire leaves first.
    /// Only the heap held in IncomingRequestActive takes adds and extracts; the other is the target
    /// of the next rescore.
    /// </summary>
    private static ThreadedBinaryHeap<float, ChunkToSend> IncomingRequests1 = new ThreadedBinaryHeap<float, ChunkToSend>(16, (a, b) => a <= b);
    private static ThreadedBinaryHeap<float, ChunkToSend> IncomingRequests2 = new ThreadedBinaryHeap<float, ChunkToSend>(16, (a, b) => a <= b);
    private static ThreadedBinaryHeap<float, ChunkToSend> IncomingRequestActive = IncomingRequests1;

    private static Thread thread;
    private static AutoResetEvent threadEvent = new AutoResetEvent(false);
    private static Variables variables = new Variables();

    [AutoVariable]
    public class Variables : VariablesHelper
    {
        /// <summary>
        /// MaxQueueSize is the file saver or terrain generator backlog above which sending pauses.
        /// RecalculatePriorityCooldownMS is the least time between two rescorings.
        /// </summary>
        public int MaxQueueSize = 500;
        public int RecalculatePriorityCooldownMS = 1500;
        public Variables() : base("gamedata/settings/server.json", "ChunkQueue") { }
    }

    /// <summary>
    /// Counts new requests since the last trigger. Once the count passes
    /// RecalculatePriorityNewChunks the rescore flag is set, so with the default of 5000 it is the
    /// 5001st new request that asks for a rescore.
    /// </summary>
    private static int NewRequests = 0;
    private static bool ToRecalculate = false;
    public static int RecalculatePriorityNewChunks = 5000;

    public static void Initialize()
    {
        General.Application.OnQuit(General.AppQuitPriority.Default, OnQuit, "Marking ChunkQueueThreads for quitting");
        thread = new Thread(ChunkSendingThread);
        thread.Start();
    }

    private static void OnQuit()
    {
        // Wakes the thread so it can see IsQuiting and leave; Interrupt is only a fallback after 10
        // ms.
        threadEvent.Set();
        Thread.Sleep(10);
        thread.Interrupt();//only needed if thread still not done.
    }

    /// <summary>
    /// Re-added requests pass IsNewRequest as false and do not count toward the rescore trigger.
    /// Adding does not wake the thread.
    /// </summary>
    public static void AddChunk(ChunkToSend chunkToSend, bool IsNewRequest = true)
    {
        if (IsNewRequest)
        {
            NewRequests++;
            if (NewRequests > RecalculatePriorityNewChunks)
            {
                NewRequests = 0;
                ToRecalculate = true;
            }
        }
        // Locked against a swap, so an add cannot land in the heap being drained by RecalculateTo.
        lock (threadEvent)
        {
            IncomingRequestActive.Add(chunkToSend.Desire, chunkToSend);
        }
    }

    public static void PokeThread()
    {
        threadEvent.Set();
    }

    private static void ChunkSendingThread()
    {
        try
        {
            while (!General.Application.IsQuiting)
            {
                // The stopwatch restarts on every wake, so after an idle wait at least
                // RecalculatePriorityCooldownMS of draining passes before a pending rescore runs.
                Stopwatch sinceRecalculation = Stopwatch.StartNew();
                while (IncomingRequestActive.Count > 0)
                {
                    if(ToRecalculate && sinceRecalculation.ElapsedMilliseconds > variables.RecalculatePriorityCooldownMS)
                    {
                        ToRecalculate = false;
                        lock (threadEvent)
                        {
                            // The swap happens first, then the old heap's entries move across with
                            // GetUpdatedDesire. Both steps run under the same lock that AddChunk
                            // takes.
                            if (IncomingRequestActive == IncomingRequests1)
                            {
                                IncomingRequestActive = IncomingRequests2;
                                IncomingRequests1.RecalculateTo(IncomingRequests2, c => c.GetUpdatedDesire());
                            }
                            else
                            {
                                IncomingRequestActive = IncomingRequests1;
                                IncomingRequests2.RecalculateTo(IncomingRequests1, c => c.GetUpdatedDesire());
                            }
                        }
                        sinceRecalculation.Reset();
                        sinceRecalculation.Start();
                    }

                    if (IncomingRequestActive.TryExtractKeyValueMin(out float desire, out ChunkToSend chunknew))
                    {
                        // Requests for players who no longer need data are dropped here.
                        // GetUpdatedDesire gives them 0, so after a rescore they come out first
                        // and are discarded quickly.
                        if (!chunknew.IsStillNeeded)
                        {
                            continue;
                        }
                        ProcessChunk(chunknew);
                        DebugStats.SetStat(DebugStats.NumberType.ChunkRequestsPending, IncomingRequestActive.Count);

                        // This is back-pressure: with the default of 500, sending waits in 1 ms
                        // steps while either queue holds more than 500 jobs. The wait is kept out
                        // of the ChunkQueue graph.
                        while (Welremex.Math.Max(ServerManager.fileSaver.QueuedJobCount, TerrainGenerator.UsedGenerator.QueueSize) > variables.MaxQueueSize)
                        {
                            DebugStats.StopGraph(DebugStats.GraphType.ChunkQueue);
                            Thread.Sleep(1);
                            DebugStats.StartGraph(DebugStats.GraphType.ChunkQueue);
                        }
                    }
                }
                DebugStats.StopGraph(DebugStats.GraphType.ChunkQueue);
                DebugStats.SetStat(DebugStats.NumberType.ChunkRequestsPending, IncomingRequestActive.Count);
                // Heaps that grew past 100000 slots during a burst are cut back to 100000 before
                // the thread waits.
                if (IncomingRequests1.Capacity > 100000)
                {
                    IncomingRequests1.ShrinkCapacity(100000);
                }
                if (IncomingRequests2.Capacity > 100000)
                {
                    IncomingRequests2.ShrinkCapacity(100000);
                }
                threadEvent.WaitOne();
                DebugStats.StartGraph(DebugStats.GraphType.ChunkQueue);
            }
        }
        catch (Exception e)
        {
            // An exception during shutdown, including the interrupt from OnQuit, is swallowed;
            // otherwise it is logged and rethrown.
            if (!General.Application.IsQuiting)
            {
                Log.WriteException("Exception in ChunkGenerationThread:", e);
                throw;
            }
        }
        finally
        {
            if (!General.Application.IsQuiting)
            {
                Log.WriteError("ChunkGenerationThread crashed. Wont send any chunks now :(");
            }
            else
            {
                Log.Write("ChunkGenerationThread stopped.");
            }
        }
    }

    private static void ProcessChunk(ChunkToSend chunkJob)
    {
        // A missing chunk is created empty so that the switch below can start loading it.
        Chunk chunk = World.GetChunk(chunkJob.Position);

        if (chunk == null)
        {
            chunk = World.CreateEmptyChunk(chunkJob.Position);
        }

        // Empty chunks gain the player as a receiver and then start loading. Chunks that are still
        // filling only gain the receiver. Full chunks are sent to the player directly and then to
        // every waiting receiver. Banner requests register no player, so they only start loading
        // or flush waiting receivers.
        switch (chunk.DataState)
        {
            case Chunk.ChunkDataState.Destroyed:
                {
                    return;
                }
            case Chunk.ChunkDataState.Empty:
                {
                    if (chunkJob.IsForPlayer)
                    {
                        chunk.AddReceivingPlayer(chunkJob.GoalPlayer);
                    }
                    chunk.LoadData();
                    break;
                }
            case Chunk.ChunkDataState.FillingData:
            case Chunk.ChunkDataState.DataMinusTrees:
                {
                    if (chunkJob.IsForPlayer)
                    {
                        chunk.AddReceivingPlayer(chunkJob.GoalPlayer);
                    }
                    break;
                }
            case Chunk.ChunkDataState.DataFull:
                {
                    if (chunkJob.IsForPlayer)
                    {
                        chunk.SendTo(chunkJob.GoalPlayer);
                    }

                    if (chunk.HasReceivingPlayers)
                    {
                        chunk.SendToReceivingPlayers();
                    }

                    break;
                }
            default: break;
        }
    }

}
