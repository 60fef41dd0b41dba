/*
 * Supplies the water material. Initialize reads three texture paths from a byte stream, and Get
 * builds the material lazily from them on first use and then caches it. The main-menu callback
 * destroys the material, so the next Get rebuilds it from whatever paths are set at that time.
 */
using Client;

using static ModLoader;
using UnityEngine;

[ModManager]
public static class WaterMaterial
{
	static string albedo;
	static string normal;
	static string special1;

	static Material material;

	[ModCallback(EModCallbackType.OnMainMenuLoaded, "welremex.client.clearwatermaterial")]
	static void ClearMaterial()
	{
		GameObject.Destroy(material);
		material = null;
	}

	public static void Initialize(Welremex.ByteReader reader)
	{
		// The read order decides which path goes to which slot: albedo, then normal map, then
		// special map.
		albedo = reader.ReadString();
		normal = reader.ReadString();
		special1 = reader.ReadString();
	}

	public static Material Get()
	{
		if (material == null)
		{
			Client.FileTable.FileTable.TryGetByPath<Texture2D>(albedo, out var mainTexture);
			Client.FileTable.FileTable.TryGetByPath<Texture2D>(normal, out var normalMap);
			Client.FileTable.FileTable.TryGetByPath<Texture2D>(special1, out var specialMap);
			material = new Material(Shader.Find("Custom/WaterShader2"));
			material.SetTexture("_NormalMap", normalMap);
			material.SetTexture("_MainTex", mainTexture);
			material.SetTexture("_SpecialMap", specialMap);
		}
		return material;
	}
}
