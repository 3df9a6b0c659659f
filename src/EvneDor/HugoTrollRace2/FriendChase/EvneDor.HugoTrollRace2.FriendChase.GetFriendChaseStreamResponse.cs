/*
 * Holds the answer to GetFriendChaseStream. Each item of the JSON list under "FriendChaseScores"
 * becomes a FriendChaseScore before the base class reads its own members.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendChase
{
	public class GetFriendChaseStreamResponse : FuzzNetResponse
	{
		public FriendChaseScore[] FriendChaseScores;

		public override void Deserialise(JSONObject json)
		{
			FriendChaseScores = EvneDorTools.ConvertArray<FriendChaseScore>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendChaseScores")));

			base.Deserialise(json);
		}
	}
}
