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
/// ending first; an area job definition that makes no job; a growable block type of its own,
/// looked up where a player moves to; and banner hits of its monsters on a colony without
/// colonists.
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

	class OwnBlock : GrowableDefinition.Block
	{
	}

	[ModCallback(EModCallbackType.AfterWorldLoad, "servertests.addcontent")]
	static void AddContent()
	{
		AreaJobTracker.RegisterAreaJobDefinition(new ServerMod());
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
