// Stand-in for Unibill's Unibiller: the billing front. There is no store here: Initialise makes the
// products known and reports SUCCESS, a purchase is not paid (onPurchaseFailed) and restoring finds nothing.
// Only a test may turn paid purchases on (SetPaidForTests); then a purchase completes with a receipt,
// the JSON {"orderId":..., "productId":..., "developerPayload":...}.
using System;
using System.Collections.Generic;
using Unibill;
using UnityEngine;

public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<bool> onTransactionsRestored;

	static PurchasableItem[] s_Items = new PurchasableItem[0];
	static bool s_Initialised;
	static bool s_PaidForTests;
	static int s_OrderCount;

	public static bool Initialised
	{
		get { return s_Initialised; }
	}

	public static PurchasableItem[] AllPurchasableItems
	{
		get { return s_Items; }
	}

	/// <summary>
	/// For tests only: makes the following purchases paid (true) or unpaid (false, the default).
	/// </summary>
	public static void SetPaidForTests(bool paid)
	{
		s_PaidForTests = paid;
	}

	public static void Initialise(List<ProductDefinition> products)
	{
		List<PurchasableItem> lItems = new List<PurchasableItem>();
		HashSet<string> lIds = new HashSet<string>();
		for (int i = 0; i < products.Count; ++i)
		{
			if (lIds.Add(products[i].PlatformSpecificId))
			{
				lItems.Add(new PurchasableItem(products[i]));
			}
		}
		s_Items = lItems.ToArray();
		s_Initialised = true;
		if (onBillerReady != null)
		{
			onBillerReady(UnibillState.SUCCESS);
		}
	}

	static PurchasableItem FindItem(string id)
	{
		for (int i = 0; i < s_Items.Length; ++i)
		{
			if (s_Items[i].Id == id)
			{
				return s_Items[i];
			}
		}
		return null;
	}

	public static void initiatePurchase(string purchasableId, string developerPayload = "")
	{
		PurchasableItem lItem = FindItem(purchasableId);
		if (lItem == null)
		{
			Debug.LogError("Unibill: unknown product '" + purchasableId + "'");
			return;
		}
		if (!s_PaidForTests)
		{
			Debug.Log("Unibill: purchase of " + purchasableId + " not paid (no billing service).");
			if (onPurchaseFailed != null)
			{
				onPurchaseFailed(lItem);
			}
			return;
		}
		string lReceipt = MiniJSON.Json.Serialize(new Dictionary<string, object>
		{
			{ "orderId", "test-order-" + (++s_OrderCount) },
			{ "productId", lItem.Id },
			{ "developerPayload", developerPayload ?? "" },
		});
		if (onPurchaseCompleteEvent != null)
		{
			onPurchaseCompleteEvent(new PurchaseEvent(lItem, lReceipt));
		}
	}

	/// <summary>
	/// Nothing was bought before, so the restore succeeds with no items.
	/// </summary>
	public static void restoreTransactions()
	{
		if (onTransactionsRestored != null)
		{
			onTransactionsRestored(true);
		}
	}
}
