/*
 * Matches in-app purchase results to their callers. BeginPurchase records a pending Purchase, with
 * the platform product ID from the item's first cost, and then asks InAppPurchaseManager to buy.
 * The platform's success and failure events, subscribed in the constructor, remove the earliest
 * pending entry with that product ID and call its callback; a success with no pending entry goes
 * to OnPurchaseSuccessUnhandled.
 */
using System.Collections.Generic;
using EvneDor.Store.Core;
using UnityEngine;

public class IAPPurchaseQueue
{
	GenericInAppPurchasePlatform m_IAPPlatform;

	List<Purchase> m_ActivePurchaseQueue = new List<Purchase>();

	public delegate void PurchaseSuccess(StoreItem lStoreItem, string lProductId, string lCountryCode, double lPriceInLocalCurrency, string lReceipt, string lSignature);
	public delegate void PurchaseFailure(StoreItem lStoreItem,  string lProductId);
	public delegate void PurchaseSuccessUnhandled(string lProductId, string lCountryCode, double lPriceInLocalCurrency, string lReceipt, string lSignature);
	public event PurchaseSuccessUnhandled OnPurchaseSuccessUnhandled;

	public class Purchase
	{
		public StoreItem storeItem;
		public string productId;
		public PurchaseSuccess successAction;
		public PurchaseFailure failiureAction;
	}

	public IAPPurchaseQueue (GenericInAppPurchasePlatform lIAPPlatform)
	{
		m_IAPPlatform = lIAPPlatform;

		m_IAPPlatform.OnPurchaseSuccess += OnPurchaseSuccess;
		m_IAPPlatform.OnPurchaseFailure += OnPurchaseFailure;
	}


	public void BeginPurchase(StoreItem lStoreItem, PurchaseSuccess lSuccessAction, PurchaseFailure lFailureAction)
	{
		Purchase lPurchase = new Purchase();
		lPurchase.storeItem 	= lStoreItem;
		// The item's first cost must be an InAppPurchaseCost, otherwise the cast throws.
		lPurchase.productId 	= m_IAPPlatform.GetActivePlatformProductId((InAppPurchaseCost)lStoreItem.Costs[0]);
		lPurchase.successAction = lSuccessAction;
		lPurchase.failiureAction = lFailureAction;

		BeginPurchase(lPurchase);
	}

	public void BeginPurchase(Purchase lPurchase)
	{
		// Queued before the purchase starts so a result reported during PerformPurchase still
		// finds its entry.
		EnqueuePurchase(lPurchase);

		InAppPurchaseManager.Instance.PerformPurchase((InAppPurchaseCost)lPurchase.storeItem.Costs[0]);
	}
	
	void EnqueuePurchase(Purchase lPurchase) 
	{
		m_ActivePurchaseQueue.Add(lPurchase);
	}

	Purchase DequeuePurchase(string lProductId) 
	{
		// Scans in insertion order, so two pending buys of one product resolve first in, first
		// out; returns null when none match.
		for(int i = 0; i < m_ActivePurchaseQueue.Count; i++) 
		{
			if(m_ActivePurchaseQueue[i].productId == lProductId) 
			{
				Purchase lPurchase = m_ActivePurchaseQueue[i];

				m_ActivePurchaseQueue.RemoveAt(i);

				return lPurchase;
			}
		}

		return null;
	}

	public void OnPurchaseSuccess(string lProductId, string lCountryCode, double lPrice, string lReceipt, string lSignature)
	{
		Purchase lPurchase = DequeuePurchase(lProductId);

		if(lPurchase != null) 
		{
			Debug.Log("[Store] IAP Purchase success: " + lProductId + " " + lPurchase.storeItem.Name);

			lPurchase.successAction(lPurchase.storeItem, lProductId, lCountryCode, lPrice, lReceipt, lSignature);
		}
		else 
		{
			Debug.LogWarning("[Store] Unexpected OnPurchaseSuccess event for product ID: " + lProductId + " All purchase handlers have been dealt with. This could be from a Restore Purchases call.");

			if(OnPurchaseSuccessUnhandled != null) 
			{
				OnPurchaseSuccessUnhandled(lProductId, lCountryCode, lPrice, lReceipt, lSignature);
			}
		}
	}

	public void OnPurchaseFailure(string lProductId)
	{
		Purchase lPurchase = DequeuePurchase(lProductId);
		
		if(lPurchase != null) 
		{
			Debug.Log("[Store]  IAP Purchase failure: " + lProductId + " " + lPurchase.storeItem.Name);

			lPurchase.failiureAction(lPurchase.storeItem, lProductId);
		}
		else 
		{
			// A failure with no pending entry is only logged.
			Debug.LogError("[Store] Unexpected OnPurchaseSuccess event for product ID: " + lProductId + " All purchase handlers have been dealt with");
		}
	}
}
