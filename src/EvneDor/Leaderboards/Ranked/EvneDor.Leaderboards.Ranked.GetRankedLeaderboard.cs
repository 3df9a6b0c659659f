using EvneDor.Leaderboards.Standard;

namespace EvneDor.Leaderboards.Ranked
{
	/// <summary>
	/// Asks for this week's entries of a leaderboard, grouped by rank; the answer is a
	/// WeeklyRankedLeaderboardResponse.
	/// </summary>
	public class GetRankedLeaderboard : GetLeaderboard
	{
	}
}
