using System;
using Welremex;
using Welremex.JSON;
using System.Collections.Generic;
using UnityEngine;
using Vector3Int = Welremex.Vector3Int;

[ModLoader.ModManager]
public static class LightWrappers
{
    //Cached info from JSON - its just easier to cache it rather than keep reading it.
    //contains color, intensity, offset and range for both lights
    struct TorchData
    {
        /// <summary>
        /// Fields starting with a_ describe the mandatory light and b_ the optional one; the offset
        /// is in world units from the block corner.
        /// </summary>
        public float a_intensity;
        public float a_volume;
        public int a_radius;
        public Color a_color;
        public Vector3 a_offset;
        public bool has_b;
        public float b_intensity;
        public float b_volume;
        public int b_radius;
        public Color b_color;
        public Vector3 b_offset;

        public TorchData(JSONNode node)
        {
            // Clears every field first, as a struct constructor must, so a missing "a" child
            // leaves zero intensity and radius and black colour instead of the defaults.
            this = new TorchData();
            JSONNode light;

            //mandatory first light
            if (node.TryGetChild("a", out light))
            {
                light.TryGetAsOrDefault("intensity", out a_intensity, 5f);
                light.TryGetAsOrDefault("volume", out a_volume, 0.5f);
                light.TryGetAsOrDefault("range", out a_radius, 16);
                // If the colour string fails to parse, TryParseHtmlString leaves the colour at its
                // default value instead of white.
                ColorUtility.TryParseHtmlString(light.GetAsOrDefault("color", "#FFFFFF"), out a_color);
                light.TryGetAsOrDefault("offsetx", out a_offset.x, 0f);
                light.TryGetAsOrDefault("offsety", out a_offset.y, 0f);
                light.TryGetAsOrDefault("offsetz", out a_offset.z, 0f);
            }

            //optional second light
            if (node.TryGetChild("b", out light))
            {
                // has_b is set only when "b" is present; Add creates the second light only when it
                // is true.
                has_b = true;
                light.TryGetAsOrDefault("intensity", out b_intensity, 5f);
                light.TryGetAsOrDefault("volume", out b_volume, 0.5f);
                light.TryGetAsOrDefault("range", out b_radius, 16);
                ColorUtility.TryParseHtmlString(light.GetAsOrDefault("color", "#FFFFFF"), out b_color);
                light.TryGetAsOrDefault("offsetx", out b_offset.x, 0f);
                light.TryGetAsOrDefault("offsety", out b_offset.y, 0f);
                light.TryGetAsOrDefault("offsetz", out b_offset.z, 0f);
            }
        } //TorchData
    } //struct TorchData

    //LightWrapper contains the position and lights for a block.
    struct LightWrapper
    {
        //the world position of this wrapper (stored because it needs to be updated as we do moveworld)
        Vector3 worldPositionA;
        //references to the lights themselves
        CustomLight lightA;
        //Second light (not all blocks have one)
        Vector3 worldPositionB;
        CustomLight lightB;

        //this block's world pos (Vector3Int)
        public Vector3Int position;

        /// <summary>
        /// Lights start unset; callers attach them with SetLightA and SetLightB.
        /// </summary>
        public LightWrapper(Vector3Int position)
        {
            this = new LightWrapper();
            this.position = position;
        }

        public void SetLightA(CustomLight light, Vector3 position)
        {
            worldPositionA = position;
            lightA = light;
            // The light is placed at once in the current fake space; later shifts go through
            // UpdatePos.
            lightA.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionA);
        }

        public void CheckLightA(Bounds bounds)
        {
            if (lightA != null)
            {
                lightA.CheckUpdate(bounds);
            }
        }

