using General.Compression;
using General.Networking;
using Welremex;
using Xunit;
using Vector3Int = Welremex.Vector3Int;

/// <summary>
/// Reads blocks of a running server's world as a client does: chunk boxes requested and received.
/// </summary>
public static class TestWorld
{
	public static ushort[] Chunk(TestConnection player, Vector3Int chunk)
	{
		player.Send(ServerMessageType.RequestChunkBox, b =>
		{
			b.Write(chunk);
			b.Write(chunk + new Vector3Int(16, 16, 16));
		});
		ByteReader r = player.Receive(ClientMessageType.ReceiveChunk, match: m =>
		{
			m.ReadU16();
			return m.ReadVector3Int() == chunk;
		});
		Assert.NotNull(r);
		Assert.Equal(chunk, r.ReadVector3Int());
		ushort[] blocks = null;
		SimpleCompression.DecompressChunkData(r, ref blocks);
		return blocks;
	}

	public static ushort BlockAt(TestConnection player, Vector3Int position)
	{
		Vector3Int local = position - position.ToChunk();
		return Chunk(player, position.ToChunk())[local.x * 256 + local.y * 16 + local.z];
	}

	/// <summary>
	/// The highest solid block of the column at x, z (the world's origin by default).
	/// </summary>
	public static Vector3Int SurfaceBlock(TestConnection player, out ushort type, int x = 0, int z = 0)
	{
		for (int y = 63; y >= 0; y--)
		{
			type = BlockAt(player, new Vector3Int(x, y, z));
			if (type != 0)
			{
				return new Vector3Int(x, y, z);
			}
		}
		type = 0;
		return Vector3Int.invalidPos;
	}
}
