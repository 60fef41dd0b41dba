using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using General.Compression;
using Welremex;
using Welremex.JSON;

/// <summary>
/// Saves the world's changed chunks into region files and the players into their files, on a
/// background thread. A saved chunk is copied at once (so a reload sees it), the files are written
/// by the thread.
/// Region file gamedata/savegames/&lt;world&gt;/regions/&lt;rx&gt;.&lt;ry&gt;.&lt;rz&gt;.region, r = region
/// position / 256 (16x16x16 chunks): s32 chunk count, then per chunk its position (Vector3Int,
/// 3 x s32), s32 byte count and the blocks as SimpleCompression.CompressChunkData writes them.
/// Only changed chunks are stored; the others are generated again. Files are written to .tmp and
/// then moved over the old one.
/// </summary>
public class FileSaver
{
	public enum JobType
	{
		SaveChunk,
		SaveAllRegions
	}

	class Region
	{
		public readonly Dictionary<Vector3Int, byte[]> chunks = new Dictionary<Vector3Int, byte[]>();
		public bool isDirty;
	}

	readonly string worldFolder;
	readonly Dictionary<Vector3Int, Region> regions = new Dictionary<Vector3Int, Region>();
	readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();
	int queuedJobs;

	public FileSaver(ref ServerOptions options)
	{
		worldFolder = string.Format("gamedata/savegames/{0}/", options.worldName);
		Thread thread = new Thread(JobThread);
		thread.IsBackground = true;
		thread.Start();
	}

	public int QueuedJobCount
	{
		get { return Volatile.Read(ref queuedJobs); }
	}

	public void QueueJob(JobType type, Vector3Int position)
	{
		if (type == JobType.SaveChunk)
		{
			Chunk chunk = World.GetChunk(position);
			if (chunk == null)
			{
				return;
			}
			chunk.IsDirty = false;
			byte[] data;
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				chunk.WriteCompressed(builder);
				data = builder.ToArray();
			}
			lock (regions)
			{
				Region region = GetRegion(position.ToRegion());
				region.chunks[position] = data;
				bool writeQueued = region.isDirty;
				region.isDirty = true;
				if (writeQueued)
				{
					return;
				}
			}
		}
		Enqueue(WriteDirtyRegions);
	}

	/// <summary>
	/// Blocks until every queued job is done.
	/// </summary>
	public void WaitTillDone()
	{
		while (QueuedJobCount > 0)
		{
			Thread.Sleep(1);
		}
	}

	public bool TryLoadChunk(Vector3Int chunkPosition, out ushort[] blocks)
	{
		byte[] data;
		lock (regions)
		{
			GetRegion(chunkPosition.ToRegion()).chunks.TryGetValue(chunkPosition, out data);
		}
		blocks = null;
		if (data == null)
		{
			return false;
		}
		using (ByteReader reader = ByteReader.Get(data))
		{
			SimpleCompression.DecompressChunkData(reader, ref blocks);
		}
		return true;
	}

	/// <summary>
	/// Writes the player's file on the saver thread.
	/// </summary>
	public void SaveData(Players.Player player)
	{
		string path = GetPlayerPath(player);
		string text = GetPlayerText(player);
		Enqueue(() => WriteFile(path, System.Text.Encoding.UTF8.GetBytes(text)));
	}

	/// <summary>
	/// Writes the player's file at once.
	/// </summary>
	public void SaveDataOnQuit(Players.Player player)
	{
		WriteFile(GetPlayerPath(player), System.Text.Encoding.UTF8.GetBytes(GetPlayerText(player)));
	}

	string GetPlayerPath(Players.Player player)
	{
		return string.Format("{0}players/{1}.json", worldFolder, player.IDString);
	}

	/// <summary>
	/// The player's file as Players.InitializePlayerData reads it: the kept savegame node with
	/// health, name, position, inventory, stockpile and what OnSavingPlayer handlers add.
	/// </summary>
	static string GetPlayerText(Players.Player player)
	{
		JSONNode node = player.SavegameNode;
		node.SetAs("health", player.Health);
		node.SetAs("name", player.Name);
		node["position"] = new JSONNode(NodeType.Object).SetAs("x", player.Position.x).SetAs("y", player.Position.y).SetAs("z", player.Position.z);
		node["inventory"] = Inventory.GetInventory(player).GetJSON();
		node["stockpile"] = Stockpile.GetStockPile(player).GetJSON();
		ModLoader.TriggerCallbacks(ModLoader.EModCallbackType.OnSavingPlayer, node, player);
		player.ShouldSave = false;
		StringWriter writer = new StringWriter();
		JSON.SerializeToWriter(node, writer, 2);
		return writer.ToString();
	}

	/// <summary>
	/// The region at regionPosition (a multiple of 256), read from its file when first asked for.
	/// Callers hold the regions lock.
	/// </summary>
	Region GetRegion(Vector3Int regionPosition)
	{
		Region region;
		if (regions.TryGetValue(regionPosition, out region))
		{
			return region;
		}
		region = new Region();
		string path = GetRegionPath(regionPosition);
		if (File.Exists(path))
		{
			using (ByteReader reader = ByteReader.Get(File.ReadAllBytes(path)))
			{
				int count = reader.ReadS32();
				for (int i = 0; i < count; i++)
				{
					Vector3Int chunkPosition = reader.ReadVector3Int();
					byte[] data = new byte[reader.ReadS32()];
					reader.ReadBytes(data, 0, data.Length);
					region.chunks[chunkPosition] = data;
				}
			}
		}
		regions.Add(regionPosition, region);
		return region;
	}

	string GetRegionPath(Vector3Int regionPosition)
	{
		return string.Format("{0}regions/{1}.{2}.{3}.region", worldFolder,
			regionPosition.x / Vector3Int.regionSize.x, regionPosition.y / Vector3Int.regionSize.y, regionPosition.z / Vector3Int.regionSize.z);
	}

	void WriteDirtyRegions()
	{
		List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
		lock (regions)
		{
			foreach (KeyValuePair<Vector3Int, Region> pair in regions)
			{
				if (!pair.Value.isDirty)
				{
					continue;
				}
				pair.Value.isDirty = false;
				using (ByteBuilder builder = ByteBuilder.Get())
				{
					builder.Write(pair.Value.chunks.Count);
					foreach (KeyValuePair<Vector3Int, byte[]> chunk in pair.Value.chunks)
					{
						builder.Write(chunk.Key);
						builder.Write(chunk.Value.Length);
						builder.Write(chunk.Value, 0, chunk.Value.Length);
					}
					files.Add(new KeyValuePair<string, byte[]>(GetRegionPath(pair.Key), builder.ToArray()));
				}
			}
		}
		for (int i = 0; i < files.Count; i++)
		{
			WriteFile(files[i].Key, files[i].Value);
		}
	}

	static void WriteFile(string path, byte[] data)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string temporary = path + ".tmp";
		File.WriteAllBytes(temporary, data);
		File.Move(temporary, path, true);
	}

	void Enqueue(Action job)
	{
		Interlocked.Increment(ref queuedJobs);
		jobs.Add(job);
	}

	void JobThread()
	{
		foreach (Action job in jobs.GetConsumingEnumerable())
		{
			try
			{
				job();
			}
			catch (Exception e)
			{
				Log.WriteException("Exception in FileSaver:", e);
			}
			Interlocked.Decrement(ref queuedJobs);
		}
	}
}
