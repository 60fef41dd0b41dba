using System.Collections.Generic;
using General.Networking;
using UnityEngine;
using Welremex;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// The client's world: the chunks the server sent, keyed by chunk position (multiples of 16). It
/// asks the server for the chunks within ViewDistance of the player, drops those further away and
/// has ChunkManager build their meshes. Data.World holds the one in use; all of it runs on the main
/// thread.
/// </summary>
public class World
{
	/// <summary>
	/// Chunks requested on each side of the player's chunk; chunks further than one more are
	/// dropped.
	/// </summary>
	const int ViewDistance = 4;
	/// <summary>
	/// Chunks this close (in chunks, on the largest axis) are drawn on the close-mesh layer.
	/// </summary>
	const int CloseMeshDistance = 1;
	/// <summary>
	/// The floating origin moves once the player is this far (in blocks, on any axis) from it.
	/// </summary>
	const int OriginShiftDistance = 256;

	readonly Dictionary<Vector3Int, Chunk> chunks = new Dictionary<Vector3Int, Chunk>();
	Vector3Int playerChunk = Vector3Int.invalidPos;
	Vector3Int closeMeshCenter = Vector3Int.invalidPos;

	/// <summary>
	/// S->C ReceiveWorldData: the player's position. Makes the world, sets the origin and the
	/// player there and asks for the chunks around it.
	/// </summary>
	public static void ReceiveWorldData(ByteReader reader)
	{
		Vector3 position = reader.ReadVector3Single();
		if (Data.World == null)
		{
			Data.World = new World();
		}
		FloatingOrigin.SetOriginTo(position);
		Data.World.OnNewOrigin();
		if (PlayerBody.Exists)
		{
			PlayerBody.SetPosition(position);
		}
		Data.World.SetPlayerChunk(new Vector3Int(position).ToChunk());
	}

	/// <summary>
	/// S->C ReceiveChunk: chunk position, then the blocks as SimpleCompression wrote them.
	/// </summary>
	public static void ReceiveChunk(ByteReader reader)
	{
		Vector3Int position = reader.ReadVector3Int();
		if (Data.World != null)
		{
			Data.World.SetChunkData(position, reader);
		}
	}

	/// <summary>
	/// S->C BlockChange: position, new type.
	/// </summary>
	public static void ReceiveBlockChange(ByteReader reader)
	{
		Vector3Int position = reader.ReadVector3Int();
		ushort type = reader.ReadU16();
		if (Data.World != null)
		{
			Data.World.SetTypeAt(position, type);
		}
	}

	/// <summary>
	/// Called on the physics step with the player's Unity-space position.
	/// </summary>
	public void UpdatePosition(Vector3 positionFake)
	{
		Vector3Int voxelFake = new Vector3Int(positionFake);
		if (voxelFake.MaxPartAbs > OriginShiftDistance)
		{
			Vector3Int shift = voxelFake.ToChunk();
			FloatingOrigin.ShiftOrigin(shift);
			positionFake -= shift.Vector;
		}
		SetPlayerChunk(new Vector3Int(FloatingOrigin.FakeToReal(positionFake)).ToChunk());
		ChunkManager.Update();
	}

	void SetPlayerChunk(Vector3Int chunkPosition)
	{
		if (chunkPosition == playerChunk)
		{
			return;
		}
		playerChunk = chunkPosition;
		RemoveFarChunks();
		RequestChunks();
	}

