/// <summary>
/// Color range selection: automatic detection, forced HDR or forced LDR rendering.
/// </summary>
public enum TOD_ColorRangeType {
    Auto = 0,
    HDR = 1,
    LDR = 2
}
