using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.StaticDataAPI.Core
{
	/// <summary>
	/// A static data document. The same JSON is kept in PlayerPrefs and shipped under
	/// Resources/PreCache (see FuzzNetStaticDataCache).
	/// </summary>
	public class GetStaticDataResponse : FuzzNetResponse
	{
		public long TimeStamp;
		public string VariationName;
		public JSONObject Data;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.StaticDataAPI.Core.GetStaticDataResponse";
			json["TimeStamp"] = TimeStamp;
			json["VariationName"] = VariationName;
			json["Data"] = Data;
		}

		public override void Deserialise(JSONObject json)
		{
			TimeStamp = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeStamp");
			VariationName = SafeDeserialisation.GetValueOrDefault<string>(json, "VariationName");
			Data = SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "Data");

			base.Deserialise(json);
		}
	}
}
