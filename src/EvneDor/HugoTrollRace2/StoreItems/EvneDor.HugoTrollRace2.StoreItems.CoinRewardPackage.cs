/*
 * A store reward granting Coins coins. It writes and reads Coins alongside the base members.
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class CoinRewardPackage : StoreRewardPackage
	{
		public int Coins;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.CoinRewardPackage";
			json["Coins"] = Coins;
		}

		public override void Deserialise(JSONObject json)
		{
			// Integers arrive from MiniJSON as long, so the value is read as long and narrowed to
			// int.
			Coins = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Coins");

			base.Deserialise(json);
		}
	}
}
