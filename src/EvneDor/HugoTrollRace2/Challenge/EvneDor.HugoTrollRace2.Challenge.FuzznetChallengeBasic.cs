using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// A challenge's goal: reach m_TargetValue of the m_GoalType stat (a ChallengeGoalType name),
	/// with one character (an eAvatar name, empty for any) and in one run or over many.
	/// </summary>
	public class FuzznetChallengeBasic : FuzzNetObject
	{
		public int m_ChallengeID;
		public string m_GoalType;
		public string m_Character;
		public bool m_InSingleRun;
		public int m_TargetValue;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeBasic";
			json["m_ChallengeID"] = m_ChallengeID;
			json["m_GoalType"] = m_GoalType;
			json["m_Character"] = m_Character;
			json["m_InSingleRun"] = m_InSingleRun;
			json["m_TargetValue"] = m_TargetValue;
		}

		public override void Deserialise(JSONObject json)
		{
			m_ChallengeID = SafeDeserialisation.GetValueOrDefault<int>(json, "m_ChallengeID");
			m_GoalType = SafeDeserialisation.GetValueOrDefault<string>(json, "m_GoalType");
			m_Character = SafeDeserialisation.GetValueOrDefault<string>(json, "m_Character");
			m_InSingleRun = SafeDeserialisation.GetValueOrDefault<bool>(json, "m_InSingleRun");
			m_TargetValue = SafeDeserialisation.GetValueOrDefault<int>(json, "m_TargetValue");

			base.Deserialise(json);
		}
	}
}
