/*
 * Finds a walkable block path in two stages. TryFindPath runs a weighted best-first search over
 * DataList regions, scoring each region by its averaged position, and walks the parent links into
 * a stack ordered from start to goal. FindPrecise then pops that stack and, for each adjacent pair
 * of lists, searches block by block inside the current chunk until it reaches a connection into
 * the next list. It appends those positions to the Path and carries the connection's far end
 * forward as the next start; the last list is searched to the goal block. Nodes, heaps and scratch
 * lists are pooled and recycled through Reset.
 */
using System;
using System.Collections.Generic;
using Welremex;

namespace Server.AI
{
    public class DefaultPathFinder : IPathFinder
    {
        /// <summary>
        /// Weight on the region-level distance estimate; values above 1 push the search toward the
        /// goal at the cost of optimality. TryFindPath also uses it to widen maxRange.
        /// </summary>
        float RoughFudgeFactor = 1.1f;
        /// <summary>
        /// Weight on the block-level estimate in both precise search modes.
        /// </summary>
        float PreciseFudgeFactor = 1.1f;
        
        /// <summary>
        /// Per-search state for the region-level search: a min-heap of open nodes keyed by
        /// heuristic, the set of lists already opened, and two stacks that recycle PathFinderNode
        /// objects between searches.
        /// </summary>
        private class RoughPathingData
        {
            public List<DataList> neighbourList = new List<DataList>();
            
            /// <summary>
            /// Ordered by (x &lt;= y), so ExtractValueMin yields the node with the smallest
            /// steps-plus-weighted-estimate.
            /// </summary>
            private Welremex.Collections.BinaryHeap<float, PathFinderNode> nodes = new Welremex.Collections.BinaryHeap<float, PathFinderNode>(32, (x, y) => x <= y);
            private HashSet<DataList> visitedSet = new HashSet<DataList>();
            /// <summary>
            /// Popped nodes are kept here because they have left the heap; Reset moves them to
            /// returnedNodes, which NewNode draws from before allocating.
            /// </summary>
            private Stack<PathFinderNode> nodesToReturn = new Stack<PathFinderNode>(300);
            private Stack<PathFinderNode> returnedNodes = new Stack<PathFinderNode>(300);

            public int Count
            {
                get
                {
                    return nodes.Count;
                }
            }

            /// <summary>
            /// A list is marked visited when it is opened, not when it is expanded, so Contains is
            /// true for open and closed lists alike and a list keeps the first route found to it
            /// even if a cheaper one turns up later.
            /// </summary>
            public void SetOpen(PathFinderNode node)
            {
                visitedSet.Add(node.dataList);
                nodes.Add(node.heuristic, node);
            }

            public PathFinderNode PopMinOpen()
            {
                var res = nodes.ExtractValueMin();
                nodesToReturn.Push(res);
                return res;
            }

            public bool Contains(DataList a)
            {
                return visitedSet.Contains(a);
            }

            /// <summary>
            /// Cost so far adds the estimated walk between the parent's and this list's average
            /// positions; the heap key adds the weighted estimate to the goal. Example: parent
            /// steps 10, parent-to-list estimate 4, list-to-goal 20 with factor 1.1 gives steps 14
            /// and heuristic 36. A root node gets steps 0 and heuristic float.MaxValue, which
            /// TryFindPath excludes from its range test.
            /// </summary>
            public PathFinderNode NewNode(DataList list, PathFinderNode nodePrevious, Vector3Int goal, float fudgefactor)
            {
                PathFinderNode node;

                if(returnedNodes.Count > 0)
                    node = returnedNodes.Pop();
                else
                    node = new PathFinderNode();

                if (nodePrevious != null)
                {
                    Vector3Int listPos = list.GetAvg();                    

                    float steps = nodePrevious.steps + EstimatedWalkDistance(nodePrevious.dataList.GetAvg(), listPos);
                    
                    float heuristic = steps + EstimatedWalkDistance(listPos, goal) * fudgefactor;

                    node.Initialize(list, nodePrevious, steps, heuristic);
                }
                else
                    node.Initialize(list, null, 0, float.MaxValue);

                return node;
            }          
            
