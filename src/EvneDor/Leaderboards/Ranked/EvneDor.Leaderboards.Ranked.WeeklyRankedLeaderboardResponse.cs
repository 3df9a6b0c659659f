/*
 * Holds this week's ranked leaderboard. Each item of the JSON list "Ranks" becomes a
 * LeaderboardRank bracket with its entries, before the base members are read.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Ranked
{
	public class WeeklyRankedLeaderboardResponse : FuzzNetResponse
	{
		public LeaderboardRank[] Ranks;

		public override void Deserialise(JSONObject json)
		{
			Ranks = EvneDorTools.ConvertArray<LeaderboardRank>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Ranks")));

			base.Deserialise(json);
		}
	}
}
