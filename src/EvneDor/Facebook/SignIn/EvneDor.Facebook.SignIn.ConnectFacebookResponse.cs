using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Facebook.SignIn
{
	public class ConnectFacebookResponse : FuzzNetResponse
	{
		public string DisplayName;
		/// <summary>
		/// The player identifier the Facebook account is linked to, which the client adopts.
		/// </summary>
		public string ExistingIdentifier;
		public string NewAccessToken;

		public override void Deserialise(JSONObject json)
		{
			DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
			ExistingIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "ExistingIdentifier");
			NewAccessToken = SafeDeserialisation.GetValueOrDefault<string>(json, "NewAccessToken");

			base.Deserialise(json);
		}
	}
}
