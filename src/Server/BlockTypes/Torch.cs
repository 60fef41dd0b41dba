using BlockTypes.Builtin;
using Welremex;

/// <summary>
/// A torch stands on the block below it, or hangs on the side block it was placed against
/// (torchx- on the block at x-1, torchx+ at x+1, likewise z); it is removed when that block is no
/// longer solid.
/// </summary>
public static class Torch
{
	public static void OnUpdateAdjacent(ItemTypesServer.OnUpdateData data)
	{
		Vector3Int support;
		if (data.updateType == BuiltinBlocks.TorchXN)
		{
			support = new Vector3Int(-1, 0, 0);
		}
		else if (data.updateType == BuiltinBlocks.TorchXP)
		{
			support = new Vector3Int(1, 0, 0);
		}
		else if (data.updateType == BuiltinBlocks.TorchZN)
		{
			support = new Vector3Int(0, 0, -1);
		}
		else if (data.updateType == BuiltinBlocks.TorchZP)
		{
			support = new Vector3Int(0, 0, 1);
		}
		else
		{
			support = new Vector3Int(0, -1, 0);
		}
		// The changed block is the support when it lies at -updateOffset from the torch.
		if (Vector3Int.zero - data.updateOffset == support && !ItemTypes.Solids[data.changedNewType])
		{
			ServerManager.TryChangeBlock(data.updatePosition, 0, ServerManager.SetBlockFlags.Default);
		}
	}
}
