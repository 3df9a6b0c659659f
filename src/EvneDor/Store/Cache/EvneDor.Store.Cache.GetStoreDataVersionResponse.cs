using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Store.Cache
{
	/// <summary>
	/// RevisionNumber grows with each catalogue change; a catalogue needs a client whose bundled
	/// catalogue is at least its CriticalVersion.
	/// </summary>
	public class GetStoreDataVersionResponse : FuzzNetResponse
	{
		public int RevisionNumber;
		public int CriticalVersion;

		public override void Deserialise(JSONObject json)
		{
			RevisionNumber = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "RevisionNumber");
			CriticalVersion = (int)SafeDeserialisation.GetValueOrDefault<long>(json, "CriticalVersion");

			base.Deserialise(json);
		}
	}
}
