using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2
{
	/// <summary>
	/// The requests of an event challenge's own leaderboard, filled by SubmitChallengeLeaderboardEntry.
	/// </summary>
	public static class EventChallengeLeaderboards
	{
		/// <summary>
		/// Asks for the entries of one challenge's leaderboard around the player's own: UserBuffer
		/// entries on each side of it.
		/// </summary>
		public class GetChallengeLeaderboard : FuzzNetRequest
		{
			public int ChallengeId;
			public int UserBuffer;

			protected override void SerialiseMembers(JSONObject json)
			{
				base.SerialiseMembers(json);

				json["ChallengeId"] = ChallengeId;
				json["UserBuffer"] = UserBuffer;
			}
		}

		public class GetChallengeLeaderboardResponse : FuzzNetResponse
		{
		}
	}
}
