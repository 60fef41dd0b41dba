using System.Collections.Generic;

namespace Server.Science
{
    /// <summary>
    /// Reason a researchable has completed its research.
    /// </summary>
    public enum EResearchCompletionReason
    {
        /// <summary>
        /// Lets OnResearchComplete tell research finished through progress apart from research
        /// restored by loading, so effects meant to fire once can be skipped on load.
        /// </summary>
        ProgressCompleted,
        /// <summary>
        /// Values are implicit, starting at 0, so adding or reordering members changes their
        /// numeric values.
        /// </summary>
        Loaded
    }

    /// <summary>
    /// Defines an object that is researchable in-game.
    /// </summary>
    public interface IResearchable
    {
        /// <summary>
        /// Gets the key name for this researchable.
        /// </summary>
        string GetKey();

        /// <summary>
        /// Gets the in-game icon for this researchable.
        /// </summary>
        string GetIcon();

        /// <summary>
        /// Gets a list of researchable objects that other researchables depends on.
        /// </summary>
        IList<string> GetDependencies();

        /// <summary>
        /// Gets a list of inventory objects that are required for research.
        /// </summary>
        IList<InventoryItem> GetScienceRequirements();

        /// <summary>
        /// Gets how often this researchable is researched.
        /// </summary>
        int GetResearchIterationCount();

        /// <summary>
        /// Handles post-research objectives.
        /// </summary>
        void OnResearchComplete(ScienceManagerPlayer manager, EResearchCompletionReason reason);
    }
}
