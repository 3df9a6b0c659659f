/*
 * A store cost of Tokens tokens, carried in JSON under "Tokens".
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class TokenPackage : StoreCostPackage
	{
		public int Tokens;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			// Assigned after the base call, so this type's name overrides any "$classname" the
			// base wrote.
			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.TokenPackage";
			json["Tokens"] = Tokens;
		}

		public override void Deserialise(JSONObject json)
		{
			Tokens = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Tokens");

			base.Deserialise(json);
		}
	}
}
