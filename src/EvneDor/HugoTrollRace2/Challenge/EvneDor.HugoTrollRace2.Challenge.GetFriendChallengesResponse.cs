/*
 * Holds the friend challenges: Deserialise takes the "FriendChallenges" list, makes it an array
 * and has EvneDorTools.ConvertArray turn it into FriendChallenge objects.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Challenge
{
	public class GetFriendChallengesResponse : FuzzNetResponse
	{
		public FriendChallenge.FriendChallenge[] FriendChallenges;

		public override void Deserialise(JSONObject json)
		{
			FriendChallenges = EvneDorTools.ConvertArray<FriendChallenge.FriendChallenge>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendChallenges")));

			base.Deserialise(json);
		}
	}
}
