/*
 * A store reward that points at another item through two strings, StoreRef and ItemRef. Both are
 * written and read under keys of the same names.
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class ItemReferenceReward : StoreRewardPackage
	{
		public string StoreRef;
		public string ItemRef;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// Set after the base call, so this type's name replaces any "$classname" already
			// written.
			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.ItemReferenceReward";
			json["StoreRef"] = StoreRef;
			json["ItemRef"] = ItemRef;
		}

		public override void Deserialise(JSONObject json)
		{
			StoreRef = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "StoreRef");
			ItemRef = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "ItemRef");

			base.Deserialise(json);
		}
	}
}
