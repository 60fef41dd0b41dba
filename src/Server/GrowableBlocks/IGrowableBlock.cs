using Welremex;
using Welremex.JSON;
using static Players;

namespace Server.GrowableBlocks
{
    /// <summary>
    /// Represents a growable block in the world.
    /// </summary>
    public interface IGrowableBlock
    {
        /// <summary>
        /// Gets the definition of the growable block.
        /// </summary>
        IGrowableBlockDefinition Definition
        {
            // Rely on IsValid before using this, since SetInvalid is documented to null references
            // to complex objects.
            get;
        }

        /// <summary>
        /// Gets the position of the growable block in the world.
        /// </summary>
        Vector3Int Position
        {
            get;
        }

        /// <summary>
        /// Gets or sets the growth of the growable block.
        /// </summary>
        float Growth
        {
            // The interface sets no range or unit here, so implementers decide how growth relates
            // to each stage's GrowthTime.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current stage index of the block.
        /// </summary>
        byte CurrentStageIndex
        {
            // A byte can index at most 256 stages, so a definition with more GrowableStages than
            // that cannot reach the later ones.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last update time in hours.
        /// </summary>
        double LastUpdateHours
        {
            // Same hour scale as the timeNowHours passed to UpdateBlock, so the two can be
            // compared directly.
            get;
            set;
        }

        /// <summary>
        /// Gets whether the growable block data is valid.
        /// If not, it should be removed from the collection.
        /// </summary>
        bool IsValid
        {
            get;
        }

        /// <summary>
        /// Called when the block was removed from update tracking.
        /// </summary>
        void OnStopTracking();

        /// <summary>
        /// Nulls all the references to complex objects.
        /// </summary>
        void SetInvalid();

        /// <summary>
        /// Gets the JSON data to represent this block.
        /// </summary>
        /// <returns>JSON data representing this block.</returns>
        JSONNode GetJSON();
    }
}
