/*
 * A store reward granting Gems gems. It is carried in JSON under "Gems", with the type name as
 * "$classname".
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class GemRewardPackage : StoreRewardPackage
	{
		public int Gems;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// Comes after the base members, so this tag overrides any tag the base set.
			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage";
			json["Gems"] = Gems;
		}

		public override void Deserialise(JSONObject json)
		{
			Gems = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Gems");

			base.Deserialise(json);
		}
	}
}
