/*
 * Routes the player's left clicks (hits) and right clicks (builds) on the client to registered
 * handlers, and holds those handlers. Each handler goes into one of three buckets per click kind:
 * keyed by the block type the ray hit, keyed by the selected item type, or run for every click.
 * ProcessBlockHit and ProcessBlockBuild run those buckets in that order and pass one
 * PlayerClickedData by reference, so later handlers see an earlier handler's consumedType and
 * typeToBuild. Most handlers return early once the data is consumed, so registration order decides
 * which handler acts. Static fields also carry held-button detection, weapon cooldowns and
 * block-destruction timing from one call to the next.
 */
using System.Collections.Generic;
using BlockTypes.Builtin;
using Client.Rendering;
using ColonySurvival.Client.UI.Ingame;
using Welremex;
using Welremex.AI.Areas;
using Welremex.Tools;
using ColonySurvival.Client.Scenes.Ingame.FirstPerson;
using Shared;
using UnityEngine;

public static class ToolActionManager
{
    /// <summary>
    /// Left-click handlers keyed by the item index of the block the ray hit. They are consulted
    /// only when the ray reports a block hit.
    /// </summary>
    private static Dictionary<ushort, List<ToolAction>> onHitToolsHit = new Dictionary<ushort, List<ToolAction>>();
    /// <summary>
    /// Left-click handlers keyed by the item index of the selected type. They are consulted on
    /// every left click, whatever the ray hit.
    /// </summary>
    private static Dictionary<ushort, List<ToolAction>> onHitToolsSelected = new Dictionary<ushort, List<ToolAction>>();
    /// <summary>
    /// Left-click handlers that run on every left click after both keyed buckets, in the order they
    /// were added.
    /// </summary>
    private static List<ToolAction> onHitToolsAny = new List<ToolAction>();

    /// <summary>
    /// The three right-click buckets follow the same rules as the left-click ones above.
    /// </summary>
    private static Dictionary<ushort, List<ToolAction>> onBuildToolsHit = new Dictionary<ushort, List<ToolAction>>();
    private static Dictionary<ushort, List<ToolAction>> onBuildToolsSelected = new Dictionary<ushort, List<ToolAction>>();
    private static List<ToolAction> onBuildToolsAny = new List<ToolAction>();

    /// <summary>
    /// Maps a block type name to the crafting-limits type name passed to the popup when that block
    /// is right-clicked. RegisterCraftingLimitsInterface writes it and OnLimitsInterface reads it.
    /// </summary>
    private static Dictionary<string, string> CraftingLimitsLookup = new Dictionary<string, string>();
    
    /// <summary>
    /// Unity frame counts of the latest hit and build processing. Comparing them with the current
    /// frame tells whether the same button was also processed on the previous frame.
    /// </summary>
    private static int LastHitFrame = 0;
    private static int LastBuildFrame = 0;

    /// <summary>
    /// Empties every handler bucket and the crafting-limits map, so no click does anything until
    /// handlers are registered again. Frame counters, cooldown timestamps and destruction state are
    /// left as they are.
    /// </summary>
    public static void Clear()
    {
        onHitToolsHit.Clear();
        onHitToolsSelected.Clear();
        onHitToolsAny.Clear();

        onBuildToolsHit.Clear();
        onBuildToolsSelected.Clear();
        onBuildToolsAny.Clear();

        CraftingLimitsLookup.Clear();
    }

    /// <summary>
    /// Wraps the delegate in a ToolAction and appends it to the left-click bucket chosen by
    /// triggerType. Anything ignores triggerBlockType, which is why InitializeTools passes null for
    /// it. Duplicates are not filtered: registering the same delegate twice makes it run twice per
    /// click.
    /// </summary>
    public static void AddToolOnHit(string triggerBlockType, ToolAction.TriggerType triggerType, ToolAction.OnTriggerDelegate onTrigger)
    {
        ToolAction action = new ToolAction()
        {
            triggerBlockType = triggerBlockType,
            triggerType = triggerType,
            onTrigger = onTrigger
        };

        List<ToolAction> list;

        if(action.triggerType == ToolAction.TriggerType.Anything)
        {
            list = onHitToolsAny;
        }
        else if(action.triggerType == ToolAction.TriggerType.HitType)
        {
            ushort index = ItemTypes.IndexLookup.GetIndex(action.triggerBlockType);

            if(!onHitToolsHit.TryGetValue(index, out list))
            {
                // Created on the first registration for this index. Later registrations for the
                // same type append to it and run after the earlier ones.
                list = new List<ToolAction>(1);
                onHitToolsHit.Add(index, list);
            }
        }
        else
        {
            // Every trigger type other than Anything and HitType lands in the selected-type
            // bucket, not just SelectedType.
            ushort index = ItemTypes.IndexLookup.GetIndex(action.triggerBlockType);

            if(!onHitToolsSelected.TryGetValue(index, out list))
            {
                list = new List<ToolAction>(1);
                onHitToolsSelected.Add(index, list);
            }
        }

        list.Add(action);
    }

