/// <summary>
/// Fog modes: none, atmosphere-based, directional or gradient-based fog rendering.
/// </summary>
public enum TOD_FogType {
    None = 0,
    Atmosphere = 1,
    Directional = 2,
    Gradient = 3
}
