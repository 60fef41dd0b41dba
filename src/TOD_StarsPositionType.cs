/// <summary>
/// Whether the stars stay static or rotate across the sky.
/// </summary>
public enum TOD_StarsPositionType {
    Static = 0,
    Rotating = 1
}
