/// <summary>
/// Projectile kinds in one byte, matching the four guard weapon types.
/// </summary>
public enum ProjectileType : byte {
    Invalid = 0,
    Arrow = 1,
    Sling = 2,
    Crossbow = 3,
    Matchlock = 4
}
