/*
 * Describes one request for ChunkQueue: a chunk position, an optional target player and the key
 * the queue orders by, where smaller comes out first. Banner requests keep a fixed key and never
 * expire. Player requests expire once the player stops needing data.
 */
using Welremex;
using Welremex.Collections;

public struct ChunkToSend
{
    private const float NO_PLAYER_DESIRE = 196608f;

    float desire;
    public float Desire {
        get {
            return desire;
        }
    }
    Players.Player goalPlayer;
    Vector3Int position;

    public ChunkToSend(Vector3Int ChunkPosition)
    {
        position = ChunkPosition;
        isBanner = true;
        desire = NO_PLAYER_DESIRE;
        goalPlayer = null;
    }

    public ChunkToSend(Vector3Int ChunkPosition, Players.Player player)
    {
        position = ChunkPosition;
        isBanner = false;
        goalPlayer = player;
        // The first priority is the same weighted distance that a recalculation gives.
        desire = GetUpdatedDesire();
    }

    public Vector3Int Position
    {
        get
        {
            return position;
        }
    }

    private bool isBanner;
    public bool IsStillNeeded
    {
        get
        {
            return isBanner || goalPlayer.ShouldSendData;
        }
    }
    public bool IsForPlayer
    {
        get
        {
            return !isBanner;
        }
    }
    public Players.Player GoalPlayer
    {
        get
        {
            return goalPlayer;
        }
    }

    /// <summary>
    /// Returns the squared offset from position.Vector to the player, with x and z weighted 5 and y
    /// weighted 1. For example, an offset of (2, 4, 1) gives 20 + 16 + 5 = 41.
    /// </summary>
    public float GetUpdatedDesire()
    {
        if (isBanner)
        {
            return NO_PLAYER_DESIRE;
        }
        if (!goalPlayer.ShouldSendData)
        {
            return 0f;
        }
        UnityEngine.Vector3 d = goalPlayer.Position;
        d -= position.Vector;
        return (d.x * d.x * 5f + d.y * d.y + d.z * d.z * 5f);
    }
}
