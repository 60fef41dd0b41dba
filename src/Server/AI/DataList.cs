using System.Collections.Generic;
using Welremex;

namespace Server.AI
{
    /// <summary>
    /// One walkable region of a chunk: the standing nodes joined by steps inside the chunk. Built by
    /// Chunk.PreRender; it dies when the chunk builds newer data or is destroyed. The steps leaving
    /// the chunk are resolved to the regions of the neighbouring chunks by ResolveNeighbours.
    /// </summary>
    public class DataList
    {
        readonly Chunk chunk;
        readonly int generation;
        /// <summary>
        /// EDataListNodeConnection per block index of the chunk, shared by the regions of one build.
        /// </summary>
        readonly byte[] nodeConnections;
        readonly DataListConnectionLocal[] outgoing;
        readonly Vector3Int average;
        /// <summary>
        /// Null until resolved; replaced as a whole so readers on other threads see one version.
        /// </summary>
        Dictionary<DataList, DataListConnectionLocal[]> neighbours;

        public DataList(Chunk chunk, int generation, byte[] nodeConnections, List<Vector3Byte> nodes, List<DataListConnectionLocal> outgoing)
        {
            this.chunk = chunk;
            this.generation = generation;
            this.nodeConnections = nodeConnections;
            this.outgoing = outgoing.ToArray();

            long x = 0, y = 0, z = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                x += nodes[i].x;
                y += nodes[i].y;
                z += nodes[i].z;
            }
            average = chunk.Position.Add((int)(x / nodes.Count), (int)(y / nodes.Count), (int)(z / nodes.Count));
        }

        public Vector3Int ChunkPosition
        {
            get { return chunk.Position; }
        }

        public bool IsAlive
        {
            get { return chunk.IsAIGenerationAlive(generation); }
        }

        public bool HasResolvedConnections
        {
            get { return neighbours != null; }
        }

        /// <summary>
        /// World position of the average node of the region.
        /// </summary>
        public Vector3Int GetAvg()
        {
            return average;
        }

        /// <summary>
        /// The steps from a node of this region to other nodes of it.
        /// </summary>
        public EDataListNodeConnection GetNodeConnections(Vector3Byte position)
        {
            return (EDataListNodeConnection)nodeConnections[position.Index];
        }

        /// <summary>
        /// Adds the regions reachable in one step. False (and a queued re-resolve) when the
        /// connections are not resolved yet or lead to a region that has died.
        /// </summary>
        public bool TryGetNeighbours(List<DataList> result)
        {
            Dictionary<DataList, DataListConnectionLocal[]> current = neighbours;
            if (current == null)
            {
                return false;
            }
            foreach (DataList list in current.Keys)
            {
                if (!list.IsAlive)
                {
                    AIManager.QueueUpdateNeighbours(this);
                    return false;
                }
            }
            result.AddRange(current.Keys);
            return true;
        }

        /// <summary>
        /// Adds the steps from this region into the region next.
        /// </summary>
        public void GetNeighbourConnections(DataList next, List<DataListConnectionLocal> result)
        {
            Dictionary<DataList, DataListConnectionLocal[]> current = neighbours;
            DataListConnectionLocal[] connections;
            if (current != null && current.TryGetValue(next, out connections))
            {
                result.AddRange(connections);
            }
        }

        /// <summary>
        /// Links the steps leaving the chunk to the regions they land in. With queueNeighbours the
        /// regions found are queued to link back.
        /// </summary>
        public void ResolveNeighbours(bool queueNeighbours)
        {
            Dictionary<DataList, List<DataListConnectionLocal>> found = new Dictionary<DataList, List<DataListConnectionLocal>>();
            Vector3Int chunkPosition = chunk.Position;
            for (int i = 0; i < outgoing.Length; i++)
            {
                Vector3Int target = outgoing[i].end.ToWorld(chunkPosition);
                Chunk other = World.GetChunk(target.ToChunk());
                if (other == null)
                {
                    continue;
                }
                DataList list = other.GetAssociatedList(target.ToChunkLocal(), null);
                if (list == null)
                {
                    continue;
                }
                List<DataListConnectionLocal> connections;
                if (!found.TryGetValue(list, out connections))
                {
                    found[list] = connections = new List<DataListConnectionLocal>();
                }
                connections.Add(outgoing[i]);
            }

            Dictionary<DataList, DataListConnectionLocal[]> result = new Dictionary<DataList, DataListConnectionLocal[]>(found.Count);
            foreach (KeyValuePair<DataList, List<DataListConnectionLocal>> pair in found)
            {
                result[pair.Key] = pair.Value.ToArray();
                if (queueNeighbours)
                {
                    AIManager.QueueUpdateNeighbours(pair.Key);
                }
            }
            neighbours = result;
        }
    }
}
