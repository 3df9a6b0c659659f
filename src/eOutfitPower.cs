/// <summary>
/// Twelve outfit powers numbered from 0, with None as zero; most names end in Timer.
/// </summary>
public enum eOutfitPower
{
    None,
    MagnetTimer,
    DoubleJumpTimer,
    ScoreMultiplierTimer,
    CoinMultiplierTimer,
    WingSuitTimer,
    SkateboardTimer,
    ManualTimer,
    ScyllaTimer,
    PointsDistance,
    PointsDuckJump,
    SkateboardCooldownTimer
}
