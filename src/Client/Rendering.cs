using System.Collections.Generic;
using UnityEngine;
using Welremex;
using Welremex.JSON;
using BufferData = ChunkMesh.BufferData;

/// <summary>
/// What the client draws each item type with: its tint, the terrain texture layer of each block
/// side, its own mesh; and the builder of chunk meshes from those.
/// </summary>
public static class Rendering
{
	public enum BlockSide : byte
	{
		All,
		XPlus,
		XMinus,
		YPlus,
		YMinus,
		ZPlus,
		ZMinus
	}

	const int MaxVerticesPerBuffer = 65535;

	static readonly Dictionary<ushort, Color32> Colors = new Dictionary<ushort, Color32>();
	/// <summary>
	/// Per type the texture layer of each side, in side order +X, -X, +Y, -Y, +Z, -Z.
	/// </summary>
	static readonly Dictionary<ushort, int[]> SideLayers = new Dictionary<ushort, int[]>();
	static readonly Dictionary<ushort, Mesh> Meshes = new Dictionary<ushort, Mesh>();

	static readonly Color32 White = new Color32(255, 255, 255, 255);

	/// <summary>
	/// The four corners of each side of a block centred on the origin, clockwise seen from outside,
	/// starting top left; side order +X, -X, +Y, -Y, +Z, -Z.
	/// </summary>
	static readonly Vector3[][] SideCorners = new Vector3[][]
	{
		new Vector3[] { new Vector3(0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, -0.5f) },
		new Vector3[] { new Vector3(-0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(-0.5f, -0.5f, 0.5f) },
		new Vector3[] { new Vector3(-0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f) },
		new Vector3[] { new Vector3(0.5f, -0.5f, 0.5f), new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f) },
		new Vector3[] { new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f), new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f) },
		new Vector3[] { new Vector3(-0.5f, 0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(-0.5f, -0.5f, -0.5f) }
	};

	static readonly Vector2[] CornerUVs = new Vector2[] { new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f) };

	static readonly BufferData[] SideOccluded = new BufferData[]
	{
		BufferData.OccludedByXPos, BufferData.OccludedByXNeg,
		BufferData.OccludedByYPos, BufferData.OccludedByYNeg,
		BufferData.OccludedByZPos, BufferData.OccludedByZNeg
	};

	public static void ClearItemTypes()
	{
		Colors.Clear();
		SideLayers.Clear();
		foreach (Mesh mesh in Meshes.Values)
		{
			Object.Destroy(mesh);
		}
		Meshes.Clear();
	}

	public static void AddColor(ushort type, Color32 color)
	{
		Colors[type] = color;
	}

	/// <summary>
	/// All sets every side; the other values set one.
	/// </summary>
	public static void AddUV(ushort type, BlockSide side, int layer)
	{
		int[] layers;
		if (!SideLayers.TryGetValue(type, out layers))
		{
			layers = new int[6];
			SideLayers[type] = layers;
		}
		if (side == BlockSide.All)
		{
			for (int i = 0; i < 6; i++)
			{
				layers[i] = layer;
			}
		}
		else
		{
			layers[(int)side - 1] = layer;
		}
	}

	/// <summary>
	/// The texture layer as the third uv component of a vertex holds it.
	/// </summary>
	public static float CompressUV(int layer)
	{
		return layer;
	}

	public static bool TryGetMesh(ushort type, out Mesh mesh)
	{
		return Meshes.TryGetValue(type, out mesh);
	}

	/// <summary>
	/// Loads the type's mesh file (textured with the type's texture layer) and draws the type with
	/// it instead of as a block. colors maps vertex colours of the file to the ones used
	/// ({"#RRGGBB": "#RRGGBB"}).
	/// </summary>
	public static void LoadMesh(ushort type, string path, JSONNode colors)
	{
		byte[] file;
		if (!Client.FileTable.FileTable.TryGetByPath<byte[]>(path, out file))
		{
			Log.WriteWarning("Mesh {0} not found", path);
			return;
		}
		int[] layers;
		int layer = SideLayers.TryGetValue(type, out layers) ? layers[0] : 0;
		Mesh mesh = MeshImporter.ImportFile(path, file, CompressUV(layer));
		if (colors != null)
		{
			Color32[] meshColors = mesh.colors32;
			foreach (var pair in colors.LoopObject())
			{
				Color from, to;
				if (ColorUtility.TryParseHtmlString(pair.Key, out from) && ColorUtility.TryParseHtmlString(pair.Value.GetAs<string>(), out to))
				{
					Color32 from32 = from;
					for (int i = 0; i < meshColors.Length; i++)
					{
						if (meshColors[i].r == from32.r && meshColors[i].g == from32.g && meshColors[i].b == from32.b)
						{
							meshColors[i] = to;
						}
					}
				}
			}
			mesh.colors32 = meshColors;
		}
		Meshes[type] = mesh;
		ItemTypesClient.HasCustomMesh[type] = true;
	}

	/// <summary>
	/// Adds a quad for every side of the chunk's terrain blocks (or water blocks) that no neighbour
	/// occludes, in chunk-local coordinates; a new buffer is started when one is full.
	/// </summary>
	public static void MakeChunkMesh(bool water, BufferData[] buffer, Chunk chunk, ref List<MeshBuffers> meshes)
	{
		BufferData wanted = water ? BufferData.WaterBlock : BufferData.TerrainBlock;
		MeshBuffers current = null;
		chunk.LockRead();
		try
		{
			for (int index = 0; index < 4096; index++)
			{
				BufferData value = buffer[index];
				if ((value & BufferData.BlockState) != wanted || (value & BufferData.OccludedAny) == BufferData.OccludedAny)
				{
					continue;
				}
				ushort type = chunk.GetTypeAt(index);
				Color32 color;
				if (water || !Colors.TryGetValue(type, out color))
				{
					color = White;
				}
				int[] layers = null;
				if (!water)
				{
					SideLayers.TryGetValue(type, out layers);
				}
				Vector3 center = new Vector3(index >> 8, (index >> 4) & 15, index & 15);
				for (int side = 0; side < 6; side++)
				{
					if ((value & SideOccluded[side]) != 0)
					{
						continue;
					}
					if (current == null || current.Vertices.Count + 4 > MaxVerticesPerBuffer)
					{
						current = MeshBuffers.GetBuffer();
						if (meshes == null)
						{
							meshes = ChunkMesh.MeshBufferListPool.Get();
						}
						meshes.Add(current);
					}
					float layer = layers == null ? 0f : CompressUV(layers[side]);
					int first = current.Vertices.Count;
					Vector3[] corners = SideCorners[side];
					for (int c = 0; c < 4; c++)
					{
						current.Vertices.Add(center + corners[c]);
						current.UV1.Add(new Vector3(CornerUVs[c].x, CornerUVs[c].y, layer));
						current.Colors.Add(color);
					}
					current.Triangles.Add(first);
					current.Triangles.Add(first + 1);
					current.Triangles.Add(first + 2);
					current.Triangles.Add(first);
					current.Triangles.Add(first + 2);
					current.Triangles.Add(first + 3);
				}
			}
		}
		finally
		{
			chunk.UnlockRead();
		}
	}
}
