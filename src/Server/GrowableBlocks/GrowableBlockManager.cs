using System;
using System.Collections.Generic;
using Welremex;
using Welremex.Collections;
using Shared;
using static ModLoader;

namespace Server.GrowableBlocks
{
    [ModLoader.ModManager]
    public static class GrowableBlockManager
    {
        public static List<IGrowableBlockDefinition> RegisteredDefinitions
        {
            get { return blockDefinitions; }
        }

        static readonly BinaryHeap<double, IGrowableBlock> blockQueue
            = new BinaryHeap<double, IGrowableBlock>(64, (a, b) => a < b);

        static readonly Dictionary<Vector3Int, IGrowableBlock> blockTable
            = new Dictionary<Vector3Int, IGrowableBlock>(64);

        static readonly Dictionary<ushort, IGrowableBlockDefinition> typeToBlockDefinition
            = new Dictionary<ushort, IGrowableBlockDefinition>();

        static readonly List<IGrowableBlockDefinition> blockDefinitions
            = new List<IGrowableBlockDefinition>();


        /// <summary>
        /// Registers a new growable block definition.
        /// </summary>
        /// <param name="definition">An instance of the new block definition.</param>
        public static void RegisterGrowableBlockType(IGrowableBlockDefinition definition)
        {
            var stages = definition.GrowableStages;

            // A definition with no stages is logged and skipped entirely, so none of its types are
            // hooked or looked up.
            if (stages.Count == 0)
            {
                Log.WriteError("Ran into growable block definition with 0 stages");
                return;
            }

            // Hook into block events.
            if (stages[0].BlockType != null)
            {
                // Only the first stage starts tracking when placed; placing a later-stage block
                // directly is not tracked.
                ItemTypesServer.RegisterOnAdd(stages[0].BlockType, StartTrackingBlock);
            }

            if (stages.Count > 1)
            {
                // Each stage except the last is hooked for removal and change, and declared able
                // to change into the next stage.
                for (int i = 0; i < stages.Count - 1; i++)
                {
                    var stage = stages[i];
                    var nextStage = stages[i + 1];
                    if (stage.BlockType != null)
                    {
                        ItemTypesServer.RegisterOnRemove(stage.BlockType, StopTrackingBlock);
                        ItemTypesServer.RegisterOnChange(stage.BlockType, OnStageGrew);
                        if (nextStage.BlockType != null)
                            ItemTypesServer.RegisterChangeTypes(stage.BlockType, new List<string> { nextStage.BlockType });
                    }
                }
            }

            var last = stages[stages.Count - 1];
            if (last.BlockType != null)
            {
                // The last stage can be removed but never changes, so it only needs the removal
                // hook.
                ItemTypesServer.RegisterOnRemove(last.BlockType, StopTrackingBlock);
            }

            // Initialize block lookup tables.
            for (int stage = 0; stage < stages.Count; stage++)
            {
                // Index 0 is skipped, so stages without a resolved type add no lookup entry.
                if (stages[stage].BlockTypeIndex != 0)
                {
                    // A later registration sharing a type index overwrites the earlier definition.
                    typeToBlockDefinition[stages[stage].BlockTypeIndex] = definition;
                }
            }

            blockDefinitions.Add(definition);
        }


        /// <summary>
        /// Registers a growable block instance for updates.
        /// </summary>
        /// <param name="block">An instance of a growable block that should be tracked or updated.</param>
        public static void RegisterGrowableBlock(IGrowableBlock block)
        {
            if (block != null)
            {
                // The update time is stamped now, but the block is queued with key 0, so it runs
                // on the very next Update.
                block.LastUpdateHours = TimeCycle.TotalTime;
                IGrowableBlock oldBlock;
                if (blockTable.TryGetValue(block.Position, out oldBlock))
                {
                    // The replaced block stays in the heap; marking it invalid is what lets its
                    // definition ignore it later.
                    oldBlock.SetInvalid();
                }
                blockTable[block.Position] = block;
                blockQueue.Add(0d, block);
            }
        }


        /// <summary>
        /// Begin tracking a block that has been placed in the world. This callback is registered to
        /// the OnBlockAdd event for the first block type in the definition's GrowableStages list.
        /// </summary>
        /// <param name="position">The position of the block.</param>
        /// <param name="type">The type of the block in its first stage of growth.</param>
        public static void StartTrackingBlock(Vector3Int position, ushort type, Players.Player player)
        {
            // Any existing entry is invalidated and dropped first so a failed lookup below leaves
            // nothing stale at this position.
            if (blockTable.Remove(position, out IGrowableBlock oldBlock)) oldBlock.SetInvalid();
            IGrowableBlockDefinition definition;
            if (typeToBlockDefinition.TryGetValue(type, out definition))
            {
                RegisterGrowableBlock(definition.MakeGrowableBlock(position, type, player));
            }
        }


