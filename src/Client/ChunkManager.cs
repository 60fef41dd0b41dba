using System.Collections.Generic;

/// <summary>
/// The chunks waiting for a (new) mesh, built in the order they were queued, a few per physics
/// step on the main thread.
/// </summary>
public static class ChunkManager
{
	const int MeshesPerUpdate = 8;

	static readonly Queue<Chunk> queued = new Queue<Chunk>();
	static readonly HashSet<Chunk> queuedSet = new HashSet<Chunk>();
	static ChunkMesh.BufferDataCollection buffer;

	public static void Queue(Chunk chunk)
	{
		if (queuedSet.Add(chunk))
		{
			queued.Enqueue(chunk);
		}
	}

	public static void Update()
	{
		for (int i = 0; i < MeshesPerUpdate && queued.Count > 0; i++)
		{
			Chunk chunk = queued.Dequeue();
			queuedSet.Remove(chunk);
			// Dropped from the world while it waited.
			if (chunk.chunkType < ChunkType.Written)
			{
				continue;
			}
			if (buffer == null)
			{
				buffer = new ChunkMesh.BufferDataCollection();
			}
			chunk.BuildMesh(buffer);
		}
	}

	public static void Release()
	{
		queued.Clear();
		queuedSet.Clear();
	}
}
