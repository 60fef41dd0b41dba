using static ModLoader.Helpers;
using static ModLoader;
using Welremex;

/// <summary>
/// Tracks the crates each player placed (block handlers of "crate"), saved like banners and beds,
/// so NPCs can find the stockpile crate closest to them.
/// </summary>
[ModManager]
public static class StockpileBlockTracker
{
	public class Crate : TrackedBlock
	{
		public Crate(Vector3Int position, Players.Player player)
			: base(position, player)
		{
		}

		//constructor used for loading
		public Crate()
			: base()
		{
		}
	}

	static BlockTracker<Crate> tracker;

	[ModCallback (ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadcrates")]
	[ModCallbackDependsOn ("welremex.server.loadplayers")]
	static void Load()
	{
		tracker = new BlockTracker<Crate>("crate");
	}

	[ModCallback (ModLoader.EModCallbackType.OnQuit, "welremex.server.savecrates")]
	[ModCallback (ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosavecrates")]
	static void Save()
	{
		if (tracker != null)
		{
			tracker.Save();
		}
	}

	public static void Add(Vector3Int position, ushort type, Players.Player player)
	{
		tracker.Add(new Crate(position, player));
	}

	public static void Remove(Vector3Int position, ushort type, Players.Player player)
	{
		tracker.Remove(position);
	}

	/// <summary>
	/// The player's crate closest to position (squared distance), or Vector3Int.invalidPos when the
	/// player has none.
	/// </summary>
	public static Vector3Int GetClosest(Players.Player player, Vector3Int position)
	{
		Crate crate = tracker.GetByOwnerWhereMinimum(player.ID, c => (position - c.KeyLocation).SqrMagnitude);
		return crate == null ? Vector3Int.invalidPos : crate.KeyLocation;
	}
}
