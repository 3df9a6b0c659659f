using EvneDor.UserAccount.Common;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.Gifting
{
	/// <summary>
	/// A gift a friend has sent the player, delivered with the game bulletins.
	/// </summary>
	public class GiftBulletin : FuzzNetObject
	{
		public BasicSocialUserInformation Sender;

		public override void Deserialise(JSONObject json)
		{
			Sender = EvneDorTools.ConvertObject(SafeDeserialisation.GetValueOrDefault<JSONObject>(json, "Sender")) as BasicSocialUserInformation;

			base.Deserialise(json);
		}
	}
}
