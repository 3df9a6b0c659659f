using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.DailyChallenge
{
	/// <summary>
	/// Asks for today's daily word; TimeZoneOffset is local time minus UTC in milliseconds, which
	/// sets where the player's day ends.
	/// </summary>
	public class DailyChallengeRequest : FuzzNetRequest
	{
		public long TimeZoneOffset;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["TimeZoneOffset"] = TimeZoneOffset;
		}
	}
}
