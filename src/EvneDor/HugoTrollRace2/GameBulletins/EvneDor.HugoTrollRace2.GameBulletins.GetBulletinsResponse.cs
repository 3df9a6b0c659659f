using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.GameBulletins
{
	/// <summary>
	/// The bulletins, each of its own class (SalesBulletin, OutfitSaleBulletin, GiftBulletin).
	/// </summary>
	public class GetBulletinsResponse : FuzzNetResponse
	{
		public FuzzNetObject[] Bulletins;

		public override void Deserialise(JSONObject json)
		{
			Bulletins = EvneDorTools.ConvertArray<FuzzNetObject>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "Bulletins")));

			base.Deserialise(json);
		}
	}
}
