using Welremex;
using General.Networking;
using Server.AI;
using Server.NPCs;
using UnityEngine;

namespace NPC
{
    /// <summary>
    /// A colonist of a colony. A laborer without a job stands at its spot by the banner; with a job
    /// it walks to where the job's goal says and tells the job when it arrives. At night a laborer
    /// sleeps in the closest free bed of its colony. It eats its colony's food use per game hour
    /// from the stockpile. NPCTracker runs it.
    /// </summary>
    public class NPCBase
    {
        /// <summary>
        /// Where the NPC is heading.
        /// </summary>
        public enum NPCGoal : byte
        {
            None,
            Job,
            Stockpile
        }

        /// <summary>
        /// What the NPC is doing; jobs get it by ref when choosing a goal and on arrival.
        /// </summary>
        public enum NPCState : byte
        {
            Idle,
            Walking,
            AtJob,
            AtStockpile,
            Sleeping
        }

        const float MaxHealth = 100f;
        /// <summary>
        /// Pause after an arrival or a goal that could not be reached, before the next goal.
        /// </summary>
        const double PauseSeconds = 1.0;
        const int SendRange = 150;
        const float IndicatorSeconds = 3f;

        readonly int id;
        readonly Colony colony;
        readonly NPCInventory inventory = new NPCInventory();
        NPCType npcType;
        Vector3 position;
        Quaternion rotation = Quaternion.identity;
        float health = MaxHealth;
        bool isValid = true;
        IJob job;
        NPCGoal goal;
        NPCState state;
        Path path;
        int pathIndex;
        double pauseTill;
        double nextSend;
        bool movedSinceSend = true;
        BedBlock bed;
        /// <summary>
        /// Nutrition eaten and not yet used up.
        /// </summary>
        float food;

        /// <summary>
        /// An id of 0 takes the next free one; a loaded colonist keeps its saved id.
        /// </summary>
        public NPCBase(NPCType type, Vector3 position, Colony colony, int id = 0)
        {
            this.npcType = type;
            this.position = position;
            this.colony = colony;
            this.id = id == 0 ? NPCTracker.GetNextID() : id;
            colony.RegisterNPC(this);
            NPCTracker.Add(this);
        }

        public int ID
        {
            get { return id; }
        }

        public NPCType NPCType
        {
            get { return npcType; }
        }

        public Vector3Int Position
        {
            get { return new Vector3Int(position); }
        }

        public Colony Colony
        {
            get { return colony; }
        }

        public IJob Job
        {
            get { return job; }
        }

        public NPCInventory Inventory
        {
            get { return inventory; }
        }

        public float Health
        {
            get { return health; }
        }

        public bool IsValid
        {
            get { return isValid; }
        }

        public NPCState State
        {
            get { return state; }
        }

        public NPCGoal Goal
        {
            get { return goal; }
        }

        /// <summary>
        /// Gives the NPC a job; it takes the job's NPC type when the job names one.
        /// </summary>
        public void TakeJob(IJob newJob)
        {
            ClearPath();
            job = newJob;
            if (newJob.NPCType.Type != 0)
            {
                npcType = newJob.NPCType;
            }
            state = NPCState.Idle;
            pauseTill = 0;
        }

        public void OnHit(float damage)
        {
            if (!isValid)
            {
                return;
            }
            health -= damage;
            if (health <= 0f)
            {
                OnDeath(true);
            }
            else
            {
                SendIndicator(id, Position, NPCIndicatorType.Health, IndicatorSeconds, health / MaxHealth);
            }
        }

        public void OnDeath()
        {
            OnDeath(false);
        }

        /// <summary>
        /// Leaves its job and bed, disappears for the players (as a ragdoll when killed by a hit) and
        /// is removed from its colony and the tracker.
        /// </summary>
        void OnDeath(bool killedByHit)
        {
            if (!isValid)
            {
                return;
            }
            isValid = false;
            ClearPath();
            if (job != null)
            {
                IJob oldJob = job;
                job = null;
                oldJob.OnRemovedNPC();
            }
            if (bed != null)
            {
                bed.SetUnUsed();
            }
            SendRemoval(id, killedByHit);
            NPCTracker.Remove(this);
            colony.RemoveNPC(this);
        }

