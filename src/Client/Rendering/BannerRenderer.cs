/*
 * Draws banner ranges while a banner or banner tool is selected. SetBanners stores the banner
 * positions and the shared radius sent by the server. RenderPass passes up to 16 positions, with
 * the count and radius, to the banner material through a property block, then adds a cube scaled
 * by 10 at the player position to the given command buffer. Reset clears the banners and looks up
 * the shader property ids when the main menu loads.
 */
using System.Collections.Generic;

using BlockTypes.Builtin;

using static ModLoader;

using Welremex;

using UnityEngine;
using UnityEngine.Rendering;

namespace Client.Rendering
{
    [ModManager]
    public static class BannerRenderer
    {
        /// <summary>
        /// Size of the shader array; banners beyond the first 16 collected are not passed.
        /// </summary>
        private const int CLOSEPASS_MAX = 16;

        private static MaterialPropertyBlock propertyBlock;

        private static Vector4[] bannerPassPositions = new Vector4[CLOSEPASS_MAX];

        private static int prop_BannerPassRange;
        private static int prop_BannerPassCount;
        private static int prop_BannerPassPositions;

        public static List<Welremex.Vector3Int> BannerPositions = new List<Welremex.Vector3Int>();

        private static int bannerRadius;

        public static bool HasBanner
        {
            get
            {
                return BannerPositions.Count > 0;
            }
        }

        /// <summary>
        /// Wire layout is an S32 radius and an S32 count, followed by that many Vector3Int
        /// positions; the previous list is replaced.
        /// </summary>
        public static void SetBanners(ByteReader reader)
        {
            BannerPositions.Clear();
            bannerRadius = reader.ReadS32();
            int count = reader.ReadS32();
            BannerPositions.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                BannerPositions.Add(reader.ReadVector3Int());
            }
        }

        public static void RenderPass(bool toCull, Plane[] frustrum, CommandBuffer buffer, Vector3 playerPos)
        {
            if (Inventory.GetSelectedType() != BuiltinBlocks.BannerTool && Inventory.GetSelectedType() != BuiltinBlocks.Banner)
            {
                return;
            }

            if (propertyBlock == null)
            {
                propertyBlock = new MaterialPropertyBlock();
            }
            else
            {
                propertyBlock.Clear();
            }

            int rendering = 0;
            // With culling, a banner counts only if a cube of side 2 * radius around it touches
            // the frustum; for example, radius 50 tests a 100-unit cube.
            if (toCull)
            {
                for (int i = 0; i < BannerPositions.Count; i++)
                {
                    Vector3 pos = FloatingOrigin.RealToFake(BannerPositions[i]).Vector;
                    if (GeometryUtility.TestPlanesAABB(frustrum, new Bounds(pos, bannerRadius * 2 * Vector3.one)))
                    {
                        // The Vector3 converts to a Vector4 with w = 0.
                        bannerPassPositions[rendering++] = pos;
                        if (rendering == CLOSEPASS_MAX)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < BannerPositions.Count; i++)
                {
                    bannerPassPositions[rendering++] = FloatingOrigin.RealToFake(BannerPositions[i]).Vector;
                    if (rendering == CLOSEPASS_MAX)
                    {
                        break;
                    }
                }
            }
            propertyBlock.SetFloat(prop_BannerPassCount, rendering);
            propertyBlock.SetFloat(prop_BannerPassRange, bannerRadius);
            // The full 16-entry array is always set, and entries at or past the count may still
            // hold positions from earlier calls.
            propertyBlock.SetVectorArray(prop_BannerPassPositions, bannerPassPositions);
            buffer.DrawMesh(GameManager.Instance.UnityCube, Matrix4x4.TRS(playerPos, Quaternion.identity, Vector3.one * 10), GameManager.Instance.BannerRenderingMaterial, 0, 0, propertyBlock);
        }

        /// <summary>
        /// The property ids are first set here, so RenderPass relies on the main menu having loaded
        /// beforehand.
        /// </summary>
        [ModCallback(EModCallbackType.OnMainMenuLoaded, "welremex.client.resetbanners")]
        static void Reset()
        {
            BannerPositions.Clear();
            prop_BannerPassCount = Shader.PropertyToID("_BannerPassCount");
            prop_BannerPassRange = Shader.PropertyToID("_BannerPassRange");
            prop_BannerPassPositions = Shader.PropertyToID("_BannerPassPositions");
        }
    }
}
