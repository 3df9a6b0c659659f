/*
 * A request whose JSON holds only its "$classname" and UserId; it has no constructor, so set
 * UserId before sending.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Facebook.SignIn
{
	public class DisconnectFacebook : FuzzNetRequest
	{
		public string UserId;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["UserId"] = UserId;
		}
	}
}
