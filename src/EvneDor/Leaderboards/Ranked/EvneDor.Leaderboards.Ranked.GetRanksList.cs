using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Ranked
{
	/// <summary>
	/// Asks for a leaderboard's rank thresholds and the player's own score on it.
	/// </summary>
	public class GetRanksList : FuzzNetRequest
	{
		public string LeaderboardKey;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["LeaderboardKey"] = LeaderboardKey;
		}
	}
}
