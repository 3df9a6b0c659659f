using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.StaticDataAPI.Core
{
	/// <summary>
	/// Asks when a static data document was last published; answered by a
	/// GetStaticDataTimeStampResponse.
	/// </summary>
	public class GetStaticDataTimeStampRequest : FuzzNetRequest
	{
		public string DocumentName;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["DocumentName"] = DocumentName;
		}
	}
}
