/*
 * Runs the purchase flow end to end: prepare, pick the first cost with an iOS id, wait for its
 * price string, then purchase and log the outcome.
 */
using UnityEngine;
using EvneDor.Store.Core;

public class InAppPurchaseTest
{
	public static void TestStoreItemInfoFetch( StoreFront[] storeFronts )
	{
		InAppPurchaseManager.Instance.Prepare( storeFronts );

		InAppPurchaseCost myItemToPurchase = GetFirstCostItem( storeFronts );

		InAppPurchaseManager.Instance.GetCostOfItem( myItemToPurchase, ( string costString ) => {
			Debug.Log("Purchasing Item " + myItemToPurchase.iOS + " for " + costString);
			InAppPurchaseManager.Instance.PerformPurchase( myItemToPurchase );

			// Result listeners are subscribed only after PerformPurchase has been called, inside
			// the price callback.
			InAppPurchaseManager.Instance.OnPurchaseSuccess += ( string itemId, string countryCode, double price, string receipt, string signature ) => {
				Debug.Log("Item " + itemId + " purchased successfully!");
				// Logs at most the first 20 characters; a shorter receipt is logged whole.
				Debug.Log( "Receipt (20chars): " + receipt.Substring( 0, Mathf.Min( 20, receipt.Length ) ) );
			};

			InAppPurchaseManager.Instance.OnPurchaseFailure += ( string itemId ) => {
				Debug.Log("Item Purchase Failed.");
			};
		});
	}

	private static InAppPurchaseCost GetFirstCostItem( StoreFront[] StoreFronts )
	{
		for( int x=0; x < StoreFronts.Length; x++ )
		{
			for( int i=0; i < StoreFronts[x].Items.Length; i++ )
			{
				for( int j=0; j<StoreFronts[x].Items[i].Costs.Length; j++ )
				{
					StoreCostPackage currentCostPackage = StoreFronts[x].Items[i].Costs[j];
					if( currentCostPackage is InAppPurchaseCost &&
						!string.IsNullOrEmpty( (( InAppPurchaseCost ) currentCostPackage).iOS ) )
					{
						return ( InAppPurchaseCost ) currentCostPackage;
					}
				}
			}
		}
		// Null when no cost in any storefront has a non-empty iOS id.
		return null;
	}

}