    /// <summary>
    /// Same routing as AddToolOnHit, but it fills the right-click buckets that ProcessBlockBuild
    /// reads.
    /// </summary>
    public static void AddToolOnBuild(string triggerBlockType, ToolAction.TriggerType triggerType, ToolAction.OnTriggerDelegate onTrigger)
    {
        ToolAction action = new ToolAction()
        {
            triggerBlockType = triggerBlockType,
            triggerType = triggerType,
            onTrigger = onTrigger
        };

        List<ToolAction> list;

        if(action.triggerType == ToolAction.TriggerType.Anything)
        {
            list = onBuildToolsAny;
        }
        else if(action.triggerType == ToolAction.TriggerType.HitType)
        {
            ushort index = ItemTypes.IndexLookup.GetIndex(action.triggerBlockType);

            if(!onBuildToolsHit.TryGetValue(index, out list))
            {
                list = new List<ToolAction>(1);
                onBuildToolsHit.Add(index, list);
            }
        }
        else
        {
            ushort index = ItemTypes.IndexLookup.GetIndex(action.triggerBlockType);

            if(!onBuildToolsSelected.TryGetValue(index, out list))
            {
                list = new List<ToolAction>(1);
                onBuildToolsSelected.Add(index, list);
            }
        }

        list.Add(action);
    }

    /// <summary>
    /// Flags the click as held when the previous call came exactly one frame earlier. For example,
    /// calls on frames 100 and 101 give isHolding true at 101, while calls on frames 100 and 103
    /// give false. Left and right clicks keep separate counters, so holding one does not mark the
    /// other as held.
    /// </summary>
    public static void ProcessBlockHit(ref PlayerClickedData data)
    {
        data.isHolding = LastHitFrame + 1 == UnityEngine.Time.frameCount;
        LastHitFrame = UnityEngine.Time.frameCount;

        List<ToolAction> list;

        if(data.rayCastHit.rayHitType == Shared.RayHitType.Block)
        {
            // typeHit is looked up only for block hits; for other ray results the hit-type
            // handlers are skipped.
            if(onHitToolsHit.TryGetValue(data.typeHit, out list))
            {
                for(int i = 0; i < list.Count; i++)
                {
                    list[i].Process(ref data);
                }
            }
        }

        // The order is hit-type, then selected-type, then catch-all. A handler keyed on the
        // clicked block therefore gets the first chance to consume the click before one keyed on
        // the held item.
        if(onHitToolsSelected.TryGetValue(data.typeSelected, out list))
        {
            for(int i = 0; i < list.Count; i++)
            {
                list[i].Process(ref data);
            }
        }

        for(int i = 0; i < onHitToolsAny.Count; i++)
        {
            onHitToolsAny[i].Process(ref data);
        }
    }

    /// <summary>
    /// Mirrors ProcessBlockHit with its own frame counter and the right-click buckets.
    /// </summary>
    public static void ProcessBlockBuild(ref PlayerClickedData data)
    {
        data.isHolding = LastBuildFrame + 1 == UnityEngine.Time.frameCount;
        LastBuildFrame = UnityEngine.Time.frameCount;

        List<ToolAction> list;

        if(data.rayCastHit.rayHitType == Shared.RayHitType.Block)
        {
            if(onBuildToolsHit.TryGetValue(data.typeHit, out list))
            {
                for(int i = 0; i < list.Count; i++)
                {
                    list[i].Process(ref data);
                }
            }
        }

        if(onBuildToolsSelected.TryGetValue(data.typeSelected, out list))
        {
            for(int i = 0; i < list.Count; i++)
            {
                list[i].Process(ref data);
            }
        }

        for(int i = 0; i < onBuildToolsAny.Count; i++)
        {
            onBuildToolsAny[i].Process(ref data);
        }
    }

    /// <summary>
    /// Reads a signed 32-bit count, then that many string pairs from the stream. A count of zero or
    /// less reads nothing more. C# evaluates arguments left to right, so the first string of each
    /// pair is the block type and the second is the limits type.
    /// </summary>
    public static void ParseCraftingInterfaceMapping(ByteReader reader)
    {
        int count = reader.ReadS32();

        for(int i = 0; i < count; i++)
        {
            RegisterCraftingLimitsInterface(reader.ReadString(), reader.ReadString());
        }
    }

