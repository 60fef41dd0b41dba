using System.Collections.Generic;

namespace Server.Monsters
{
    /// <summary>
    /// Holds the monsters handed in with Add by id and updates them every server tick, together
    /// with the spawner when one is set. Monsters that turn invalid or end their Update are
    /// discarded.
    /// </summary>
    public static class MonsterTracker
    {
        static Dictionary<int, IMonster> monstersByID = new Dictionary<int, IMonster>();
        static List<IMonster> monsters = new List<IMonster>();

        public static IMonsterSpawner MonsterSpawner { get; set; }

        public static void Add(IMonster monster)
        {
            monstersByID[monster.ID] = monster;
            monsters.Add(monster);
        }

        public static bool TryGetMonsterByID(int id, out IMonster monster)
        {
            return monstersByID.TryGetValue(id, out monster);
        }

        public static bool Contains(int id)
        {
            return monstersByID.ContainsKey(id);
        }

        public static void Update()
        {
            if (MonsterSpawner != null)
            {
                MonsterSpawner.Update();
            }
            for (int i = monsters.Count - 1; i >= 0; i--)
            {
                IMonster monster = monsters[i];
                if (!monster.IsValid || !monster.Update())
                {
                    monsters.RemoveAt(i);
                    monstersByID.Remove(monster.ID);
                    monster.OnDiscard();
                }
            }
        }
    }
}
