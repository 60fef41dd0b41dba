/// <summary>
/// Moon placement: always opposite the sun, or positioned realistically instead.
/// </summary>
public enum TOD_MoonPositionType {
    OppositeToSun = 0,
    Realistic = 1
}
