/// <summary>
/// Color space selection: automatic detection, forced linear or forced gamma space.
/// </summary>
public enum TOD_ColorSpaceType {
    Auto = 0,
    Linear = 1,
    Gamma = 2
}
