using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Session.Simple
{
	/// <summary>
	/// Signs the device in under its anonymous identifier; the answer is the session.
	/// </summary>
	public class SimpleSignIn : FuzzNetRequest
	{
		public string Identifier;
		public bool IsFirstUseOfIdentifier;

		public SimpleSignIn(string lIdentifier)
		{
			Identifier = lIdentifier;
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Identifier"] = Identifier;
			json["IsFirstUseOfIdentifier"] = IsFirstUseOfIdentifier;
		}
	}
}
