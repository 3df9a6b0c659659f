using EvneDor.Store.Core;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.StoreItems
{
	/// <summary>
	/// A cost paid by logging in to Facebook.
	/// </summary>
	public class FacebookPackage : StoreCostPackage
	{
		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = "EvneDor.HugoTrollRace2.StoreItems.FacebookPackage";
		}
	}
}
