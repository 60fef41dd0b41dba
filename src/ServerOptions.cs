/// <summary>
/// Settings for starting a world, filled from launch arguments by UnityWrapper.
/// </summary>
public struct ServerOptions
{
    public int seedA;
    public string worldName;
    public bool monstersOn;
    public string initialSettingsType;
    public bool monstersDoubled;
    public bool monstersDayTime;
}
