/*
 * Holds the store catalogue as StoreFront objects and can turn it back into JSON. Serialising
 * writes the array under "StoreFronts" with this type's "$classname", and deserialising rebuilds
 * it from the JSON list.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Store.Core
{
	public class GetStoreFrontsResponse : FuzzNetResponse
	{
		public StoreFront[] StoreFronts;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.Store.Core.GetStoreFrontsResponse";
			json["StoreFronts"] = StoreFronts;
		}

		public override void Deserialise(JSONObject json)
		{
			StoreFronts = EvneDorTools.ConvertArray<StoreFront>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "StoreFronts")));

			base.Deserialise(json);
		}
	}
}
