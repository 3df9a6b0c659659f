/*
 * A friend's score entry read from JSON. It has no SerialiseMembers override, so writing it sends
 * only the base members.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendChase
{
	/// <summary>
	/// A friend's best score to chase during a run.
	/// </summary>
	public class FriendChaseScore : FuzzNetObject
	{
		public string DisplayName;
		public string ImageUrl;
		public int Score;

		public override void Deserialise(JSONObject json)
		{
			DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
			ImageUrl = SafeDeserialisation.GetValueOrDefault<string>(json, "ImageUrl");
			Score = SafeDeserialisation.GetValueOrDefault<int>(json, "Score");

			// As in the other response types, the base call comes after this class's own fields.
			base.Deserialise(json);
		}
	}
}
