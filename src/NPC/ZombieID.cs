/*
 * Issues monster IDs from a counter that wraps within [1000000000, 2000000000) and skips IDs
 * MonsterTracker still holds. IsZombieID recognises monster IDs by that range.
 */
using System;
using System.Linq;
using Server.Monsters;

namespace NPC
{
    public static class ZombieID
    {
        private const int IDMin = 1000000000;
        private const int IDMax = 2000000000;
        private static int IDNext = IDMin;

        public static int GetNext()
        {
            int id = Increment();
            while (MonsterTracker.Contains(id))
            {
                id = Increment();
            }
            return id;
        }

        private static int Increment()
        {
            // At IDMax the counter resets, so IDMax itself is never handed out.
            if (IDNext == IDMax)
            {
                IDNext = IDMin;
            }
            return IDNext++;
        }

        public static bool IsZombieID(int ID)
        {
            return IDMin <= ID && ID < IDMax; // It is a bigint ID else
        }
    }
}
