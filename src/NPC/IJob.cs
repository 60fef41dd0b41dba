/*
 * Contract for a location-bound NPC job: validity, whether it needs a worker, which NPC type and
 * recruitment item it takes, and callbacks that pick goals and react at job or stockpile.
 */
using Welremex;
using Welremex.Helpers;
using Welremex.JSON;
using Server.NPCs;

namespace NPC
{
    public interface IJob
    {
        bool IsValid { get; }
        Players.Player Owner { get; }
        Vector3Int KeyLocation { get; }

        bool NeedsNPC { get; }
        NPCType NPCType { get; }
        InventoryItem RecruitementItem { get; }

        void OnAssignedNPC(NPCBase npc);
        void OnRemovedNPC();

        NPCBase.NPCGoal CalculateGoal(ref NPCBase.NPCState state);
        Vector3Int GetJobLocation();
        void OnNPCAtJob(ref NPCBase.NPCState state);
        void OnNPCAtStockpile(ref NPCBase.NPCState state);
    }
}
