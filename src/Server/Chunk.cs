using System.Collections.Generic;
using General.Compression;
using General.Networking;
using Server.AI;
using Server.TerrainGeneration;
using Welremex;

/// <summary>
/// A loaded 16x16x16 part of the server's world. Its blocks are indexed as Vector3Byte.Index
/// (x * 256 + y * 16 + z); the network message, the region files and the generator use that order.
/// The AI members are in ChunkAI.cs.
/// </summary>
public partial class Chunk
{
	public const int LENGTH = 16;
	public const int HEIGHT = LENGTH;
	public const int BLOCKSPERCHUNK = LENGTH * HEIGHT * LENGTH;

	public enum ChunkDataState
	{
		Destroyed,
		Empty,
		FillingData,
		DataMinusTrees,
		DataFull
	}

	readonly Vector3Int position;
	ushort[] blocks;
	volatile ChunkDataState dataState = ChunkDataState.Empty;
	readonly List<Players.Player> receivingPlayers = new List<Players.Player>();

	public Chunk(Vector3Int position)
	{
		this.position = position;
	}

	public Vector3Int Position
	{
		get { return position; }
	}

	public ChunkDataState DataState
	{
		get { return dataState; }
	}

	/// <summary>
	/// True after a block changed, until the file saver took a copy of the blocks.
	/// </summary>
	public bool IsDirty { get; set; }

	/// <summary>
	/// Only a chunk with all its data can be written to its region.
	/// </summary>
	public bool ShouldAutoSave
	{
		get { return dataState == ChunkDataState.DataFull; }
	}

	public bool HasReceivingPlayers
	{
		get
		{
			lock (receivingPlayers)
			{
				return receivingPlayers.Count > 0;
			}
		}
	}

	public void AddReceivingPlayer(Players.Player player)
	{
		lock (receivingPlayers)
		{
			if (!receivingPlayers.Contains(player))
			{
				receivingPlayers.Add(player);
			}
		}
	}

	/// <summary>
	/// Takes the blocks from the world's region files, or else has the terrain generator make them
	/// (it calls SetData).
	/// </summary>
	public void LoadData()
	{
		dataState = ChunkDataState.FillingData;
		ushort[] saved;
		if (ServerManager.fileSaver.TryLoadChunk(position, out saved))
		{
			SetData(saved);
		}
		else
		{
			TerrainGenerator.UsedGenerator.QueueChunk(position);
		}
	}

	/// <summary>
	/// Completes loading: the chunk gets its blocks, is tracked for unloading, queued for the AI
	/// and sent to the players waiting for it.
	/// </summary>
	public void SetData(ushort[] data)
	{
		if (dataState != ChunkDataState.FillingData)
		{
			return;
		}
		blocks = data;
		dataState = ChunkDataState.DataFull;
		ChunkUpdating.Add(position);
		AIManager.QueueDataReady(this);
		SendToReceivingPlayers();
	}

	public void MarkDestroyed()
	{
		dataState = ChunkDataState.Destroyed;
	}

	public ushort GetTypeAt(Vector3Byte local)
	{
		return blocks[local.Index];
	}

	public void SetTypeAt(Vector3Byte local, ushort type)
	{
		blocks[local.Index] = type;
		IsDirty = true;
	}

	/// <summary>
	/// The blocks compressed with SimpleCompression (pairs of u16 type, u16 count in index order).
	/// </summary>
	public void WriteCompressed(ByteBuilder builder)
	{
		SimpleCompression.CompressChunkData(builder, blocks);
	}

	/// <summary>
	/// S->C ReceiveChunk: u16 message id, Vector3Int chunk position (3 x s32), then the blocks as
	/// SimpleCompression.CompressChunkData writes them (see WriteCompressed), 4096 in all.
	/// </summary>
	public byte[] GetPacket()
	{
		using (ByteBuilder builder = ByteBuilder.Get())
		{
			builder.Write((ushort)ClientMessageType.ReceiveChunk);
			builder.Write(position);
			WriteCompressed(builder);
			return builder.ToArray();
		}
	}

	public void SendTo(Players.Player player)
	{
		NetworkWrapper.Send(GetPacket(), player, NetworkMessageReliability.ReliableWithBuffering);
	}

	public void SendToReceivingPlayers()
	{
		Players.Player[] players;
		lock (receivingPlayers)
		{
			players = receivingPlayers.ToArray();
			receivingPlayers.Clear();
		}
		byte[] packet = players.Length > 0 ? GetPacket() : null;
		for (int i = 0; i < players.Length; i++)
		{
			NetworkWrapper.Send(packet, players[i], NetworkMessageReliability.ReliableWithBuffering);
		}
	}
}
