using General.Compression;
using Welremex;
using Welremex.Threading;
using BufferData = ChunkMesh.BufferData;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// A 16x16x16 part of the client's world as the server sent it. Blocks are indexed x * 256 + y * 16
/// + z, as on the server. chunkType says how far it got: RequestedData, Written (has its blocks),
/// MakingMesh, Full (its mesh matches its blocks).
/// </summary>
public class Chunk
{
	public readonly Vector3Int chunkPosition;
	public ChunkType chunkType;
	public ChunkMesh mesh;

	ushort[] blocks;
	bool hasWater;
	bool closeMesh;
	readonly ReadWriteSpinLock blockLock = new ReadWriteSpinLock();

	public Chunk(Vector3Int chunkPosition)
	{
		this.chunkPosition = chunkPosition;
	}

	public bool HasWater
	{
		get { return hasWater; }
	}

	public void LockRead()
	{
		blockLock.EnterReader();
	}

	public void UnlockRead()
	{
		blockLock.ExitReader();
	}

	/// <summary>
	/// Takes the blocks from a ReceiveChunk message, replacing any it had.
	/// </summary>
	public void SetData(ByteReader reader)
	{
		ushort[] newBlocks = new ushort[4096];
		SimpleCompression.DecompressChunkData(reader, ref newBlocks);
		SpecialRemoveAll();
		blockLock.EnterWriter();
		try
		{
			blocks = newBlocks;
			hasWater = false;
			for (int i = 0; i < 4096; i++)
			{
				if (blocks[i] == BlockTypes.Builtin.BuiltinBlocks.Water)
				{
					hasWater = true;
					break;
				}
			}
			chunkType = ChunkType.Written;
		}
		finally
		{
			blockLock.ExitWriter();
		}
		for (int i = 0; i < 4096; i++)
		{
			ushort type = blocks[i];
			if (type != 0 && ItemTypesClient.RequiresSpecialAction(type))
			{
				ItemTypesClient.SpecialLoad(ToWorld(i), type, true);
			}
		}
	}

	public void SetTypeAt(Vector3Byte local, ushort type)
	{
		int index = local.Index;
		ushort old;
		blockLock.EnterWriter();
		try
		{
			old = blocks[index];
			blocks[index] = type;
			if (type == BlockTypes.Builtin.BuiltinBlocks.Water)
			{
				hasWater = true;
			}
			chunkType = ChunkType.Written;
		}
		finally
		{
			blockLock.ExitWriter();
		}
		Vector3Int position = local.ToWorld(chunkPosition);
		if (old != 0 && ItemTypesClient.RequiresSpecialAction(old))
		{
			ItemTypesClient.SpecialRemove(position, old, true);
		}
		if (type != 0 && ItemTypesClient.RequiresSpecialAction(type))
		{
			ItemTypesClient.SpecialLoad(position, type, true);
		}
	}

	public bool TryGetTypeAt(Vector3Byte local, out ushort type)
	{
		blockLock.EnterReader();
		try
		{
			if (chunkType < ChunkType.Written)
			{
				type = 0;
				return false;
			}
			type = blocks[local.Index];
			return true;
		}
		finally
		{
			blockLock.ExitReader();
		}
	}

	/// <summary>
	/// Read under LockRead, while the chunk is at least Written.
	/// </summary>
	public ushort GetTypeAt(int index)
	{
		return blocks[index];
	}

	Vector3Int ToWorld(int index)
	{
		return chunkPosition.Add(index >> 8, (index >> 4) & 15, index & 15);
	}

	static BufferData GetBufferData(ushort type)
	{
		if (type == 0 || ItemTypesClient.HasCustomMesh[type])
		{
			return BufferData.Ignore;
		}
		if (type == BlockTypes.Builtin.BuiltinBlocks.Water)
		{
			return BufferData.WaterBlock;
		}
		return BufferData.TerrainBlock;
	}

	/// <summary>
	/// Writes the block state of every block (same index) into the buffer.
	/// </summary>
	public void MeshingFillBuffer(BufferData[] buffer)
	{
		LockRead();
		try
		{
			for (int i = 0; i < 4096; i++)
			{
				buffer[i] = GetBufferData(blocks[i]);
			}
		}
		finally
		{
			UnlockRead();
		}
	}

	/// <summary>
	/// Writes the 16x16 face of this chunk that faces the asking chunk; side is where this chunk
	/// lies from it (0 +X, 1 -X, 2 +Y, 3 -Y, 4 +Z, 5 -Z). The face is indexed by the two other
	/// axes in x, y, z order (a +X face at y * 16 + z). The caller holds LockRead.
	/// </summary>
	public void FillMeshBufferSide(int side, BufferData[] buffer)
	{
		for (int a = 0; a < 16; a++)
		{
			for (int b = 0; b < 16; b++)
			{
				int index;
				switch (side)
				{
					case 0: index = 0 * 256 + a * 16 + b; break;
					case 1: index = 15 * 256 + a * 16 + b; break;
					case 2: index = a * 256 + 0 * 16 + b; break;
					case 3: index = a * 256 + 15 * 16 + b; break;
					case 4: index = a * 256 + b * 16 + 0; break;
					default: index = a * 256 + b * 16 + 15; break;
				}
				buffer[a * 16 + b] = GetBufferData(blocks[index]);
			}
		}
	}

	/// <summary>
	/// Builds the mesh from the blocks and the neighbours' faces (main thread).
	/// </summary>
	public void BuildMesh(ChunkMesh.BufferDataCollection buffer)
	{
		if (mesh == null)
		{
			mesh = new ChunkMesh(chunkPosition);
			closeMesh = Data.World.IsCloseMesh(chunkPosition);
		}
		chunkType = ChunkType.MakingMesh;
		mesh.FillAll(this, buffer);
		mesh.WriteMesh(chunkPosition);
		chunkType = ChunkType.Full;
	}

	public void SetCloseMesh(bool state)
	{
		if (closeMesh != state)
		{
			closeMesh = state;
			if (mesh != null)
			{
				mesh.SetCloseMesh(state);
			}
		}
	}

	public void OnNewOrigin()
	{
		if (mesh != null)
		{
			mesh.OnNewOrigin();
		}
	}

	void SpecialRemoveAll()
	{
		if (blocks == null)
		{
			return;
		}
		for (int i = 0; i < 4096; i++)
		{
			ushort type = blocks[i];
			if (type != 0 && ItemTypesClient.RequiresSpecialAction(type))
			{
				ItemTypesClient.SpecialRemove(ToWorld(i), type, true);
			}
		}
	}

	/// <summary>
	/// Dropped from the world while it stays loaded: its special blocks go too.
	/// </summary>
	public void Unload()
	{
		SpecialRemoveAll();
		Release();
	}

	public void Release()
	{
		chunkType = ChunkType.Empty;
		if (mesh != null)
		{
			mesh.Clean();
			mesh = null;
		}
	}
}
