using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendChase
{
	/// <summary>
	/// Asks for the next Count friend scores above Score, the farthest first and the nearest last.
	/// </summary>
	public class GetFriendChaseStream : FuzzNetRequest
	{
		public int Score;
		public int Count;

		public GetFriendChaseStream(int lScore, int lCount)
		{
			Score = lScore;
			Count = lCount;
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Score"] = Score;
			json["Count"] = Count;
		}
	}
}
