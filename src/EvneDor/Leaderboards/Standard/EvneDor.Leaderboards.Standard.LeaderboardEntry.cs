using UnityEngine;
using EvneDor.UserAccount.Common;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Leaderboards.Standard
{
	/// <summary>
	/// One row of a leaderboard: who, their score, and whether it is the player's own.
	/// </summary>
	public class LeaderboardEntry : FuzzNetObject
	{
		public BasicSocialUserInformation User = new BasicSocialUserInformation();
		public int Score;
		public bool IsMe;
		public Texture2D Image;

		public override void Deserialise(JSONObject json)
		{
			User = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "User")) as BasicSocialUserInformation;
			Score = SafeDeserialisation.GetValueOrDefault<int>(json, "Score");
			IsMe = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsMe");

			base.Deserialise(json);
		}
	}
}
