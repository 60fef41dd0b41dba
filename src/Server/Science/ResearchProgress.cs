using Welremex;

namespace Server.Science
{
    /// <summary>
    /// One player's progress on one researchable. A struct: changed copies must be written back
    /// to where they came from.
    /// </summary>
    public struct ResearchProgress
    {
        public IResearchable research;
        public int progress;
        /// <summary>
        /// Changed since the last delta update sent to the player.
        /// </summary>
        public bool isDirty;

        public ResearchProgress(IResearchable research, int progress)
        {
            this.research = research;
            this.progress = progress;
            isDirty = false;
        }

        public bool IsCompleted
        {
            get { return research != null && progress >= research.GetResearchIterationCount(); }
        }

        /// <summary>
        /// Progress stops at the iteration count.
        /// </summary>
        public void AddProgress(int amount)
        {
            progress = Math.Min(progress + amount, research.GetResearchIterationCount());
            isDirty = true;
        }
    }
}
