/*
 * Writes and reads a challenge reward as three JSON members and a fixed "$classname". Deserialise
 * reads the same keys that SerialiseMembers writes, so a reward kept in an event challenge's
 * cached copy rebuilds intact.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// m_RewardValue of m_RewardType (a ChallengeRewardType name); m_IsCollected once paid out.
	/// </summary>
	public class FuzznetChallengeReward : FuzzNetObject
	{
		public string m_RewardType;
		public int m_RewardValue;
		public bool m_IsCollected;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// This comes after the base call so this literal name wins.
			json["$classname"] = "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeReward";
			json["m_RewardType"] = m_RewardType;
			json["m_RewardValue"] = m_RewardValue;
			json["m_IsCollected"] = m_IsCollected;
		}

		public override void Deserialise(JSONObject json)
		{
			// These keys must match the ones in SerialiseMembers exactly, or a cached reward reads
			// back empty.
			m_RewardType = SafeDeserialisation.GetValueOrDefault<string>(json, "m_RewardType");
			m_RewardValue = SafeDeserialisation.GetValueOrDefault<int>(json, "m_RewardValue");
			m_IsCollected = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_IsCollected");

			base.Deserialise(json);
		}
	}
}
