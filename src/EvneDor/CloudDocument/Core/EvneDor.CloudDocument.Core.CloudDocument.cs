using System.Collections.Generic;

namespace EvneDor.CloudDocument.Core
{
	/// <summary>
	/// A named save document as the server keeps it. It travels through FuzzNetFullSerialiserBridge
	/// (FullSerializer), as an EvneDorSerialisable.
	/// </summary>
	public class CloudDocument : EvneDorSerialisable
	{
		public string Name;

		/// <summary>
		/// The server's time of the last write, in epoch milliseconds.
		/// </summary>
		public long Timestamp;
		public Dictionary<string, object> Content;
	}
}
