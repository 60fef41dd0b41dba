using System.Collections.Generic;
using Welremex;

namespace NPC
{
    /// <summary>
    /// Holds the living NPCs by id and runs them every server tick. Ids are 1 up to (not including)
    /// 1,000,000,000, below the monster ids.
    /// </summary>
    public static class NPCTracker
    {
        const int IDMax = 1000000000;

        static Dictionary<int, NPCBase> npcsByID = new Dictionary<int, NPCBase>();
        static List<NPCBase> npcs = new List<NPCBase>();
        static int nextID = 1;
        static double lastUpdate = -1;

        public static bool TryGetNPC(int id, out NPCBase npc)
        {
            return npcsByID.TryGetValue(id, out npc);
        }

        public static int GetNextID()
        {
            int id = nextID;
            while (npcsByID.ContainsKey(id))
            {
                id = id + 1 >= IDMax ? 1 : id + 1;
            }
            nextID = id + 1 >= IDMax ? 1 : id + 1;
            return id;
        }

        public static void Add(NPCBase npc)
        {
            npcsByID[npc.ID] = npc;
            npcs.Add(npc);
        }

        /// <summary>
        /// Drops the NPC from the lookup; Update drops it from the tick list.
        /// </summary>
        public static void Remove(NPCBase npc)
        {
            npcsByID.Remove(npc.ID);
        }

        /// <summary>
        /// Moves every NPC toward its goal and sends the positions to the players nearby.
        /// </summary>
        public static void Update()
        {
            double now = Time.SecondsSinceStartDouble;
            float deltaTime = lastUpdate < 0 ? 0f : (float)(now - lastUpdate);
            lastUpdate = now;

            int i = 0;
            while (i < npcs.Count)
            {
                NPCBase npc = npcs[i];
                if (npc.IsValid)
                {
                    npc.Update(deltaTime, now);
                }
                if (!npc.IsValid)
                {
                    npcs.RemoveAt(i);
                    continue;
                }
                npc.SendPositionIfDue(now);
                i++;
            }
        }
    }
}
