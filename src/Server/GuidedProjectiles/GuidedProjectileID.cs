/*
 * Wraps an integer projectile ID. New IDs come from one static counter, which climbs from 1 and
 * goes back to 1 after 1000000000.
 */
using System;

namespace Server.GuidedProjectiles
{
    public struct GuidedProjectileID : IEquatable<GuidedProjectileID>
    {
        public int ID;
        private const int IDMin = 1;
        private const int IDMax = 1000000000;
        private static int IDNext = 1;

        public GuidedProjectileID(int ID)
        {
            this.ID = ID;
        }

        public bool Equals(GuidedProjectileID other)
        {
            return ID == other.ID;
        }

        public static GuidedProjectileID GetNew()
        {
            // After the wrap, IDs start again from 1, so a very old ID can appear again.
            if (IDNext > GuidedProjectileID.IDMax)
                IDNext = GuidedProjectileID.IDMin;
            return new GuidedProjectileID(IDNext++);
        }
    }
}
