// Stand-in of Unity's engine API: UnityEngine.Graphics and UnityEngine.Rendering.CommandBuffer and CameraEvent; there is no GPU, so draws and copies draw and copy nothing, and a command buffer keeps its commands as data.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		// Copies a texture's pixels (all its mip levels) into one element of an array of the same size and format.
		public static void CopyTexture(Texture src, int srcElement, Texture dst, int dstElement)
		{
			Texture2D source = src as Texture2D;
			Texture2DArray target = dst as Texture2DArray;
			if (source == null || target == null || source.width != target.width || source.height != target.height || source.format != target.format)
			{
				Debug.LogError("Graphics.CopyTexture called with mismatching texture sizes or formats");
				return;
			}
			byte[] slice = target.Slice(dstElement);
			System.Array.Copy(source.RawData, slice, System.Math.Min(slice.Length, source.RawData.Length));
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties)
		{
		}

		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer)
		{
		}
	}
}

namespace UnityEngine.Rendering
{
	// A list of rendering commands for a camera to run; no camera renders here, so the commands (a name and the arguments) are only kept.
	public class CommandBuffer
	{
		internal readonly List<object[]> commands = new List<object[]>();

		public string name { get; set; } = "";

		public void Clear()
		{
			commands.Clear();
		}

		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties)
		{
			commands.Add(new object[] { "DrawMesh", mesh, matrix, material, submeshIndex, shaderPass, properties });
		}

		public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties)
		{
			commands.Add(new object[] { "DrawMeshInstanced", mesh, submeshIndex, material, shaderPass, matrices.Clone(), count, properties });
		}

		public void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
		{
			commands.Add(new object[] { "CopyTexture", src, srcElement, srcMip, dst, dstElement, dstMip });
		}
	}

	// Where in a camera's rendering a command buffer runs.
	public enum CameraEvent
	{
		AfterLighting = 7
	}

	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		UseProxyVolume = 2
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2,
		Simple = 3
	}
}
