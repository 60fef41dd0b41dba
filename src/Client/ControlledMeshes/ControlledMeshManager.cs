/*
 * Keeps client-side copies of server-driven meshes moving and drawn every frame. ReceiveTable
 * fills MeshTypeSettings from the server. After that, ReceiveUpdate decodes each movement message
 * into a pooled MeshUpdate and queues it on the instance list for its mesh type. On every late
 * update, each MeshTypeInstancesList merges its queued updates into its meshID-sorted set of
 * MeshInstance objects, creating, steering or retiring instances. Each MeshInstance then
 * interpolates its pose and issues a Graphics.DrawMesh call. Pooled MeshUpdate and MeshInstance
 * objects go back to their pools once they are consumed or retired.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Welremex;
using Welremex.Collections;

namespace Client.ControlledMeshes
{
    [ModLoader.ModManager]
    public static class ControlledMeshes
    {
        /// <summary>
        /// Holds one list per mesh type, created on the first update for that type and searched
        /// linearly; entries are never removed here.
        /// </summary>
        static List<MeshTypeInstancesList> meshInstances = new List<MeshTypeInstancesList>();

        /// <summary>
        /// Reads a signed 32-bit count followed by that many settings records; Register replaces
        /// any earlier entry that has the same type index.
        /// </summary>
        public static void ReceiveTable(ByteReader reader)
        {
            int count = reader.ReadS32();
            while (count-- > 0)
            {
                MeshTypeSettings.Register(reader);
            }
        }

        public static void ReceiveUpdate(ByteReader reader)
        {
            // Updates that arrive before any mesh type is registered are dropped without reading
            // the rest of the message.
            if (!MeshTypeSettings.IsLoaded)
            {
                return;
            }

            // From here on the instance list owns the pooled object and returns it to the pool
            // once the update has been applied or has spawned an instance.
            MeshUpdate update = MeshUpdate.ObjectPool.Get();
            update.Initialize(reader);

            GetInstanceList(update.meshType).AddUpdate(update);
        }

        /// <summary>
        /// Matches lists by type index. The first update for an unseen type creates and keeps a new
        /// list, whose constructor reads type.Settings, so that type must already be registered.
        /// </summary>
        static MeshTypeInstancesList GetInstanceList(MeshType type)
        {
            for (int i = 0; i < meshInstances.Count; i++)
            {
                if (meshInstances[i].UsesMeshType(type))
                {
                    return meshInstances[i];
                }
            }
            Welremex.Log.Write("New instance list of type {0}", type.Settings.meshPath);
            MeshTypeInstancesList instances = new MeshTypeInstancesList(type);
            meshInstances.Add(instances);
            return instances;
        }

        /// <summary>
        /// Runs once per frame in late update and advances every mesh-type list, which also draws
        /// its meshes.
        /// </summary>
        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnLateUpdate, "welremex.client.updaterendercontrolledmeshes")]
        static void Update()
        {
            for (int i = 0; i < meshInstances.Count; i++)
            {
                meshInstances[i].Update();
            }
        }

        /// <summary>
        /// One decoded movement message; DeltaTime, StartPosition and EndPosition expose the three
        /// payload fields under readable names.
        /// </summary>
        public class MeshUpdate
        {
            public Shared.EMeshedUpdateType updateType;
            public MeshType meshType;
            public int meshID;

            public float f32_1;
            public Vector3 v3f_1;
            public Vector3 v3f_2;

            public MeshUpdate() { }

            public float DeltaTime
            {
                get
                {
                    return f32_1;
                }
            }

            public Vector3 StartPosition
            {
                get
                {
                    return v3f_1;
                }
            }

            public Vector3 EndPosition
            {
                get
                {
                    return v3f_2;
                }
            }

            /// <summary>
            /// Wire layout is a U8 update type, a U16 mesh type index and an S32 mesh id, followed,
            /// for the four move types only, by an F32 duration and two Vector3 positions.
            /// </summary>
            public void Initialize(ByteReader reader)
            {
                updateType = (Shared.EMeshedUpdateType)reader.ReadU8();
                meshType = new MeshType(reader.ReadU16());
                meshID = reader.ReadS32();

                switch (updateType)
                {
                    case Shared.EMeshedUpdateType.MoveToInterpolatedPosition:
                    case Shared.EMeshedUpdateType.MoveToInterpolatedPositionAutoRotation:
                    case Shared.EMeshedUpdateType.MoveOnceInterpolatedPosition:
                    case Shared.EMeshedUpdateType.MoveOnceInterpolatedPositionAutoRotation:
                        f32_1 = reader.ReadF32();
                        v3f_1 = reader.ReadVector3Single();
                        v3f_2 = reader.ReadVector3Single();
                        break;
                }
            }

            public static ThreadedObjectPool<MeshUpdate> ObjectPool = new ThreadedObjectPool<MeshUpdate>(() => { return new MeshUpdate(); }, 500);
        }

        /// <summary>
        /// Holds every live instance of one mesh type, sorted by meshID, plus a min-heap of pending
        /// updates keyed by the same id, so Update can merge the two in a single ascending pass.
        /// </summary>
        class MeshTypeInstancesList
        {
            MeshType usedMeshType;
            MeshTypeSettings usedMeshSettings;
            /// <summary>
            /// Keyed by meshID in ascending order through the a - b comparer.
            /// </summary>
            Welremex.Collections.SortedList<int, MeshInstance> instances = new Welremex.Collections.SortedList<int, MeshInstance>(20, (a, b) => { return a - b; });
            /// <summary>
            /// The a &lt; b comparer makes TryExtractValueMin hand out pending updates from the
            /// lowest meshID upward.
            /// </summary>
            BinaryHeap<int, MeshUpdate> queuedUpdates = new BinaryHeap<int, MeshUpdate>(32, (a, b) => { return a < b; });

            public MeshTypeInstancesList(MeshType type)
            {
                usedMeshType = type;
                // MeshTypeSettings is a struct, so the settings are copied once here, and that
                // copy is passed by ref to every instance Update.
                usedMeshSettings = type.Settings;
            }

            public bool UsesMeshType(MeshType type)
            {
                return usedMeshType.index == type.index;
            }

            public void AddUpdate(MeshUpdate update)
            {
                queuedUpdates.Add(update.meshID, update);
            }

            /// <summary>
            /// Merges queued updates into the sorted instances in one walk. Updates whose id is
            /// below the current instance's id spawn new instances, and updates with the same id
            /// steer that instance. Every existing instance is then ticked and removed if it
            /// reports false, and updates left after the last instance spawn instances at the end.
            /// Example: with instances {2, 5} and queued {1, 5, 7}, id 1 is inserted before 2, the
            /// update for 5 is applied to instance 5, and 7 is created after the loop.
            /// </summary>
            public void Update()
            {
                MeshUpdate queuedUpdate = null;
                // Holds the lowest pending update, or null once the heap is empty.
                queuedUpdates.TryExtractValueMin(out queuedUpdate);

                int instanceID = 0;
                int meshID;
                MeshInstance instance;
                while (instanceID < instances.Count)
                {
                    instances.GetAtIndex(instanceID, out meshID, out instance);

                    // A smaller id has no instance yet, because all lower existing instances have
                    // already been passed.
                    while (queuedUpdate != null && meshID > queuedUpdate.meshID)
                    {
                        MeshInstance newMesh = MeshInstance.ObjectPool.Get();
                        newMesh.Initialize(queuedUpdate);

                        if (newMesh.Update(ref usedMeshSettings))
                        {
                            instances.Add(queuedUpdate.meshID, newMesh);
                            // The new instance sorts before the current one and shifts it up one
                            // slot, so the index is bumped to keep pointing at the same instance.
                            instanceID++;
                        }
                        else
                        {
                            // A new instance that fails its first tick is returned to the pool
                            // straight away and never stored.
                            MeshInstance.ObjectPool.Return(newMesh);
                        }
                        MeshUpdate.ObjectPool.Return(queuedUpdate);
                        queuedUpdates.TryExtractValueMin(out queuedUpdate);
                    }

                    // Several updates for the same id in one frame are applied in turn, and each
                    // one restarts interpolation from where the previous one left the instance.
                    while (queuedUpdate != null && meshID == queuedUpdate.meshID)
                    {
                        instance.ApplyUpdate(queuedUpdate);
                        MeshUpdate.ObjectPool.Return(queuedUpdate);
                        queuedUpdates.TryExtractValueMin(out queuedUpdate);
                    }

                    // Ticking also draws the instance. On false the instance is removed and the
                    // index stays put, because the next instance slides into this slot.
                    if (instance.Update(ref usedMeshSettings))
                    {
                        instanceID++;
                        continue;
                    }
                    else
                    {
                        instances.RemoveAt(instanceID);
                        MeshInstance.ObjectPool.Return(instance);
                        continue;
                    }
                }

                // Remaining updates have ids above every existing instance, so they are appended;
                // these new instances are ticked once here and not again this frame.
                while (queuedUpdate != null)
                {
                    MeshInstance newMesh = MeshInstance.ObjectPool.Get();
                    newMesh.Initialize(queuedUpdate);

                    if (newMesh.Update(ref usedMeshSettings))
                    {
                        instances.Add(queuedUpdate.meshID, newMesh);
                    }
                    MeshUpdate.ObjectPool.Return(queuedUpdate);
                    queuedUpdates.TryExtractValueMin(out queuedUpdate);
                }
            }
        }
    }

    /// <summary>
    /// Per-mesh motion state: the current pose, plus the start and goal of the interpolation begun
    /// by the latest update.
    /// </summary>
    public class MeshInstance
    {
        public Vector3 position;
        public Quaternion rotation;

        public Vector3 updateStartPos;
        public Vector3 updateGoalPos;
        public Quaternion updateStartRot;
        public Quaternion updateGoalRot;
        /// <summary>
        /// Duration of the current move, taken from the update; timeSinceUpdate counts frame time
        /// since that update was applied.
        /// </summary>
        public float updateDeltaTime;
        public float timeSinceUpdate;

        public Shared.EMeshedUpdateType updateType;

        public MeshInstance() { }

        /// <summary>
        /// Places a fresh instance at the update's StartPosition, facing from start to end for the
        /// auto-rotation types. It then applies the update, so the instance interpolates from there
        /// toward EndPosition.
        /// </summary>
        public void Initialize(ControlledMeshes.MeshUpdate update)
        {
            switch (update.updateType)
            {
                case Shared.EMeshedUpdateType.MoveToInterpolatedPosition:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPosition:
                    position = update.StartPosition;
                    rotation = Quaternion.identity;
                    break;
                case Shared.EMeshedUpdateType.MoveToInterpolatedPositionAutoRotation:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPositionAutoRotation:
                    position = update.StartPosition;
                    rotation = Quaternion.LookRotation(update.EndPosition - update.StartPosition, Vector3.up);
                    break;
            }
            ApplyUpdate(update);
        }

        /// <summary>
        /// Starts a new move from the current pose rather than from the update's StartPosition, so
        /// an instance already on screen continues smoothly. Update types other than the four move
        /// types are copied into updateType but set no start or goal here.
        /// </summary>
        public void ApplyUpdate(ControlledMeshes.MeshUpdate update)
        {
            updateType = update.updateType;
            updateDeltaTime = update.DeltaTime;
            timeSinceUpdate = 0;
            switch (update.updateType)
            {
                case Shared.EMeshedUpdateType.MoveToInterpolatedPosition:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPosition:
                    updateStartPos = position;
                    updateGoalPos = update.EndPosition;
                    // A zero-length move ends at once. The "once" variants switch to Delete and
                    // are removed on the next tick, while the others switch to Done and keep
                    // drawing in place.
                    if (updateStartPos == updateGoalPos)
                    {
                        if (update.updateType == Shared.EMeshedUpdateType.MoveOnceInterpolatedPosition)
                        {
                            updateType = Shared.EMeshedUpdateType.Delete;
                        }
                        else
                        {
                            updateType = Shared.EMeshedUpdateType.Done;
                        }
                    }
                    break;
                case Shared.EMeshedUpdateType.MoveToInterpolatedPositionAutoRotation:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPositionAutoRotation:
                    updateStartPos = position;
                    updateGoalPos = update.EndPosition;
                    updateStartRot = rotation;
                    if (updateStartPos == updateGoalPos)
                    {
                        if (update.updateType == Shared.EMeshedUpdateType.MoveOnceInterpolatedPositionAutoRotation)
                        {
                            updateType = Shared.EMeshedUpdateType.Delete;
                        }
                        else
                        {
                            updateType = Shared.EMeshedUpdateType.Done;
                        }
                    }
                    else
                    {
                        // The goal rotation faces along the direction of travel and is built only
                        // for a non-zero move, since Done and Delete never read it.
                        updateGoalRot = Quaternion.LookRotation(updateGoalPos - updateStartPos, Vector3.up);
                    }
                    break;
            }
        }

        /// <summary>
        /// Advances the instance by one frame and draws it; false tells the caller to remove it and
        /// return it to the pool.
        /// </summary>
        public bool Update(ref MeshTypeSettings settings)
        {
            timeSinceUpdate += UnityEngine.Time.deltaTime;
            // An instance with no newer update is dropped once twice its move duration has passed.
            // Example: with DeltaTime 0.5 s it is removed on the first frame after 1.0 s. A
            // DeltaTime of zero drops it on its first tick with a positive frame time.
            if (timeSinceUpdate > updateDeltaTime * 2)
            {
                return false;
            }
            // Past 1 the unclamped lerps extrapolate along the same line. Example: with start
            // (0,0,0), goal (1,0,0) and DeltaTime 0.2 s, after 0.3 s relativeTime is 1.5 and the
            // position is (1.5,0,0); it can reach (2,0,0) before the timeout.
            float relativeTime = timeSinceUpdate / updateDeltaTime;

            switch (updateType)
            {
                case Shared.EMeshedUpdateType.MoveToInterpolatedPosition:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPosition:
                    position = Vector3.LerpUnclamped(updateStartPos, updateGoalPos, relativeTime);
                    break;
                case Shared.EMeshedUpdateType.MoveToInterpolatedPositionAutoRotation:
                case Shared.EMeshedUpdateType.MoveOnceInterpolatedPositionAutoRotation:
                    position = Vector3.LerpUnclamped(updateStartPos, updateGoalPos, relativeTime);
                    rotation = Quaternion.LerpUnclamped(updateStartRot, updateGoalRot, relativeTime);
                    break;
                // Done holds the last pose but still draws until the timeout.
                case Shared.EMeshedUpdateType.Done:
                    break;
                case Shared.EMeshedUpdateType.Delete:
                    return false;
            }
            // Converts the position with FloatingOrigin.RealToFake, builds a unit-scale matrix
            // from the pose, and draws on layer 8 with the shared meshes material.
            Graphics.DrawMesh(settings.mesh, Matrix4x4.TRS(FloatingOrigin.RealToFake(position), rotation, Vector3.one), TerrainMaterial.GetMeshesMaterial(), 8);

            return true;
        }

        public void Reset() { }

        public static ThreadedObjectPool<MeshInstance> ObjectPool = new ThreadedObjectPool<MeshInstance>(() => { return new MeshInstance(); }, 200, a => { a.Reset(); });
    }
}
