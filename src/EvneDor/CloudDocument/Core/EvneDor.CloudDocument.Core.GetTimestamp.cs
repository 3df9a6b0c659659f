using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// Asks when the document was last written; answered by a TimestampResponse, or a
	/// NoSuchDocumentError if it was never written.
	/// </summary>
	public class GetTimestamp : FuzzNetRequest
	{
		public string Name;
		public int DataStructureVersion;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Name"] = Name;
			json["DataStructureVersion"] = DataStructureVersion;
		}
	}
}
