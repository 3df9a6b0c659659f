using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Facebook.SignIn
{
	/// <summary>
	/// Links the signed-in Facebook account to the player's account on the server.
	/// </summary>
	public class ConnectFacebook : FuzzNetRequest
	{
		public string UserId;
		public string AccessToken;

		public ConnectFacebook(string lUserId)
		{
			UserId = lUserId;
		}

		public ConnectFacebook(string lUserId, string lAccessToken)
		{
			UserId = lUserId;
			AccessToken = lAccessToken;
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["UserId"] = UserId;
			json["AccessToken"] = AccessToken;
		}
	}
}
