/// <summary>
/// Two-way connection side, with Input as 0 and Output as 1.
/// </summary>
public enum TrackConnectionDirection
{
	Input,
	Output
}