        /// <summary>
        /// NPCRagdoll or NPCRemoval (s32 id) to every player; monsters are sent the same way.
        /// </summary>
        public static void SendRemoval(int id, bool asRagdoll)
        {
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)(asRagdoll ? ClientMessageType.NPCRagdoll : ClientMessageType.NPCRemoval));
                b.Write(id);
                Players.SendToAll(b.ToArray());
            }
        }

        /// <summary>
        /// NPCIndicator to the players nearby: u8 type, s32 id, f32 duration, and for Health the
        /// health fraction; monsters are sent the same way.
        /// </summary>
        public static void SendIndicator(int id, Vector3Int position, NPCIndicatorType type, float duration, float healthFraction = 0f)
        {
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)ClientMessageType.NPCIndicator);
                b.Write((byte)type);
                b.Write(id);
                b.Write(duration);
                if (type == NPCIndicatorType.Health)
                {
                    b.Write(healthFraction);
                }
                Players.SendToNearby(position, b.ToArray(), SendRange);
            }
        }

        /// <summary>
        /// One tick: walks along the path, or picks the next goal once the pause is over.
        /// </summary>
        public void Update(float deltaTime, double now)
        {
            if (job != null && !job.IsValid)
            {
                job = null;
                npcType = NPCType.GetByKeyNameOrDefault("welremex.laborer");
                ClearPath();
                state = NPCState.Idle;
                colony.SendUpdate();
            }

            food -= colony.FoodUsePerHour * deltaTime * (float)TimeCycle.variables.HoursPerSecond;
            if (food < 0f)
            {
                colony.UsedStockpile.TryRemoveFood(ref food, 0f);
            }

            bool sleepTime = !TimeCycle.IsDay && npcType.IsLaborer;
            if (bed != null && (!sleepTime || !bed.IsValid))
            {
                bed.SetUnUsed();
                if (state == NPCState.Sleeping)
                {
                    position = bed.KeyLocation.Vector;
                    movedSinceSend = true;
                    state = NPCState.Idle;
                }
                bed = null;
            }
            if (sleepTime && bed == null && (bed = BedBlockTracker.GetClosest(colony.Owner.ID, Position)) != null)
            {
                bed.SetUsed();
                ClearPath();
                pauseTill = 0;
            }

            if (state == NPCState.Walking && path != null)
            {
                Walk(deltaTime * GetMovementSpeed());
            }
            else if (now >= pauseTill && state != NPCState.Sleeping)
            {
                PickGoal(now);
            }
        }

        /// <summary>
        /// Sends the position (NPCPosition) to the players nearby when it changed, at most every
        /// 0.2 seconds, and at least every 4 seconds, within the client's 5 second timeout.
        /// </summary>
        public void SendPositionIfDue(double now)
        {
            if (now < nextSend || (!movedSinceSend && now < nextSend + 3.8))
            {
                return;
            }
            nextSend = now + 0.2;
            movedSinceSend = false;
            SendPosition(npcType.Type, id, position, rotation);
        }

        /// <summary>
        /// NPCPosition (u16 type, s32 id, Vector3, rotation as 4 bytes) to the players nearby; monsters are sent the same way.
        /// </summary>
        public static void SendPosition(ushort type, int id, Vector3 position, Quaternion rotation)
        {
            using (ByteBuilder b = ByteBuilder.Get())
            {
                b.Write((ushort)ClientMessageType.NPCPosition);
                b.Write(type);
                b.Write(id);
                b.Write(position);
                b.Write(RotationPart(rotation.x));
                b.Write(RotationPart(rotation.y));
                b.Write(RotationPart(rotation.z));
                b.Write(RotationPart(rotation.w));
                Players.SendToNearby(new Vector3Int(position), b.ToArray(), SendRange, NetworkMessageReliability.Unreliable);
            }
        }

        static byte RotationPart(float value)
        {
            return (byte)Welremex.Math.RoundToInt((Mathf.Clamp(value, -1f, 1f) + 1f) * 127f);
        }

        float GetMovementSpeed()
        {
            NPCTypeStandardSettings settings;
            if (npcType.TryGetSettings(out settings))
            {
                return settings.movementSpeed;
            }
            return 2.5f;
        }

        void PickGoal(double now)
        {
            Vector3Int target;
            if (job != null && bed == null)
            {
                goal = job.CalculateGoal(ref state);
                if (goal == NPCGoal.Job)
                {
                    target = job.GetJobLocation();
                }
                else if (goal == NPCGoal.Stockpile)
                {
                    target = colony.GetClosestStockpileCrate(Position);
                }
                else
                {
                    target = Vector3Int.invalidPos;
                }
            }
            else
            {
                goal = NPCGoal.None;
                target = bed != null ? bed.KeyLocation : colony.GetLaborerPosition(this);
            }

            pauseTill = now + PauseSeconds;
            if (!target.IsValid)
            {
                return;
            }
            target = AIManager.ClosestPosition(target, Position);
            if (!target.IsValid)
            {
                return;
            }
            if (target == Position)
            {
                OnArrived();
                return;
            }
            Path found = null;
            EPathFindingResult result = AIManager.NPCPathFinder == null ? EPathFindingResult.None : AIManager.NPCPathFinder.TryFindPath(Position, target, out found);
            if (result == EPathFindingResult.Success)
            {
                path = found;
                pathIndex = 0;
                state = NPCState.Walking;
            }
            else if (result == EPathFindingResult.Fail)
            {
                SendIndicator(id, Position, NPCIndicatorType.NoPath, IndicatorSeconds);
            }
        }

        void Walk(float distance)
        {
            while (path != null && distance > 0f)
            {
                if (pathIndex >= path.Positions.Count)
                {
                    ClearPath();
                    OnArrived();
                    return;
                }
                Vector3 waypoint = path.Positions[pathIndex].Vector;
                Vector3 direction = waypoint - position;
                direction.y = 0f;
                if (direction.sqrMagnitude > 0.0001f)
                {
                    rotation = Quaternion.LookRotation(direction);
                }
                float left = Vector3.Distance(position, waypoint);
                position = Vector3.MoveTowards(position, waypoint, distance);
                movedSinceSend = true;
                distance -= left;
                if (distance >= 0f)
                {
                    pathIndex++;
                }
            }
        }

        void OnArrived()
        {
            pauseTill = Welremex.Time.SecondsSinceStartDouble + PauseSeconds;
            if (job != null && goal == NPCGoal.Job)
            {
                state = NPCState.AtJob;
                job.OnNPCAtJob(ref state);
            }
            else if (job != null && goal == NPCGoal.Stockpile)
            {
                inventory.Dump(colony.UsedStockpile);
                state = NPCState.AtStockpile;
                job.OnNPCAtStockpile(ref state);
            }
            else if (bed != null)
            {
                position = bed.KeyLocation.Vector;
                bed.GetSleepData(ref position, out rotation);
                movedSinceSend = true;
                state = NPCState.Sleeping;
            }
            else
            {
                state = NPCState.Idle;
            }
        }

        void ClearPath()
        {
            if (path != null)
            {
                Path.Pool.Return(path);
                path = null;
            }
            if (state == NPCState.Walking)
            {
                state = NPCState.Idle;
            }
        }
    }
}
