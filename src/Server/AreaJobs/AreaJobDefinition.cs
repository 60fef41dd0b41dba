/*
 * Describes farm and forest jobs and does their work on behalf of each AreaJob. It picks the next
 * column to tend, plants into empty fertile spots and harvests blocks that have finished growing.
 * AreaJob holds the per-job state (worker, current column, whether to dump) and forwards its NPC
 * events here, passing its fields by ref so the definition can reset them. Saving collects every
 * job through SaveJob and then writes the file once in FinishSaving. Loading rebuilds the jobs and
 * re-attaches saved workers.
 */
using System.Collections.Generic;
using NPC;
using Server.GrowableBlocks;
using Server.NPCs;
using Welremex;
using Welremex.Helpers;
using Welremex.JSON;

/// <summary>
/// A farm or forest: on the layer above fertile ground it plants its first stage on every
/// spacing-th column from offsetX along x and harvests grown blocks that no longer grow into the
/// worker's inventory (a tree is felled with its leaves). Jobs are kept in
/// gamedata/savegames/(world)/areajobs/(key).json as {ownerID: [{min, max, npcID}, ...]}, npcID
/// being the worker's id (0 for none), who takes the job again on load.
/// </summary>
[ModLoader.ModManager]
public class AreaJobDefinition : IAreaJobDefinition
{
	readonly string identifier;
	readonly string plant;
	readonly string grown;
	readonly int spacing;
	readonly string leaves;
	readonly int offsetX;
	/// <summary>
	/// Holds per-owner arrays gathered between the SaveJob calls of one save and FinishSaving; it
	/// is null outside a save.
	/// </summary>
	JSONNode saving;

	public AreaJobDefinition(string identifier, string plant, string grown, int spacing = 1, string leaves = null, int offsetX = 0)
	{
		this.identifier = identifier;
		this.plant = plant;
		this.grown = grown;
		this.spacing = spacing;
		this.leaves = leaves;
		this.offsetX = offsetX;
	}

	public string Identifier
	{
		get { return identifier; }
	}

	public NPCType UsedNPCType
	{
		get { return NPCType.GetByKeyNameOrDefault("welremex.laborer"); }
	}

	string FilePath
	{
		get { return string.Format("gamedata/savegames/{0}/areajobs/{1}.json", ServerManager.WorldName, identifier); }
	}

	public IAreaJob CreateAreaJob(Players.Player owner, Vector3Int min, Vector3Int max, int npcID = 0)
	{
		AreaJob job = new AreaJob(this, owner, min, max);
		JobTracker.Add(job);
		NPCBase npc;
		// A saved worker is re-attached only if it still exists and has no other job, so loading
		// never takes a colonist away from a job it already holds.
		if (NPCTracker.TryGetNPC(npcID, out npc) && npc.Job == null)
		{
			npc.TakeJob(job);
			job.OnAssignedNPC(npc);
		}
		return job;
	}

	public IAreaJob CreateAreaJob(Players.Player owner, JSONNode node)
	{
		// A missing npcID falls back to 0, the value SaveAreaJob writes for a job without a
		// worker.
		return CreateAreaJob(owner, (Vector3Int)node["min"], (Vector3Int)node["max"], node.GetAsOrDefault("npcID", 0));
	}

	public void SaveJob(Players.Player owner, JSONNode node)
	{
		if (saving == null)
		{
			saving = new JSONNode();
		}
		JSONNode list;
		if (!saving.TryGetChild(owner.ID.ToString(), out list))
		{
			list = new JSONNode(NodeType.Array);
			saving[owner.ID.ToString()] = list;
		}
		list.AddToArray(node);
	}

	public void FinishSaving()
	{
		IOHelper.CreateDirectoryFromFile(FilePath);
		// With no jobs saved, an empty object is written, so the file never keeps removed jobs;
		// saving is then reset so the next save starts empty.
		JSON.Serialize(FilePath, saving ?? new JSONNode(), 2);
		saving = null;
	}

	public void StartLoading()
	{
		JSONNode root;
		if (!JSON.Deserialize(FilePath, out root, false))
		{
			return;
		}
		foreach (KeyValuePair<string, JSONNode> pair in root.LoopObject())
		{
			NetworkID id;
			// Keys that do not parse as a player id are skipped together with all their jobs.
			if (Players.TryGetIDFromFileName(pair.Key, out id))
			{
				foreach (JSONNode node in pair.Value.LoopArray())
				{
					AreaJobTracker.RegisterAreaJob(CreateAreaJob(Players.GetPlayer(id), node));
				}
			}
		}
	}

