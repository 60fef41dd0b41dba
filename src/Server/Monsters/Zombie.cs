/*
 * Runs zombies and spawns them. Each Zombie belongs to one colony. Its Update follows a found path
 * waypoint by waypoint, and only without a path, at most once a second, does it pick the nearest
 * banner or colonist and either hit it or search for a new path. Its position is broadcast every
 * 0.2 seconds whatever it is doing. ZombieSpawner is installed as the monster spawner after the
 * world loads and adds zombies around every banner at a fixed interval.
 */
using NPC;
using General.Networking;
using Server.AI;
using Server.NPCs;
using Welremex;
using Welremex.Collections;
using static Players;
using UnityEngine;

namespace Server.Monsters
{
    /// <summary>
    /// The monster of the world options. Once a second it hits what it reached (its colony's banner
    /// through Colony.TakeMonsterHit, or a colonist) or walks with the zombie path finder toward the
    /// nearest of them. It leaves when its colony has no colonists or banner left.
    /// </summary>
    public class Zombie : IMonster
    {
        static readonly NPCType ZombieType = NPCType.GetByKeyNameOrDefault("welremex.monsters.zombie");
        const float MaxHealth = 300f;
        const float Damage = 25f;
        const int BannerHitRangeMS = 10000;

        readonly int id = ZombieID.GetNext();
        readonly Colony colony;
        Vector3 position;
        float health = MaxHealth;
        Path path;
        int pathIndex;
        double nextAction;
        double nextSend;
        /// <summary>
        /// Starts at construction, so the first movement step covers the time since the zombie was
        /// made.
        /// </summary>
        double lastUpdate = Welremex.Time.SecondsSinceStartDouble;
        BoxedDictionary tempValues;

        public Zombie(Vector3 position, Colony colony)
        {
            this.position = position;
            this.colony = colony;
        }

        public Vector3 Position { get { return position; } }
        public Vector3 PositionToAimFor { get { return position + Vector3.up; } }
        public Player OriginalGoal { get { return colony.Owner; } }
        public int ID { get { return id; } }
        public bool IsValid { get { return health > 0f; } }
        public float TotalHealth { get { return MaxHealth; } }
        public float CurrentHealth { get { return health; } }

        public float MovementSpeed
        {
            get
            {
                NPCTypeStandardSettings settings;
                return ZombieType.TryGetSettings(out settings) ? settings.movementSpeed : 2f;
            }
        }

        public bool Update()
        {
            double now = Welremex.Time.SecondsSinceStartDouble;
            float deltaTime = (float)(now - lastUpdate);
            lastUpdate = now;
            Vector3Int at = new Vector3Int(position);
            Banner banner = BannerTracker.GetClosest(colony.Owner, at);
            // Checked on every update, even while walking a path, so the zombie leaves as soon as
            // its colony is empty.
            if (banner == null || colony.FollowerCount == 0)
            {
                return false;
            }
            if (path != null)
            {
                Vector3 waypoint = path.Positions[pathIndex].Vector;
                position = Vector3.MoveTowards(position, waypoint, deltaTime * MovementSpeed);
                // The index advances only when MoveTowards lands exactly on the waypoint; after
                // the last waypoint the path goes back to the pool and a later update picks a new
                // goal.
                if (position == waypoint && ++pathIndex >= path.Positions.Count)
                {
                    ClearPath();
                }
            }
            else if (now >= nextAction)
            {
                // The next decision waits a second whether or not this one succeeds, so a failed
                // path search is retried a second later.
                nextAction = now + 1.0;
                NPCBase target = null;
                Vector3Int goal = banner.KeyLocation;
                for (int i = 0; i < colony.Followers.Count; i++)
                {
                    // A colonist replaces the goal only when strictly nearer by summed axis
                    // distance. For example, from (0,0,0) with the banner at (5,0,0), distance 5,
                    // a colonist at (1,2,0), distance 3, becomes the target.
                    if ((colony.Followers[i].Position - at).SumAbs < (goal - at).SumAbs)
                    {
                        target = colony.Followers[i];
                        goal = target.Position;
                    }
                }
                // Reach uses the largest single-axis distance, so that colonist, 2 away on y, is
                // within reach and is hit for Damage.
                if ((goal - at).MaxPartAbs <= 2)
                {
                    if (target != null)
                    {
                        target.OnHit(Damage);
                    }
                    else
                    {
                        // When no colonist is nearer than the banner, the colony takes the hit,
                        // given the current milliseconds and BannerHitRangeMS.
                        colony.TakeMonsterHit(Welremex.Time.MillisecondsSinceStart, BannerHitRangeMS);
                    }
                }
                else
                {
                    // The search targets AIManager.ClosestPosition of the goal; an invalid result,
                    // a missing path finder or a failed search leaves the zombie standing until
                    // the next try.
                    goal = AIManager.ClosestPosition(goal, at);
                    Path found;
                    if (goal.IsValid && AIManager.ZombiePathFinder != null && AIManager.ZombiePathFinder.TryFindPath(at, goal, out found) == EPathFindingResult.Success)
                    {
                        path = found;
                        pathIndex = 0;
                    }
                }
            }
            if (now >= nextSend)
            {
                nextSend = now + 0.2;
                NPCBase.SendPosition(ZombieType.Type, id, position, Quaternion.identity);
            }
            return true;
        }