        public void SetLightB(CustomLight light, Vector3 position)
        {
            worldPositionB = position;
            lightB = light;
            lightB.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionB);
        }
        public void CheckLightB(Bounds bounds)
        {
            if (lightB != null)
            {
                lightB.CheckUpdate(bounds);
            }
        }

        //this is called when FloatingOrigin moves
        public void UpdatePos()
        {
            if (lightA != null)
            {
                lightA.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionA);
            }

            if (lightB != null)
            {
                lightB.gameObject.transform.position = FloatingOrigin.RealToFake(worldPositionB);
            }
        }

        //this is called when the wrapper gets removed (via Remove())
        public void Destroy()
        {
            if (lightA != null)
            {
                UnityEngine.Object.Destroy(lightA.gameObject);
                lightA = null;
            }

            if (lightB != null)
            {
                UnityEngine.Object.Destroy(lightB.gameObject);
                lightB = null;
            }
        }
    } //LightWrapper

    //all light wrappers (most will only have one light)
    static List<LightWrapper> wrapperList = new List<LightWrapper>();
    //this contains the json info needed to make lights
    static Dictionary<ushort, TorchData> TorchDatas;
    //the parent for all wrapper lights (makes organising easier in the inspector)
    static GameObject wrapperParent;

    //this is called on disconnect, drop all lights so we dont destroy the next worlds lights on the client side!
    public static void Release()
    {
        TorchDatas = null;
        wrapperList = new List<LightWrapper>();
        wrapperParent = null;
    }

    //actual code relating to lights
    //--------------------------------

    //update any lights (in our lightwrapper(s)) that its shadow box overlaps with the chunk.
    public static void UpdateNearChunk(Vector3Int chunkPos)
    {
        // A chunk is 16 blocks on each side. Example: chunk (32,0,16) gives real bounds from
        // (32,0,16) to (48,16,32).
        var bounds = new Bounds();
        var fromChunk = chunkPos.Vector;
        var toChunk = chunkPos.Vector + new Vector3(16f, 16f, 16f);
        bounds.SetMinMax(fromChunk, toChunk);
        // Only the centre is moved into fake space; the size stays the same, so the box keeps its
        // extent.
        bounds.center = FloatingOrigin.RealToFake(bounds.center);
        UpdateLightsCovering(bounds);
    }

    //update a lights shadow if it covers the position.
    public static void UpdateLightsCovering(Vector3Int posInt)
    {
        var bounds = new Bounds();
        var fromBlock = posInt.Vector;
        // A box of one block, from the block corner to the corner plus (1,1,1).
        var toBlock = posInt.Add(1, 1, 1).Vector;
        bounds.SetMinMax(fromBlock, toBlock);
        bounds.center = FloatingOrigin.RealToFake(bounds.center);
        UpdateLightsCovering(bounds);
    }

    //update a lights shadow if its bounds intersect that of the given bounds.
    public static void UpdateLightsCovering(Bounds bounds)
    {
        //iterate over the list of active wrappers
        for (int i = 0; i < wrapperList.Count; i++)
        {
            // The wrapper is copied out of the list, which is fine because CheckLight changes only
            // the referenced light objects.
            var wrapper = wrapperList[i];
            wrapper.CheckLightA(bounds);
            wrapper.CheckLightB(bounds);
        }
    }

    static void AddTorchLoop(Vector3Int location, GameObject obj, float volume)
    {
        AudioManager.Loop(location, "torch", obj, volume);
    }

    //this removes a light wrapper object
    public static void Remove(Vector3Int position, ushort type)
    {
        // Only the first wrapper at the position is removed; Add never makes duplicates. The type
        // argument is not used.
        for (int i = 0; i < wrapperList.Count; i++)
        {
            if (wrapperList[i].position == position)
            {
                wrapperList[i].Destroy();
                wrapperList.RemoveAt(i);
                return; //if we want to allow more than one light we would not return and delete them all, or find a way to remove only one.
            }
        }
    }

    //tools for managing light objects after creation (move with world, cleanup).
    //--------------

    static void SetParent(CustomLight light)
    {
        //if the parent object doesnt exist, make it so
        if (wrapperParent == null)
        {
            wrapperParent = new GameObject("LightWrapperParent");
        }
        light.gameObject.transform.parent = wrapperParent.transform;
    }

    [ModLoader.ModCallback(ModLoader.EModCallbackType.OnOriginShift, "welremex.client.lightsoriginshift")]
    static void OnShift(Vector3Int shift)
    {
        //tell all the wrappers to update their world positions (as the FloatingOrigin moved)
        for (int i = 0; i < wrapperList.Count; i++)
        {
            // Indexing calls UpdatePos on the stored struct through its returned copy; this works
            // because it writes only to the light transforms.
            wrapperList[i].UpdatePos();
        }
    }

    //Wrapper methods
    //--------

    //Called for torches ingame that should have a light
    public static void Add(Vector3Int position, ushort type)
    {
        if (TorchDatas == null)
        {
            TorchDatas = new Dictionary<ushort, TorchData>();
        }

        //grab the lighting data from the JSON (first time per type only as we populate a dictionary)
        TorchData data;
        // A type with no "torches" entry is not cached, so each later Add of that type reads its
        // JSON again.
        if (!TorchDatas.TryGetValue(type, out data))
        {
            JSONNode node = ItemTypes.GetType(type).CustomDataNode;
            if (node == null || !node.TryGetChild("torches", out node))
            {
                return; //if the json wasnt found, assume its not a light and exit the code here.
            }
            //otherwise store the values for next time in our dictionary and continue creating lights
            data = new TorchData(node);
            TorchDatas[type] = data;
        }

        //check to see if thats a "double" torch (ie: the same block was already created!),
        for (int i = 0; i < wrapperList.Count; i++)
        {
            // A second Add at a position that already has a wrapper is ignored, so re-sent blocks
            // never stack duplicate lights and sound loops.
            if (wrapperList[i].position == position)
            {
                //then quit processing this torch! #hackfix
                return;
            }
        }
        //Add our lights to the wrappers
        CustomLight newLight = CustomLight.Create(position, data.a_color, data.a_intensity, data.a_radius);
        AddTorchLoop(position, newLight.gameObject, data.a_volume);
        SetParent(newLight);
        LightWrapper wrapper = new LightWrapper(position);
        wrapper.SetLightA(newLight, position.Vector + data.a_offset);

        if (data.has_b)
        {
            newLight = CustomLight.Create(position, data.b_color, data.b_intensity, data.b_radius);
            AddTorchLoop(new Vector3Int(position.Vector + data.b_offset), newLight.gameObject, data.b_volume);
            SetParent(newLight);
            wrapper.SetLightB(newLight, position.Vector + data.b_offset);
        }

        //add the wrapper to the list (so we check it for shadow changes)
        wrapperList.Add(wrapper);
    }
}
