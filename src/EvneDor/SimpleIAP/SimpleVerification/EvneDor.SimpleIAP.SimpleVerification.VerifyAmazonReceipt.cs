using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.SimpleIAP.SimpleVerification
{
	/// <summary>
	/// Has the server check a Amazon purchase receipt (Base64); answered by a
	/// VerifyAmazonReceiptResponse.
	/// </summary>
	public class VerifyAmazonReceipt : FuzzNetRequest
	{
		public string Receipt;

		public VerifyAmazonReceipt(string lReceipt)
		{
			Receipt = lReceipt;
		}

		/// <summary>
		/// Read once the request has completed without error.
		/// </summary>
		public bool IsConfirmedAndProperlySigned
		{
			get { return ((VerifyAmazonReceiptResponse)fuzznetResponse).IsConfirmedAndProperlySigned; }
		}

		protected override void SerialiseMembers(JSONObject json)
		{
			base.SerialiseMembers(json);

			json["Receipt"] = Receipt;
		}
	}
}
