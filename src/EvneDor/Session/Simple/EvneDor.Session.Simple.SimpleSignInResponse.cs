using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Session.Simple
{
	public class SimpleSignInResponse : FuzzNetSession
	{
		/// <summary>
		/// Set when the server gave the device another identifier than the one it signed in with.
		/// </summary>
		public string NewIdentifier;

		public override void Deserialise(JSONObject json)
		{
			NewIdentifier = SafeDeserialisation.GetValueOrDefault<string>(json, "NewIdentifier");

			base.Deserialise(json);
		}
	}
}
