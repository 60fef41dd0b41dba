/// <summary>
/// How the ambient light is supplied: none, flat color, gradient or spherical.
/// </summary>
public enum TOD_AmbientType {
    None = 0,
    Color = 1,
    Gradient = 2,
    Spherical = 3
}
