using System.Collections.Generic;
using Welremex;
using Server.AI;

/// <summary>
/// The walking data of a chunk: which blocks an NPC can stand in, the steps between them, and the
/// regions (DataList) they form. Built on the AI thread by PreRender.
/// </summary>
public partial class Chunk
{
	public enum ChunkAIState : byte
	{
		None,
		QueuedUpdate,
		Full
	}

	/// <summary>
	/// Side steps in the order of the EDataListNodeConnection bit pairs: left (-x), right (+x),
	/// forward (+z), back (-z).
	/// </summary>
	static readonly Vector3Byte[] aiSides = new Vector3Byte[]
	{
		new Vector3Byte(-1, 0, 0),
		new Vector3Byte(1, 0, 0),
		new Vector3Byte(0, 0, 1),
		new Vector3Byte(0, 0, -1)
	};

	readonly Welremex.Threading.SpinLock aiWriteLock = new Welremex.Threading.SpinLock();
	/// <summary>
	/// The region of each standing node by block index; null when the chunk has none.
	/// </summary>
	DataList[] aiAssociatedLists;
	int aiGeneration;

	public ChunkAIState AIState { get; set; }

	public void LockWriteAI()
	{
		aiWriteLock.Enter();
	}

	public void UnlockWriteAI()
	{
		aiWriteLock.Exit();
	}

	internal bool IsAIGenerationAlive(int generation)
	{
		return generation == aiGeneration && DataState != ChunkDataState.Destroyed;
	}

	/// <summary>
	/// The region whose node is at position, or null. lists is the lookup table to read; null reads
	/// the chunk's current one.
	/// </summary>
	public DataList GetAssociatedList(Vector3Byte position, DataList[] lists)
	{
		if (lists == null)
		{
			lists = aiAssociatedLists;
		}
		return lists == null ? null : lists[position.Index];
	}

