/// <summary>
/// Eight track pickup kinds from 0; unlike ePickups, Magnet here is zero.
/// </summary>
public enum eTrackObjectPickup
{
    Magnet,
    DoubleJump,
    CoinJump,
    ScoreMultiplier,
    CoinMultiplier,
    BoostStart,
    Rocket,
    TrickGrind
}
