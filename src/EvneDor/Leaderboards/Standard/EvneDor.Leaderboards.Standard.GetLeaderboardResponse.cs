/*
 * Holds the rows of a leaderboard answer, which friend leaderboards use as well. The JSON list
 * "Entries" becomes an array of LeaderboardEntry.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Standard
{
	public class GetLeaderboardResponse : FuzzNetResponse
	{
		public LeaderboardEntry[] Entries;

		public override void Deserialise(JSONObject json)
		{
			Entries = EvneDorTools.ConvertArray<LeaderboardEntry>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Entries")));

			base.Deserialise(json);
		}
	}
}
