/*
 * Keeps client-side per-item-type tables, fills them as each item type is registered, and answers
 * lookups for rendering, icons, break timing and block removal. ProcessType runs once per
 * registered type: it pushes colours, side UVs and meshes to Rendering and records rotation
 * variants, destruction time and special add/remove actions keyed by the type's ushort index.
 * Clear rebuilds every table, so it must run before a fresh round of registrations. Blocks that
 * RequiresSpecialAction reports on are handled by SpecialLoad and SpecialRemove, which run the
 * stored ItemAction on the calling thread or queue it to the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Welremex;
using Welremex.Threading;
using Client;

using JSONNode = Welremex.JSON.JSONNode;
using Vector3Int = Welremex.Vector3Int;

[ModLoader.ModManager]
public static class ItemTypesClient
{
    public static void Clear()
    {
        DestructionTimes = new Dictionary<ushort, long>();
        RotatableData = new Dictionary<ushort, ItemTypesClient.RotatableSubTypes>();
        // Sized ushort.MaxValue + 1, so every index 0 to 65535 is valid.
        HasCustomMesh = new BitArray(ushort.MaxValue + 1);
        Rotatable = new BitArray(ushort.MaxValue + 1);
        ActionTable = new Dictionary<ushort, ItemAction>();
        // Rendering's per-type colour, UV and mesh data is reset alongside these tables so both
        // sides start empty together.
        Rendering.ClearItemTypes();
    }

    [ModLoader.ModCallback(ModLoader.EModCallbackType.OnItemTypeRegistered, "welremex.client.processitemtype")]
    private static void ProcessType(ItemTypes.ItemType rawType)
    {
        // Only a non-white colour is registered; pure white (255, 255, 255) is skipped whatever
        // its alpha.
        if (rawType.Color.r != byte.MaxValue || rawType.Color.g != byte.MaxValue || rawType.Color.b != byte.MaxValue)
        {
            Rendering.AddColor(rawType.ItemIndex, rawType.Color);
        }
        if (rawType.SideAll != null)
        {
            // Each side whose texture name is set gets its own UV entry, so a type can set All and
            // still override single faces.
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.All, TerrainMaterial.GetUVs(rawType.SideAll));
        }
        if (rawType.SideXPlus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.XPlus, TerrainMaterial.GetUVs(rawType.SideXPlus));
        }
        if (rawType.SideXMinus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.XMinus, TerrainMaterial.GetUVs(rawType.SideXMinus));
        }
        if (rawType.SideYPlus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.YPlus, TerrainMaterial.GetUVs(rawType.SideYPlus));
        }
        if (rawType.SideYMinus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.YMinus, TerrainMaterial.GetUVs(rawType.SideYMinus));
        }
        if (rawType.SideZPlus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.ZPlus, TerrainMaterial.GetUVs(rawType.SideZPlus));
        }
        if (rawType.SideZMinus != null)
        {
            Rendering.AddUV(rawType.ItemIndex, Rendering.BlockSide.ZMinus, TerrainMaterial.GetUVs(rawType.SideZMinus));
        }
        // Any rotated variant left unnamed stays 0 in the struct.
        if (rawType.IsRotatable)
        {
            ItemTypesClient.Rotatable[rawType.ItemIndex] = true;
            RotatableSubTypes subTypes = new RotatableSubTypes();
            if (rawType.RotatedXPlus != null)
            {
                subTypes.typeXPlus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedXPlus);
            }
            if (rawType.RotatedXMinus != null)
            {
                subTypes.typeXMinus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedXMinus);
            }
            if (rawType.RotatedZPlus != null)
            {
                subTypes.typeZPlus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedZPlus);
            }
            if (rawType.RotatedZMinus != null)
            {
                subTypes.typeZMinus = ItemTypes.IndexLookup.GetIndex(rawType.RotatedZMinus);
            }
            // Dictionary.Add throws if the same index is registered twice without a Clear in
            // between.
            RotatableData.Add(rawType.ItemIndex, subTypes);
        }
        DestructionTimes[rawType.ItemIndex] = rawType.DestructionTime;
        JSONNode customData = rawType.CustomDataNode;
        if (rawType.Mesh != null)
        {
            JSONNode colorData = null;
            if (customData != null)
            {
                // If there is no "colors" child, colorData stays null and LoadMesh gets null.
                customData.TryGetChild("colors", out colorData);
            }
            Rendering.LoadMesh(rawType.ItemIndex, rawType.Mesh, colorData);
        }
        if (customData != null)
        {
            if (customData.HasChild("torches"))
            {
                // Both light callbacks are flagged main-thread-only, so ItemAction queues them
                // when a chunk is loaded or removed off the main thread.
                ActionTable[rawType.ItemIndex] = new ItemAction(LightWrappers.Add, true, LightWrappers.Remove, true);
            }
            bool warnRemoval;
            if (customData.TryGetAs("warnRemoval", out warnRemoval) && warnRemoval)
            {
                ToolActionManager.AddToolOnHit(rawType.Name, ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnHit.OnSpecialBlockRemoval);
            }
        }
    }

    /// <summary>
    /// A type with no icon, or an index with no registered type, falls back to the icon of the
    /// "missingerror" type; index 0 gives null.
    /// </summary>
    public static Texture2D GetIconByType(ushort type)
    {
        if (type == 0)
        {
            // air does not have an icon
            return null;
        }
        string path;
        ItemTypes.ItemType ctype;
        if (ItemTypes.TryGetType(type, out ctype))
        {
            if (ctype.Icon == null)
            {
                path = ItemTypes.GetType(ItemTypes.IndexLookup.GetIndex("missingerror")).Icon;
            }
            else
            {
                path = ctype.Icon;
            }
        }
        else
        {
            path = ItemTypes.GetType(ItemTypes.IndexLookup.GetIndex("missingerror")).Icon;
        }
        return ItemTypesClient.GetIconByPath(path);
    }
    /// <summary>
    /// Looks the path up in the client file table; on a miss it logs a warning and tries the
    /// generic error.png, returning null only if that is missing too.
    /// </summary>
    public static Texture2D GetIconByPath(string path)
    {
        Texture2D tex;
        if (Client.FileTable.FileTable.TryGetByPath(path, out tex))
        {
            return tex;
        }
        Log.WriteWarning("Icon {0} not found", path);
        if (Client.FileTable.FileTable.TryGetByPath("gamedata/textures/icons/error.png", out tex))
        {
            return tex;
        }
        return null;
    }

    /// <summary>
    /// Removal audio plays at the hit voxel before anything else. A destructible block is replaced
    /// through GameAction.MakeBlock; otherwise each drop entry is rolled on its own and the item
    /// goes to the inventory, or to the stockpile when the inventory add fails.
    /// </summary>
    public static void OnDestroy(ref Shared.PlayerClickedData data)
    {
        string onRemoveAudio = ItemTypes.GetType(data.typeHit).OnRemoveAudio;
        if (onRemoveAudio != null)
        {
            AudioManager.Play(data.VoxelHit.Vector, onRemoveAudio, 1f);
        }
        if (ItemTypes.GetType(data.typeHit).IsDestructible)
        {
            GameAction.MakeBlock(ref data, true);
        }
        else
        {
            List<ItemTypes.ItemTypeDrops> itemTypeDrops = ItemTypes.GetType(data.typeHit).OnRemoveItems;
            for (int i = 0; i < itemTypeDrops.Count; i++)
            {
                // A drop with chance 0.25 passes when the roll is at most 0.25, so roughly one in
                // four removals yields it.
                if (Welremex.Random.NextDouble() <= itemTypeDrops[i].chance)
                {
                    InventoryItem drop = itemTypeDrops[i].item;
                    if (!Inventory.Add(ref drop))
                    {
                        Stockpile.Add(drop);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unregistered types and types stored with -1 both get 400; a type registered with 1500
    /// returns 1500.
    /// </summary>
    public static long DestructionTime(ushort type)
    {
        long time;
        if (!DestructionTimes.TryGetValue(type, out time) || time == -1)
        {
            time = 400;
        }
        return time;
    }

    /// <summary>
    /// True when the type has a custom mesh bit set or an ItemAction entry, the same two checks
    /// SpecialLoad and SpecialRemove act on.
    /// </summary>
    public static bool RequiresSpecialAction(ushort type)
    {
        return HasCustomMesh[type] || ActionTable.ContainsKey(type);
    }

    public static void SpecialLoad(Vector3Int position, ushort type, bool isMainThread)
    {
        if (HasCustomMesh[type])
        {
            WorldRenderer.AddMeshedBlock(position, type);
        }
        ItemAction action;
        if (ActionTable.TryGetValue(type, out action))
        {
            action.InvokeAdd(position, type, isMainThread);
        }
    }

    public static void SpecialRemove(Vector3Int position, ushort type, bool isMainThread)
    {
        if (HasCustomMesh[type])
        {
            WorldRenderer.RemoveMeshedBlock(position, type);
        }
        ItemAction action;
        if (ActionTable.TryGetValue(type, out action))
        {
            action.InvokeRemove(position, type, isMainThread);
        }
    }

    /// <summary>
    /// Indexed directly by item index; sized ushort.MaxValue + 1 like in Clear.
    /// </summary>
    public static BitArray HasCustomMesh = new BitArray(ushort.MaxValue + 1);
    public static BitArray Rotatable = new BitArray(ushort.MaxValue + 1);
    public static Dictionary<ushort, RotatableSubTypes> RotatableData = new Dictionary<ushort, ItemTypesClient.RotatableSubTypes>();
    private static Dictionary<ushort, long> DestructionTimes = new Dictionary<ushort, long>();
    private static Dictionary<ushort, ItemAction> ActionTable = new Dictionary<ushort, ItemTypesClient.ItemAction>();
    /// <summary>
    /// Item indices of a rotatable type's variants facing each horizontal direction, looked up by
    /// name in ProcessType.
    /// </summary>
    public struct RotatableSubTypes
    {
        public ushort typeXPlus;
        public ushort typeXMinus;
        public ushort typeZPlus;
        public ushort typeZMinus;
    }

    /// <summary>
    /// Pairs add and remove callbacks with flags saying whether each must run on the main thread.
    /// </summary>
    private class ItemAction
    {
        private Action<Vector3Int, ushort> OnAdd;
        private Action<Vector3Int, ushort> OnRemove;
        private bool OnAddNeedsMainThread;
        private bool OnRemoveNeedsMainThread;
        public ItemAction(Action<Vector3Int, ushort> onAdd, bool onAddMainThreadOnly, Action<Vector3Int, ushort> onRemove, bool onRemoveMainThreadOnly)
        {
            OnAdd = onAdd;
            OnRemove = onRemove;
            OnAddNeedsMainThread = onAddMainThreadOnly;
            OnRemoveNeedsMainThread = onRemoveMainThreadOnly;
        }
        public void InvokeAdd(Vector3Int position, ushort type, bool isMainThread)
        {
            if (OnAdd != null)
            {
                // Runs inline when the callback has no thread requirement or the caller is already
                // on the main thread; otherwise the call is deferred to ThreadManager, capturing
                // position and type.
                if (!OnAddNeedsMainThread || isMainThread)
                {
                    OnAdd(position, type);
                }
                else
                {
                    ThreadManager.InvokeOnMainThread(delegate ()
                    {
                        OnAdd(position, type);
                    });
                }
            }
        }
        public void InvokeRemove(Vector3Int position, ushort type, bool isMainThread)
        {
            if (OnRemove != null)
            {
                // Same dispatch rule as InvokeAdd, using the remove callback and its own flag.
                if (!OnRemoveNeedsMainThread || isMainThread)
                {
                    OnRemove(position, type);
                }
                else
                {
                    ThreadManager.InvokeOnMainThread(delegate ()
                    {
                        OnRemove(position, type);
                    });
                }
            }
        }
    }
}
