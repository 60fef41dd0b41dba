/// <summary>
/// Ordered stages a chunk passes through, from empty to fully meshed.
/// </summary>
public enum ChunkType {
    Empty = 0,
    RequestedData = 1,
    RawData = 2,
    Written = 3,
    MakingMesh = 4,
    Full = 5
}
