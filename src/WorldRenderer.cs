/*
 * Renders world geometry in two ways. Meshed blocks are kept per item type in a
 * MeshedBlockListRenderer, which groups block positions by chunk and, on each Render, culls chunks
 * against the main camera's frustum and draws the visible blocks with GPU instancing in batches of
 * up to 100. Chunk meshes use CachedRenderer GameObjects kept in a stack pool: GetRenderer pops or
 * creates one, Set uploads a mesh and shows it, and Release hides it, destroys its mesh and pushes
 * it back. A reader/writer spin lock guards the type-to-renderer map, and each list renderer has
 * its own spin lock over its positions.
 */
using System.Collections.Generic;

using Welremex;
using Welremex.Threading;
using UnityEngine;
using UnityEngine.Rendering;

public static class WorldRenderer
{
	static readonly Stack<CachedRenderer> UnusedRenderers = new Stack<CachedRenderer>();
	static readonly Dictionary<ushort, MeshedBlockListRenderer> MeshesBlocksRenderers = new Dictionary<ushort, MeshedBlockListRenderer>();
	static ReadWriteSpinLock MeshesBlocksLock = new ReadWriteSpinLock();
	static Transform ParentObject;

	/// <summary>
	/// The six frustum planes, refilled by Render every frame.
	/// </summary>
	static Plane[] planes = new Plane[6];
	/// <summary>
	/// Cached main camera, looked up again only while it is null.
	/// </summary>
	static Camera camMain = null;

	/// <summary>
	/// Instanced drawer for one item type; its settings come from the type's custom data, and its
	/// block positions are bucketed by chunk key.
	/// </summary>
	class MeshedBlockListRenderer
	{
		enum ERenderCondition : byte
		{
			Always,
			OnlyIfSelected,
		}

		public MeshedBlockListRenderer(ushort usedType)
		{
			var customData = ItemTypes.GetType(usedType).CustomDataNode;
			if (customData != null)
			{
				customData.TryGetAsOrDefault("farShadows", out farShadows, false);
				customData.TryGetAsOrDefault("useNormalMap", out useNormalMap, false);
				customData.TryGetAsOrDefault("useHeightMap", out useHeightMap, false);
				// When renderOnlyIfSelected names a type, this renderer draws only while that type
				// is the selected inventory item.
				if (customData.TryGetAs("renderOnlyIfSelected", out string alternateName))
				{
					renderOnlyIfSelectedType = ItemTypes.IndexLookup.GetIndex(alternateName);
					renderCondition = ERenderCondition.OnlyIfSelected;
				}
			}
			else
			{
				// Without custom data, renderCondition keeps its default, Always.
				farShadows = false;
				useHeightMap = false;
				useNormalMap = false;
			}

			Rendering.TryGetMesh(usedType, out mesh);
		}

		bool farShadows;
		bool useNormalMap;
		bool useHeightMap;
		ERenderCondition renderCondition;
		ushort renderOnlyIfSelectedType;
		Mesh mesh;
		public Material material;

		/// <summary>
		/// Maps a chunk key to the block positions in that chunk; new lists start with capacity 3,
		/// and a chunk whose list empties is removed.
		/// </summary>
		Dictionary<Vector3Int, List<Vector3Int>> largeChunks = new Dictionary<Vector3Int, List<Vector3Int>>();
		SpinLock spinLock = new SpinLock();
		public void Add(Vector3Int position)
		{
			var chunkPos = position.ToChunk();
			spinLock.Enter();
			try
			{
				// A position added twice is stored twice and drawn twice; Remove takes out one
				// copy per call.
				if (largeChunks.TryGetValue(chunkPos, out var Value))
				{
					Value.Add(position);
				}
				else
				{
					Value = new List<Vector3Int>(3);
					Value.Add(position);
					largeChunks[chunkPos] = Value;
				}
			}
			finally
			{
				spinLock.Exit();
			}
		}

		public void Remove(Vector3Int position)
		{
			var chunkPos = position.ToChunk();
			spinLock.Enter();
			try
			{
				if (largeChunks.TryGetValue(chunkPos, out var Value))
				{
					// Removes one occurrence only; a position that is not present is ignored.
					Value.Remove(position);
					if (Value.Count == 0)
					{
						largeChunks.Remove(chunkPos);
					}
				}
			}
			finally
			{
				spinLock.Exit();
			}
		}

