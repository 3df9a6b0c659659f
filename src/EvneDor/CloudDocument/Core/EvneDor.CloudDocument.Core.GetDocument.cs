using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// Fetches the document; answered by a GetDocumentResponse.
	/// </summary>
	public class GetDocument : FuzzNetRequest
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
