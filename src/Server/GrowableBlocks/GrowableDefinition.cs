/*
 * Grows tracked crop and tree blocks through their stage types by game time. UpdateBlock adds the
 * elapsed hours as a fraction of a stage and swaps the block's type when a stage completes. Each
 * Block carries its own growth fraction, stage index and last update hour, which the manager
 * passes back on every update and which saving and loading write and read. Saving collects all
 * blocks through SaveBlock before FinishSaving writes them as one array. LeavesOffsets is shared
 * with the forest area job, which clears the same leaves when it fells a tree.
 */
using System.Collections.Generic;
using Welremex;
using Welremex.Helpers;
using Welremex.JSON;
using static Players;

namespace Server.GrowableBlocks
{
    /// <summary>
    /// A crop or tree that steps through its stage types, each after HoursPerStage game hours. A
    /// crop is grown at its last stage; a tree (Log set) replaces its one stage by a tree of Log and
    /// Leaves. Grown blocks are no longer tracked. The tracked blocks are kept in
    /// gamedata/savegames/(world)/growables/(name).json.
    /// </summary>
    [ModLoader.ModManager]
    public class GrowableDefinition : IGrowableBlockDefinition
    {
        public class Stage : IGrowableStage
        {
            public string BlockType { get; set; }
            public ushort BlockTypeIndex { get; set; }
            public float GrowthTime { get; set; }
        }

        public class Block : IGrowableBlock
        {
            public IGrowableBlockDefinition Definition { get; set; }
            public Vector3Int Position { get; set; }
            public float Growth { get; set; }
            public byte CurrentStageIndex { get; set; }
            public double LastUpdateHours { get; set; }

            /// <summary>
            /// Clearing Definition is what marks a block invalid, both when tracking stops and
            /// through SetInvalid.
            /// </summary>
            public bool IsValid
            {
                get { return Definition != null; }
            }

            public void OnStopTracking()
            {
                SetInvalid();
            }

            public void SetInvalid()
            {
                Definition = null;
            }

            public JSONNode GetJSON()
            {
                // A block is saved as its position's JSON plus stage, growth and hours fields,
                // which StartLoading reads back.
                return ((JSONNode)Position).SetAs("stage", CurrentStageIndex).SetAs("growth", Growth).SetAs("hours", LastUpdateHours);
            }
        }

        /// <summary>
        /// Leaves around the top of a tree whose trunk is TrunkHeight logs high.
        /// </summary>
        public const int TrunkHeight = 4;
        /// <summary>
        /// Filled once in the static constructor and read by this class and by the forest job; the
        /// offsets are measured from the base of the trunk.
        /// </summary>
        public static readonly List<Vector3Int> LeavesOffsets = new List<Vector3Int>();

        public string Log;
        public string Leaves;
        readonly string name;
        readonly float hoursPerStage;
        readonly List<IGrowableStage> stages = new List<IGrowableStage>();
        JSONNode saving;

        static GrowableDefinition()
        {
            // Covers layers TrunkHeight-2 to TrunkHeight (2 to 4). The two lower layers get the 8
            // blocks around the trunk and the top layer gets all 9, centre included, giving 25
            // offsets.
            for (int y = TrunkHeight - 2; y <= TrunkHeight; y++)
            {
                for (int x = -1; x <= 1; x++)
                {
                    for (int z = -1; z <= 1; z++)
                    {
                        if (x != 0 || z != 0 || y == TrunkHeight)
                        {
                            LeavesOffsets.Add(new Vector3Int(x, y, z));
                        }
                    }
                }
            }
        }

        public GrowableDefinition(string name, float hoursPerStage, params string[] stageTypes)
        {
            this.name = name;
            this.hoursPerStage = hoursPerStage;
            for (int i = 0; i < stageTypes.Length; i++)
            {
                // The first stage takes no time because it is the planted state; every later stage
                // takes hoursPerStage. GetIndex runs here, so the item types must already exist.
                stages.Add(new Stage { BlockType = stageTypes[i], BlockTypeIndex = ItemTypes.IndexLookup.GetIndex(stageTypes[i]), GrowthTime = i == 0 ? 0f : hoursPerStage });
            }
        }

        public IList<IGrowableStage> GrowableStages
        {
            get { return stages; }
        }

        string FilePath
        {
            get { return string.Format("gamedata/savegames/{0}/growables/{1}.json", ServerManager.WorldName, name); }
        }

        public IGrowableBlock MakeGrowableBlock(Vector3Int position, ushort type, Player player)
        {
            byte stage = 0;
            // Matches the placed type to its stage; a type that matches no earlier stage ends at
            // the last index, so for wheat, wheatstage2 gives 1 and any other type gives 2.
            while (stage < stages.Count - 1 && stages[stage].BlockTypeIndex != type)
            {
                stage++;
            }
            return new Block { Definition = this, Position = position, CurrentStageIndex = stage };
        }

