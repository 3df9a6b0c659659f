/// <summary>
/// Chooses raw or difficulty distance, with RawDistance as the zero default.
/// </summary>
public enum eDistanceType
{
    RawDistance,
    DifficultyDistance
}
