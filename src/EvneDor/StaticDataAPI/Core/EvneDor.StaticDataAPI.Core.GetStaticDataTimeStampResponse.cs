using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.StaticDataAPI.Core
{
	public class GetStaticDataTimeStampResponse : FuzzNetResponse
	{
		/// <summary>
		/// Publication time in epoch milliseconds; 0 if the server has no such document.
		/// </summary>
		public long TimeStamp;
		public string VariationName;

		public override void Deserialise(JSONObject json)
		{
			TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
			VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");

			base.Deserialise(json);
		}
	}
}