        public void PrepareSaving(IGrowableBlock block)
        {
        }

        public void SaveBlock(IGrowableBlock block)
        {
            if (saving == null)
            {
                saving = new JSONNode(NodeType.Array);
            }
            saving.AddToArray(block.GetJSON());
        }

        public void FinishSaving()
        {
            IOHelper.CreateDirectoryFromFile(FilePath);
            // With no blocks, an empty array is written; saving is then reset for the next save.
            JSON.Serialize(FilePath, saving ?? new JSONNode(NodeType.Array), 2);
            saving = null;
        }

        public void StartLoading()
        {
            JSONNode root;
            if (!JSON.Deserialize(FilePath, out root, false))
            {
                return;
            }
            foreach (JSONNode node in root.LoopArray())
            {
                Block block = new Block { Definition = this, Position = (Vector3Int)node, CurrentStageIndex = node.GetAs<byte>("stage"), Growth = node.GetAs<float>("growth") };
                GrowableBlockManager.RegisterGrowableBlock(block);
                // Registering stamps the clock, which is not loaded yet; the saved hour counts.
                block.LastUpdateHours = node.GetAs<double>("hours");
            }
        }

        public void FinishLoading()
        {
        }

        /// <summary>
        /// A block whose world is not loaded at its position tries again a little later.
        /// </summary>
        public bool UpdateBlock(IGrowableBlock block, double timeNowHours, out double nextUpdateHours)
        {
            // Growth is measured in stages. For wheat (12 hours), 6 hours since the last update
            // add 0.5 to a growth of 0, and the next update is due after the remaining 0.5 × 12 =
            // 6 hours.
            block.Growth += (float)((timeNowHours - block.LastUpdateHours) / hoursPerStage);
            block.LastUpdateHours = timeNowHours;
            nextUpdateHours = timeNowHours + (1f - block.Growth) * hoursPerStage;
            if (block.Growth < 1f)
            {
                return true;
            }
            // From here the block is due for a stage change; if the change fails, it retries 0.05
            // hours later.
            nextUpdateHours = timeNowHours + 0.05;
            int next = block.CurrentStageIndex + 1;
            if (next < stages.Count)
            {
                if (!ServerManager.TryChangeBlock(block.Position, stages[next].BlockTypeIndex))
                {
                    return true;
                }
                block.CurrentStageIndex = (byte)next;
                // The surplus over one stage is kept and the next update is due at once, so a long
                // gap can advance several stages in a row.
                block.Growth -= 1f;
                nextUpdateHours = timeNowHours;
                // Returns false once the block reaches its last stage (for wheat, moving to index
                // 2 of 3), which is when a crop counts as grown.
                return next < stages.Count - 1;
            }
            if (Log == null)
            {
                // A single-stage crop such as berry is grown as soon as its first stage time has
                // passed.
                return false;
            }
            ushort log = ItemTypes.IndexLookup.GetIndex(Log);
            // Only the base log's change is checked; if it fails, the sapling stays and the whole
            // tree is tried again later.
            if (!ServerManager.TryChangeBlock(block.Position, log))
            {
                return true;
            }
            // The base plus y 1 to 3 gives TrunkHeight logs, so the two lower leaf rings wrap the
            // top two logs and the top layer caps the trunk.
            for (int y = 1; y < TrunkHeight; y++)
            {
                ServerManager.TryChangeBlock(block.Position.Add(0, y, 0), log);
            }
            ushort type;
            for (int i = 0; i < LeavesOffsets.Count; i++)
            {
                Vector3Int position = block.Position + LeavesOffsets[i];
                // Leaves are placed only into air, so existing blocks around the tree are not
                // replaced.
                if (World.TryGetTypeAt(position, out type) && type == 0)
                {
                    ServerManager.TryChangeBlock(position, ItemTypes.IndexLookup.GetIndex(Leaves));
                }
            }
            return false;
        }

        /// <summary>
        /// Runs after item types are defined, so the stage names resolve to indices.
        /// </summary>
        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.growableblocks.register")]
        [ModLoader.ModCallbackProvidesFor("welremex.server.growableblocks.loadblocks")]
        static void Register()
        {
            // Growth times are hours per stage; the stage names match the area jobs' plant and
            // grown types.
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("wheat", 12f, "wheatstage1", "wheatstage2", "wheatstage3"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("flax", 24f, "flaxstage1", "flaxstage2"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("alkanet", 24f, "alkanetstage1", "alkanetstage2"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("hollyhock", 24f, "hollyhockstage1", "hollyhockstage2"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("wolfsbane", 24f, "wolfsbanestage1", "wolfsbanestage2"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("berry", 24f, "berrybush"));
            GrowableBlockManager.RegisterGrowableBlockType(new GrowableDefinition("temperatetree", 48f, "sappling") { Log = "logtemperate", Leaves = "leavestemperate" });
        }
    }
}
