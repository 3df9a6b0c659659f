/*
 * A skateboard store reward with a Count. Its JSON carries Count and this type's full name.
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class SkateboardRewardPackage : StoreRewardPackage
	{
		public int Count;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// Written after the base members, so this tag is the one that remains.
			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.SkateboardRewardPackage";
			json["Count"] = Count;
		}

		public override void Deserialise(JSONObject json)
		{
			Count = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Count");

			base.Deserialise(json);
		}
	}
}
