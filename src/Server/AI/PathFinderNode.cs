/*
 * Holds one region-search node: its DataList, the parent link used to walk the route back, steps
 * so far and the heap key; Initialize lets pooled instances be reused.
 */
namespace Server.AI
{
    public class PathFinderNode
    {
        public float heuristic;        
        public PathFinderNode previous;        
        public DataList dataList;
        public float steps;
        
        public PathFinderNode()
        {

        }

        public void Initialize(DataList dataList, PathFinderNode previous, float steps, float heuristic)
        {
            this.dataList = dataList;
            this.previous = previous;
            this.heuristic = heuristic;
            this.steps = steps;            
        }
    }
}
