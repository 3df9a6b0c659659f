using EvneDor.UserAccount.Common;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendChallenge
{
	/// <summary>
	/// A friend's challenge to beat their Result on one leaderboard (a LeaderboardType name).
	/// </summary>
	public class FriendChallenge : FuzzNetObject
	{
		public int ChallengeId;
		public BasicSocialUserInformation Challenger;
		public string LeaderboardType;
		public int Result;
		/// <summary>
		/// A ChallengeState name.
		/// </summary>
		public string State;

		public override void Deserialise(JSONObject json)
		{
			ChallengeId = SafeDeserialisation.GetValueOrDefault<int>(json, "ChallengeId");
			Challenger = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "Challenger")) as BasicSocialUserInformation;
			LeaderboardType = SafeDeserialisation.GetValueOrDefault<string>(json, "LeaderboardType");
			Result = SafeDeserialisation.GetValueOrDefault<int>(json, "Result");
			State = SafeDeserialisation.GetValueOrDefault<string>(json, "State");

			base.Deserialise(json);
		}
	}
}