	/// <summary>
	/// Queues a rebuild of the walking data of the chunks around this one (which read its border
	/// blocks) that have such data, and of this chunk itself when includeSelf is set.
	/// </summary>
	public void MarkReadyToNeighbours(bool includeSelf)
	{
		if (includeSelf)
		{
			AIManager.QueuePreRenderChunk(this);
		}
		for (int x = -1; x <= 1; x++)
		{
			for (int y = -1; y <= 1; y++)
			{
				for (int z = -1; z <= 1; z++)
				{
					if (x == 0 && y == 0 && z == 0)
					{
						continue;
					}
					Chunk other = World.GetChunk(Position.Add(x * LENGTH, y * HEIGHT, z * LENGTH));
					if (other != null && other.AIState != ChunkAIState.None)
					{
						AIManager.QueuePreRenderChunk(other);
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds the walking data from the blocks of this chunk and the ones around it, publishes it
	/// (older regions die) and links the new regions to the neighbouring ones.
	/// </summary>
	public void PreRender(TraversabilityBuffer buffer)
	{
		buffer.mainChunk = this;
		for (int a = 0; a < LENGTH; a++)
		{
			for (int b = 0; b < LENGTH; b++)
			{
				for (int c = 0; c < HEIGHT; c++)
				{
					buffer.Set(a, c, b, ItemTypes.Solids[blocks[new Vector3Byte(a, c, b).Index]] ? TraversabilityBuffer.EFlags.IsSolid : TraversabilityBuffer.EFlags.None);
				}
				buffer.Set(a, -1, b, GetSolidFlag(a, -1, b));
				buffer.Set(a, HEIGHT, b, GetSolidFlag(a, HEIGHT, b));
				buffer.Set(-1, a, b, GetSolidFlag(-1, a, b));
				buffer.Set(LENGTH, a, b, GetSolidFlag(LENGTH, a, b));
				buffer.Set(a, b, -1, GetSolidFlag(a, b, -1));
				buffer.Set(a, b, LENGTH, GetSolidFlag(a, b, LENGTH));
			}
		}

		for (int x = 0; x < LENGTH; x++)
		{
			for (int y = 0; y < HEIGHT; y++)
			{
				for (int z = 0; z < LENGTH; z++)
				{
					bool isSolid, aboveIsSolid, belowIsSolid;
					if (buffer.TryIsSolid(x, y, z, out isSolid) && !isSolid &&
						buffer.TryIsSolid(x, y + 1, z, out aboveIsSolid) && !aboveIsSolid &&
						buffer.TryIsSolid(x, y - 1, z, out belowIsSolid) && belowIsSolid)
					{
						buffer[x, y, z] |= TraversabilityBuffer.EFlags.IsTraversable;
					}
				}
			}
		}

		int generation = aiGeneration + 1;
		byte[] connections = new byte[BLOCKSPERCHUNK];
		DataList[] table = null;
		List<DataList> lists = new List<DataList>();
		List<Vector3Byte> nodes = new List<Vector3Byte>();
		List<DataListConnectionLocal> outgoing = new List<DataListConnectionLocal>();
		Queue<Vector3Byte> open = new Queue<Vector3Byte>();

		for (int i = 0; i < BLOCKSPERCHUNK; i++)
		{
			Vector3Byte seed = new Vector3Byte(i / (LENGTH * HEIGHT), i / LENGTH % HEIGHT, i % LENGTH);
			TraversabilityBuffer.EFlags seedFlags = buffer[seed.x, seed.y, seed.z];
			if ((seedFlags & TraversabilityBuffer.EFlags.IsTraversable) == 0 || (seedFlags & TraversabilityBuffer.EFlags.IsProcessed) != 0)
			{
				continue;
			}
			buffer[seed.x, seed.y, seed.z] = seedFlags | TraversabilityBuffer.EFlags.IsProcessed;
			open.Enqueue(seed);
			// Steps are symmetric, so following them from one node reaches its whole region.
			while (open.Count > 0)
			{
				Vector3Byte node = open.Dequeue();
				nodes.Add(node);
				for (int side = 0; side < aiSides.Length; side++)
				{
					Vector3Byte next = node + aiSides[side];
					Traversability traversability = buffer.GetTraversability(next);
					bool headroom;
					if (traversability == Traversability.None ||
						(traversability == Traversability.Up && !(buffer.TryIsSolid(node.x, node.y + 2, node.z, out headroom) && !headroom)))
					{
						continue;
					}
					int kind = traversability == Traversability.Down ? 1 : (traversability == Traversability.Straight ? 2 : 3);
					Vector3Byte target = new Vector3Byte(next.x, next.y + (kind - 2), next.z);
					if (target.x < 0 || target.y < 0 || target.z < 0 || target.x >= LENGTH || target.y >= HEIGHT || target.z >= LENGTH)
					{
						outgoing.Add(new DataListConnectionLocal(node, target));
						continue;
					}
					connections[node.Index] |= (byte)(kind << (side * 2));
					TraversabilityBuffer.EFlags targetFlags = buffer[target.x, target.y, target.z];
					if ((targetFlags & TraversabilityBuffer.EFlags.IsProcessed) == 0)
					{
						buffer[target.x, target.y, target.z] = targetFlags | TraversabilityBuffer.EFlags.IsProcessed;
						open.Enqueue(target);
					}
				}
			}

			DataList list = new DataList(this, generation, connections, nodes, outgoing);
			if (table == null)
			{
				table = new DataList[BLOCKSPERCHUNK];
			}
			for (int n = 0; n < nodes.Count; n++)
			{
				table[nodes[n].Index] = list;
			}
			lists.Add(list);
			nodes.Clear();
			outgoing.Clear();
		}

		LockWriteAI();
		try
		{
			aiAssociatedLists = table;
			aiGeneration = generation;
			AIState = ChunkAIState.Full;
		}
		finally
		{
			UnlockWriteAI();
		}

		for (int i = 0; i < lists.Count; i++)
		{
			lists[i].ResolveNeighbours(true);
		}
	}

	TraversabilityBuffer.EFlags GetSolidFlag(int x, int y, int z)
	{
		bool isSolid;
		if (World.TryIsSolid(Position.Add(x, y, z), out isSolid) && isSolid)
		{
			return TraversabilityBuffer.EFlags.IsSolid;
		}
		return TraversabilityBuffer.EFlags.None;
	}
}