    /// <summary>
    /// Overwrites the mapping if the block type repeats, but attaches another hit-type build
    /// handler each time. A block registered twice therefore gets OnLimitsInterface twice; the
    /// second run returns because the first one consumed the click.
    /// </summary>
    public static void RegisterCraftingLimitsInterface(string blockType, string limitsType)
    {
        CraftingLimitsLookup[blockType] = limitsType;
        AddToolOnBuild(blockType, ToolAction.TriggerType.HitType, ToolActionManager.Implementations.OnBuild.OnLimitsInterface);
    }

    /// <summary>
    /// Registration order inside each bucket is run order. In the catch-all build bucket, eating is
    /// tried first, then rotation, the solid-base check, block placement and finally the network
    /// send, so validation marks a bad build before OnMakeBlock sees it. Calling this twice without
    /// Clear registers everything twice.
    /// </summary>
    public static void InitializeTools()
    {
#region OnHit
        AddToolOnHit("bow", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnUseBow);
        AddToolOnHit("sling", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnUseSlinger);
        AddToolOnHit("crossbow", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnUseCrossBow);
        AddToolOnHit("matchlockgun", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnUseMatchlock);
        AddToolOnHit("savetool", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnSaveToolHit);
        AddToolOnHit("commandtool", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnToolJobs);
        AddToolOnHit("constructiontool", ToolAction.TriggerType.SelectedType, Implementations.OnHit.OnToolConstruction);

        // These run last on a left click. OnDestroyItem acts only if no tool consumed the click,
        // while SendToServer checks only isHolding.
        AddToolOnHit(null, ToolAction.TriggerType.Anything, Implementations.OnHit.OnDestroyItem);
        AddToolOnHit(null, ToolAction.TriggerType.Anything, Implementations.OnHit.SendToServer);
#endregion
#region OnBuild
        // Hit-type entries fire when right-clicking an existing block of that type, before any
        // handler for the held item.
        AddToolOnBuild("banner", ToolAction.TriggerType.HitType, Implementations.OnBuild.OnBanner);
        AddToolOnBuild("sciencelab", ToolAction.TriggerType.HitType, Implementations.OnBuild.OnScienceInterface);

        AddToolOnBuild("bannertool", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.OnBanner);
        AddToolOnBuild("savetool", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.OnSaveToolBuild);
        AddToolOnBuild("torch", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.OnRotateTorch);
        AddToolOnBuild("commandtool", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.OnToolJobs);
        AddToolOnBuild("constructiontool", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.OnToolConstruction);

        // Seed and seedling types are checked for fertile ground here, before the catch-all
        // OnMakeBlock, which skips the click once it is marked invalid.
        AddToolOnBuild("wheatstage1", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.FertileCheck);
        AddToolOnBuild("sappling", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.FertileCheck);
        AddToolOnBuild("flaxstage1", ToolAction.TriggerType.SelectedType, Implementations.OnBuild.FertileCheck);

        AddToolOnBuild(null, ToolAction.TriggerType.Anything, Implementations.OnBuild.OnTryEat);
        AddToolOnBuild(null, ToolAction.TriggerType.Anything, Implementations.OnBuild.OnRotateSelected);
        AddToolOnBuild(null, ToolAction.TriggerType.Anything, Implementations.OnBuild.OnCheckSolidBase);
        AddToolOnBuild(null, ToolAction.TriggerType.Anything, Implementations.OnBuild.OnMakeBlock);
        AddToolOnBuild(null, ToolAction.TriggerType.Anything, Implementations.OnBuild.SendToServer);
#endregion
    }

    public static class Implementations
    {
        public static class OnHit
        {
            /// <summary>
            /// Consumes the left click and resets the save tool, with a chat message as
            /// confirmation.
            /// </summary>
            public static void OnSaveToolHit(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;
                SaveTool.Reset();
                ChatBox.AddText("Resetted save tool.");
            }

            /// <summary>
            /// Minimum seconds between sling shots. LastSlingerShot holds the time of the last shot
            /// that got past the cooldown, measured from start.
            /// </summary>
            public static double SlingerShotCooldown = 1.0;
            static double LastSlingerShot;
            /// <summary>
            /// Consumes the click even while on cooldown, so later handlers such as OnDestroyItem
            /// do nothing. With a cooldown of 1.0 and a last shot at 10.0, a click at 10.6 returns
            /// (0.6 &lt; 1.0) and a click at 11.0 passes. The timestamp is updated before the ammo
            /// check, so a click with no bullets also restarts the cooldown.
            /// </summary>
            public static void OnUseSlinger(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;

                if(Welremex.Time.SecondsSinceStartDouble - LastSlingerShot < SlingerShotCooldown) //speed limit
                    return;

                LastSlingerShot = Welremex.Time.SecondsSinceStartDouble;

                int amount = 1;
                if(Inventory.Subtract(BuiltinBlocks.SlingBullet, amount))
                {
                    // Spawns the projectile 0.3 along the facing direction and 0.2 below the body
                    // position, with velocity equal to facing times force. The sound uses the
                    // converted real position while the projectile uses the fake position.
                    float force = SlingerForce;
                    Vector3 forward = PlayerBody.Forward;
                    Vector3 spawnPos = PlayerBody.PositionFake + forward * 0.3f + new Vector3(0f, -0.2f, 0f);

                    AudioManager.Play(FloatingOrigin.FakeToReal(spawnPos), "sling", 1f);
                    Projectile.New(ProjectileType.Sling, spawnPos, forward * force);
                }
                else
                {
                    ChatBox.AddText("<color=red>Can't use sling, no sling bullets in inventory!</color>");
                }
            }

