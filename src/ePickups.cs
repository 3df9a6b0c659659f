/// <summary>
/// Pickup kinds with explicit values; 13 and 14 have no member, and _END (22) sits one past the
/// highest real value.
/// </summary>
public enum ePickups
{
    None = 0,
    Hugo = 1,
    M4Heart = 2,
    Trollcopter = 3,
    Magnet = 4,
    ScoreMultiplier = 5,
    CoinMultiplier = 6,
    Invincibility = 7,
    BoostStart = 8,
    Coin = 9,
    CoinJump = 10,
    CoinBag = 11,
    DoubleJump = 12,
    MysteryBox = 15,
    LetterPickup = 16,
    Token = 17,
    Gem = 18,
    ScoreBoost = 19,
    CointRing = 20,
    GiftDice = 21,
    _END = 22
}
