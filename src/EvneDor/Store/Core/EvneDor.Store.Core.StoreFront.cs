/*
 * Holds a store front's id, name and item array and moves them to and from a JSON dictionary. The
 * base class's members are handled by the base calls in both directions.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Store.Core
{
	public class StoreFront : FuzzNetObject
	{
		public int StoreFrontId;
		public string Name;
		public StoreItem[] Items;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// The full type name is written alongside the members under "$classname".
			json["$classname"] = "EvneDor.Store.Core.StoreFront";
			json["StoreFrontId"] = StoreFrontId;
			json["Name"] = Name;
			json["Items"] = Items;
		}

		public override void Deserialise(JSONObject json)
		{
			// The id is read as a long and narrowed to int.
			StoreFrontId = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "StoreFrontId");
			Name = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "Name");
			// The Items list is read as a list of objects and made into an array, which
			// EvneDorTools converts to StoreItem elements.
			Items = EvneDorTools.ConvertArray<StoreItem>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Items")));

			base.Deserialise(json);
		}
	}
}
