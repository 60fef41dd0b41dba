using System.Collections.Generic;
using UnityEngine;
using Welremex;
using static ModLoader;

/// <summary>
/// The material of terrain and block meshes: one texture array per map (albedo, emissive, height,
/// normal), one layer per texture key of the server's texture mapping.
/// </summary>
[ModManager]
public static class TerrainMaterial
{
	static readonly Dictionary<string, int> Layers = new Dictionary<string, int>();
	/// <summary>
	/// Per layer the paths of its albedo, emissive, height and normal textures.
	/// </summary>
	static readonly List<string[]> LayerPaths = new List<string[]>();
	static readonly string[] MapProperties = new string[] { "_MainTex", "_EmissiveMap", "_SpecialMap", "_NormalMap" };

	static Material material;

	/// <summary>
	/// S->C ReceiveTextureMapping: the three water texture paths, s32 count, then per key the key
	/// and its albedo, emissive, height and normal paths.
	/// </summary>
	public static void ReceiveTextureMapping(ByteReader reader)
	{
		WaterMaterial.Initialize(reader);
		ClearMaterial();
		Layers.Clear();
		LayerPaths.Clear();
		int count = reader.ReadS32();
		for (int i = 0; i < count; i++)
		{
			string key = reader.ReadString();
			string[] paths = new string[4];
			for (int j = 0; j < 4; j++)
			{
				paths[j] = reader.ReadString();
			}
			Layers[key] = LayerPaths.Count;
			LayerPaths.Add(paths);
		}
	}

	/// <summary>
	/// The layer of a texture key; an unknown key gets the "missingerror" one.
	/// </summary>
	public static int GetUVs(string key)
	{
		int layer;
		if (Layers.TryGetValue(key, out layer))
		{
			return layer;
		}
		Log.WriteWarning("Texture key {0} not found", key);
		Layers.TryGetValue("missingerror", out layer);
		return layer;
	}

	/// <summary>
	/// Built on first use from the textures the file table loaded.
	/// </summary>
	public static Material Get()
	{
		if (material == null)
		{
			material = new Material(Shader.Find("Custom/PBSSimple"));
			int depth = Mathf.Max(1, LayerPaths.Count);
			for (int map = 0; map < 4; map++)
			{
				// Albedo is sampled as gamma, the other maps as linear data.
				Texture2DArray array = new Texture2DArray(256, 256, depth, TextureFormat.ARGB32, true, map != 0);
				for (int layer = 0; layer < LayerPaths.Count; layer++)
				{
					Texture2D texture;
					if (Client.FileTable.FileTable.TryGetByPath<Texture2D>(LayerPaths[layer][map], out texture))
					{
						Graphics.CopyTexture(texture, 0, array, layer);
					}
				}
				material.SetTexture(MapProperties[map], array);
			}
		}
		return material;
	}

	/// <summary>
	/// Block meshes use the terrain's textures; WorldRenderer copies it to set its keywords.
	/// </summary>
	public static Material GetMeshesMaterial()
	{
		return Get();
	}

	[ModCallback(EModCallbackType.OnMainMenuLoaded, "welremex.client.clearterrainmaterial")]
	static void ClearMaterial()
	{
		if (material != null)
		{
			for (int map = 0; map < 4; map++)
			{
				Object.Destroy(material.GetTexture(MapProperties[map]));
			}
			Object.Destroy(material);
			material = null;
		}
	}
}
