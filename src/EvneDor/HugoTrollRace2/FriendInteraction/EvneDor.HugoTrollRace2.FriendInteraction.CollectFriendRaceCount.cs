using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendInteraction
{
	/// <summary>
	/// Collects the runs counted for the given friends, setting their counts back to zero.
	/// </summary>
	public class CollectFriendRaceCount : FuzzNetRequest
	{
		public string[] Identifiers;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Identifiers"] = Identifiers;
		}
	}
}
