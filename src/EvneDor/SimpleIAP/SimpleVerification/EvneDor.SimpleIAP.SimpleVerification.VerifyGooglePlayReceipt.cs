using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.SimpleIAP.SimpleVerification
{
	/// <summary>
	/// Has the server check a GooglePlay purchase receipt (Base64); answered by a
	/// VerifyGooglePlayReceiptResponse.
	/// </summary>
	public class VerifyGooglePlayReceipt : FuzzNetRequest
	{
		public string Receipt;

		public VerifyGooglePlayReceipt(string lReceipt)
		{
			Receipt = lReceipt;
		}

		/// <summary>
		/// Read once the request has completed without error.
		/// </summary>
		public bool IsConfirmedAndProperlySigned
		{
			get { return ((VerifyGooglePlayReceiptResponse)fuzznetResponse).IsConfirmedAndProperlySigned; }
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Receipt"] = Receipt;
		}
	}
}
