/*
 * Connects the shared purchase platform to Unibill, keyed by each cost's Amazon product id.
 * Prepare registers every cost as a Unibill product and waits for the biller-ready callback. Only
 * then are purchase handlers attached and preparation marked complete. A finished purchase's
 * receipt is base64-encoded and checked by a server request, and the result is reported through
 * the base class success or failure events. Price lookups and purchases read Unibill's item list,
 * and purchases require preparation to have finished.
 */
using UnityEngine;
using EvneDor.Store.Core;
using Unibill;
using EvneDor.SimpleIAP.SimpleVerification;
using EvneDor;
using System.Collections.Generic;

public class AmazonInAppPurchasePlatform : GenericInAppPurchasePlatform {

	public override bool CanMakePurchases()
	{
		return Unibiller.Initialised;
	}

	public override string GetActivePlatformProductId(InAppPurchaseCost inAppPurchaseCost)
	{
		return inAppPurchaseCost.Amazon;
	}

	public override void Prepare( InAppPurchaseCost[] inAppPurchaseCosts )
	{
		// Clearing the flag first makes PerformPurchase refuse and the callback form of
		// GetCostOfItem wait until the biller-ready handler fires.
		preparationIsComplete = false;
		Debug.Log( "[InAppPurchase] Starting to populate PurchasableItems list for Unibill" );
		List<ProductDefinition> productDefinitions = new List<ProductDefinition>();
		for( int i=0; i < inAppPurchaseCosts.Length; i++ )
		{
			// Non-consumable costs become PurchaseType.NonConsumable; every other cost is
			// registered as Consumable.
			ProductDefinition definition = new ProductDefinition(
					inAppPurchaseCosts[i].Amazon,
					inAppPurchaseCosts[i].IsNonConsumable ? PurchaseType.NonConsumable : PurchaseType.Consumable
			);
			productDefinitions.Add( definition );
		}
		
		// Purchase handlers attach only inside this callback, so no purchase events are routed
		// until Unibill reports a usable state; SUCCESS_WITH_ERRORS also counts as usable.
		Unibiller.onBillerReady += ( UnibillState state ) => {
			if( state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS )
			{
				Debug.Log( "[InAppPurchase] Unibill succesfully started " + (state == UnibillState.SUCCESS_WITH_ERRORS ? "with errors" : "without errors"));
				
				Unibiller.onPurchaseCompleteEvent += (e)=>{

					// The receipt text is turned into UTF-8 bytes and then base64, and that same
					// encoded string is later passed to the success event.
					string receipt = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(e.Receipt));

					VerifyAmazonReceipt verifyRequest = new VerifyAmazonReceipt(receipt);

					verifyRequest.fuzznetRequestCompleteCallback = (req) =>{

						// A network error and any other server error both end in a failure event;
						// only a confirmed, properly signed receipt reports success.
						if (req.fuzznetError != null)
						{

							if (req.fuzznetError is FuzznetNetworkAccessError)
							{
								Debug.Log ("[InAppPurchase] Amazon purchase failure - unable to reach server for Amazon verification.");
								FirePurchaseFailureEvent (e.PurchasedItem.Id);
							}
							else
							{
								Debug.Log ("[InAppPurchase] Amazon purchase failure - receipt rejected by FuzzNet verification server.");
								FirePurchaseFailureEvent (e.PurchasedItem.Id);
							}
						}
						else if (verifyRequest.IsConfirmedAndProperlySigned == true)
						{
							Debug.Log ("[InAppPurchase] Amazon Receipt verified, is valid, signing also valid.");
							// Reports the item's ISO currency symbol and local price with the
							// encoded receipt and no signature.
							FirePurchaseSuccessEvent (e.PurchasedItem.Id, e.PurchasedItem.isoCurrencySymbol, (double)e.PurchasedItem.priceInLocalCurrency, receipt, null);
						}
						else
						{
							Debug.Log ("[InAppPurchase] Amazon purchase failure - receipt verification check is not properly signed (or is invalid receipt).");
							FirePurchaseFailureEvent (e.PurchasedItem.Id);
						}
					};
					SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send( verifyRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError = true});
				};
				Unibiller.onPurchaseCancelled += ( (item)=>{
						FirePurchaseFailureEvent( item.Id );
				});
				Unibiller.onPurchaseFailed += ( (item)=>{
						FirePurchaseFailureEvent( item.Id );
				});
				// Sets preparationIsComplete and notifies preparation listeners, including any
				// pending GetCostOfItem callbacks.
				FirePreparationCompleteEvent();
			}
			else
			{
				// Preparation stays incomplete on this path, so later purchases are refused.
				Debug.Log( "[InAppPurchase] Unibill failed to initialise, check logs for details. OnPreparationComplete will never be called." );
			}
		};
		
		Debug.Log( "[InAppPurchase] Initialising Unibiller..." );
		Unibiller.Initialise( productDefinitions );
		
	}

	// NOTE: This returns the localized user-friendly price string. If you need the literal price assigned
	// within the remote configuration dashboard for a particular payout value call the
	// CostPackage.GetStringValue method passing it the CurrencyPayout.iOS member variable.
	public override string GetCostOfItem( InAppPurchaseCost InAppPurchase )
	{
		// Linear search by Amazon id; an unknown id is logged and the literal string "ERROR" is
		// returned instead of a price.
		for (int i = 0; i < Unibiller.AllPurchasableItems.Length; i++) {
			if (Unibiller.AllPurchasableItems[i].Id == InAppPurchase.Amazon) {
				return Unibiller.AllPurchasableItems[i].localizedPriceString;
			}
		}
		Debug.Log( "[InAppPurchase]  No such AmazonPurchase: '" + InAppPurchase.Amazon + "'" );
		return "ERROR";
	}

	protected override void PrePreparationUpdate()
	{
	}
	
	protected override void PostPreparationUpdate()
	{
	}
	
	// Perform the actual purchase process with whichever store platform we are working with.
	public override void PerformPurchase( InAppPurchaseCost InAppPurchase )
	{
		// Calls made before the biller is ready are only logged; no failure event is raised.
		if( preparationIsComplete )
		{
			Unibiller.initiatePurchase( InAppPurchase.Amazon, string.Empty );
		}
		else
		{
			Debug.Log( "[InAppPurchase]  PerformPurchase called before store is fully prepared." );	
		}
	}
}
