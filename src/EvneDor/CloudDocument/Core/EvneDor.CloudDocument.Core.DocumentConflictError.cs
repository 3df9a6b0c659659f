using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// A SetDocument based on an older copy than the server's; Document is the server's copy.
	/// </summary>
	public class DocumentConflictError : FuzzNetError
	{
		public CloudDocument Document;

		public override void Deserialise(JSONObject json)
		{
			Document = FuzzNetFullSerialiserBridge.Deserialise(typeof(CloudDocument), SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "Document")) as CloudDocument;

			base.Deserialise(json);
		}
	}
}
