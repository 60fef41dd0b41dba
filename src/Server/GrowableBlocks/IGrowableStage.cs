namespace Server.GrowableBlocks
{
    /// <summary>
    /// A definition of the growable block's stage.
    /// </summary>
    public interface IGrowableStage
    {
        /// <summary>
        /// Gets the name of the next block.
        /// </summary>
        string BlockType { get; }

        /// <summary>
        /// Gets the index of the next block.
        /// </summary>
        ushort BlockTypeIndex { get; }

        /// <summary>
        /// Gets the time necessary to grow to this block type.
        /// </summary>
        float GrowthTime { get; }
    }
}
