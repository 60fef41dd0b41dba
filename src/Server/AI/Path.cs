using System.Collections.Generic;
using Welremex;

namespace Server.AI
{
    /// <summary>
    /// A found path: the standing positions from Start to Goal in walking order. Return it to Pool
    /// when done.
    /// </summary>
    public class Path
    {
        public static ThreadedObjectPool<Path> Pool = new ThreadedObjectPool<Path>(() => new Path(), 50, path => path.Positions.Clear());

        public List<Vector3Int> Positions = new List<Vector3Int>();

        public Vector3Int Start { get; private set; }

        public Vector3Int Goal { get; private set; }

        public void Initialize(Vector3Int start, Vector3Int goal)
        {
            Start = start;
            Goal = goal;
            Positions.Clear();
        }
    }
}
