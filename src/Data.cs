/// <summary>
/// Holds one globally reachable World reference, shared by any code through static access.
/// </summary>
public static class Data {
    public static World World;
}
