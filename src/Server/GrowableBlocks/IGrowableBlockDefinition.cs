using System.Collections.Generic;
using Welremex;
using static Players;

namespace Server.GrowableBlocks
{
    /// <summary>
    /// A definition of a growable block.
    /// </summary>
    public interface IGrowableBlockDefinition
    {
        /// <summary>
        /// Gets the list of growable stages.
        /// </summary>
        IList<IGrowableStage> GrowableStages { get; }

        /// <summary>
        /// Creates a new growable block from the growable definition.
        /// </summary>
        /// <param name="position">Position of the new growable block.</param>
        /// <param name="type">Type of the new growable block.</param>
        /// <param name="player">Player that placed this block. May be null.</param>
        /// <returns>The new growable block.</returns>
        IGrowableBlock MakeGrowableBlock(Vector3Int position, ushort type, Player player);

        /// <summary>
        /// Prepares saving of a growable block.
        /// </summary>
        /// <param name="block">The block to save.</param>
        void PrepareSaving(IGrowableBlock block);

        /// <summary>
        /// Saves a growable block.
        /// </summary>
        /// <param name="block">The block to save.</param>
        void SaveBlock(IGrowableBlock block);

        /// <summary>
        /// Finishes saving of growable blocks.
        /// </summary>
        void FinishSaving();

        /// <summary>
        /// Gets called when loading starts.
        /// </summary>
        void StartLoading();

        /// <summary>
        /// Gets called when loading finishes.
        /// </summary>
        void FinishLoading();

        /// <summary>
        /// Updates a block and returns next time of update.
        /// </summary>
        /// <param name="block">The block to update.</param>
        /// <param name="timeNowHours">The current time in hours.</param>
        /// <param name="nextUpdateHours">The next update time of the block.</param>
        /// <returns><c>True</c>, if block synchronization is required and block data has changed. <c>False</c> - otherwise.</returns>
        bool UpdateBlock(IGrowableBlock block, double timeNowHours, out double nextUpdateHours);
    }
}
