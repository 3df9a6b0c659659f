/// <summary>
/// Powers numbered from 0 with None first, so __END equals 11, the count of members before it.
/// </summary>
public enum eSkateboardPower
{
    None,
    TrailEffect,
    Magnet,
    Invincibility,
    ComboMultiplier,
    GrindRecharging,
    ScyllaTimer,
    JumpHeight,
    SpeedBoost,
    CoinMultiplier,
    Teleport,
    __END
}
