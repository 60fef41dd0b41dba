using System.Collections.Generic;
using NPC;
using Server.GrowableBlocks;
using Server.GuidedProjectiles;
using Server.NPCs;
using UnityEngine;
using Welremex.JSON;
using static ModLoader;
using Log = Welremex.Log;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// The startup hook's class; it only has to exist for the runtime to load this assembly.
/// </summary>
internal class StartupHook
{
	public static void Initialize()
	{
	}
}

/// <summary>
/// A mod's content: two guided projectiles sent when a player asks for the world, the second
/// ending first; an area job definition that makes no job; planks as a growable block of its own,
/// which keeps its definition when it is invalid and is looked up where a player moves to; and
/// banner hits of its monsters on a colony without colonists; and a bread recipe limited to 10
/// crafts, checked against a stockpile that holds more.
/// </summary>
[ModManager]
public class ServerMod : IAreaJobDefinition
{
	class Target : IGuidedProjectileTargetable
	{
		public Vector3 Position { get; set; }
	}

	class Projectile : GuidedProjectileBase
	{
		public Projectile(float distance) : base(new Vector3(0f, 60f, 0f), new GuidedProjectileSettings { speed = 8f }, new Target { Position = new Vector3(0f, 60f, distance) })
		{
		}

		public override void OnHit()
		{
			Log.Write("servertests projectile hit at {0}", Target.Position.z);
		}
	}

	class OwnBlock : IGrowableBlock
	{
		bool isValid = true;
		public IGrowableBlockDefinition Definition { get; set; }
		public Vector3Int Position { get; set; }
		public float Growth { get; set; }
		public byte CurrentStageIndex { get; set; }
		public double LastUpdateHours { get; set; }
		public bool IsValid { get { return isValid; } }
		public void OnStopTracking() { isValid = false; }
		public void SetInvalid() { isValid = false; }
		public JSONNode GetJSON() { return null; }
	}

	/// <summary>
	/// Its blocks are updated every 0.05 game hours (3 seconds) while they are valid.
	/// </summary>
	class OwnGrowable : IGrowableBlockDefinition
	{
		readonly List<IGrowableStage> stages = new List<IGrowableStage> { new GrowableDefinition.Stage { BlockType = "planks", BlockTypeIndex = ItemTypes.IndexLookup.GetIndex("planks") } };
		public IList<IGrowableStage> GrowableStages { get { return stages; } }
		public IGrowableBlock MakeGrowableBlock(Vector3Int position, ushort type, Players.Player player) { return new OwnBlock { Definition = this, Position = position }; }
		public void PrepareSaving(IGrowableBlock block) { }
		public void SaveBlock(IGrowableBlock block) { }
		public void FinishSaving() { }
		public void StartLoading() { }
		public void FinishLoading() { }

		public bool UpdateBlock(IGrowableBlock block, double timeNowHours, out double nextUpdateHours)
		{
			nextUpdateHours = timeNowHours + 0.05;
			return block.IsValid;
		}
	}

	static Recipe bread;

	[ModCallback(EModCallbackType.OnAddResearchables, "servertests.addrecipe")]
	static void AddRecipe()
	{
		bread = new Recipe("servertests.bread", new List<InventoryItem>(), new List<InventoryItem> { new InventoryItem(ItemTypes.IndexLookup.GetIndex("bread"), 1) }, 10);
		RecipeStorage.AddDefaultLimitTypeRecipe("servertests.bench", bread);
	}

	[ModCallback(EModCallbackType.AfterWorldLoad, "servertests.addcontent")]
	static void AddContent()
	{
		AreaJobTracker.RegisterAreaJobDefinition(new ServerMod());
		GrowableBlockManager.RegisterGrowableBlockType(new OwnGrowable());
	}

	[ModCallback(EModCallbackType.OnPlayerConnectedLate, "servertests.projectiles")]
	static void SendProjectiles(Players.Player player)
	{
		GuidedProjectileTracker.Register(new Projectile(8f));
		GuidedProjectileTracker.Register(new Projectile(2f));
		bool died = false;
		for (int i = 0; i < 8; i++)
		{
			died = Colony.Get(player).TakeMonsterHit(Welremex.Time.MillisecondsSinceStart, 10000);
		}
		Log.Write("servertests banner hits without colonists killed one: {0}", died);
		Log.Write("servertests bread crafted past its limit: {0}", bread.IsPossible(Stockpile.GetStockPile(player), new NPCInventory()));
	}

	[ModCallback(EModCallbackType.OnPlayerMoved, "servertests.growables")]
	static void LookUpGrowable(Players.Player player)
	{
		OwnBlock block;
		Log.Write("servertests growable of its own type: {0}", GrowableBlockManager.TryGetGrowableBlock(new Vector3Int(player.Position), out block));
	}

	public string Identifier { get { return "servertests.nojob"; } }
	public NPCType UsedNPCType { get { return default(NPCType); } }

	public IAreaJob CreateAreaJob(Players.Player owner, Vector3Int min, Vector3Int max, int npcID = 0)
	{
		Log.Write("servertests made no job");
		return null;
	}

	public IAreaJob CreateAreaJob(Players.Player owner, JSONNode node) { return null; }
	public void SaveJob(Players.Player owner, JSONNode node) { }
	public void FinishSaving() { }
	public void StartLoading() { }
	public void FinishLoading() { }
	public void OnRemove(IAreaJob job) { }
	public void CalculateSubPosition(IAreaJob job, ref Vector3Int positionSub) { }
	public void OnNPCAtJob(IAreaJob job, ref Vector3Int positionSub, ref NPCBase.NPCState state, ref bool shouldDumpInventory) { }
}