            /// <summary>
            /// Puts every node still in the heap and every popped node back on the free stack and
            /// forgets visited lists, leaving the instance ready for another search.
            /// </summary>
            public void Reset()
            {
                neighbourList.Clear();
                
                for (int i = 0; i < nodes.Count; i++)
                {
                    float heur;
                    PathFinderNode data;
                    nodes.PeekAtIndex(i, out heur, out data);
                    returnedNodes.Push(data);
                }
                nodes.Clear();
                visitedSet.Clear();

                while (nodesToReturn.Count > 0)
                    returnedNodes.Push(nodesToReturn.Pop());
            }
        }

        /// <summary>
        /// Each TryFindPath call takes an instance from this pool and returns it before each of its
        /// returns; the last delegate is the Reset that clears it for reuse.
        /// </summary>
        ThreadedObjectPool<RoughPathingData> roughPathingDataPool = new ThreadedObjectPool<RoughPathingData>(() => { return new RoughPathingData(); }, 3, obj => obj.Reset());
        
        /// <summary>
        /// Per-segment state for the block-level search inside one chunk. Visited positions are one
        /// byte per block of the chunk, indexed by Vector3Byte.Index, and node objects are recycled
        /// the same way as in the region search.
        /// </summary>
        private class PrecisePathingData
        {
            byte[] positionBits = new byte[Chunk.BLOCKSPERCHUNK];
            /// <summary>
            /// Node being expanded; TryAddNodeSimple reads it as the parent of each neighbour.
            /// </summary>
            public NodePosition nodeCurrent;            
            /// <summary>
            /// Goal block in End mode; in Middle mode the face direction (each axis -1, 0 or 16)
            /// that TryAddNodeSimple passes to NewNode as axis_end.
            /// </summary>
            public Vector3Byte end;

            Welremex.Collections.BinaryHeap<float, NodePosition> nodes = new Welremex.Collections.BinaryHeap<float, NodePosition>(32, (x, y) => x <= y);            
            Stack<NodePosition> nodesToReturn = new Stack<NodePosition>(300);
            Stack<NodePosition> returnedNodes = new Stack<NodePosition>(300);

            public PrecisePathingData()
            {

            }

            public int Count
            {
                get
                {
                    return nodes.Count;
                }
            }

            public void SetOpen(NodePosition node)
            {
                // Marking on open means each block is opened at most once per segment.
                positionBits[node.position.Index] = 1;                
                nodes.Add(node.heuristic, node);
            }

            public NodePosition PopMinOpen()
            {
                var res = nodes.ExtractValueMin();
                nodesToReturn.Push(res);
                return res;
            }

            public bool Contains(Vector3Byte a)
            {
                return positionBits[a.Index] != 0;
            }

            /// <summary>
            /// In Middle mode the estimate is the distance to the target face on each axis set in
            /// axis_end (-1 means the face at 0, otherwise 15), with vertical distance counted
            /// twice, and a step costs 1 flat or 3 with a height change. Example: position
            /// (4,7,10), axis_end (16,0,0), parent steps 5, flat step, factor 1.1 gives distance
            /// 11, steps 6, heuristic 18.1. End mode estimates toward end like
            /// EstimatedWalkDistance, and a height-changing step costs the square root of 2.
            /// </summary>
            public NodePosition NewNode(EPrecisePathingType type, Vector3Byte position, NodePosition nodePrevious, Vector3Byte offset, Vector3Byte axis_end, float fudgefactor)
            {
                NodePosition node;

                if (returnedNodes.Count > 0)
                    node = returnedNodes.Pop();
                else
                    node = new NodePosition();

                if (nodePrevious != null)
                {
                    float heuristic, steps;
                    switch (type)
                    {
                        case EPrecisePathingType.Middle:
                        default:
                            float distance = 0;

                            if (axis_end.x != 0)
                            {                                
                                distance += axis_end.x == -1 ? position.x : 15 - position.x;
                            }
                            if (axis_end.y != 0)
                            {
                                distance += (axis_end.y == -1 ? position.y : 15 - position.y) * 2;
                            }
                            if (axis_end.z != 0)
                            {
                                distance += axis_end.z == -1 ? position.z : 15 - position.z;
                            }

                            steps = nodePrevious.steps + (offset.y == 0 ? 1 : 3);
                            heuristic = steps + distance * fudgefactor;
                            break;
                        case EPrecisePathingType.End:                       
                            float dx = position.x >= end.x ? position.x - end.x : end.x - position.x;
                            float dy = position.y >= end.y ? position.y - end.y : end.y - position.y;
                            float dz = position.z >= end.z ? position.z - end.z : end.z - position.z;

                            float fmax = dx >= dz ? dx : dz;
                            fmax = fmax <= dy ? fmax : dy;
                            float m = dx + dy + dz - 0.58578646f * fmax;
                            
                            steps = nodePrevious.steps + (offset.y == 0 ? 1 : (float)System.Math.Sqrt(2));
                            heuristic = steps + m * fudgefactor;
                            break;
                    }

                    node.Initialize(position, nodePrevious, steps, heuristic);
                }
                else
                    node.Initialize(position, null, 0, float.MaxValue);

                return node;
            }       

