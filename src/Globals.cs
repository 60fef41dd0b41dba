/// <summary>
/// Compile-time constants for blood, the player send cooldown, projectile timers and ambient volume
/// transition.
/// </summary>
public static class Globals {
    public const bool BloodEnabled = true;
    public const double PlayerSendCooldown = 0.16;
    public const float ProjectileDisappearanceTimer = 120;
    public const float ProjectileTimeout = 2;
    public const float VolumeAmbientTransition = 0.1f;
}
