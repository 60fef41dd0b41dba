/*
 * Describes a job covering a box between two corners, with its NPC and owner.
 */
using NPC;
using Welremex;
using Welremex.JSON;
using Server.NPCs;

public interface IAreaJob
{
    Vector3Int Minimum { get; }
    Vector3Int Maximum { get; }
    NPCBase UsedNPC { get; }
    Players.Player Owner { get; }

    void OnRemove();
    void SaveAreaJob();
}
