using EvneDor.UserAccount.Common;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.LeaderboardOverride
{
	/// <summary>
	/// A friend and the number of runs they have made since the player last collected from them.
	/// </summary>
	public class FriendRunCounter : FuzzNetObject
	{
		public BasicSocialUserInformation User;
		public int Count;

		public override void Deserialise(JSONObject json)
		{
			User = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "User")) as BasicSocialUserInformation;
			Count = SafeDeserialisation.GetValueOrDefault<int>(json, "Count");

			base.Deserialise(json);
		}
	}
}
