/*
 * Keeps all live projectiles in a list and a dictionary keyed by ID. Update advances every
 * projectile by the real time elapsed and drops each one whose Update returns false. Register must
 * add to both collections so that removal stays consistent.
 */
using System.Collections.Generic;
using Server.MeshedObjects;
using UnityEngine;

namespace Server.GuidedProjectiles
{
    public class GuidedProjectileTracker
    {
        static List<IGuidedProjectile> projectiles = new List<IGuidedProjectile>();
        static Dictionary<GuidedProjectileID, IGuidedProjectile> projectilesByID = new Dictionary<GuidedProjectileID, IGuidedProjectile>();
        static double lastUpdate = 0;

        public GuidedProjectileTracker()
        {

        }

        public static void Register<T>(T projectile) where T : class, IGuidedProjectile
        {
            projectiles.Add(projectile);
            // Registering a second projectile with the same ID replaces the dictionary entry, but
            // both stay in the list.
            projectilesByID[projectile.ID] = projectile;
        }

        public static void Update()
        {
            //time delta based
            double newTime = Welremex.Time.SecondsSinceStartDouble;
            // Calls that come less than 0.1 s apart are ignored, so each step covers at least that
            // much time.
            if (newTime - GuidedProjectileTracker.lastUpdate < 0.1)
                return;
            // The first call only records the time. For example, calls at 5.0 s and then 5.25 s
            // produce a deltaTime of 0.25.
            if (GuidedProjectileTracker.lastUpdate == 0)
            {
                GuidedProjectileTracker.lastUpdate = newTime;
                return;
            }
            float deltaTime = (float)(newTime - GuidedProjectileTracker.lastUpdate);
            GuidedProjectileTracker.lastUpdate = newTime;

            // Iterates backward so RemoveAt does not shift entries not yet visited.
            int index = GuidedProjectileTracker.projectiles.Count - 1;
            while (index >= 0)
            {
                IGuidedProjectile current = projectiles[index];
                if (current.Update(deltaTime))
                {
                    index--;
                    continue;
                }
                GuidedProjectileTracker.projectiles.RemoveAt(index);
                GuidedProjectileTracker.projectilesByID.Remove(current.ID);
                index--;
            }
        }
    }
}
