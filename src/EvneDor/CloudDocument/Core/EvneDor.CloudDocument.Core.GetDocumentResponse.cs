/*
 * Answer to GetDocument: turns the "Document" entry into a CloudDocument through
 * FuzzNetFullSerialiserBridge, then lets the base class read the rest.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	public class GetDocumentResponse : FuzzNetResponse
	{
		public CloudDocument Document;

		public override void Deserialise(JSONObject json)
		{
			Document = FuzzNetFullSerialiserBridge.Deserialise(typeof(CloudDocument), SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "Document")) as CloudDocument;

			base.Deserialise(json);
		}
	}
}