            public static double BowShotCooldown = 1.5;
            static double LastBowShot;
            /// <summary>
            /// Same pattern as the sling: 1.5 second cooldown, uses one bronze arrow, force
            /// BowForce.
            /// </summary>
            public static void OnUseBow(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;

                if(Welremex.Time.SecondsSinceStartDouble - LastBowShot < BowShotCooldown) //speed limit
                    return;

                LastBowShot = Welremex.Time.SecondsSinceStartDouble;

                int amount = 1;
                if(Inventory.Subtract(BuiltinBlocks.BronzeArrow, amount))
                {
                    float force = BowForce;
                    Vector3 forward = PlayerBody.Forward;
                    Vector3 spawnPos = PlayerBody.PositionFake + forward * 0.3f + new Vector3(0f, -0.2f, 0f);

                    AudioManager.Play(FloatingOrigin.FakeToReal(spawnPos), "bowShoot", 1f);
                    Projectile.New(ProjectileType.Arrow, spawnPos, forward * force);
                }
                else
                {
                    ChatBox.AddText("<color=red>Can't use bow, no arrows in inventory!</color>");
                }
            }

            public static double CrossbowShotCooldown = 2.5;
            static double LastCrossbowShot;
            /// <summary>
            /// Same pattern with a 2.5 second cooldown and one crossbow bolt; it reuses the bow
            /// shooting sound.
            /// </summary>
            public static void OnUseCrossBow(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;

                if(Welremex.Time.SecondsSinceStartDouble - LastCrossbowShot < CrossbowShotCooldown) //speed limit
                    return;

                LastCrossbowShot = Welremex.Time.SecondsSinceStartDouble;

                int amount = 1;
                if(Inventory.Subtract(BuiltinBlocks.CrossbowBolt, amount))
                {
                    float force = CrossbowForce;
                    Vector3 forward = PlayerBody.Forward;
                    Vector3 spawnPos = PlayerBody.PositionFake + forward * 0.3f + new Vector3(0f, -0.2f, 0f);

                    AudioManager.Play(FloatingOrigin.FakeToReal(spawnPos), "bowShoot", 1f);
                    Projectile.New(ProjectileType.Crossbow, spawnPos, forward * force);
                }
                else
                {
                    ChatBox.AddText("<color=red>Can't use crossbow, no bolts in inventory!</color>");
                }
            }

            public static double MatchlockShotCooldown = 3;
            static double LastMatchlockShot;
            /// <summary>
            /// Needs one gunpowder pouch and one lead bullet, taken in that order. The cooldown
            /// restarts before either check, even when the shot fails.
            /// </summary>
            public static void OnUseMatchlock(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;

                if(Welremex.Time.SecondsSinceStartDouble - LastMatchlockShot < MatchlockShotCooldown) //speed limit
                    return;

                LastMatchlockShot = Welremex.Time.SecondsSinceStartDouble;

                int amount = 1;
                if(!Inventory.Subtract(BuiltinBlocks.GunpowderPouch, amount))
                {
                    ChatBox.AddText("<color=red>Can't use matchlock gun, no gunpowder pouches in inventory!</color>");
                    return;
                }

                if(!Inventory.Subtract(BuiltinBlocks.LeadBullet, amount))
                {
                    // The pouch was already subtracted, so it is added back here and a missing
                    // bullet costs no gunpowder.
                    InventoryItem item = new InventoryItem(BuiltinBlocks.GunpowderPouch, amount);
                    Inventory.Add(ref item);
                    ChatBox.AddText("<color=red>Can't use matchlock gun, no lead bullets in inventory!</color>");
                    return;
                }

                float force = MatchlockForce;
                Vector3 forward = PlayerBody.Forward;
                Vector3 spawnPos = PlayerBody.PositionFake + forward * 0.3f + new Vector3(0f, -0.2f, 0f);

                AudioManager.Play(FloatingOrigin.FakeToReal(spawnPos), "matchlock", 1f);
                Projectile.New(ProjectileType.Matchlock, spawnPos, forward * force);
            }

