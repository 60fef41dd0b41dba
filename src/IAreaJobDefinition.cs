/*
 * Contract for an area-job type: builds jobs from corners or saved JSON, saves them per owner
 * within a loading/saving cycle, and steers a working NPC's sub-position and state.
 */
using NPC;
using Welremex;
using Welremex.JSON;
using Server.NPCs;

public interface IAreaJobDefinition
{
    string Identifier { get; }
    NPCType UsedNPCType { get; }
    IAreaJob CreateAreaJob(Players.Player owner, Vector3Int min, Vector3Int max, int npcID = 0);
    IAreaJob CreateAreaJob(Players.Player owner, JSONNode node);
    void SaveJob(Players.Player owner, JSONNode node);
    void FinishSaving();
    void StartLoading();
    void FinishLoading();

    void OnRemove(IAreaJob job);
    void CalculateSubPosition(IAreaJob job, ref Vector3Int positionSub);
    void OnNPCAtJob(IAreaJob job, ref Vector3Int positionSub, ref NPCBase.NPCState state, ref bool shouldDumpInventory);
}
