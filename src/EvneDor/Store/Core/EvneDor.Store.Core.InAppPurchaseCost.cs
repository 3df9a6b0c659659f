/*
 * Writes and reads the three platform product ids and the non-consumable flag under keys named
 * like the fields. When serialising, the base members go first; when deserialising, these fields
 * are read before the base's.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Store.Core
{
	/// <summary>
	/// A real-money cost: the product id of each billing platform.
	/// </summary>
	public class InAppPurchaseCost : StoreCostPackage
	{
		public string GooglePlay;
		public string Amazon;
		public string iOS;
		public bool IsNonConsumable;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// Written after the base members, so this type's name overrides any "$classname" the
			// base put in.
			json["$classname"] = "EvneDor.Store.Core.InAppPurchaseCost";
			json["GooglePlay"] = GooglePlay;
			json["Amazon"] = Amazon;
			json["iOS"] = iOS;
			json["IsNonConsumable"] = IsNonConsumable;
		}

		public override void Deserialise(JSONObject json)
		{
			GooglePlay = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "GooglePlay");
			Amazon = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "Amazon");
			iOS = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "iOS");
			IsNonConsumable = (bool)SafeDeserialisation.GetValueOrDefault<bool>(json, "IsNonConsumable");

			base.Deserialise(json);
		}
	}
}