	public void FinishLoading()
	{
	}

	public void OnRemove(IAreaJob job)
	{
	}

	/// <summary>
	/// The first column of the area with work to do, or invalidPos when there is none.
	/// </summary>
	public void CalculateSubPosition(IAreaJob job, ref Vector3Int positionSub)
	{
		Vector3Int min = job.Minimum;
		// Columns run from min.x + offsetX and from min.z, both stepping by spacing, all on layer
		// min.y. For example, the berry farm (spacing 2, offsetX 1) over x and z 0..4 checks x 1
		// and 3 against z 0, 2 and 4.
		for (int x = min.x + offsetX; x <= job.Maximum.x; x += spacing)
		{
			for (int z = min.z; z <= job.Maximum.z; z += spacing)
			{
				Vector3Int position = new Vector3Int(x, min.y, z);
				if (CanPlant(position) || CanHarvest(position))
				{
					positionSub = position;
					return;
				}
			}
		}
		positionSub = Vector3Int.invalidPos;
	}

	public void OnNPCAtJob(IAreaJob job, ref Vector3Int positionSub, ref NPCBase.NPCState state, ref bool shouldDumpInventory)
	{
		// Planting is tried first; a column cannot be both plantable and harvestable, since
		// planting needs air and harvesting needs the grown type.
		if (CanPlant(positionSub))
		{
			ServerManager.TryChangeBlock(positionSub, ItemTypes.IndexLookup.GetIndex(plant));
		}
		else if (CanHarvest(positionSub))
		{
			ushort type = ItemTypes.IndexLookup.GetIndex(grown);
			ushort found;
			// Walks up from the column while the blocks are of the grown type, such as a tree's
			// logs, and rolls the type's drops once per block.
			for (Vector3Int position = positionSub; World.TryGetTypeAt(position, out found) && found == type; position = position.Add(0, 1, 0))
			{
				List<ItemTypes.ItemTypeDrops> drops = ItemTypes.GetType(type).OnRemoveItems;
				for (int i = 0; i < drops.Count; i++)
				{
					// Drops of the plant's own type are never kept; every other drop is added only
					// when the random roll falls within its chance.
					if (drops[i].item.Type != ItemTypes.IndexLookup.GetIndex(plant) && Random.NextDouble() <= drops[i].chance)
					{
						job.UsedNPC.Inventory.Add(drops[i].item);
					}
				}
			}
			ServerManager.TryChangeBlock(positionSub, 0);
			// Because leaves == null is in the loop condition, crops skip this loop. For trees it
			// clears the same offsets the tree was grown with, but only where those blocks are
			// still leaves of this kind.
			for (int i = 0; i < GrowableDefinition.LeavesOffsets.Count && leaves != null; i++)
			{
				Vector3Int position = positionSub + GrowableDefinition.LeavesOffsets[i];
				if (World.TryGetTypeAt(position, out found) && found == ItemTypes.IndexLookup.GetIndex(leaves))
				{
					ServerManager.TryChangeBlock(position, 0);
				}
			}
			// This makes the AreaJob send its worker to the stockpile next; planting alone keeps
			// it in the field.
			shouldDumpInventory = true;
		}
		// Always cleared, so the next GetJobLocation scans the area again for work.
		positionSub = Vector3Int.invalidPos;
	}

	bool CanPlant(Vector3Int position)
	{
		ushort type;
		ushort below;
		return World.TryGetTypeAt(position, out type) && type == 0 && World.TryGetTypeAt(position.Add(0, -1, 0), out below) && ItemTypes.GetType(below).IsFertile;
	}

	bool CanHarvest(Vector3Int position)
	{
		ushort type;
		IGrowableBlock growing;
		// A block still tracked by GrowableBlockManager is still growing. For the berry farm,
		// where plant and grown are the same bush, this check keeps a freshly planted bush from
		// being harvested at once.
		return World.TryGetTypeAt(position, out type) && type == ItemTypes.IndexLookup.GetIndex(grown) && !GrowableBlockManager.TryGetGrowableBlock(position, out growing);
	}

