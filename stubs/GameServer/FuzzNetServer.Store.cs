// Stand-in for the game's server ("FuzzNet"), its store services: the store catalogue
// (GetStoreDataVersion, GetStoreFronts) and purchase receipt checks (VerifyGooglePlayReceipt,
// VerifyAmazonReceipt).
//
// The catalogue is the one the game ships (src/Resources/Cache/PreCached_StoreVersion.json and
// PreCached_StoreFronts.json), read by LoadStoreCatalogue; until then both requests get an error and
// the client keeps its own copy. There is no billing service to ask: a receipt is confirmed only when
// it is one the billing stand-in (stubs/Plugins/Unibill) writes for a paid purchase, the JSON
// {"orderId", "productId", ...} in Base64, for a product of the catalogue on that platform, and only
// the first time its order is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class FuzzNetServer
	{
		private JsonObject m_StoreVersion;
		private JsonObject m_StoreFronts;
		private readonly HashSet<string> m_VerifiedOrders = new HashSet<string>();

		/// <summary>
		/// Reads the catalogue from the folder of the shipped files (src/Resources/Cache).
		/// </summary>
		public void LoadStoreCatalogue(string cacheFolder)
		{
			lock (m_Lock)
			{
				m_StoreVersion = JsonNode.Parse(File.ReadAllText(Path.Combine(cacheFolder, "PreCached_StoreVersion.json"))) as JsonObject;
				m_StoreFronts = JsonNode.Parse(File.ReadAllText(Path.Combine(cacheFolder, "PreCached_StoreFronts.json"))) as JsonObject;
			}
		}

		private JsonObject GetStoreDataVersion(Call call)
		{
			if (m_StoreVersion == null)
			{
				return call.Error(ERROR_CLASS, "No store catalogue.");
			}
			return (JsonObject)m_StoreVersion.DeepClone();
		}

		private JsonObject GetStoreFronts(Call call)
		{
			if (m_StoreFronts == null)
			{
				return call.Error(ERROR_CLASS, "No store catalogue.");
			}
			return (JsonObject)m_StoreFronts.DeepClone();
		}

		private JsonObject VerifyGooglePlayReceipt(Call call)
		{
			return call.Respond("EvneDor.SimpleIAP.SimpleVerification.VerifyGooglePlayReceiptResponse", new JsonObject
			{
				["IsConfirmedAndProperlySigned"] = VerifyReceipt(call.GetString("Receipt"), "GooglePlay")
			});
		}

		private JsonObject VerifyAmazonReceipt(Call call)
		{
			return call.Respond("EvneDor.SimpleIAP.SimpleVerification.VerifyAmazonReceiptResponse", new JsonObject
			{
				["IsConfirmedAndProperlySigned"] = VerifyReceipt(call.GetString("Receipt"), "Amazon")
			});
		}

		private bool VerifyReceipt(string receipt, string platform)
		{
			JsonObject purchase;
			try
			{
				purchase = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(receipt ?? string.Empty))) as JsonObject;
			}
			catch (Exception)
			{
				return false;
			}
			string orderId = purchase == null ? null : (string)(purchase["orderId"] as JsonValue);
			string productId = purchase == null ? null : (string)(purchase["productId"] as JsonValue);
			if (string.IsNullOrEmpty(orderId) || !IsCatalogueProduct(productId, platform))
			{
				return false;
			}
			return m_VerifiedOrders.Add(orderId);
		}

		private bool IsCatalogueProduct(string productId, string platform)
		{
			if (m_StoreFronts == null || productId == null)
			{
				return false;
			}
			foreach (JsonNode front in m_StoreFronts["StoreFronts"] as JsonArray ?? new JsonArray())
			{
				foreach (JsonNode item in front["Items"] as JsonArray ?? new JsonArray())
				{
					foreach (JsonNode cost in item["Costs"] as JsonArray ?? new JsonArray())
					{
						if ((string)cost["$classname"] == "EvneDor.Store.Core.InAppPurchaseCost" && (string)cost[platform] == productId)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
