using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.StaticDataAPI.Core
{
	/// <summary>
	/// Downloads a static data document; answered by a GetStaticDataResponse.
	/// </summary>
	public class GetStaticDataRequest : FuzzNetRequest
	{
		public string DocumentName;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["DocumentName"] = DocumentName;
		}
	}
}
