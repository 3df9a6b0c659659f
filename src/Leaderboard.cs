/// <summary>
/// The leaderboards the friends page can show.
/// </summary>
public class Leaderboard
{
	public enum LeaderboardType
	{
		BestScore,
		BestDistance,
		BestCoins,
	}
}