            /// <summary>
            /// Multipliers on the player's forward vector that give each projectile's starting
            /// velocity. They are public and can be changed while running.
            /// </summary>
            public static float SlingerForce = 20f;
            public static float BowForce = 40f;
            public static float CrossbowForce = 50f;
            public static float MatchlockForce = 90f;
            
            /// <summary>
            /// Destruction state shared by OnDestroyItem and DestructionProgress: the voxel being
            /// broken, the start and end times in milliseconds since start, and the frame the hold
            /// was last extended.
            /// </summary>
            static Welremex.Vector3Int lastVoxelHitPosition;
            static long lastVoxelHitStartTime;
            static long lastVoxelHitEndTime;
            static int lastVoxelHitFrame = 0;
            /// <summary>
            /// Example: start 1000, end 1500, now 1250 gives 250/500 = 0.5. Past the end time the
            /// ratio goes above 1, because nothing caps it.
            /// </summary>
            public static float DestructionProgress
            {
                get
                {
                    // Progress is reported only while the hit was registered this frame or last
                    // frame; otherwise it reads 0. A zero destruction time reads as done (1).
                    if(UnityEngine.Time.frameCount <= lastVoxelHitFrame + 1)
                    {
                        long current = Welremex.Time.MillisecondsSinceStart - lastVoxelHitStartTime;
                        long max = lastVoxelHitEndTime - lastVoxelHitStartTime;

                        return max > 0 ? current / (float)max : 1f;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Breaks a block only after the button has been held on it, frame after frame, for the
            /// hit type's destruction time. Voxels below y 0 are ignored. Each frame either extends
            /// the current hold, starts timing a new voxel, or restarts timing after a gap.
            /// </summary>
            public static void OnDestroyItem(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                if(data.rayCastHit.rayHitType == Shared.RayHitType.Block)
                {
                    if(data.VoxelHit.y < 0)
                        return;

                    ManagementObject.TriggerVoxelSelection();

                    // This is a continuing hold: the call comes exactly one frame after the last
                    // recorded one. Incrementing the frame here keeps it equal to the current
                    // frame.
                    if(UnityEngine.Time.frameCount == lastVoxelHitFrame + 1)
                    {
                        lastVoxelHitFrame++;

                        if(lastVoxelHitPosition == data.VoxelHit)
                        {
                            // Once the end time has passed, the position is set to invalid. A
                            // further hold on the same spot is then treated as a new target and
                            // timed from the else branch below.
                            if(Welremex.Time.MillisecondsSinceStart > lastVoxelHitEndTime)
                            {
                                lastVoxelHitPosition = Welremex.Vector3Int.invalidPos;

                                // An area marker one cell above the hit voxel takes priority: the
                                // area popup opens instead of destroying the block.
                                if(AreaTracker.TryHighlightArea(data.VoxelHit.Add(0, 1, 0)))
                                {
                                    PopupAreaSelection.SetPosition(data.VoxelHit.Add(0, 1, 0));
                                    ManagementObject.ActivatePopup("AreaSelection");
                                    data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                                }
                                else
                                {
                                    ItemTypesClient.OnDestroy(ref data);
                                    data.consumedType = PlayerClickedData.ConsumedType.ChangedBlock;
                                }
                            }
                        }
                        else
                        {
                            // Example: the previous voxel started at 1000 and the aim moves to a
                            // neighbour at 1150. Since 150 ≤ 200, the start stays 1000, so the new
                            // end time counts the 150 ms already spent. If the move came at 1300,
                            // timing would restart at 1300.
                            lastVoxelHitPosition = data.VoxelHit;

                            //if lastVoxelHitEndTime > lastVoxelHitStartTime allow it to counter up to retain the speed from changing the block
                            if(Welremex.Time.MillisecondsSinceStart - lastVoxelHitStartTime > 200)
                            {
                                lastVoxelHitStartTime = Welremex.Time.MillisecondsSinceStart;
                            }
                            lastVoxelHitEndTime = lastVoxelHitStartTime + ItemTypesClient.DestructionTime(data.typeHit);
                        }
                    }
                    else
                    {
                        // First hit, or a gap of at least one frame: timing restarts from now on
                        // this voxel.
                        lastVoxelHitPosition = data.VoxelHit;
                        lastVoxelHitFrame = UnityEngine.Time.frameCount;

                        lastVoxelHitStartTime = Welremex.Time.MillisecondsSinceStart;
                        lastVoxelHitEndTime = lastVoxelHitStartTime + ItemTypesClient.DestructionTime(data.typeHit);
                    }
                }
            }

            /// <summary>
            /// On a block hit, an area above the block opens the area popup, and a block whose
            /// custom data sets warnRemoval goes to the removal confirmation. Any other click,
            /// including ones that hit no block, goes to ToolJobs, with invalidPos for both
            /// positions when no block was hit.
            /// </summary>
            public static void OnToolJobs(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                if(data.rayCastHit.rayHitType == Shared.RayHitType.Block)
                {
                    if(AreaTracker.TryHighlightArea(data.VoxelHit.Add(0, 1, 0)))
                    {
                        data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                        PopupAreaSelection.SetPosition(data.VoxelHit.Add(0, 1, 0));
                        ManagementObject.ActivatePopup("AreaSelection");
                        return;
                    }
                    else
                    {
                        Welremex.JSON.JSONNode node = ItemTypes.GetType(data.typeHit).CustomDataNode;
                        if(node != null && node.GetAsOrDefault("warnRemoval", false))
                        {
                            OnSpecialBlockRemoval(ref data);
                            return;
                        }
                    }
                }

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                ToolJobs.OnLeftClick(
                    data.rayCastHit.rayHitType == Shared.RayHitType.Block,
                    data.rayCastHit.rayHitType == Shared.RayHitType.Block ? data.VoxelHit : Welremex.Vector3Int.invalidPos,
                    data.rayCastHit.rayHitType == Shared.RayHitType.Block ? data.VoxelBuild : Welremex.Vector3Int.invalidPos);
            }

            /// <summary>
            /// Always consumes the click. VoxelHit and VoxelBuild are passed as they are, together
            /// with whether the ray hit a block.
            /// </summary>
            public static void OnToolConstruction(ref PlayerClickedData data)
            {
                if(data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;
                ToolConstruction.OnLeftClick(data.rayCastHit.rayHitType == Shared.RayHitType.Block, data.VoxelHit, data.VoxelBuild);
            }

            /// <summary>
            /// Stores the hit position and type for the removal popup, calls Inventory.Select(-2),
            /// then opens the popup.
            /// </summary>
            public static void OnSpecialBlockRemoval(ref PlayerClickedData data)
            {
                if (data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                Client.UI.Ingame.SpecialBlockRemoval.SetBlock(data.VoxelHit, data.typeHit);
                Inventory.Select(-2);
                ManagementObject.ActivatePopup("SpecialBlockRemoval");
                return;
            }

            /// <summary>
            /// Does not check IsConsumed, so clicks already handled by tools or UI are still sent.
            /// Only held repeats are skipped, which sends one left-click message per press.
            /// </summary>
            public static void SendToServer(ref PlayerClickedData data)
            {
                if(data.isHolding) return;

                using(Welremex.ByteBuilder bytes = Welremex.ByteBuilder.Get())
                {
                    data.ClickToBytes(bytes, PlayerClickedData.ClickType.Left);
                    ClientWrapper.Send(bytes.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                }
            }
        }

        public static class OnBuild
        {
            
            /// <summary>
            /// Right-click counterpart of the hit SendToServer. It also sends consumed or invalid
            /// builds and skips only held repeats.
            /// </summary>
            public static void SendToServer(ref PlayerClickedData data)
            {
                if(data.isHolding) return;

                //send full click to server
                using(Welremex.ByteBuilder bytes = Welremex.ByteBuilder.Get())
                {
                    data.ClickToBytes(bytes, PlayerClickedData.ClickType.Right);
                    ClientWrapper.Send(bytes.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                }
            }

            /// <summary>
            /// Heals by min(missing health, nutrition × 10) and uses up one selected item. Example:
            /// health 70 of 100 with nutrition 5 gives min(30, 50) = 30. Non-food items or full
            /// health leave the click unconsumed for the build handlers, and negative damage is how
            /// the heal is applied.
            /// </summary>
            public static void OnTryEat(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.onBuildCooldown) return;

                ushort heldType = Inventory.GetSelectedType();
                int heldAmount = Inventory.GetSelectedAmount();

                if (heldAmount > 0)
                {
                    float nutrition = ItemTypes.GetType(heldType).NutritionalValue;
                    if (nutrition > 0 && PlayerBody.Health < PlayerBody.HealthMax)
                    {
                        float heal = Welremex.Math.Min(PlayerBody.HealthMax - PlayerBody.Health, nutrition * 10);
                        Inventory.SubtractSelected();
                        PlayerBody.TakeDamage(-heal);
                        data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;
                        return;
                    }
                }
            }
            /// <summary>
            /// Sets the save tool position to the hit voxel. It acts only on a block hit outside
            /// the build cooldown.
            /// </summary>
            public static void OnSaveToolBuild(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.onBuildCooldown) return;

                data.consumedType = PlayerClickedData.ConsumedType.UsedAsTool;
                SaveTool.SetPosition(data.VoxelHit);
            }
            /// <summary>
            /// Picks the torch variant from the side of the hit block where the build cell lies.
            /// Example: hit (5,3,5) with build (6,3,5) gives pos.x &gt; hit.x, so TorchXN. A build
            /// below a solid block falls through to InvalidBuild. A non-solid or unknown hit block
            /// gives the upright TorchYP.
            /// </summary>
            public static void OnRotateTorch(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block) return;

                Welremex.Vector3Int hit = data.VoxelHit;
                Welremex.Vector3Int pos = data.VoxelBuild;

                bool isSolid;
                if (Data.World.TryIsSolid(hit, out isSolid) && isSolid)
                {
                    if (pos.x > hit.x) data.typeToBuild = BuiltinBlocks.TorchXN;
                    else if (pos.x < hit.x) data.typeToBuild = BuiltinBlocks.TorchXP;
                    else if (pos.z > hit.z) data.typeToBuild = BuiltinBlocks.TorchZN;
                    else if (pos.z < hit.z) data.typeToBuild = BuiltinBlocks.TorchZP;
                    else if (pos.y > hit.y) data.typeToBuild = BuiltinBlocks.TorchYP;
                    else data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                }
                else
                {
                    data.typeToBuild = BuiltinBlocks.TorchYP;
                }
            }
            /// <summary>
            /// Runs after the selected-type handlers, so it sees any typeToBuild they set. It
            /// replaces the type only when the Rotatable table flags it.
            /// </summary>
            public static void OnRotateSelected(ref PlayerClickedData data)
            {
                if (data.IsConsumed) return;

                if(ItemTypesClient.Rotatable[data.typeToBuild])
                    data.typeToBuild = Welremex.Tools.Rotating.GetRotatedType(data.typeToBuild);
            }

            /// <summary>
            /// Beds are checked first: the matching directional check marks the click invalid when
            /// the bed's second cell is not free. After that, placement goes ahead only if every
            /// condition below holds; otherwise the method returns without consuming the click.
            /// </summary>
            public static void OnMakeBlock(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.onBuildCooldown) return;

                if (data.typeSelected == BuiltinBlocks.Bed)
                {
                    if (data.typeToBuild == BuiltinBlocks.BedXP) OnMakeBedXP(ref data);
                    else if (data.typeToBuild == BuiltinBlocks.BedXN) OnMakeBedXM(ref data);
                    else if (data.typeToBuild == BuiltinBlocks.BedZP) OnMakeBedZP(ref data);
                    else if (data.typeToBuild == BuiltinBlocks.BedZN) OnMakeBedZM(ref data);

                    if(data.IsConsumed) return;
                }

                ushort targetBlock;
                // The conditions are: the build cell's type is known; a solid block does not
                // overlap the player; something is selected; the cell is at y 0 or above; the cell
                // is empty (0) or water; and the type is placeable.
                if (!Data.World.TryGetTypeAt(data.VoxelBuild, out targetBlock) ||
                    ItemTypes.Solids[data.typeToBuild] && PlayerBody.StandsIn(data.VoxelBuild) || //check if player stands in block to be build
                    Inventory.GetSelectedAmount() <= 0 ||
                    data.VoxelBuild.y < 0 ||
                    !(targetBlock == 0 || targetBlock == BuiltinBlocks.Water) ||
                    !ItemTypes.GetType(data.typeToBuild).IsPlaceable)
                    return;

                data.consumedType = PlayerClickedData.ConsumedType.ChangedBlock;
                GameAction.MakeBlock(ref data, false);
            }

            /// <summary>
            /// A bed takes two cells, so the cell one step in +x from the build position must be
            /// known and empty (0), or the build is marked invalid. The other three methods do the
            /// same in −x, +z and −z.
            /// </summary>
            public static void OnMakeBedXP(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.typeToBuild != BuiltinBlocks.BedXP) return;
                ushort emptyBlock;
                if (!Data.World.TryGetTypeAt(data.VoxelBuild.Add(1, 0, 0), out emptyBlock) || emptyBlock != 0)
                {
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                    return;
                }
            }
            public static void OnMakeBedXM(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.typeToBuild != BuiltinBlocks.BedXN) return;
                ushort emptyBlock;
                if (!Data.World.TryGetTypeAt(data.VoxelBuild.Add(-1, 0, 0), out emptyBlock) || emptyBlock != 0)
                {
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                    return;
                }
            }
            public static void OnMakeBedZP(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.typeToBuild != BuiltinBlocks.BedZP) return;
                ushort emptyBlock;
                if (!Data.World.TryGetTypeAt(data.VoxelBuild.Add(0, 0, 1), out emptyBlock) || emptyBlock != 0)
                {
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                    return;
                }
            }
            public static void OnMakeBedZM(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block || data.typeToBuild != BuiltinBlocks.BedZN) return;
                ushort emptyBlock;
                if (!Data.World.TryGetTypeAt(data.VoxelBuild.Add(0, 0, -1), out emptyBlock) || emptyBlock != 0)
                {
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                    return;
                }
            }
            /// <summary>
            /// The cell below the build position must be known and of a fertile type. When it is,
            /// the click stays unconsumed so OnMakeBlock can place the crop.
            /// </summary>
            public static void FertileCheck(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block) return;

