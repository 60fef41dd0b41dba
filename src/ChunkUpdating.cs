/*
 * The single instance is created by the first Add or AddDirty, and until then SaveAll and Update
 * do nothing. Each chunk sits in a heap keyed by the millisecond time it is next due, earliest
 * first. Update pops only entries that are due, re-queues the chunks it keeps with a new random
 * delay and unloads the rest. Dirty positions collect, without duplicates, until the next
 * autosave.
 */
using System;
using Welremex;
using Welremex.Collections;
using Welremex.Threading;
using Welremex.Collections.Threadsafe;

/// <summary>
/// Time-ordered heap of loaded chunks that are rechecked after a random delay and unloaded when no
/// banner or player needs them. It also autosaves dirty chunks and, with them, the rest of the world
/// (OnAutoSaveWorld).
/// </summary>
public class ChunkUpdating
{
	private static ChunkUpdating Instance;

	private readonly ThreadedBinaryHeap<long, Vector3Int> chunkHeap = new ThreadedBinaryHeap<long, Vector3Int>(40000, (a, b) => a <= b);

	private readonly ThreadedList<Vector3Int> dirtyChunks = new ThreadedList<Vector3Int>(100);

	public static int BannerChunksCheckDelayMultiplier = 5;

	public static int ChunksCheckDelayMinimum = 24000;

	public static int ChunksCheckDelayMaximum = 64000;

	public static int DelayBetweenAutosaves = 16000;

	private long lastAutoSave;

	private System.Random sysRandom = new System.Random();

	public ChunkUpdating()
	{
	}

	public static void Add(Vector3Int chunk)
	{
		if (Instance == null)
		{
			Instance = new ChunkUpdating();
		}
		Instance.InstanceAdd(chunk);
	}

	public static void AddDirty(Vector3Int chunk)
	{
		if (Instance == null)
		{
			Instance = new ChunkUpdating();
		}
		Instance.dirtyChunks.TryAddUnique(chunk);
	}

	public static void SaveAll()
	{
		if (Instance != null)
		{
			Instance.InstanceSaveAll();
		}
	}

	public static void Update()
	{
		if (Instance != null)
		{
			Instance.InstanceUpdate();
		}
	}

	public void InstanceAdd(Vector3Int chunk)
	{
		// With the default bounds, the first check comes 24 to 64 seconds after the add.
		chunkHeap.Add(Time.MillisecondsSinceStart + Welremex.Random.Next(ChunksCheckDelayMinimum, ChunksCheckDelayMaximum), chunk);
	}

	public void InstanceSaveAll()
	{
		// Every tracked chunk is handed to World.Unload, which leaves the heap empty.
		while (chunkHeap.Count > 0)
		{
			World.Unload(chunkHeap.ExtractValueMin());
		}
	}

	private static void TrySaveChunk(Vector3Int location)
	{
		Chunk chunk = World.GetChunk(location);
		if (chunk != null && chunk.IsDirty && chunk.ShouldAutoSave)
		{
			ServerManager.fileSaver.QueueJob(FileSaver.JobType.SaveChunk, chunk.Position);
		}
	}

	public void InstanceUpdate()
	{
		int count = chunkHeap.Count;
		DebugStats.SetStat(DebugStats.NumberType.ActiveChunksUpdating, count);
		if (count > 0)
		{
			long millisecondsSinceStart = Time.MillisecondsSinceStart;
			while (chunkHeap.TryExtractKeyValueMin(out long key, out Vector3Int chunkPosition))
			{
				// The earliest entry is not due yet, so it is put back and the pass stops.
				if (key > millisecondsSinceStart)
				{
					chunkHeap.Add(key, chunkPosition);
					break;
				}
				else
				{
					Chunk chunk = World.GetChunk(chunkPosition);
					if (chunk != null)
					{
						bool isBannerChunk;
						if (BannerTracker.ShouldKeepChunk(chunkPosition))
						{
							isBannerChunk = true;
						}
						else
						{
							if (!Players.ShouldKeepChunkAlive(chunkPosition))
							{
								World.Unload(chunk.Position);
								continue;
							}
							else
							{
								isBannerChunk = false;
							}
						}
						// Banner chunks wait five times as long. sysRandom.Next(24000, 64000)
						// gives 24000 to 63999, so the delay is 120000 to 319995 ms. The cast to
						// long makes the multiplication 64-bit.
						chunkHeap.Add(Time.MillisecondsSinceStart + (long)sysRandom.Next(ChunksCheckDelayMinimum, ChunksCheckDelayMaximum) * (isBannerChunk ? BannerChunksCheckDelayMultiplier : 1), chunkPosition);
					}
				}
			}
		}

		// lastAutoSave starts at 0, so the first autosave runs on the first Update after 16
		// seconds. The mod callback fires even when no chunk was dirty.
		if (Time.MillisecondsSinceStart - lastAutoSave > DelayBetweenAutosaves)
		{
			if (dirtyChunks.Count > 0)
			{
				dirtyChunks.ForeachAndClear(TrySaveChunk);
			}
			ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnAutoSaveWorld);
			lastAutoSave = Time.MillisecondsSinceStart;
		}
	}
}
