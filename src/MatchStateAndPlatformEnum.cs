/// <summary>
/// Values 1, 2 and 3 make HasSymbolAndMatch equal to HasSymbol | HasMatch, and zero has no name.
/// </summary>
internal enum MatchState
{
	HasSymbol = 1,
	HasMatch,
	HasSymbolAndMatch
}
public enum PlatformEnum
{
	AMAZON,
	ANDROID,
	IOS,
	PC,
	WEB,
	WIN8,
	WP8
}
