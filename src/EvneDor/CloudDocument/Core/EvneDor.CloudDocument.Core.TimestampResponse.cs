/*
 * Answer to GetTimestamp or SetDocument: reads the server's write time from "Timestamp", then lets
 * the base class read the rest.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	public class TimestampResponse : FuzzNetResponse
	{
		public long Timestamp;

		public override void Deserialise(JSONObject json)
		{
			Timestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "Timestamp");

			base.Deserialise(json);
		}
	}
}