        /// <summary>
        /// A monster that leaves alive disappears; a killed one already lies as a ragdoll.
        /// </summary>
        public void OnDiscard()
        {
            ClearPath();
            if (health > 0f)
            {
                NPCBase.SendRemoval(id, false);
            }
        }

        public void OnHit(float damage)
        {
            // Hits on a dead zombie are ignored, so the ragdoll message is sent only once; for
            // example, 300 health reaches 0 after twelve hits of 25.
            if (health > 0f)
            {
                health -= damage;
                if (health <= 0f)
                {
                    OnRagdoll();
                }
            }
        }

        public void OnRagdoll()
        {
            NPCBase.SendRemoval(id, true);
        }

        public BoxedDictionary GetTempValues(bool allocateIfNull = false)
        {
            // The dictionary is created, with room for three entries, only when asked for and when
            // none exists yet.
            if (allocateIfNull && tempValues.BaseDictionary == null)
            {
                tempValues.BaseDictionary = new System.Collections.Generic.Dictionary<string, object>(3);
            }
            return tempValues;
        }

        public void SetTempValues(BoxedDictionary dict)
        {
            tempValues = dict;
        }

        void ClearPath()
        {
            if (path != null)
            {
                // Paths come from Path.Pool and are handed back here for reuse; path is then
                // nulled so it is never returned twice.
                Path.Pool.Return(path);
                path = null;
            }
        }
    }

    /// <summary>
    /// While the world's ZombiesEnabled is on, at night (and by day with MonstersDayTime) it tries
    /// every SpawnInterval seconds to spawn a zombie (two with MonstersDoubled) outside the safe
    /// radius of each banner whose colony has colonists, and tells the colony whether it could.
    /// </summary>
    [ModLoader.ModManager]
    public class ZombieSpawner : IMonsterSpawner
    {
        const double SpawnInterval = 10.0;
        double nextSpawn;

        public void Update()
        {
            WorldSettings settings = ServerManager.WorldSettings;
            double now = Welremex.Time.SecondsSinceStartDouble;
            // && binds before ||, so this returns when zombies are off, when it is day without
            // MonstersDayTime, or when the interval has not passed.
            if (!settings.ZombiesEnabled || TimeCycle.IsDay && !settings.MonstersDayTime || now < nextSpawn)
            {
                return;
            }
            // The next try is scheduled before spawning, so banners whose spots all fail still
            // wait the full interval.
            nextSpawn = now + SpawnInterval;
            SortedList<Vector3Int, Banner> banners = BannerTracker.GetBanners();
            for (int i = 0; i < banners.Count; i++)
            {
                Banner banner = banners.GetValueAtIndex(i);
                Colony colony = Colony.Get(banner.Owner);
                // The colonist check repeats for each zombie, and the colony learns of every
                // attempt, successful or not, through OnZombieSpawn.
                for (int n = settings.MonstersDoubled ? 2 : 1; n > 0 && colony.FollowerCount > 0; n--)
                {
                    Vector3Int spot = FindSpot(banner);
                    if (spot.IsValid)
                    {
                        MonsterTracker.Add(new Zombie(spot.Vector, colony));
                    }
                    colony.OnZombieSpawn(spot.IsValid);
                }
            }
        }

        static Vector3Int FindSpot(Banner banner)
        {
            for (int attempt = 0; attempt < 10; attempt++)
            {
                double angle = Welremex.Random.NextDouble() * 2.0 * System.Math.PI;
                // Spots lie on a random ring at least SafeRadius from the banner, plus Next(0, 10)
                // blocks; the cosine and sine offsets are truncated to whole blocks.
                int distance = banner.SafeRadius + Welremex.Random.Next(0, 10);
                Vector3Int column = banner.KeyLocation.Add((int)(System.Math.Cos(angle) * distance), 0, (int)(System.Math.Sin(angle) * distance));
                // Each column is searched from 10 above the banner's height down to 10 below, so
                // the highest standable spot wins; after 10 columns without one, the result is
                // invalidPos.
                for (int y = 10; y >= -10; y--)
                {
                    if (AIManager.CanStandAt(column.Add(0, y, 0)))
                    {
                        return column.Add(0, y, 0);
                    }
                }
            }
            return Vector3Int.invalidPos;
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterWorldLoad, "welremex.server.monsters.setspawner")]
        static void SetSpawner()
        {
            // Replaces the world's spawner with a fresh one, so nextSpawn starts at 0 and the
            // first try happens on the first eligible update.
            MonsterTracker.MonsterSpawner = new ZombieSpawner();
        }
    }
}
