namespace EvneDor.HugoTrollRace2.Leaderboard
{
	/// <summary>
	/// The server leaderboards; a name is the LeaderboardKey of its requests.
	/// </summary>
	public enum LeaderboardType
	{
		BestScore,
		BestDistance,
		BestCoins,
	}
}
