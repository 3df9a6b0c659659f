using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// Reports the player's result against a friend challenge, which marks it attempted.
	/// </summary>
	public class CompleteFriendChallenge : FuzzNetRequest
	{
		public int ChallengeId;
		public int Result;

		public CompleteFriendChallenge(int lChallengeId, int lResult)
		{
			ChallengeId = lChallengeId;
			Result = lResult;
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["ChallengeId"] = ChallengeId;
			json["Result"] = Result;
		}
	}
}
