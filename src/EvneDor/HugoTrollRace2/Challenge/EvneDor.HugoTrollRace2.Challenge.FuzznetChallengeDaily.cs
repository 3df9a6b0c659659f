/*
 * The daily challenge goal: FuzznetChallengeBasic's fields, written under its own "$classname".
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	public class FuzznetChallengeDaily : FuzznetChallengeBasic
	{
		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// This must follow the base call, which has already written the basic class name.
			json["$classname"] = "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeDaily";
		}
	}
}
