using Welremex;

namespace Server.AI
{
    /// <summary>
    /// Reusable node for the block search inside one chunk; Initialize overwrites every field.
    /// </summary>
    public class NodePosition
    {
        public Vector3Byte position;
        public NodePosition lastNode;
        public float heuristic;
        public float steps;

        public void Initialize(Vector3Byte position, NodePosition lastNode, float steps, float heuristic)
        {
            this.position = position;
            this.lastNode = lastNode;
            this.steps = steps;
            this.heuristic = heuristic;
        }
    }
}
