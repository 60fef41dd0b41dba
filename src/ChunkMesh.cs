/*
 * Builds the render meshes for one 16×16×16 chunk. FillAll copies the chunk's block states into a
 * BufferDataCollection and pulls one 16×16 face from each of the six neighbouring chunks. It then
 * flags, per block, which faces are hidden by an adjacent block and passes the flagged buffer to
 * Rendering.MakeChunkMesh, by ref into meshesTerrain and meshesWater. WriteMesh later turns those
 * MeshBuffers into renderers, replacing any earlier ones, and hands the buffers and lists back to
 * their pools. Clean and ReturnBuffers give everything back; SetCloseMesh and OnNewOrigin adjust
 * renderers already made.
 */
using System;
using System.Collections.Generic;
using Welremex;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

public class ChunkMesh
{
	/// <summary>
	/// The reset callback empties a list so a reused list holds no stale MeshBuffers; the
	/// MeshBuffers inside must be returned separately, as ReturnBuffers and the Write methods do
	/// first.
	/// </summary>
	public static ThreadedObjectPool<List<MeshBuffers>> MeshBufferListPool = new ThreadedObjectPool<List<MeshBuffers>>(() => { return new List<MeshBuffers>(); }, 10, (List<MeshBuffers> l) => l.Clear());
	/// <summary>
	/// The reset callback releases every CachedRenderer in the list before clearing it; Clean and
	/// WriteMesh hand Renderers back to this pool instead of releasing renderers themselves.
	/// </summary>
	public static ThreadedObjectPool<List<WorldRenderer.CachedRenderer>> RendererListPool = new ThreadedObjectPool<List<WorldRenderer.CachedRenderer>>(() => { return new List<WorldRenderer.CachedRenderer>(); }, 10, (List<WorldRenderer.CachedRenderer> l) => {
		for (int i = 0; i < l.Count; i++)
		{
			l[i].Release();
		}

		l.Clear();
	});

	/// <summary>
	/// Layer indices given to renderers: TerrainLayer normally, CloseChunkLayer while isCloseMesh
	/// is set.
	/// </summary>
	const int TerrainLayer = 8;
	const int CloseChunkLayer = 13;

	List<MeshBuffers> meshesTerrain;
	List<MeshBuffers> meshesWater;
	List<WorldRenderer.CachedRenderer> Renderers;
	/// <summary>
	/// Read only when renderers are created or relayered, so changing it alone does not move
	/// existing renderers; SetCloseMesh does both.
	/// </summary>
	bool isCloseMesh;

	public ChunkMesh(Vector3Int chunkPosition)
	{
		isCloseMesh = Data.World.IsCloseMesh(chunkPosition);
	}

	public void Clean()
	{
		ReturnBuffers();

		if (Renderers != null)
		{
			RendererListPool.Return(Renderers);
			Renderers = null;
		}
	}

	/// <summary>
	/// Setting each field to null after returning it makes a second call a no-op instead of
	/// returning the same buffers to the pool twice.
	/// </summary>
	public void ReturnBuffers()
	{
		if (meshesTerrain != null)
		{
			for (int i = 0; i < meshesTerrain.Count; i++)
			{
				meshesTerrain[i].ReturnBuffer();
			}
			MeshBufferListPool.Return(meshesTerrain);
			meshesTerrain = null;
		}
		if (meshesWater != null)
		{
			for (int i = 0; i < meshesWater.Count; i++)
			{
				meshesWater[i].ReturnBuffer();
			}
			MeshBufferListPool.Return(meshesWater);
			meshesWater = null;
		}
	}

	/// <summary>
	/// Existing renderers are relayered now, and the stored flag makes renderers created by later
	/// WriteMesh calls use the same layer.
	/// </summary>
	public void SetCloseMesh(bool state)
	{
		isCloseMesh = state;

		if (Renderers != null)
		{
			for (int i = 0; i < Renderers.Count; i++)
			{
				Renderers[i].SetLayer(state ? CloseChunkLayer : TerrainLayer);
			}
		}
	}

