using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// Sends a result to an event challenge's leaderboard; the server keeps the player's best.
	/// </summary>
	public class SubmitChallengeLeaderboardEntry : FuzzNetRequest
	{
		public int ChallengeId;
		public int Score;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["ChallengeId"] = ChallengeId;
			json["Score"] = Score;
		}
	}
}
