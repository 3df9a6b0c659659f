using System.Collections.Generic;
using EvneDor.Leaderboards.Standard;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Ranked
{
	/// <summary>
	/// The entries whose score falls in one rank bracket; RankIndex 0 is the lowest bracket.
	/// </summary>
	public class LeaderboardRank : FuzzNetObject
	{
		public int RankIndex;
		public LeaderboardEntry[] Entries;

		public override void Deserialise(JSONObject json)
		{
			RankIndex = SafeDeserialisation.GetValueOrDefault<int>(json, "RankIndex");
			Entries = EvneDorTools.ConvertArray<LeaderboardEntry>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Entries")));

			base.Deserialise(json);
		}
	}
}
