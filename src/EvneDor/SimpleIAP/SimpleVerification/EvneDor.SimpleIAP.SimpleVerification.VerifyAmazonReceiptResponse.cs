/*
 * Holds the server's verdict on an Amazon receipt. VerifyAmazonReceipt casts its response to this
 * type to expose IsConfirmedAndProperlySigned.
 */
using JSONObject = System.Collections.Generic.Dictionary<string, object>;

namespace EvneDor.SimpleIAP.SimpleVerification
{
	public class VerifyAmazonReceiptResponse : FuzzNetResponse
	{
		public bool IsConfirmedAndProperlySigned;

		public override void Deserialise(JSONObject json)
		{
			IsConfirmedAndProperlySigned = SafeDeserialisation.GetValueOrDefault<bool>(json, "IsConfirmedAndProperlySigned");

			base.Deserialise(json);
		}
	}
}
