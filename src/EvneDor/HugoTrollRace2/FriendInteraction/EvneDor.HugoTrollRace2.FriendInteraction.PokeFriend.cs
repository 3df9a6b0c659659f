/*
 * Builds the request that pokes one friend. The constructor stores the identifier, and
 * SerialiseMembers writes it under "Identifier" after the base class has written its members.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.HugoTrollRace2.FriendInteraction
{
	/// <summary>
	/// Pokes a friend, named by their identifier.
	/// </summary>
	public class PokeFriend : FuzzNetRequest
	{
		public string Identifier;

		public PokeFriend(string lIdentifier)
		{
			Identifier = lIdentifier;
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Identifier"] = Identifier;
		}
	}
}