            /// <summary>
            /// Clears lastNode on each recycled node so pooled nodes drop old parent chains,
            /// empties the heap, and zeroes the visited bytes so the next segment starts from
            /// nothing.
            /// </summary>
            public void Reset()
            {                
                nodeCurrent = null;
                for (int i = 0; i < nodes.Count; i++)
                {
                    float f;
                    NodePosition node;
                    nodes.PeekAtIndex(i, out f, out node);
                    node.lastNode = null;
                    returnedNodes.Push(node);
                }

                nodes.Clear();

                while (nodesToReturn.Count > 0)
                {
                    var node = nodesToReturn.Pop();
                    node.lastNode = null;
                    returnedNodes.Push(node);
                }

                Array.Clear(positionBits, 0, positionBits.Length);
            }            
        }

        

        ThreadedObjectPool<PrecisePathingData> precisePathingDataPool = new ThreadedObjectPool<PrecisePathingData>(() => { return new PrecisePathingData(); }, 3, obj => obj.Reset());

        /// <summary>
        /// Scratch stack for the rough route and scratch list for the connections between two
        /// adjacent lists, both cleared by their pool delegates.
        /// </summary>
        ThreadedObjectPool<Stack<DataList>> RoughPathListPool = new ThreadedObjectPool<Stack<DataList>>(() => { return new Stack<DataList>(); }, 5, obj => obj.Clear());
        ThreadedObjectPool<List<DataListConnectionLocal>> DataListConnectionsPool = new ThreadedObjectPool<List<DataListConnectionLocal>>(() => { return new List<DataListConnectionLocal>(); }, 5, arr => arr.Clear());

