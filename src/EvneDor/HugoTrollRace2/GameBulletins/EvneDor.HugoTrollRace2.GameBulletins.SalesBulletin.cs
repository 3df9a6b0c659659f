using System.Collections.Generic;
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.GameBulletins
{
	/// <summary>
	/// A flash sale: RewardItem at its sale costs, OldCosts being its usual ones, from
	/// StartTimestamp to EndTimestamp (epoch milliseconds).
	/// </summary>
	public class SalesBulletin : FuzzNetObject
	{
		public StoreItem RewardItem;
		public StoreCostPackage[] OldCosts;
		public long StartTimestamp;
		public long EndTimestamp;

		public override void Deserialise(JSONObject json)
		{
			RewardItem = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "RewardItem")) as StoreItem;
			OldCosts = EvneDorTools.ConvertArray<StoreCostPackage>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "OldCosts")));
			StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTimestamp");
			EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTimestamp");

			base.Deserialise(json);
		}
	}
}