	/// <summary>
	/// C->S RequestChunkBoxMasked: box start, end (exclusive), then one bool per chunk (x, then y,
	/// then z) for the chunks not held or asked for yet. Nothing lies below y = 0.
	/// </summary>
	void RequestChunks()
	{
		Vector3Int start = playerChunk.Add(-ViewDistance * 16, -ViewDistance * 16, -ViewDistance * 16);
		Vector3Int end = playerChunk.Add((ViewDistance + 1) * 16, (ViewDistance + 1) * 16, (ViewDistance + 1) * 16);
		if (start.y < 0)
		{
			start.y = 0;
		}
		if (end.y <= start.y)
		{
			return;
		}
		bool any = false;
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ServerMessageType.RequestChunkBoxMasked);
			builder.Write(start);
			builder.Write(end);
			for (int x = start.x; x < end.x; x += 16)
			{
				for (int y = start.y; y < end.y; y += 16)
				{
					for (int z = start.z; z < end.z; z += 16)
					{
						Vector3Int position = new Vector3Int(x, y, z);
						bool missing = !chunks.ContainsKey(position);
						if (missing)
						{
							Chunk chunk = new Chunk(position);
							chunk.chunkType = ChunkType.RequestedData;
							chunks[position] = chunk;
							any = true;
						}
						builder.Write(missing);
					}
				}
			}
			if (any)
			{
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}
	}

	bool IsInView(Vector3Int chunkPosition, int distance)
	{
		return playerChunk.IsValid && (chunkPosition - playerChunk).MaxPartAbs <= distance * 16;
	}

	void RemoveFarChunks()
	{
		List<Vector3Int> far = null;
		foreach (var pair in chunks)
		{
			if (!IsInView(pair.Key, ViewDistance + 1))
			{
				if (far == null)
				{
					far = new List<Vector3Int>();
				}
				far.Add(pair.Key);
			}
		}
		if (far != null)
		{
			for (int i = 0; i < far.Count; i++)
			{
				chunks[far[i]].Unload();
				chunks.Remove(far[i]);
			}
		}
	}

	void SetChunkData(Vector3Int position, ByteReader reader)
	{
		Chunk chunk;
		if (!chunks.TryGetValue(position, out chunk))
		{
			// Sent after the player moved away from it.
			if (!IsInView(position, ViewDistance + 1))
			{
				return;
			}
			chunk = new Chunk(position);
			chunks[position] = chunk;
		}
		chunk.SetData(reader);
		QueueMesh(position);
		QueueMesh(position.Add(16, 0, 0));
		QueueMesh(position.Add(-16, 0, 0));
		QueueMesh(position.Add(0, 16, 0));
		QueueMesh(position.Add(0, -16, 0));
		QueueMesh(position.Add(0, 0, 16));
		QueueMesh(position.Add(0, 0, -16));
		LightWrappers.UpdateNearChunk(position);
	}

	public void SetTypeAt(Vector3Int position, ushort type)
	{
		Vector3Int chunkPosition = position.ToChunk();
		Chunk chunk = GetChunk(chunkPosition);
		// A chunk without data gets the change with its data.
		if (chunk == null || chunk.chunkType < ChunkType.Written)
		{
			return;
		}
		Vector3Byte local = position.ToChunkLocal();
		chunk.SetTypeAt(local, type);
		QueueMesh(chunkPosition);
		// A block on the chunk's border also shows in the neighbour's mesh.
		if (local.x == 0) QueueMesh(chunkPosition.Add(-16, 0, 0));
		if (local.x == 15) QueueMesh(chunkPosition.Add(16, 0, 0));
		if (local.y == 0) QueueMesh(chunkPosition.Add(0, -16, 0));
		if (local.y == 15) QueueMesh(chunkPosition.Add(0, 16, 0));
		if (local.z == 0) QueueMesh(chunkPosition.Add(0, 0, -16));
		if (local.z == 15) QueueMesh(chunkPosition.Add(0, 0, 16));
		LightWrappers.UpdateLightsCovering(position);
	}

	void QueueMesh(Vector3Int chunkPosition)
	{
		Chunk chunk = GetChunk(chunkPosition);
		if (chunk != null && chunk.chunkType >= ChunkType.Written)
		{
			ChunkManager.Queue(chunk);
		}
	}

	public Chunk GetChunk(Vector3Int chunkPosition)
	{
		Chunk chunk;
		chunks.TryGetValue(chunkPosition, out chunk);
		return chunk;
	}

	public bool TryGetTypeAt(Vector3Int position, out ushort type)
	{
		Chunk chunk = GetChunk(position.ToChunk());
		if (chunk == null)
		{
			type = 0;
			return false;
		}
		return chunk.TryGetTypeAt(position.ToChunkLocal(), out type);
	}

	public bool TryIsSolid(Vector3Int position, out bool solid)
	{
		ushort type;
		if (!TryGetTypeAt(position, out type))
		{
			solid = false;
			return false;
		}
		solid = ItemTypes.Solids[type];
		return true;
	}

	public bool IsCloseMesh(Vector3Int chunkPosition)
	{
		return IsInView(chunkPosition, CloseMeshDistance);
	}

	/// <summary>
	/// Moves chunk meshes to or from the close-mesh layer after the player changed chunk.
	/// </summary>
	public void UpdateCloseMeshes()
	{
		if (closeMeshCenter == playerChunk)
		{
			return;
		}
		closeMeshCenter = playerChunk;
		foreach (Chunk chunk in chunks.Values)
		{
			chunk.SetCloseMesh(IsCloseMesh(chunk.chunkPosition));
		}
	}

	public void OnNewOrigin()
	{
		foreach (Chunk chunk in chunks.Values)
		{
			chunk.OnNewOrigin();
		}
	}

	public void Release()
	{
		foreach (Chunk chunk in chunks.Values)
		{
			chunk.Release();
		}
		chunks.Clear();
		playerChunk = Vector3Int.invalidPos;
	}
}
