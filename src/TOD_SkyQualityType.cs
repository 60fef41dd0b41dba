/// <summary>
/// Sky shading computed per vertex or per pixel, per quality choice.
/// </summary>
public enum TOD_SkyQualityType {
    PerVertex = 0,
    PerPixel = 1
}
