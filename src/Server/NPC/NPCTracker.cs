using System.Collections.Generic;
using Welremex;
using Welremex.JSON;

namespace NPC
{
    /// <summary>
    /// Holds the living NPCs by id and runs them every server tick. Ids are 1 up to (not including)
    /// 1,000,000,000, below the monster ids. The colonists are kept with the world in npcs.json as
    /// {ownerID: [{id, position}, ...]}, ownerID being the name of the owner's player file.
    /// </summary>
    [ModLoader.ModManager]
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

        static string FilePath
        {
            get { return string.Format("gamedata/savegames/{0}/npcs.json", ServerManager.WorldName); }
        }

        /// <summary>
        /// Each colonist comes back as a laborer; a job that kept its id can take it again.
        /// </summary>
        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterItemTypesDefined, "welremex.server.loadnpcs")]
        [ModLoader.ModCallbackDependsOn("welremex.server.loadbanners")]
        static void Load()
        {
            JSONNode root;
            if (!JSON.Deserialize(FilePath, out root, false))
            {
                return;
            }
            foreach (KeyValuePair<string, JSONNode> pair in root.LoopObject())
            {
                NetworkID owner;
                if (Players.TryGetIDFromFileName(pair.Key, out owner))
                {
                    Colony colony = Colony.Get(Players.GetPlayer(owner));
                    foreach (JSONNode node in pair.Value.LoopArray())
                    {
                        new NPCBase(Server.NPCs.NPCType.GetByKeyNameOrDefault("welremex.laborer"), ((Vector3Int)node["position"]).Vector, colony, node.GetAs<int>("id"));
                    }
                }
            }
            Log.Write("Loaded {0} colonists", npcs.Count);
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnQuit, "welremex.server.savenpcs")]
        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnAutoSaveWorld, "welremex.server.autosavenpcs")]
        static void Save()
        {
            if (ServerManager.WorldName == null)
            {
                return;
            }
            JSONNode root = new JSONNode(NodeType.Object);
            foreach (KeyValuePair<NetworkID, Colony> pair in Colony.collection)
            {
                JSONNode array = new JSONNode(NodeType.Array);
                foreach (NPCBase npc in pair.Value.Followers)
                {
                    array.AddToArray(new JSONNode(NodeType.Object).SetAs("id", npc.ID).SetAs("position", (JSONNode)npc.Position));
                }
                root[pair.Key.ToString()] = array;
            }
            JSON.Serialize(FilePath, root, 2);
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
