using EvneDor.Leaderboards.Standard;

namespace EvneDor.HugoTrollRace2.LeaderboardOverride
{
	/// <summary>
	/// A GetLeaderboard over the player and their friends only; the answer is a GetLeaderboardResponse.
	/// </summary>
	public class GetFriendLeaderboard : GetLeaderboard
	{
	}
}