        /// <summary>
        /// Returns Fail for zero or invalid endpoints, when the region search runs out of open
        /// lists or reaches 2500 expansions, or when a neighbour has unresolved connections.
        /// OutOfRange comes from the straight distance or a popped estimate, NotLoaded from an
        /// endpoint with no DataList, DirtyChunks from unreadable neighbours, and FindPrecise's
        /// result passes through. On Success path is a pooled Path; otherwise it is null.
        /// </summary>
        public EPathFindingResult TryFindPath(Vector3Int start, Vector3Int goal, out Path path, int maxRange)
        {
            path = null;
            if (start == Vector3Int.zero || start == Vector3Int.invalidPos)
                return EPathFindingResult.Fail;
            if (goal == Vector3Int.zero || goal == Vector3Int.invalidPos)
                return EPathFindingResult.Fail;

            if (start == goal)
            {
                path = Path.Pool.Get();
                path.Initialize(start, goal);
                path.Positions.Add(start);
                return EPathFindingResult.Success;
            }

            // Manhattan distance, checked before any list lookup.
            int distance = (start - goal).SumAbs;
            if (distance > maxRange)
                return EPathFindingResult.OutOfRange;

            // The range is then widened by 1.1 × 1.2, so 100 becomes about 132; values of
            // 1,000,000,000 or more are left as they are, since scaling numbers near int.MaxValue
            // by 1.32 would not fit the int cast.
            if(maxRange < 1000000000)
                maxRange = (int)(maxRange * RoughFudgeFactor * 1.2f);

            DataList destList = AIManager.GetAssociatedList(goal);
            DataList startList = AIManager.GetAssociatedList(start);
            PathFinderNode node = null;
            int attempts = 0;

            if (startList == null)
                return EPathFindingResult.NotLoaded;
            if (destList == null)
                return EPathFindingResult.NotLoaded;

            var roughPathingData = roughPathingDataPool.Get();
            
            // The start node gets heuristic float.MaxValue; as the only entry it is popped first
            // anyway.
            roughPathingData.SetOpen(roughPathingData.NewNode(startList, null, Vector3Int.zero, RoughFudgeFactor));

            bool found = false;
            // Each iteration expands one list; the loop stops after 2500 expansions or when the
            // heap empties, and both cases end in Fail below.
            for (attempts = 0; attempts < 2500 && roughPathingData.Count > 0; attempts++)
            {
                node = roughPathingData.PopMinOpen();

                if (node.dataList == destList)
                {
                    found = true;
                    break;
                }

                // The popped node has the smallest key in the heap, so once it exceeds the widened
                // range every remaining candidate does too.
                if (node.heuristic != float.MaxValue && node.heuristic > maxRange)
                {
                    roughPathingDataPool.Return(roughPathingData);
                    return EPathFindingResult.OutOfRange;
                }

                // Fills neighbourList; false means the search cannot continue and is reported as
                // DirtyChunks.
                if (!node.dataList.TryGetNeighbours(roughPathingData.neighbourList))
                {
                    roughPathingDataPool.Return(roughPathingData);
                    return EPathFindingResult.DirtyChunks;
                }

                int count = roughPathingData.neighbourList.Count;
                for (int i = 0; i < count; i++)
                {
                    DataList neighbour = roughPathingData.neighbourList[i];

                    // A neighbour without resolved connections aborts the whole search rather than
                    // being skipped.
                    if (!neighbour.HasResolvedConnections)
                    {
                        roughPathingData.neighbourList.Clear();
                        roughPathingDataPool.Return(roughPathingData);
                        return EPathFindingResult.Fail;
                    }
                    if (!roughPathingData.Contains(neighbour))
                        roughPathingData.SetOpen(roughPathingData.NewNode(neighbour, node, goal, RoughFudgeFactor));
                }

                roughPathingData.neighbourList.Clear();                
            }

            if (!found || node == null)
            {
                roughPathingDataPool.Return(roughPathingData);
                return EPathFindingResult.Fail;
            }

            path = Path.Pool.Get();

            path.Initialize(start, goal);

            Stack<DataList> pathRough = RoughPathListPool.Get();

            // Parent links run goal to start, so pushing them leaves the start list on top and
            // FindPrecise pops lists in walking order.
            while (node != null)
            {
                pathRough.Push(node.dataList);
                node = node.previous;
            }

            EPathFindingResult result = FindPrecise(pathRough, path);

            // On failure the partly filled Path goes back to its pool and the caller gets null.
            if (result != EPathFindingResult.Success)
            {
                Path.Pool.Return(path);
                path = null;
                RoughPathListPool.Return(pathRough);
                roughPathingDataPool.Return(roughPathingData);
                return result;
            }

            RoughPathListPool.Return(pathRough);

            roughPathingDataPool.Return(roughPathingData);
            return result;
        }

        enum EPrecisePathingType { Middle, End };

        /// <summary>
        /// Consumes the rough route one list at a time. For each adjacent pair it loads the
        /// connections from the current list into the next, then searches the current chunk to any
        /// of them; that search moves data.start to the connection's far end, so the next segment
        /// begins inside the next chunk. The visited state is reset between segments, the last list
        /// is searched to the goal block, and the pooled objects are returned in finally on every
        /// exit.
        /// </summary>
        EPathFindingResult FindPrecise(Stack<DataList> pathRough, Path path)
        {
            if (pathRough.Count == 0)
                return EPathFindingResult.Fail;

            FindPathDataListData data = default(FindPathDataListData);
            data.connections = DataListConnectionsPool.Get();

            data.path = path.Positions;
            data.start = path.Start.ToChunkLocal();
            data.datalist = pathRough.Pop();

            data.nodes = precisePathingDataPool.Get();

            try
            {
                while (pathRough.Count > 0)
                {
                    var nextdata = pathRough.Pop();
                    data.datalist.GetNeighbourConnections(nextdata, data.connections);
                    if (data.connections.Count == 0) return EPathFindingResult.Fail;
                    // Only the first connection decides the target face: each coordinate below 0
                    // becomes -1, above 15 becomes 16, anything else 0. Example: an end of (16, 5,
                    // 3) gives (16, 0, 0), so the search aims for x = 15, and a position counts
                    // only if it lies on that face and is the start of one of the connections.
                    data.axis_end = data.connections[0].end;
                    data.axis_end = new Vector3Byte(
                        data.axis_end.x < 0 ? (sbyte)-1 : (data.axis_end.x > 15 ? (sbyte)16 : (sbyte)0),
                        data.axis_end.y < 0 ? (sbyte)-1 : (data.axis_end.y > 15 ? (sbyte)16 : (sbyte)0),
                        data.axis_end.z < 0 ? (sbyte)-1 : (data.axis_end.z > 15 ? (sbyte)16 : (sbyte)0));

                    EPathFindingResult result = FindPathToAnyConnection(ref data, EPrecisePathingType.Middle);
                    if (result != EPathFindingResult.Success)
                    {
                        return result;
                    }
                    data.nodes.Reset();
                    data.datalist = nextdata;
                    data.connections.Clear();
                }

                // In End mode axis_end carries the goal's chunk-local position instead of a
                // direction.
                data.axis_end = path.Goal.ToChunkLocal();
                return FindPathToAnyConnection(ref data, EPrecisePathingType.End);
            }
            finally
            {
                DataListConnectionsPool.Return(data.connections);
                precisePathingDataPool.Return(data.nodes);
            }
        }

