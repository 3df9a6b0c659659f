using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Standard
{
	/// <summary>
	/// Asks for the entries of one leaderboard around the player's own: UserBuffer entries on each
	/// side of it, best first unless Ascending.
	/// </summary>
	public class GetLeaderboard : FuzzNetRequest
	{
		public string LeaderboardKey;
		public int UserBuffer;
		public bool Ascending;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["LeaderboardKey"] = LeaderboardKey;
			json["UserBuffer"] = UserBuffer;
			json["Ascending"] = Ascending;
		}
	}
}
