using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.GameBulletins
{
	/// <summary>
	/// An outfit offer: RewardItem from StartTimestamp to EndTimestamp (epoch milliseconds), or for
	/// TimeWindow milliseconds from when the player first sees it; the lowest Priority is shown first.
	/// </summary>
	public class OutfitSaleBulletin : FuzzNetObject
	{
		public StoreItem RewardItem;
		public long StartTimestamp;
		public long EndTimestamp;
		public long TimeWindow;
		public int Priority;

		public override void Deserialise(JSONObject json)
		{
			RewardItem = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "RewardItem")) as StoreItem;
			StartTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "StartTimestamp");
			EndTimestamp = SafeDeserialisation.GetValueOrDefault<long>(json, "EndTimestamp");
			TimeWindow = SafeDeserialisation.GetValueOrDefault<long>(json, "TimeWindow");
			Priority = SafeDeserialisation.GetValueOrDefault<int>(json, "Priority");

			base.Deserialise(json);
		}
	}
}
