using UnityEngine;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.UserAccount.Common
{
	/// <summary>
	/// A player as the social features show them: identifier, name and picture address. Image holds
	/// the picture once it has been loaded on the client.
	/// </summary>
	public class BasicSocialUserInformation : FuzzNetObject
	{
		public string Identifier;
		public string DisplayName;
		public string ImageUrl;
		public Texture2D Image;

		public override void Deserialise(JSONObject json)
		{
			Identifier = SafeDeserialisation.GetValueOrDefault<string>(json, "Identifier");
			DisplayName = SafeDeserialisation.GetValueOrDefault<string>(json, "DisplayName");
			ImageUrl = SafeDeserialisation.GetValueOrDefault<string>(json, "ImageUrl");

			base.Deserialise(json);
		}
	}
}
