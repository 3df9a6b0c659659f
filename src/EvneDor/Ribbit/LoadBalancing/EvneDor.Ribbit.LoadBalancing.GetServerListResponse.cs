/*
 * Holds the answer to GetServerList. The entries of the JSON list "serverList" become strings, and
 * the server clock comes from "dateTime"; the lowercase field names match those JSON keys.
 */
using System.Collections.Generic;

using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.Ribbit.LoadBalancing
{
	public class GetServerListResponse : FuzzNetResponse
	{
		public string[] serverList;

		/// <summary>
		/// The server's time, in epoch milliseconds.
		/// </summary>
		public long dateTime;

		public override void Deserialise(JSONObject json)
		{
			serverList = EvneDorTools.ConvertArray<string>(SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(json, "serverList")));
			dateTime = SafeDeserialisation.GetValueOrDefault<long>(json, "dateTime");

			base.Deserialise(json);
		}
	}
}