		/// <summary>
		/// Scratch buffer shared by every instance of this class; it holds 100 matrices, which is
		/// why batches are flushed at 100, and Render leaves the length at zero on normal exit.
		/// </summary>
		static Matrix4x4[] instancedMatrices = null;
		static int instancedMatricesLength = 0;
		public void Render(Plane[] planes)
		{
			switch (renderCondition)
			{
				case ERenderCondition.Always:
					break;
				case ERenderCondition.OnlyIfSelected:
					if (Inventory.GetSelectedType() != renderOnlyIfSelectedType)
					{
						return;
					}
					break;
			}

			// Later code writes only the translation column, so the rest stays identity and blocks
			// draw unrotated and unscaled.
			if (instancedMatrices == null)
			{
				instancedMatrices = new Matrix4x4[100];
				for (int i = 0; i < instancedMatrices.Length; i++)
				{
					instancedMatrices[i] = Matrix4x4.identity;
				}
			}

			// Made on first render as a fresh copy per type; Release destroys it.
			if (material == null)
			{
				material = GetMeshMaterial(useNormalMap, useHeightMap);
			}

			spinLock.Enter();
			try
			{
				Bounds bounds = new Bounds();
				// The box reaches 11 units each way from key + 8, covering key - 3 to key + 19 on
				// each axis.
				bounds.size = new Vector3(22f, 22f, 22f);
				ShadowCastingMode shadowCastType = ShadowCastingMode.Off;
				foreach (var Pair in largeChunks)
				{
					var key = Pair.Key;

					//quick bounds check on the whole chunk
					bool shouldCheckShadows = false;
					// Chunk keys are real coordinates; RealToFake shifts them into the
					// floating-origin space the camera planes use.
					bounds.center = FloatingOrigin.RealToFake(new Vector3(key.x + 8f, key.y + 8f, key.z + 8f));
					if (GeometryUtility.TestPlanesAABB(planes, bounds))
					{
						var value = Pair.Value;
						for (int i = 0; i < value.Count; i++)
						{
							var position = FloatingOrigin.RealToFake(value[i]);
							instancedMatrices[instancedMatricesLength].m03 = position.x;
							instancedMatrices[instancedMatricesLength].m13 = position.y;
							instancedMatrices[instancedMatricesLength++].m23 = position.z;
							// A full batch is drawn at once, and filling restarts from index 0.
							if (instancedMatricesLength == 100)
							{
								if (!shouldCheckShadows)
								{
									shouldCheckShadows = true;
									// The shadow mode is chosen once per chunk from the distance
									// between the player and the chunk box centre. Unless
									// farShadows is set, chunks more than 48 units away draw
									// without shadows; a centre 60 units away gives Off.
									shadowCastType = (!farShadows && (PlayerBody.PositionFake - bounds.center).magnitude > 48f) ? ShadowCastingMode.Off : ShadowCastingMode.On;
								}
								Graphics.DrawMeshInstanced(mesh, 0, material, instancedMatrices, instancedMatricesLength, null, shadowCastType, true, 8);
								instancedMatricesLength = 0;
							}
						}
					}
					// Flushes the chunk's remainder so a batch never spans two chunks, keeping one
					// shadow mode per batch; a chunk of 230 blocks draws 100, 100, then 30.
					if (instancedMatricesLength > 0)
					{
						if (!shouldCheckShadows)
						{
							shouldCheckShadows = true;
							shadowCastType = (!farShadows && (PlayerBody.PositionFake - bounds.center).magnitude > 48f) ? ShadowCastingMode.Off : ShadowCastingMode.On;
						}
						Graphics.DrawMeshInstanced(mesh, 0, material, instancedMatrices, instancedMatricesLength, null, shadowCastType, true, 8);
						instancedMatricesLength = 0;
					}
				}
			}
			finally
			{
				spinLock.Exit();
			}
		}
	}

	/// <summary>
	/// Pooled renderers are forgotten without being destroyed, and the parent transform is dropped
	/// so the next GetRenderer makes a new one. The meshed block renderers' material copies are
	/// destroyed.
	/// </summary>
	public static void Release()
	{
		UnusedRenderers.Clear();
		ParentObject = null;
		foreach (MeshedBlockListRenderer renderer in MeshesBlocksRenderers.Values)
		{
			Object.Destroy(renderer.material);
		}
		// With the map empty, later AddMeshedBlock calls rebuild renderers and their materials
		// from scratch.
		MeshesBlocksRenderers.Clear();
	}

	/// <summary>
	/// Creation is double-checked. A read lock covers the common case where the renderer is found.
	/// Under the write lock the map is checked again, because another caller may have added the
	/// renderer between the two locks. The position is added after the map lock is released, under
	/// the renderer's own lock.
	/// </summary>
	public static void AddMeshedBlock(Vector3Int position, ushort type)
	{
		MeshesBlocksLock.EnterReader();
		MeshedBlockListRenderer fastRenderer;
		try
		{
			MeshesBlocksRenderers.TryGetValue(type, out fastRenderer); 
		}
		finally
		{
			MeshesBlocksLock.ExitReader();
		}

		if (fastRenderer == null)
		{
			MeshesBlocksLock.EnterWriter();
			try
			{
				if (!MeshesBlocksRenderers.TryGetValue(type, out fastRenderer))
				{
					fastRenderer = new MeshedBlockListRenderer(type);
					MeshesBlocksRenderers[type] = fastRenderer;
				}
			}
			finally
			{
				MeshesBlocksLock.ExitWriter();
			}
		}

		fastRenderer.Add(position);
	}

