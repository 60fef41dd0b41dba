/*
 * Groups CustomLight objects into batches of 64 slots and records instanced draws of their light
 * mesh into a camera CommandBuffer. Each batch owns one texture slice per slot and arrays of
 * per-instance shader data. A lazily created singleton holds the batches. Add fills the first free
 * slot, creating a new batch when every batch is full, and Remove disposes a batch that becomes
 * empty. During Render, lights whose padded bounds contain the player go to a static close pass
 * that all batches share, which draws one cube centred on the player. Entries below closepass_max
 * stay queued until DrawClosePass is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

#region Rendering

public class CustomLightSystem
{
    /// <summary>
    /// Backing field for Instance; it stays null until the first access.
    /// </summary>
    private static CustomLightSystem instance;
    /// <summary>
    /// Batches in creation order; Add fills earlier batches before later ones.
    /// </summary>
    public List<LightList> Lists = new List<LightList>();

    public CustomLightSystem()
    {
        //init the shared "close pass" buffers, which are filled per frame
        //with the lights that contain the player
        LightList.closepass_max = SavedVariables.Get.TorchClosePassOptimizationCount;
        if (LightList.closepass_textures == null)
        {
            // The slice size and format match each batch's texArray, which CopyTexture in Render
            // needs when it copies a light's slice into this array.
            LightList.closepass_textures = new Texture2DArray(1024, 32, LightList.closepass_max, TextureFormat.Alpha8, false);
            LightList.closepass_textures.name = "LightListClose";
            LightList.closepass_textures.hideFlags = HideFlags.DontSave;
            LightList.closepass_textures.filterMode = FilterMode.Bilinear;
            LightList.closepass_textures.anisoLevel = 1;
            LightList.closepass_propblock = new MaterialPropertyBlock();
            LightList.closepass_matrices = new Matrix4x4[LightList.closepass_max];
            LightList.closepass_voxelpos = new Vector4[LightList.closepass_max];
            LightList.closepass_indices = new float[LightList.closepass_max];
            LightList.closepass_colors = new Vector4[LightList.closepass_max];
            LightList.closepass_positionranges = new Vector4[LightList.closepass_max];
        }
    }

    public static CustomLightSystem Instance
    {
        get
        {
            // The constructor runs only here, so the close pass buffers exist before the first
            // batch renders.
            if (instance == null)
            {
                instance = new CustomLightSystem();
            }
            return instance;
        }
    }

    public void Add(CustomLight o)
    {
        // Removing first keeps a light from holding two slots when it is added again.
        Remove(o);
        for (int i = 0; i < Lists.Count; i++)
        {
            if (Lists[i].Add(o))
            {
                return;
            }
        }
        // Reached only when every batch is full, or when there are none yet.
        LightList list = new LightList(perListLength);
        list.Add(o);
        Lists.Add(list);
    }
    public void Remove(CustomLight o)
    {
        for (int i = 0; i < Lists.Count; i++)
        {
            // A batch is dropped only when this removal leaves it with no lights. The early return
            // comes right after RemoveAt, so the shifted index is never used.
            if (Lists[i].Remove(o) && Lists[i].Occupied == 0)
            {
                Lists[i].Dispose();
                Lists.RemoveAt(i);
                return;
            }
        }
    }
    /// <summary>
    /// Slot count of every batch, which also sets the depth of its texture array.
    /// </summary>
    static int perListLength = 64;

    public class LightList : IDisposable
    {
        public CustomLight[] Lights;
        public Texture2DArray texArray;
        public MaterialPropertyBlock propertyBlock;
        public Matrix4x4[] matrices;
        public Vector4[] pipLightVoxelPositions;
        public float[] pipLightIndices;
        public Vector4[] pipLightColors;
        public Vector4[] pipLightPositionRanges;
        /// <summary>
        /// The property IDs are static but are set in each batch constructor, so DrawClosePass
        /// relies on at least one batch having been built.
        /// </summary>
        static int prop_PipLightColor = 0;
        static int prop_PipLightPositionRange;
        static int prop_PipLightVoxel;
        static int prop_PipLightIndex;
        static int prop_PipLightShadowTexture;
        static int prop_PipLightCount;
        /// <summary>
        /// Count of non-null entries in Lights; Add and Remove keep it in step.
        /// </summary>
        public int Occupied;

        public LightList(int count)
        {
            prop_PipLightShadowTexture = Shader.PropertyToID("_PipLightShadowTexture");
            prop_PipLightColor = Shader.PropertyToID("_PipLightColor");
            prop_PipLightPositionRange = Shader.PropertyToID("_PipLightPositionRange");
            prop_PipLightVoxel = Shader.PropertyToID("_PipLightVoxel");
            prop_PipLightIndex = Shader.PropertyToID("_PipLightIndex");
            prop_PipLightCount = Shader.PropertyToID("_PipLightCount");
            propertyBlock = new MaterialPropertyBlock();
            // Slot i of Lights owns slice i of texArray, and that index is passed to the shader.
            Lights = new CustomLight[count];
            matrices = new Matrix4x4[count];
            pipLightVoxelPositions = new Vector4[count];
            pipLightIndices = new float[count];
            pipLightColors = new Vector4[count];
            pipLightPositionRanges = new Vector4[count];
            texArray = new Texture2DArray(1024, 32, count, TextureFormat.Alpha8, false);
            texArray.name = "LightList";
            texArray.hideFlags = HideFlags.DontSave;
            texArray.filterMode = FilterMode.Bilinear;
            texArray.anisoLevel = 1;
        }
        public void Dispose()
        {
            // Only the GPU texture and the block's values are released; the managed arrays are
            // left to the garbage collector.
            UnityEngine.Object.Destroy(texArray);
            propertyBlock.Clear();
        }
        public bool Add(CustomLight light)
        {
            // A full batch refuses the light, so CustomLightSystem.Add moves on to the next batch.
            if (Occupied == Lights.Length)
            {
                return false;
            }
            for (int i = 0; i < Lights.Length; i++)
            {
                // Remove leaves null holes, and this reuses the lowest one first.
                if (Lights[i] == null)
                {
                    Lights[i] = light;
                    Occupied++;
                    return true;
                }
            }
            return false;
        }
        public bool Remove(CustomLight light)
        {
            for (int i = 0; i < Lights.Length; i++)
            {
                // Lights are matched by reference; if the light is not found, Occupied stays
                // unchanged and false is returned.
                if (Lights[i] == light)
                {
                    Lights[i] = null;
                    Occupied--;
                    return true;
                }
            }
            return false;
        }

        public void Render(bool toCull, Plane[] planes, CommandBuffer cameraBuffer, Vector3 playerPos, Mesh lightMesh, Material lightMaterial)
        {
            // Next free instance index, separate from the slot index i, because empty, culled and
            // close-pass lights are skipped.
            int drawCount = 0;
            for (int i = 0; i < Lights.Length; i++)
            {
                CustomLight light = Lights[i];
                if (light == null)
                {
                    continue;
                }
                // The light gets its own slot index, so it writes into the slice this batch owns
                // for it.
                light.UpdateIfNeeded(texArray, i);
                Bounds lightBounds = light.GetBounds();
                // When toCull is false, the frustum test is skipped and every light is drawn.
                if (!toCull || GeometryUtility.TestPlanesAABB(planes, lightBounds))
                {
                    // Expand grows the total size, so each side moves out by 0.75 units before the
                    // player test.
                    lightBounds.Expand(1.5f);
                    if (lightBounds.Contains(playerPos))
                    {
                        //the player is inside (or close to) this light's mesh,
                        //so it goes to the close pass drawn around the player
                        light.GetMatrix(ref closepass_matrices[closepass_count]);
                        closepass_colors[closepass_count] = light.prop_LightColor;
                        closepass_positionranges[closepass_count] = light.prop_LightPositionRange;
                        closepass_voxelpos[closepass_count] = light.prop_LightVoxelPosition;
                        // The close pass index is the destination slice in closepass_textures and
                        // not the batch slot, because each slice was copied there.
                        closepass_indices[closepass_count] = closepass_count;
                        cameraBuffer.CopyTexture(texArray, i, 0, closepass_textures, closepass_count, 0);
                        closepass_count++;
                        // This flushes once the shared arrays are full. With closepass_max 4, the
                        // fourth close light draws the pass and the count goes back to 0, so a
                        // fifth starts a new group.
                        if (closepass_count == closepass_max)
                        {
                            DrawClosePass(cameraBuffer, lightMaterial, playerPos);
                        }
                    }
                    else
                    {
                        light.GetMatrix(ref matrices[drawCount]);
                        pipLightColors[drawCount] = light.prop_LightColor;
                        pipLightPositionRanges[drawCount] = light.prop_LightPositionRange;
                        pipLightVoxelPositions[drawCount] = light.prop_LightVoxelPosition;
                        // This is the slot index into texArray, which is bound whole below.
                        pipLightIndices[drawCount] = i;
                        drawCount++;
                    }
                }
            }
            if (drawCount > 0)
            {
                // The arrays are uploaded whole, but only the first drawCount instances are drawn.
                propertyBlock.SetVectorArray(prop_PipLightColor, pipLightColors);
                propertyBlock.SetVectorArray(prop_PipLightPositionRange, pipLightPositionRanges);
                propertyBlock.SetVectorArray(prop_PipLightVoxel, pipLightVoxelPositions);
                propertyBlock.SetFloatArray(prop_PipLightIndex, pipLightIndices);
                propertyBlock.SetTexture(prop_PipLightShadowTexture, texArray);
                cameraBuffer.DrawMeshInstanced(lightMesh, 0, lightMaterial, 1, matrices, drawCount, propertyBlock);
            }
        }

        /// <summary>
        /// Shared by every batch, so close lights from several batches collect in the same arrays
        /// within one frame.
        /// </summary>
        static int closepass_count;

        #region Close Pass Draw
        public static bool closepass_enabled;
        public static Texture2DArray closepass_textures;
        public static MaterialPropertyBlock closepass_propblock;
        public static Matrix4x4[] closepass_matrices;
        public static Vector4[] closepass_voxelpos;
        public static float[] closepass_indices;
        public static Vector4[] closepass_colors;
        public static Vector4[] closepass_positionranges;
        public static int closepass_max;

        public static void DrawClosePass(CommandBuffer cameraBuffer, Material lightMaterial, Vector3 playerPos)
        {
            //draw the collected close lights at a shared position around the player
            //instead of per light at its own position
            if (closepass_count > 0)
            {
                closepass_propblock.SetVectorArray(prop_PipLightColor, closepass_colors);
                closepass_propblock.SetVectorArray(prop_PipLightPositionRange, closepass_positionranges);
                closepass_propblock.SetVectorArray(prop_PipLightVoxel, closepass_voxelpos);
                closepass_propblock.SetFloatArray(prop_PipLightIndex, closepass_indices);
                // The close pass gets an explicit light count, because it is one draw call and not
                // one instance per light.
                closepass_propblock.SetFloat(prop_PipLightCount, closepass_count);
                closepass_propblock.SetTexture(prop_PipLightShadowTexture, closepass_textures);
                cameraBuffer.DrawMesh(GameManager.Instance.UnityCube, Matrix4x4.TRS(playerPos, Quaternion.identity, Vector3.one * 67f), lightMaterial, 0, 0, closepass_propblock);
                // Resetting the count lets the shared arrays and slices be filled again from index
                // 0.
                closepass_count = 0;
            }
        }
        #endregion
    }
    public void Clear()
    {
        for (int i = 0; i < Lists.Count; i++)
        {
            // Frees each batch's texture; a later Add then starts a fresh first batch.
            Lists[i].Dispose();
        }
        Lists.Clear();
    }
}
#endregion
