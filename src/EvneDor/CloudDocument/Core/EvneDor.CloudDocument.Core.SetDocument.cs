using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// Writes the document. Timestamp is the server time the content is based on; if the server's
	/// copy is newer the answer is a DocumentConflictError holding it, otherwise a TimestampResponse
	/// with the time of this write.
	/// </summary>
	public class SetDocument : FuzzNetRequest
	{
		public string Name;
		public long Timestamp;
		public int DataStructureVersion;
		public CloudDocument Content;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Name"] = Name;
			json["Timestamp"] = Timestamp;
			json["DataStructureVersion"] = DataStructureVersion;
			json["Content"] = Content;
		}
	}
}
