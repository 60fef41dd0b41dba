using System.Collections.Generic;

namespace NPC
{
    /// <summary>
    /// Holds the jobs handed in with Add. Update drops the invalid ones and gives each job that needs
    /// an NPC a free laborer of its owner's colony, taking the job's recruitment item from the
    /// stockpile.
    /// </summary>
    public static class JobTracker
    {
        static List<IJob> jobs = new List<IJob>();

        public static void Add(IJob job)
        {
            jobs.Add(job);
        }

        /// <summary>
        /// Jobs of the player still waiting for an NPC.
        /// </summary>
        public static int GetOpenJobCount(Players.Player player)
        {
            int count = 0;
            for (int i = 0; i < jobs.Count; i++)
            {
                if (jobs[i].Owner == player && jobs[i].IsValid && jobs[i].NeedsNPC)
                {
                    count++;
                }
            }
            return count;
        }

        public static void Update()
        {
            for (int i = jobs.Count - 1; i >= 0; i--)
            {
                IJob job = jobs[i];
                if (!job.IsValid)
                {
                    jobs.RemoveAt(i);
                }
                else if (job.NeedsNPC)
                {
                    TryAssignNPC(job);
                }
            }
        }

        static void TryAssignNPC(IJob job)
        {
            Colony colony = Colony.Get(job.Owner);
            List<NPCBase> followers = colony.Followers;
            for (int i = 0; i < followers.Count; i++)
            {
                NPCBase npc = followers[i];
                if (npc.IsValid && npc.Job == null && npc.NPCType.IsLaborer)
                {
                    InventoryItem item = job.RecruitementItem;
                    if (item.Type != 0 && !colony.UsedStockpile.TryRemove(item))
                    {
                        return;
                    }
                    npc.TakeJob(job);
                    job.OnAssignedNPC(npc);
                    colony.SendUpdate();
                    return;
                }
            }
        }
    }
}
