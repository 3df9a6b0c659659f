using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.LeaderboardOverride
{
	/// <summary>
	/// Sends a run's result to one leaderboard; the server keeps the player's best.
	/// </summary>
	public class SubmitScore : FuzzNetRequest
	{
		public string LeaderboardKey;
		public int Score;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["LeaderboardKey"] = LeaderboardKey;
			json["Score"] = Score;
		}
	}
}
