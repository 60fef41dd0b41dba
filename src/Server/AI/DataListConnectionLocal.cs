using Welremex;

namespace Server.AI
{
    /// <summary>
    /// One step out of a region: start is a node of the region, end the node it steps to, both in
    /// the chunk-local coordinates of the region's chunk (end may lie just outside, -1 or 16).
    /// </summary>
    public struct DataListConnectionLocal
    {
        public Vector3Byte start;
        public Vector3Byte end;

        public DataListConnectionLocal(Vector3Byte start, Vector3Byte end)
        {
            this.start = start;
            this.end = end;
        }
    }
}