	/// <summary>
	/// Loading the jobs looks up their owners, so the players are loaded before.
	/// </summary>
	[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.registerareajobs")]
	[ModLoader.ModCallbackDependsOn("welremex.server.loadplayers")]
	[ModLoader.ModCallbackProvidesFor("welremex.server.loadareajobs")]
	static void Register()
	{
		// The plant and grown names are stages of the GrowableDefinition growables. Wheat is
		// planted as wheatstage1 and harvested at wheatstage3, its last stage; the forest plants
		// sappling and harvests logtemperate, which the grown tree places.
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.wheatfarm", "wheatstage1", "wheatstage3"));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.flaxfarm", "flaxstage1", "flaxstage2"));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.alkanetfarm", "alkanetstage1", "alkanetstage2"));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.hollyhockfarm", "hollyhockstage1", "hollyhockstage2"));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.wolfsbanefarm", "wolfsbanestage1", "wolfsbanestage2"));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.berryfarm", "berrybush", "berrybush", 2, offsetX: 1));
		AreaJobTracker.RegisterAreaJobDefinition(new AreaJobDefinition("welremex.temperateforest", "sappling", "logtemperate", 3, "leavestemperate"));
	}
}

/// <summary>
/// One area of a definition, worked by one laborer: it walks to the column the definition picks,
/// works it there, and after a harvest carries the yield to the stockpile.
/// </summary>
public class AreaJob : IAreaJob, IJob
{
	readonly AreaJobDefinition definition;
	readonly Players.Player owner;
	readonly Vector3Int minimum;
	readonly Vector3Int maximum;
	NPCBase usedNPC;
	bool isValid = true;
	/// <summary>
	/// Set after a harvest and cleared at the stockpile; CalculateGoal uses it to choose the
	/// stockpile over the job.
	/// </summary>
	bool shouldDump;
	/// <summary>
	/// The column being worked; invalidPos means none is chosen, so GetJobLocation asks the
	/// definition again.
	/// </summary>
	Vector3Int positionSub = Vector3Int.invalidPos;

	public AreaJob(AreaJobDefinition definition, Players.Player owner, Vector3Int min, Vector3Int max)
	{
		this.definition = definition;
		this.owner = owner;
		this.minimum = min;
		this.maximum = max;
	}

	public Vector3Int Minimum { get { return minimum; } }
	public Vector3Int Maximum { get { return maximum; } }
	public NPCBase UsedNPC { get { return usedNPC; } }
	public Players.Player Owner { get { return owner; } }
	public bool IsValid { get { return isValid; } }
	public Vector3Int KeyLocation { get { return minimum; } }
	public bool NeedsNPC { get { return usedNPC == null; } }
	public NPCType NPCType { get { return definition.UsedNPCType; } }
	public InventoryItem RecruitementItem { get { return default(InventoryItem); } }

	public void OnRemove()
	{
		isValid = false;
		definition.OnRemove(this);
	}

	public void SaveAreaJob()
	{
		definition.SaveJob(owner, new JSONNode().SetAs("min", (JSONNode)minimum).SetAs("max", (JSONNode)maximum).SetAs("npcID", usedNPC == null ? 0 : usedNPC.ID));
	}

	public void OnAssignedNPC(NPCBase npc)
	{
		usedNPC = npc;
	}

	public void OnRemovedNPC()
	{
		usedNPC = null;
	}

	public NPCBase.NPCGoal CalculateGoal(ref NPCBase.NPCState state)
	{
		return shouldDump ? NPCBase.NPCGoal.Stockpile : NPCBase.NPCGoal.Job;
	}

	public Vector3Int GetJobLocation()
	{
		if (!positionSub.IsValid)
		{
			// The definition may leave invalidPos when nothing needs doing; that value is returned
			// as it is, and the scan repeats on the next call.
			definition.CalculateSubPosition(this, ref positionSub);
		}
		return positionSub;
	}

	public void OnNPCAtJob(ref NPCBase.NPCState state)
	{
		definition.OnNPCAtJob(this, ref positionSub, ref state, ref shouldDump);
	}

	public void OnNPCAtStockpile(ref NPCBase.NPCState state)
	{
		shouldDump = false;
	}
}
