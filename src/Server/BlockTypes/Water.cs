using System.Collections.Generic;
using BlockTypes.Builtin;
using Welremex;

/// <summary>
/// Water flows into the air below and beside it (never up), one step per SpreadIntervalMS. New
/// water, and water next to a block that became air, is queued to flow on the next step.
/// </summary>
public static class Water
{
	public static long SpreadIntervalMS = 500;

	static List<Vector3Int> queued = new List<Vector3Int>();
	static List<Vector3Int> spreading = new List<Vector3Int>();
	static long nextSpread;

	static readonly Vector3Int[] flowOffsets = new Vector3Int[]
	{
		new Vector3Int(0, -1, 0),
		new Vector3Int(1, 0, 0),
		new Vector3Int(-1, 0, 0),
		new Vector3Int(0, 0, 1),
		new Vector3Int(0, 0, -1)
	};

	public static void OnAdd(Vector3Int position, ushort type, Players.Player player)
	{
		Queue(position);
	}

	/// <summary>
	/// A block beside or below the water became air (the block above does not matter).
	/// </summary>
	public static void OnUpdateAdjacent(ItemTypesServer.OnUpdateData data)
	{
		if (data.changedNewType == 0 && data.updateOffset != new Vector3Int(0, -1, 0))
		{
			Queue(data.updatePosition);
		}
	}

	public static void Tick()
	{
		long now = Welremex.Time.MillisecondsSinceStart;
		if (now < nextSpread)
		{
			return;
		}
		nextSpread = now + SpreadIntervalMS;
		List<Vector3Int> swap = spreading;
		spreading = queued;
		queued = swap;
		for (int i = 0; i < spreading.Count; i++)
		{
			Vector3Int position = spreading[i];
			ushort type;
			if (!World.TryGetTypeAt(position, out type) || type != BuiltinBlocks.Water)
			{
				continue;
			}
			for (int j = 0; j < flowOffsets.Length; j++)
			{
				Vector3Int next = position + flowOffsets[j];
				if (World.TryGetTypeAt(next, out type) && type == 0)
				{
					ServerManager.TryChangeBlock(next, BuiltinBlocks.Water, ServerManager.SetBlockFlags.Default);
				}
			}
		}
		spreading.Clear();
	}

	static void Queue(Vector3Int position)
	{
		queued.Add(position);
	}
}