	/// <summary>
	/// Removing a block of a type that has no renderer does nothing.
	/// </summary>
	public static void RemoveMeshedBlock(Vector3Int position, ushort type)
	{
		MeshesBlocksLock.EnterReader();
		MeshedBlockListRenderer fastRenderer;
		try
		{
			if (!MeshesBlocksRenderers.TryGetValue(type, out fastRenderer))
			{
				return; //nothing existing? oh well
			}
		}
		finally
		{
			MeshesBlocksLock.ExitReader();
		}
		fastRenderer.Remove(position);
	}

	/// <summary>
	/// Does nothing until a main camera exists; the read lock is held for the whole pass, so
	/// creating a new type's renderer waits until drawing ends.
	/// </summary>
	public static void Render()
	{
		if (camMain == null)
		{
			camMain = Camera.main;
			if (camMain == null) return;
		}
		Math.CalculateFrustumPlanes(planes, camMain);

		MeshesBlocksLock.EnterReader();
		try
		{
			foreach (var renderer in MeshesBlocksRenderers.Values)
			{
				renderer.Render(planes);
			}
		}
		finally
		{
			MeshesBlocksLock.ExitReader();
		}
	}

	/// <summary>
	/// Reuses a pooled renderer when one is available; the parent transform is created before the
	/// first new renderer, because the constructor parents to it.
	/// </summary>
	public static CachedRenderer GetRenderer()
	{
		if (UnusedRenderers.Count > 0)
		{
			return UnusedRenderers.Pop();
		}
		else
		{
			if (ParentObject == null)
			{
				ParentObject = new GameObject("WorldRenderer Cached renderers").transform;
			}
			return new CachedRenderer();
		}
	}

	/// <summary>
	/// Returns a new copy of the shared meshes material, owned by the caller; enabling the height
	/// map also enables the normal map keyword.
	/// </summary>
	public static Material GetMeshMaterial(bool useNormalMap, bool useHeightMap)
	{
		var material = GameObject.Instantiate<Material>(TerrainMaterial.GetMeshesMaterial());
		if (useHeightMap)
		{
			material.EnableKeyword("PIP_MESH_HEIGHTMAP");
		}
		else
		{
			material.DisableKeyword("PIP_MESH_HEIGHTMAP");
		}
		if (useNormalMap || useHeightMap)
		{
			material.EnableKeyword("PIP_MESH_NORMALMAP");
		}
		else
		{
			material.DisableKeyword("PIP_MESH_NORMALMAP");
		}

		return material;
	}

	/// <summary>
	/// A GameObject with a MeshFilter and a MeshRenderer that shows one chunk mesh at a real
	/// position.
	/// </summary>
	public class CachedRenderer
	{
		readonly GameObject RootObject;
		Vector3Int position;

		public CachedRenderer()
		{
			RootObject = new GameObject();
			RootObject.transform.SetParent(ParentObject);
			RootObject.AddComponent<MeshFilter>();
			var renderer = RootObject.AddComponent<MeshRenderer>();
			renderer.lightProbeUsage = LightProbeUsage.Off;
			renderer.receiveShadows = true;
			renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
			renderer.shadowCastingMode = ShadowCastingMode.On;
			renderer.motionVectorGenerationMode = MotionVectorGenerationMode.Camera;
			RootObject.layer = 8;
			// Starts hidden, with no mesh and no material.
			Reset();
		}

		public void SetLayer(int layer)
		{
			RootObject.layer = layer;
		}

		public void Release()
		{
			Reset();
			UnusedRenderers.Push(this);
		}

		/// <summary>
		/// The Mesh built here belongs to this renderer and is destroyed by Reset when the renderer
		/// is released.
		/// </summary>
		public void Set(MeshBuffers buffers, Material material, Vector3Int realPosition, bool castShadows, int layer)
		{
			position = realPosition;
			UpdatePosition();
			RootObject.layer = layer;

			Mesh usedMesh = new Mesh();
			buffers.SetTo(usedMesh);
			// Passing true frees the CPU-side copy, so the mesh can no longer be read back from
			// script.
			usedMesh.UploadMeshData(true);

			var filter = RootObject.GetComponent<MeshFilter>();
			filter.sharedMesh = usedMesh;
			var renderer = RootObject.GetComponent<MeshRenderer>();
			renderer.sharedMaterial = material;
			// Shadows are two-sided when enabled, and the layer set above replaces the
			// constructor's layer 8.
			renderer.shadowCastingMode = castShadows ? ShadowCastingMode.TwoSided : ShadowCastingMode.Off;
			RootObject.SetActive(true);
		}

		/// <summary>
		/// Recomputes the fake position from the stored real one, so it must run again whenever the
		/// floating origin moves.
		/// </summary>
		public void UpdatePosition()
		{
			RootObject.transform.position = FloatingOrigin.RealToFake(position).Vector;
		}

		private void Reset()
		{
			RootObject.SetActive(false);
			var usedMeshFilter = RootObject.GetComponent<MeshFilter>();
			if (usedMeshFilter.sharedMesh != null)
			{
				GameObject.Destroy(usedMeshFilter.sharedMesh);
			}
			// The material is shared, so it is only unassigned here and never destroyed.
			RootObject.GetComponent<MeshRenderer>().sharedMaterial = null;
		}
	}
}
