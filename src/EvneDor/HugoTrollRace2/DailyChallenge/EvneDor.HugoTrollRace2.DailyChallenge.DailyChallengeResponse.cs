using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.DailyChallenge
{
	/// <summary>
	/// Today's daily word, the player's day of the year and the seconds left until their day ends.
	/// </summary>
	public class DailyChallengeResponse : FuzzNetResponse
	{
		public string DailyWord;
		public int DayOfYear;
		public long SecondsRemaining;

		public override void Deserialise(JSONObject json)
		{
			DailyWord = SafeDeserialisation.GetValueOrDefault<string>(json, "DailyWord");
			DayOfYear = SafeDeserialisation.GetValueOrDefault<int>(json, "DayOfYear");
			SecondsRemaining = SafeDeserialisation.GetValueOrDefault<long>(json, "SecondsRemaining");

			base.Deserialise(json);
		}
	}
}
