using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor
{
	/// <summary>
	/// Base of every request sent to FuzzNet. On the wire a request is a JSON object that names
	/// itself by its full class name in "$classname", followed by the members its SerialiseMembers
	/// adds. The answer is an object whose "$classname" names the response (or FuzzNetError) class
	/// that FuzzNetObjectCreator builds; it lands in fuzznetResponse or fuzznetError before
	/// fuzznetRequestCompleteCallback runs.
	/// </summary>
	public class FuzzNetRequest : FuzzNetObject
	{
		public delegate void RequestCompleteDelegate(FuzzNetRequest request);

		public RequestCompleteDelegate fuzznetRequestCompleteCallback;

		/// <summary>
		/// Null when the request failed; cast it to the request's response class.
		/// </summary>
		public FuzzNetResponse fuzznetResponse;

		/// <summary>
		/// Set when the server answered with an error, or on a network failure when the request was
		/// sent with Options.networkErrorAsFuzzNetError. Both this and fuzznetResponse stay null on
		/// a network failure otherwise.
		/// </summary>
		public FuzzNetError fuzznetError;

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["$classname"] = GetType().FullName;
		}
	}
}
