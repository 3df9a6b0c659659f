/*
 * A store reward carrying a Level. The Level is written under "Level", with this type's name as
 * "$classname".
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class GenericUpgrade : StoreRewardPackage
	{
		public int Level;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.GenericUpgrade";
			json["Level"] = Level;
		}

		public override void Deserialise(JSONObject json)
		{
			// Read as long because that is how MiniJSON hands over integers, then cast.
			Level = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "Level");

			base.Deserialise(json);
		}
	}
}