        /// <summary>
        /// Bundles the state one segment search reads and updates; it is passed by ref so the new
        /// start carries into the next segment.
        /// </summary>
        struct FindPathDataListData
        {
            public Vector3Byte start;
            public Vector3Byte axis_end;
            public List<DataListConnectionLocal> connections;
            public List<Vector3Int> path;
            public DataList datalist;
            public PrecisePathingData nodes;
        }

        /// <summary>
        /// Block-level best-first search within data.datalist from data.start. Each expanded
        /// position is tested as a target, then its neighbours come from the list's connection
        /// flags. The loop has no step limit; it ends on a target or when no open positions remain,
        /// which gives Fail. On success the chain from the found node back to the start is inserted
        /// into data.path in forward order.
        /// </summary>
        EPathFindingResult FindPathToAnyConnection(ref FindPathDataListData data, EPrecisePathingType type)
        {
            if (data.path == null || data.datalist == null)
                return EPathFindingResult.Fail;

            // The seed uses Middle mode whatever the type; with no parent NewNode gives it steps 0
            // either way.
            data.nodes.SetOpen(data.nodes.NewNode(EPrecisePathingType.Middle, data.start, null, new Vector3Byte(), new Vector3Byte(), PreciseFudgeFactor));
            // Must be set before expansion, since TryAddNodeSimple passes end into each NewNode
            // call.
            data.nodes.end = data.axis_end;

            DataListConnectionLocal connection = new DataListConnectionLocal();
            bool found = false;

            while (data.nodes.Count > 0)
            {
                data.nodes.nodeCurrent = data.nodes.PopMinOpen();

                switch (type)
                {
                    case EPrecisePathingType.Middle:
                        // An axis that is 0 in axis_end is unconstrained; otherwise the position
                        // must lie on the face at 0 (for -1) or at the last index (for 16).
                        if (((data.axis_end.x == 0) || (data.nodes.nodeCurrent.position.x == (data.axis_end.x == -1 ? 0 : Chunk.LENGTH - 1))) &&
                            ((data.axis_end.y == 0) || (data.nodes.nodeCurrent.position.y == (data.axis_end.y == -1 ? 0 : Chunk.HEIGHT - 1))) &&
                            ((data.axis_end.z == 0) || (data.nodes.nodeCurrent.position.z == (data.axis_end.z == -1 ? 0 : Chunk.LENGTH - 1))))
                        {
                            {
                                var cons = data.connections;
                                int connectionCount = cons.Count;
                                for (int i = 0; i < connectionCount; i++)
                                {
                                    if (cons[i].start == data.nodes.nodeCurrent.position)
                                    {
                                        connection = cons[i];
                                        found = true;
                                        break;
                                    }
                                }
                            }                            
                        }
                        break;
                    case EPrecisePathingType.End:
                        if(data.nodes.nodeCurrent.position == data.axis_end)
                            found = true;
                        break;
                }

                if (found)
                    break;
                
                // Connection flags of the current position in this list; each of the four
                // horizontal directions yields at most one neighbour: level, one up or one down.
                EDataListNodeConnection connections = data.datalist.GetNodeConnections(data.nodes.nodeCurrent.position);
                EDataListNodeConnection temp;

                if ((connections & EDataListNodeConnection.AllX) != 0)
                {
                    temp = connections & EDataListNodeConnection.X;

                    if (temp != 0)
                    {
                        // Within the X bits, a value equal to neither LeftForward nor LeftUp is
                        // taken as the step down; the other three directions follow the same
                        // pattern.
                        if (temp == EDataListNodeConnection.LeftForward)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(-1, 0, 0), type);
                        else if (temp == EDataListNodeConnection.LeftUp)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(-1, 1, 0), type);
                        else
                            TryAddNodeSimple(data.nodes, new Vector3Byte(-1, -1, 0), type);
                    }

                    temp = connections & EDataListNodeConnection._X;
                    
                    if (temp != 0)
                    {
                        if (temp == EDataListNodeConnection.RightForward)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(1, 0, 0), type);
                        else if (temp == EDataListNodeConnection.RightUp)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(1, 1, 0), type);
                        else
                            TryAddNodeSimple(data.nodes, new Vector3Byte(1, -1, 0), type);
                    }
                }


                if ((connections & EDataListNodeConnection.AllZ) != 0)
                {
                    temp = connections & EDataListNodeConnection.Z;

                    if (temp != 0)
                    {
                        if (temp == EDataListNodeConnection.ForwardForward)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, 0, 1), type);
                        else if (temp == EDataListNodeConnection.ForwardUp)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, 1, 1), type);
                        else
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, -1, 1), type);
                    }

                    temp = connections & EDataListNodeConnection._Z;

                    if (temp != 0)
                    {
                        if (temp == EDataListNodeConnection.BackForward)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, 0, -1), type);
                        else if (temp == EDataListNodeConnection.BackUp)
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, 1, -1), type);
                        else
                            TryAddNodeSimple(data.nodes, new Vector3Byte(0, -1, -1), type);
                    }
                }
            }

            if (!found)
                return EPathFindingResult.Fail;
                
            // The connection end lies outside this chunk; converting it to world coordinates with
            // this chunk's position and back to chunk-local gives the start inside the next chunk.
            if(type == EPrecisePathingType.Middle)
                data.start = connection.end.ToWorld(data.datalist.ChunkPosition).ToChunkLocal();

            //reconstruct path
            int count = data.path.Count;
            // Walking lastNode goes from target to start, and inserting each at the same index
            // reverses that. Example: with 3 positions already in the path and chain C→B→A, C goes
            // in at 3, then B at 3, then A at 3, leaving A, B, C after the earlier segments.
            while (data.nodes.nodeCurrent != null)
            {
                data.path.Insert(count, data.nodes.nodeCurrent.position.ToWorld(data.datalist.ChunkPosition));
                data.nodes.nodeCurrent = data.nodes.nodeCurrent.lastNode;
            }                        
            return EPathFindingResult.Success;
        }

        /// <summary>
        /// Opens the current position plus offset unless that block was already opened in this
        /// segment; the offset's y tells NewNode whether the step changes height.
        /// </summary>
        void TryAddNodeSimple(PrecisePathingData data, Vector3Byte offset, EPrecisePathingType pathingType)
        {
            Vector3Byte b = offset + data.nodeCurrent.position;
            if (!data.Contains(b))
                data.SetOpen(data.NewNode(pathingType, b, data.nodeCurrent, offset, data.end, PreciseFudgeFactor));
        }

        /// <summary>
        /// Estimate used for both the step costs and the goal distance of the region search: the
        /// sum of axis distances minus 0.58578646 times the smaller of dy and the larger horizontal
        /// difference. Example: dx 3, dy 2, dz 4 gives 9 − 0.58578646 × 2 ≈ 7.83; with dy 0 it is
        /// plain Manhattan distance.
        /// </summary>
        private static float EstimatedWalkDistance(Vector3Int a, Vector3Int b)
        {
            float dx = a.x >= b.x ? a.x - b.x : b.x - a.x;
            float dy = a.y >= b.y ? a.y - b.y : b.y - a.y;
            float dz = a.z >= b.z ? a.z - b.z : b.z - a.z;

            float fmax = dx >= dz ? dx : dz;
            fmax = fmax <= dy ? fmax : dy;
            return dx + dy + dz - 0.58578646f * fmax;
        }
    }
}
