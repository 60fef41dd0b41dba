/*
 * Builds and caches one material per NPC type id with the NPC shader. Monster settings supply
 * their own albedo, normal and special texture paths; normal settings use shared static paths plus
 * two mask colours. Types with neither kind of settings get null, which is not cached, so they are
 * looked up again on every call. Loading the main menu destroys all cached materials and empties
 * the cache.
 */
using System;
using System.Collections.Generic;
using Client.FileTable;
using Client.NPCs;
using static ModLoader;

using UnityEngine;

[ModManager]
public static class NPCMaterial
{
	static Dictionary<ushort, Material> materials = new Dictionary<ushort, Material>();

	public static Material Get(NPCType npcType)
	{
		if (materials.TryGetValue(npcType.Type, out Material material))
		{
			return material;
		}

		if (npcType.TryGetRawSettings(out var raw))
		{
			if (raw is NPCTypeMonsterSettings monsterSet)
			{
				material = LoadMaterial(monsterSet);
				materials[npcType.Type] = material;
				return material;
			}
			else if (raw is NPCTypeNormalSettings normalSet)
			{
				material = LoadMaterial(normalSet);
				materials[npcType.Type] = material;

				return material;
			}
		}

		return null;
	}

	[ModCallback(EModCallbackType.OnMainMenuLoaded, "welremex.client.clearnpcmaterial")]
	static void ClearNPCMaterial()
	{
		foreach (var material in materials.Values)
		{
			UnityEngine.Object.Destroy(material);
		}

		materials.Clear();
	}

	static Material LoadMaterial(NPCTypeNormalSettings settings)
	{
		var mat = new Material(Shader.Find("Custom/NPCShader"));

		// Every normal NPC uses the same texture paths, so only the mask colours differ between
		// them.
		mat.SetTexture("_MainTex", GetTexture(NPCTypeNormalSettings.AlbedoTexture));
		mat.SetTexture("_BumpMap", GetTexture(NPCTypeNormalSettings.NormalTexture));
		mat.SetTexture("_SpecialMap1", GetTexture(NPCTypeNormalSettings.SpecialTexture1));

		mat.SetColor("_Mask0Color", settings.maskColor0);
		mat.SetColor("_Mask1Color", settings.maskColor1);

		return mat;
	}

	static Material LoadMaterial(NPCTypeMonsterSettings settings)
	{
		var mat = new Material(Shader.Find("Custom/NPCShader"));

		mat.SetTexture("_MainTex", GetTexture(settings.albedo));
		mat.SetTexture("_BumpMap", GetTexture(settings.normal));
		mat.SetTexture("_SpecialMap1", GetTexture(settings.special));

		return mat;
	}

	static Texture2D GetTexture(string path)
	{
		// A path not found in the file table yields null, which is then set on the material.
		if (FileTable.TryGetByPath<Texture2D>(path, out Texture2D texture))
		{
			return texture;
		}
		else
		{
			return null;
		}
	}
}
