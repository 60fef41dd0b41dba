/*
 * Wraps an integer ID for a meshed object. GetNew hands out values from one shared static counter,
 * starting at 1 and going back to 1 after 1000000000, so very old IDs can come back.
 */
using System;

namespace Server.MeshedObjects
{
    public struct MeshedObjectID : IEquatable<MeshedObjectID>
    {
        public int ID;
        private const int IDMin = 1;
        private const int IDMax = 1000000000;
        private static int IDNext = 1;

        public MeshedObjectID(int ID)
        {
            this.ID = ID;
        }

        public bool Equals(MeshedObjectID other)
        {
            return ID == other.ID;
        }

        public static MeshedObjectID GetNew()
        {
            if (IDNext > MeshedObjectID.IDMax)
                IDNext = MeshedObjectID.IDMin;
            return new MeshedObjectID(IDNext++);
        }
    }
}