                ushort blockType;
                if (!Data.World.TryGetTypeAt(data.VoxelBuild.Add(0, -1, 0), out blockType) || !ItemTypes.GetType(blockType).IsFertile)
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
            }
            /// <summary>
            /// Applies only to types flagged NeedsBase. The cell below must be known and solid, or
            /// the build is marked invalid.
            /// </summary>
            public static void OnCheckSolidBase(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block ||
                    !ItemTypes.GetType(data.typeToBuild).NeedsBase) return;

                bool isSolid;
                if (!Data.World.TryIsSolid(data.VoxelBuild.Add(0, -1, 0), out isSolid) || !isSolid)
                {
                    data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                    return;
                }
            }

            /// <summary>
            /// Registered both for right-clicking a banner block and for holding the banner tool.
            /// If no banner exists yet, it checks the placement and sets typeToBuild to Banner,
            /// leaving the click unconsumed so OnMakeBlock builds it. If a banner exists, it opens
            /// the banner popup.
            /// </summary>
            public static void OnBanner(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.onBuildCooldown) return;

                if (!BannerRenderer.HasBanner)
                {
                    if (data.rayCastHit.rayHitType != Shared.RayHitType.Block) return;

                    // While a game action is queued, it returns without marking the build invalid,
                    // so the click is neither placed here nor rejected.
                    if (GameAction.HasActionQueued)
                        return;

                    ushort blockType;
                    if (!Data.World.TryGetTypeAt(data.VoxelBuild, out blockType))
                    {
                        data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                        return;
                    }

                    if (PlayerBody.StandsIn(data.VoxelBuild) || //check if player stands in block to be build
                        data.VoxelBuild.y < 0 ||
                        !(blockType == 0 || blockType == BuiltinBlocks.Water))
                    {
                        data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                        return;
                    }

                    bool isSolid;
                    if (!Data.World.TryIsSolid(data.VoxelBuild.Add(0, -1, 0), out isSolid) || !isSolid)
                    {
                        data.consumedType = PlayerClickedData.ConsumedType.InvalidBuild;
                        return;
                    }

                    data.typeToBuild = BuiltinBlocks.Banner;
                }
                else
                {
                    data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                    ManagementObject.ActivatePopup("Banner");
                }
            }

            /// <summary>
            /// Right click with the command tool on a block passes the build position to ToolJobs.
            /// </summary>
            public static void OnToolJobs(ref PlayerClickedData data)
            {
                if (data.IsConsumed || data.rayCastHit.rayHitType != Shared.RayHitType.Block) return;

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                ToolJobs.OnRightClick(data.VoxelBuild);
            }

            /// <summary>
            /// Always consumes the click, even without a block hit, and passes both positions to
            /// ToolConstruction.
            /// </summary>
            public static void OnToolConstruction(ref PlayerClickedData data)
            {
                if (data.IsConsumed) return;

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;
                ToolConstruction.OnRightClick(data.VoxelHit, data.VoxelBuild);
            }
            
            public static void OnLimitsInterface(ref PlayerClickedData data)
            {
                if(data.IsConsumed || data.onBuildCooldown) return;

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;

                // Converts the hit type index back to its name for the lookup.
                // RegisterCraftingLimitsInterface stores that name key in the same call that
                // attaches this handler.
                PopupCraftingLimit.SetDesiredType(CraftingLimitsLookup[ItemTypes.IndexLookup.GetName(data.typeHit)]);
                ManagementObject.ActivatePopup("CraftingLimits");
            }

            public static void OnScienceInterface(ref PlayerClickedData data)
            {
                if(data.IsConsumed || data.onBuildCooldown) return;

                data.consumedType = PlayerClickedData.ConsumedType.TriggeredUI;

                // Sets the inventory popup's tab index to 1, then toggles the inventory's
                // visibility.
                global::ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.GetPopup<ColonySurvival.Client.UI.Ingame.InventoryMenu>().SetTabIndex(1);
                global::ColonySurvival.Client.UI.Ingame.InGameMenu.Instance.ToggleInventory();
            }
        }
    }
}
