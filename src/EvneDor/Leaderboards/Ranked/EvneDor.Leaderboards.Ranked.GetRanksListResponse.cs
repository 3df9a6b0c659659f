/*
 * Holds the answer to GetRanksList. The JSON list "Ranks" is converted to ints, and the player's
 * own score comes from "OwnScore"; both are read before the base class's members.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Ranked
{
	public class GetRanksListResponse : FuzzNetResponse
	{
		/// <summary>
		/// Rank thresholds, lowest first.
		/// </summary>
		public int[] Ranks;
		public int OwnScore;

		public override void Deserialise(JSONObject json)
		{
			Ranks = EvneDorTools.ConvertArray<int>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Ranks")));
			OwnScore = SafeDeserialisation.GetValueOrDefault<int>(json, "OwnScore");

			base.Deserialise(json);
		}
	}
}
