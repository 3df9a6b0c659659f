/*
 * Holds the answer to GetFriendRaceCounts. The JSON list under "FriendCounters" becomes an array
 * of FriendRunCounter, each a friend with a run count, before the base class reads its members.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.LeaderboardOverride
{
	public class GetFriendRaceCountsResponse : FuzzNetResponse
	{
		public FriendRunCounter[] FriendCounters;

		public override void Deserialise(JSONObject json)
		{
			FriendCounters = EvneDorTools.ConvertArray<FriendRunCounter>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "FriendCounters")));

			base.Deserialise(json);
		}
	}
}