        /// <summary>
        /// Stop tracking a block that has been removed from the world. This callback is registered to
        /// the OnBlockRemove event for the block types of each block definition stage (if it exists).
        /// </summary>
        /// <param name="position">The position of the block.</param>
        /// <param name="type">The type of the block in a growable block definition stage.</param>
        public static void StopTrackingBlock(Vector3Int position, ushort type, Players.Player player)
        {
            IGrowableBlock block;
            if (blockTable.TryGetValue(position, out block))
            {
                block.OnStopTracking();
                blockTable.Remove(position);
            }
        }

        public static void OnStageGrew(Vector3Int position, ushort typeOld, ushort typeNew, Players.Player player)
        {
        }

        public static bool TryGetGrowableBlock<T>(Vector3Int location, out T block) where T : IGrowableBlock
        {
            IGrowableBlock growableBlock;
            var success = blockTable.TryGetValue(location, out growableBlock) && growableBlock is T;
            // A miss or a hit of a different type gives the default value.
            block = success ? (T)growableBlock : default(T);
            return success;
        }

        public static bool TryGetGrowableBlockDefinitionInstance<T>(out T instance) where T : IGrowableBlockDefinition
        {
            var type = typeof(T);
            foreach (var definition in blockDefinitions)
            {
                // Exact type match only, so a subclass of T is not found.
                if (definition.GetType() == type)
                {
                    instance = (T)definition;
                    return true;
                }
            }

            instance = default(T);
            return false;
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnUpdate, "welremex.server.growables.update")]
        static void Update()
        {
            double time = TimeCycle.TotalTime;

            // Keys strictly below the current time are due; each block is removed from the heap
            // before updating.
            while (blockQueue.Count > 0 && blockQueue.PeekMinKey() < time)
            {
                var block = blockQueue.ExtractValueMin();
                if (block != null)
                {
                    var definition = block.Definition;
                    if (definition != null)
                    {
                        try
                        {
                            double nextUpdateTime;
                            if (definition.UpdateBlock(block, time, out nextUpdateTime))
                            {
                                // Returning true re-queues at the definition's chosen time; false
                                // also drops the position entry if it is still this block's.
                                blockQueue.Add(nextUpdateTime, block);
                            }
                            else if (blockTable.TryGetValue(block.Position, out IGrowableBlock tracked) && tracked == block)
                            {
                                blockTable.Remove(block.Position);
                            }
                        }
                        catch (Exception e)
                        {
                            // A throwing update is logged and the block is not re-queued, so it
                            // stops updating.
                            Log.WriteException(e);
                        }
                    }
                }
            }
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnQuit, "welremex.server.growableblocks.save")]
        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.growableblocks.save")]
        static void Save()
        {
            // No world selected means there is nothing to save to.
            if (ServerManager.WorldName == null)
                return;

            try
            {
                // Prepare all the definitions, so they may mark any blocks invalid to be skipped.
                for (int i = 0; i < blockQueue.Count; i++)
                {
                    var block = blockQueue.PeekValueAtIndex(i);
                    if (block != null && block.IsValid)
                    {
                        try
                        {
                            block.Definition.PrepareSaving(block);
                        }
                        catch (Exception e)
                        {
                            Log.WriteException(e);
                        }
                    }
                }

                // Save the blocks.
                for (int i = 0; i < blockQueue.Count; i++)
                {
                    var block = blockQueue.PeekValueAtIndex(i);
                    if (block != null && block.IsValid)
                    {
                        try
                        {
                            block.Definition.SaveBlock(block);
                        }
                        catch (Exception e)
                        {
                            Log.WriteException(e);
                        }
                    }
                }

                // Finish saving for the implementations.
                for (int i = 0; i < blockDefinitions.Count; i++)
                {
                    try
                    {
                        blockDefinitions[i].FinishSaving();
                    }
                    catch (Exception e)
                    {
                        Log.WriteException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteException("Exception in saving all growable blocks:", e);
            }
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.growableblocks.loadblocks")]
        static void Load()
        {
            // All definitions start loading before any finishes, so FinishLoading can rely on
            // every StartLoading having run.
            foreach (var definition in blockDefinitions)
            {
                try
                {
                    definition.StartLoading();
                }
                catch (Exception e)
                {
                    Log.WriteException(e);
                }
            }

            foreach (var definition in blockDefinitions)
            {
                try
                {
                    definition.FinishLoading();
                }
                catch (Exception e)
                {
                    Log.WriteException(e);
                }
            }
        }
    }
}
