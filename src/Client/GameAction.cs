using System.Collections.Generic;
using General.Networking;
using Shared;
using Welremex;

/// <summary>
/// Block changes made by the player. MakeBlock shows the change at once and sends it to the server
/// (C->S ChangeBlock); the server answers each in order (S->C BlockChangeRequestResult), which
/// hands out the drops of a removal or undoes a refused change.
/// </summary>
public static class GameAction
{
	private struct QueuedAction
	{
		public bool isPrimaryAction;
		public Vector3Int position;
		public ushort typeSelected;
	}

	private static readonly Queue<QueuedAction> queued = new Queue<QueuedAction>();

	public static bool HasActionQueued
	{
		get { return queued.Count > 0; }
	}

	public static void Reset()
	{
		queued.Clear();
	}

	/// <summary>
	/// The primary action removes the block hit; otherwise typeToBuild is placed against the side
	/// hit and one of the selected item is used up.
	/// </summary>
	public static void MakeBlock(ref PlayerClickedData data, bool isPrimaryAction)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.ChangeBlock);
			b.Write(isPrimaryAction);
			b.Write(data.VoxelHit);
			b.Write((byte)data.VoxelSideHit);
			b.Write(data.typeSelected);
			b.Write(data.typeToBuild);
			ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
		QueuedAction action = new QueuedAction
		{
			isPrimaryAction = isPrimaryAction,
			position = isPrimaryAction ? data.VoxelHit : data.VoxelBuild,
			typeSelected = data.typeSelected
		};
		queued.Enqueue(action);
		if (!isPrimaryAction)
		{
			Inventory.SubtractSelected();
			string onPlaceAudio = ItemTypes.GetType(data.typeToBuild).OnPlaceAudio;
			if (onPlaceAudio != null)
			{
				AudioManager.Play(data.VoxelBuild.Vector, onPlaceAudio, 1f);
			}
		}
		SetLocal(action.position, isPrimaryAction ? (ushort)0 : data.typeToBuild);
	}

	/// <summary>
	/// C->S RequestBlockChange: the server checks it and sends the change to every player near,
	/// this one too.
	/// </summary>
	public static void RequestBlockChange(Vector3Int position, ushort type)
	{
		using (ByteBuilder b = ByteBuilder.Get())
		{
			b.Write((ushort)ServerMessageType.RequestBlockChange);
			b.Write(position);
			b.Write(type);
			ClientWrapper.Send(b.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
		}
	}

	/// <summary>
	/// S->C BlockChangeRequestResult: bool done, s32 -1 or the type the block keeps, s32 n,
	/// InventoryItem x n dropped. Drops that do not fit the inventory go to the stockpile.
	/// </summary>
	public static void ReceiveBlockChangeResult(ByteReader reader)
	{
		bool done = reader.ReadBool();
		int typeKept = reader.ReadS32();
		int count = reader.ReadS32();
		for (int i = 0; i < count; i++)
		{
			InventoryItem item = new InventoryItem(reader);
			AddToInventory(item);
		}
		if (queued.Count == 0)
		{
			return;
		}
		QueuedAction action = queued.Dequeue();
		if (!done)
		{
			if (typeKept >= 0)
			{
				SetLocal(action.position, (ushort)typeKept);
			}
			if (!action.isPrimaryAction)
			{
				AddToInventory(new InventoryItem(action.typeSelected, 1));
			}
		}
	}

	private static void AddToInventory(InventoryItem item)
	{
		if (!Inventory.Add(ref item))
		{
			Stockpile.Add(item);
		}
	}

	/// <summary>
	/// The server sends this player no BlockChange for its own changes, so they are put in the
	/// client world here.
	/// </summary>
	private static void SetLocal(Vector3Int position, ushort type)
	{
		if (Data.World != null)
		{
			Data.World.SetTypeAt(position, type);
		}
	}
}
