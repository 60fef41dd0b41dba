/*
 * Contract for finding a path between two voxels within a range.
 */
using Welremex;

namespace Server.AI
{
    public interface IPathFinder
    {
        EPathFindingResult TryFindPath(Vector3Int start, Vector3Int goal, out Path path, int maxRange = 2000000000);
    }
}