	public void FillAll(Chunk parent, BufferDataCollection buffer)
	{
		parent.MeshingFillBuffer(buffer.selfBuffer);

		// Neighbours lie one chunk (16 units) away on each axis; the side index passed on runs 0
		// to 5 in the order XP, XM, YP, YM, ZP, ZM. A false valid flag means that face buffer was
		// not filled and is never read.
		Welremex.Vector3Int basePos = parent.chunkPosition;
		buffer.validXP = FetchNeighbour(basePos.Add(16, 0, 0), 0, buffer.chunkXP);
		buffer.validXM = FetchNeighbour(basePos.Add(-16, 0, 0), 1, buffer.chunkXM);
		buffer.validYP = FetchNeighbour(basePos.Add(0, 16, 0), 2, buffer.chunkYP);
		buffer.validYM = FetchNeighbour(basePos.Add(0, -16, 0), 3, buffer.chunkYM);
		buffer.validZP = FetchNeighbour(basePos.Add(0, 0, 16), 4, buffer.chunkZP);
		buffer.validZM = FetchNeighbour(basePos.Add(0, 0, -16), 5, buffer.chunkZM);

		BufferData[] selfBuffer = buffer.selfBuffer;

		// z is the innermost loop, so index equals x*256 + y*16 + z; e.g. x=1, y=2, z=3 gives 291,
		// its +x neighbour is 291+0x100 = 547 and its +y neighbour 291+0x10 = 307.
		int index = 0;
		for (int x = 0; x < 16; x++)
		{
			for (int y = 0; y < 16; y++)
			{
				for (int z = 0; z < 16; z++)
				{
					BufferData selfBufferValue = selfBuffer[index];

					// Only the two block-state bits select the case; Ignore and a value with both
					// bits set fall to default and are stored back unchanged.
					switch (selfBufferValue & BufferData.BlockState)
					{
						default:
							index++;
							continue;
						// A terrain face is hidden only by terrain next to it, so terrain beside
						// water keeps that face.
						case BufferData.TerrainBlock:
							// On the chunk edge the neighbour is read from the face buffer
							// instead; X faces are indexed y*16+z, Y faces x*16+z and Z faces
							// x*16+y.
							if (x == 15)
							{
								if (buffer.validXP && buffer.chunkXP[y * 16 + z] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByXPos;
							}
							else
							{
								if ((selfBuffer[index + 0x100] & BufferData.BlockState) == BufferData.TerrainBlock)//xp
									selfBufferValue |= BufferData.OccludedByXPos;
							}
							if (x == 0)
							{
								if (buffer.validXM && buffer.chunkXM[y * 16 + z] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByXNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x100] & BufferData.BlockState) == BufferData.TerrainBlock)//xm
									selfBufferValue |= BufferData.OccludedByXNeg;
							}
							if (y == 15)
							{
								if (buffer.validYP && buffer.chunkYP[x * 16 + z] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByYPos;
							}
							else
							{
								if ((selfBuffer[index + 0x10] & BufferData.BlockState) == BufferData.TerrainBlock)//yp
									selfBufferValue |= BufferData.OccludedByYPos;
							}
							if (y == 0)
							{
								if (buffer.validYM && buffer.chunkYM[x * 16 + z] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByYNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x10] & BufferData.BlockState) == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByYNeg;
							}
							if (z == 15)
							{
								if (buffer.validZP && buffer.chunkZP[x * 16 + y] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByZPos;
							}
							else
							{
								if ((selfBuffer[index + 0x1] & BufferData.BlockState) == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByZPos;
							}
							if (z == 0)
							{
								if (buffer.validZM && buffer.chunkZM[x * 16 + y] == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByZNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x1] & BufferData.BlockState) == BufferData.TerrainBlock)
									selfBufferValue |= BufferData.OccludedByZNeg;
							}
							// The block keeps its state bits with the occlusion bits added, and
							// index advances to the next z.
							selfBuffer[index++] = selfBufferValue;
							continue;
						// A water face is hidden by any non-empty neighbour, terrain or water, so
						// no faces are made between adjacent water blocks or against terrain.
						case BufferData.WaterBlock:
							if (x == 15)
							{
								if (buffer.validXP && buffer.chunkXP[y * 16 + z] != 0)
									selfBufferValue |= BufferData.OccludedByXPos;
							}
							else
							{
								if ((selfBuffer[index + 0x100] & BufferData.BlockState) != 0)//xp
									selfBufferValue |= BufferData.OccludedByXPos;
							}
							if (x == 0)
							{
								if (buffer.validXM && buffer.chunkXM[y * 16 + z] != 0)
									selfBufferValue |= BufferData.OccludedByXNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x100] & BufferData.BlockState) != 0)//xm
									selfBufferValue |= BufferData.OccludedByXNeg;
							}
							if (y == 15)
							{
								if (buffer.validYP && buffer.chunkYP[x * 16 + z] != 0)
									selfBufferValue |= BufferData.OccludedByYPos;
							}
							else
							{
								if ((selfBuffer[index + 0x10] & BufferData.BlockState) != 0)//yp
									selfBufferValue |= BufferData.OccludedByYPos;
							}
							if (y == 0)
							{
								if (buffer.validYM && buffer.chunkYM[x * 16 + z] != 0)
									selfBufferValue |= BufferData.OccludedByYNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x10] & BufferData.BlockState) != 0)
									selfBufferValue |= BufferData.OccludedByYNeg;
							}
							if (z == 15)
							{
								if (buffer.validZP && buffer.chunkZP[x * 16 + y] != 0)
									selfBufferValue |= BufferData.OccludedByZPos;
							}
							else
							{
								if ((selfBuffer[index + 0x1] & BufferData.BlockState) != 0)
									selfBufferValue |= BufferData.OccludedByZPos;
							}
							if (z == 0)
							{
								if (buffer.validZM && buffer.chunkZM[x * 16 + y] != 0)
									selfBufferValue |= BufferData.OccludedByZNeg;
							}
							else
							{
								if ((selfBuffer[index - 0x1] & BufferData.BlockState) != 0)
									selfBufferValue |= BufferData.OccludedByZNeg;
							}
							selfBuffer[index++] = selfBufferValue;
							break;
					}
				}
			}
		}

		// The terrain mesh is always rebuilt; the water mesh only when the chunk has water,
		// otherwise meshesWater is left as it was.
		Rendering.MakeChunkMesh(false, selfBuffer, parent, ref meshesTerrain);
		if (parent.HasWater)
		{
			Rendering.MakeChunkMesh(true, selfBuffer, parent, ref meshesWater);
		}
	}

	/// <summary>
	/// Returns true with buffer filled when a face is available, false when the chunk is missing or
	/// its chunkType is below Written, leaving buffer unfilled.
	/// </summary>
	private bool FetchNeighbour(Vector3Int neighbourPosition, int side, BufferData[] buffer)
	{
		// Below world y 0 a face of solid terrain is supplied, so the bottom faces of the lowest
		// chunks are culled; e.g. a chunk at y 0 asks for y -16 here.
		if (neighbourPosition.y < 0)
		{
			for (int i = 0; i < 16 * 16; i++)
			{
				buffer[i] = BufferData.TerrainBlock;
			}
			return true;
		}
		var chunk = Data.World.GetChunk(neighbourPosition);
		if (chunk != null)
		{
			// The read lock is released in finally, so it is also released on the early return and
			// if FillMeshBufferSide throws.
			chunk.LockRead();
			try
			{
				if (chunk.chunkType >= ChunkType.Written)
				{
					chunk.FillMeshBufferSide(side, buffer);
					return true;
				}
			}
			finally
			{
				chunk.UnlockRead();
			}
		}
		return false;
	}

	/// <summary>
	/// Moves the existing renderers to match a new floating origin; nothing happens before
	/// WriteMesh has made renderers.
	/// </summary>
	public void OnNewOrigin()
	{
		if (Renderers != null)
		{
			for (int i = 0; i < Renderers.Count; i++)
			{
				Renderers[i].UpdatePosition();
			}
		}
	}

	/// <summary>
	/// Old renderers are returned first, then terrain and water renderers are added in that order;
	/// empty or missing mesh lists add none, and if both are empty Renderers stays null.
	/// </summary>
	public void WriteMesh(Vector3Int chunkPosition)
	{
		if (Renderers != null)
		{
			RendererListPool.Return(Renderers);
			Renderers = null;
		}
		if (meshesTerrain != null && meshesTerrain.Count > 0)
		{
			WriteTerrainMeshes(chunkPosition);
		}
		if (meshesWater != null && meshesWater.Count > 0)
		{
			WriteWaterMeshes(chunkPosition);
		}
	}

	/// <summary>
	/// One renderer per MeshBuffers; the buffers go back to the pool right after Set, so later
	/// GetBuffer calls may clear and refill them.
	/// </summary>
	void WriteTerrainMeshes(Vector3Int chunkPosition)
	{
		for (int i = 0; i < meshesTerrain.Count; i++)
		{
			var r = WorldRenderer.GetRenderer();
			r.Set(meshesTerrain[i], TerrainMaterial.Get(), chunkPosition, true, isCloseMesh ? CloseChunkLayer : TerrainLayer);

			if (Renderers == null)
			{
				Renderers = RendererListPool.Get();
			}
			Renderers.Add(r);
		}

		for (int i = 0; i < meshesTerrain.Count; i++)
		{
			meshesTerrain[i].ReturnBuffer();
		}

		MeshBufferListPool.Return(meshesTerrain);
		meshesTerrain = null;
	}

	void WriteWaterMeshes(Vector3Int chunkPosition)
	{
		for (int i = 0; i < meshesWater.Count; i++)
		{
			var r = WorldRenderer.GetRenderer();
			r.Set(meshesWater[i], WaterMaterial.Get(), chunkPosition, false, isCloseMesh ? CloseChunkLayer : TerrainLayer);

			if (Renderers == null)
			{
				Renderers = RendererListPool.Get();
			}
			Renderers.Add(r);
		}

		for (int i = 0; i < meshesWater.Count; i++)
		{
			meshesWater[i].ReturnBuffer();
		}

		MeshBufferListPool.Return(meshesWater);
		meshesWater = null;
	}

	/// <summary>
	/// One byte per block: the low two bits hold the block state, the six high bits mark faces
	/// hidden by a neighbour; e.g. terrain hidden above and below is 1|16|32 = 49.
	/// </summary>
	[Flags]
	public enum BufferData : byte
	{
		Ignore = 0,
		TerrainBlock = 1,
		WaterBlock = 2,

		BlockState = TerrainBlock | WaterBlock,

		OccludedByXPos = 4,
		OccludedByXNeg = 8,
		OccludedByYPos = 16,
		OccludedByYNeg = 32,
		OccludedByZPos = 64,
		OccludedByZNeg = 128,

		OccludedAny = OccludedByXPos | OccludedByXNeg | OccludedByYPos | OccludedByYNeg | OccludedByZPos | OccludedByZNeg,

		IsNotSimple = WaterBlock
	}

	/// <summary>
	/// Scratch space for FillAll: 4096 entries for the chunk itself and 256 for each neighbour
	/// face, with a valid flag per face set on every call.
	/// </summary>
	public class BufferDataCollection
	{
		public BufferData[] selfBuffer;
		public BufferData[] chunkXP;
		public BufferData[] chunkXM;
		public BufferData[] chunkYP;
		public BufferData[] chunkYM;
		public BufferData[] chunkZP;
		public BufferData[] chunkZM;

		public bool validXP;
		public bool validXM;
		public bool validYP;
		public bool validYM;
		public bool validZP;
		public bool validZM;

		public BufferDataCollection()
		{
			selfBuffer = new BufferData[16 * 16 * 16];
			chunkXP = new BufferData[1 * 16 * 16];
			chunkXM = new BufferData[1 * 16 * 16];
			chunkYP = new BufferData[1 * 16 * 16];
			chunkYM = new BufferData[1 * 16 * 16];
			chunkZP = new BufferData[1 * 16 * 16];
			chunkZM = new BufferData[1 * 16 * 16];
		}
	}
}
