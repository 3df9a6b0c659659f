/*
 * A store reward that carries a single string Tag. The Tag is stored under "Tag" beside the base
 * members and this type's "$classname".
 */
using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	public class ObjectTagRewardPackage : StoreRewardPackage
	{
		public string Tag;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage";
			json["Tag"] = Tag;
		}

		public override void Deserialise(JSONObject json)
		{
			// The own field is read first, and base.Deserialise then fills the inherited members.
			Tag = (string)SafeDeserialisation.GetValueOrDefault<string>(json, "Tag");

			base.Deserialise(json);
		}
	}
}
