using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	/// <summary>
	/// The challenges on offer; the client also keeps its own copy of the list in this form.
	/// </summary>
	public class ChallengeResponse : FuzzNetResponse
	{
		public FuzznetChallengeBasic[] m_Challenges;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.Challenge.ChallengeResponse";
			json["m_Challenges"] = m_Challenges;
		}

		public override void Deserialise(JSONObject json)
		{
			m_Challenges = EvneDorTools.ConvertArray<FuzznetChallengeBasic>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "m_Challenges")));

			base.Deserialise(json);
		}
	}
}
