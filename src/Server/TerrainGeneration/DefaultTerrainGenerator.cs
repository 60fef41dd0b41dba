using BlockTypes.Builtin;
using General.Networking;
using UnityEngine;
using Welremex;
using Vector3Int = Welremex.Vector3Int;

namespace Server.TerrainGeneration
{
	/// <summary>
	/// The world's terrain: a height map of two layers of value noise seeded by the world's SeedA,
	/// grass on top, three layers of dirt, stone below, air above. One biome, no trees.
	/// </summary>
	[ModLoader.ModManager]
	public class DefaultTerrainGenerator : ITerrainGenerator
	{
		const double BaseHeight = 32.0;

		readonly int seed;

		public DefaultTerrainGenerator(int seed)
		{
			this.seed = seed;
		}

		[ModLoader.ModCallback(ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.terraingenerator.setdefault")]
		static void SetDefault()
		{
			TerrainGenerator.UsedGenerator = new DefaultTerrainGenerator(ServerManager.WorldSettings.SeedA);
		}

		/// <summary>
		/// QueueChunk makes the chunk at once on the calling thread, so no chunk ever waits here.
		/// </summary>
		public int QueueSize
		{
			get { return 0; }
		}

		public float GetHeight(double x, double z)
		{
			return (float)(BaseHeight + 12.0 * Noise(x / 64.0, z / 64.0, 0) + 4.0 * Noise(x / 16.0, z / 16.0, 1));
		}

		/// <summary>
		/// S->C ReceiveBiomeData: bool day, u8 count, then (string biome, f32 volume) per biome.
		/// </summary>
		public void StartSendingBiomeData(Players.Player player)
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)ClientMessageType.ReceiveBiomeData);
				builder.Write(TimeCycle.IsDay);
				builder.Write((byte)1);
				builder.Write(EBiomeType.TemperateForest.ToString());
				builder.Write(1f);
				NetworkWrapper.Send(builder.ToArray(), player, NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		/// <summary>
		/// On the ground at the world's origin.
		/// </summary>
		public Vector3 GetSpawnLocation(Players.Player player)
		{
			return new Vector3(0f, Mathf.Floor(GetHeight(0.0, 0.0)) + 1f, 0f);
		}

		public void QueueChunk(Vector3Int chunkPosition)
		{
			Chunk chunk = World.GetChunk(chunkPosition);
			if (chunk == null)
			{
				return;
			}
			ushort[] blocks = new ushort[Chunk.BLOCKSPERCHUNK];
			for (int x = 0; x < Chunk.LENGTH; x++)
			{
				for (int z = 0; z < Chunk.LENGTH; z++)
				{
					int height = (int)System.Math.Floor(GetHeight(chunkPosition.x + x, chunkPosition.z + z));
					for (int y = 0; y < Chunk.HEIGHT; y++)
					{
						int worldY = chunkPosition.y + y;
						ushort type = BuiltinBlocks.Air;
						if (worldY == height)
						{
							type = BuiltinBlocks.Grass;
						}
						else if (worldY < height - 3)
						{
							type = BuiltinBlocks.StoneBlock;
						}
						else if (worldY < height)
						{
							type = BuiltinBlocks.Dirt;
						}
						blocks[new Vector3Byte(x, y, z).Index] = type;
					}
				}
			}
			chunk.SetData(blocks);
		}

		/// <summary>
		/// Smooth value noise in -1..1 with one random value per whole coordinate.
		/// </summary>
		double Noise(double x, double z, int layer)
		{
			int x0 = (int)System.Math.Floor(x);
			int z0 = (int)System.Math.Floor(z);
			double fx = x - x0;
			double fz = z - z0;
			fx = fx * fx * (3.0 - 2.0 * fx);
			fz = fz * fz * (3.0 - 2.0 * fz);
			double h00 = Hash(x0, z0, layer);
			double h01 = Hash(x0, z0 + 1, layer);
			double a = h00 + (Hash(x0 + 1, z0, layer) - h00) * fx;
			double b = h01 + (Hash(x0 + 1, z0 + 1, layer) - h01) * fx;
			return a + (b - a) * fz;
		}

		double Hash(int x, int z, int layer)
		{
			uint h = (uint)(x * 374761393 + z * 668265263 + seed * 1442695041 + layer * 1274126177);
			h = (h ^ (h >> 13)) * 1274126177u;
			h ^= h >> 16;
			return h / (double)uint.MaxValue * 2.0 - 1.0;
		}
	}
}
