/*
 * Google Play version of the Unibill integration. Costs are registered by their GooglePlay id, one
 * fixed extra non-consumable product is always appended, and purchases are confirmed by a server
 * receipt check before success is reported. The biller-ready, purchase-complete and failure
 * handlers are stored in fields and created once. Each is removed before being added, so repeated
 * Prepare calls leave a single subscription of each. Price lookup and purchase use Unibill's item
 * list, and purchases require preparation to be complete.
 */
using UnityEngine;
using EvneDor.Store.Core;
using Unibill;
using EvneDor.SimpleIAP.SimpleVerification;
using EvneDor;

public class GooglePlayInAppPurchasePlatform : GenericInAppPurchasePlatform {

	public override string GetActivePlatformProductId(InAppPurchaseCost inAppPurchaseCost)
	{
		return inAppPurchaseCost.GooglePlay;
	}

	public override bool CanMakePurchases()
	{
		return Unibiller.Initialised;
	}
	
	/// <summary>
	/// Same collection as the base version, using an as-cast instead of an is-check; the result
	/// goes to this class's array overload.
	/// </summary>
	public override void Prepare( StoreFront[] StoreFronts )
	{
		System.Collections.Generic.List<InAppPurchaseCost> inAppPurchaseCosts = new System.Collections.Generic.List<InAppPurchaseCost>();
		for (int x = 0; x < StoreFronts.Length; x++) {
			for (int i = 0; i < StoreFronts [x].Items.Length; i++) {
				for (int j = 0; j < StoreFronts [x].Items [i].Costs.Length; j++) {
					InAppPurchaseCost inAppPurchaseCost = StoreFronts [x].Items [i].Costs [j] as InAppPurchaseCost;
					if (inAppPurchaseCost != null) {
						inAppPurchaseCosts.Add (inAppPurchaseCost);
					}
				}
			}
		}
		Prepare (inAppPurchaseCosts.ToArray ());
	}
	public override void Prepare( InAppPurchaseCost[] inAppPurchaseCosts )
	{
		// Reset so purchases and callback price lookups wait for the next biller-ready
		// notification.
		preparationIsComplete = false;
		Debug.Log( "[InAppPurchase] Starting to populate PurchasableItems list for Unibill" );
		System.Collections.Generic.List<ProductDefinition> productDefinitions = new System.Collections.Generic.List<ProductDefinition>();
		for( int i=0; i < inAppPurchaseCosts.Length; i++ )
		{
			ProductDefinition definition = new ProductDefinition(
					inAppPurchaseCosts[i].GooglePlay,
					inAppPurchaseCosts[i].IsNonConsumable ? PurchaseType.NonConsumable : PurchaseType.Consumable
			);
			productDefinitions.Add( definition );
		}

		//Hack - Add in double-gems IAP here, so that it doesn't get added before it finishes downloading.. and killing all the other IAP PurchasableItems
		productDefinitions.Add( new ProductDefinition("iap_doublegems", PurchaseType.NonConsumable ));
		
		// Built only on the first Prepare; later calls reuse the same delegate instance. The
		// remove-then-add below relies on that, because removal matches by delegate instance.
		m_onBillerReady = m_onBillerReady ?? (( UnibillState state ) => {
			if( state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS )
			{
				Debug.Log( "[InAppPurchase] Unibill succesfully started " + 
				          (state == UnibillState.SUCCESS_WITH_ERRORS ? "with errors" : "without errors" ) );

				m_onPurchaseCompleteEvent = m_onPurchaseCompleteEvent ?? ((e)=>{

					// UTF-8 bytes of Unibill's receipt are base64-encoded, and that string is also
					// passed unchanged to the success event.
					string receipt = System.Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( e.Receipt ) );

					VerifyGooglePlayReceipt verifyRequest = new VerifyGooglePlayReceipt( receipt );

					verifyRequest.fuzznetRequestCompleteCallback = (req) =>{

						// Network and other server errors both become a failure event; success
						// requires IsConfirmedAndProperlySigned to be true.
						if (req.fuzznetError != null)
						{
							if (req.fuzznetError is FuzznetNetworkAccessError)
							{
								Debug.Log ("[InAppPurchase] Google purchase failure - unable to reach server for Google verification.");
								FirePurchaseFailureEvent (e.PurchasedItem.Id);
							}
							else
							{
								Debug.Log ("[InAppPurchase] Google purchase failure - receipt rejected by FuzzNet verification server.");
								FirePurchaseFailureEvent (e.PurchasedItem.Id);
							}
						}
						else if (verifyRequest.IsConfirmedAndProperlySigned == true)
						{
							Debug.Log ("[InAppPurchase] Google Receipt verified, is valid, signing also valid.");
							FirePurchaseSuccessEvent (e.PurchasedItem.Id, e.PurchasedItem.isoCurrencySymbol, (double)e.PurchasedItem.priceInLocalCurrency, receipt, null);
						}
						else
						{
							Debug.Log ("[InAppPurchase] Google purchase failure - receipt verification check is not properly signed (or is invalid receipt).");
							FirePurchaseFailureEvent (e.PurchasedItem.Id);
						}
					};
					SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send( verifyRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError = true});
				});

				//Remove first, to make sure we only add it once.
				Unibiller.onPurchaseCompleteEvent -= m_onPurchaseCompleteEvent;
				Unibiller.onPurchaseCompleteEvent += m_onPurchaseCompleteEvent;

				// Cached and re-added like the purchase-complete handler, so repeated ready
				// callbacks keep a single cancel and failure subscription.
				m_onPurchaseFailed = m_onPurchaseFailed ?? (( item )=>{
					FirePurchaseFailureEvent( item.Id );
				});
				// One delegate serves both cancel and failure, so a cancelled purchase raises the
				// same failure event as a failed one.
				Unibiller.onPurchaseCancelled -= m_onPurchaseFailed;
				Unibiller.onPurchaseCancelled += m_onPurchaseFailed;

				Unibiller.onPurchaseFailed -= m_onPurchaseFailed;
				Unibiller.onPurchaseFailed += m_onPurchaseFailed;
				
				// Runs on every successful ready callback; it sets the flag and notifies
				// preparation listeners.
				FirePreparationCompleteEvent();	
			}
			else
			{
				Debug.Log( "[InAppPurchase] Unibill failed to initialise, check logs for details. OnPreparationComplete will never be called." );
			}
		});

		// Remove-then-add keeps exactly one ready subscription across repeated Prepare calls;
		// removing a delegate that is not subscribed does nothing.
		Unibiller.onBillerReady -= m_onBillerReady;
		Unibiller.onBillerReady += m_onBillerReady;
		
		Debug.Log( "[InAppPurchase] Initialising Unibiller..." );
		Unibiller.Initialise( productDefinitions );

	}

	// NOTE: This returns the localized user-friendly price string. If you need the literal price assigned
	// within the remote configuration dashboard for a particular payout value call the
	// CostPackage.GetStringValue method passing it the CurrencyPayout.iOS member variable.
	public override string GetCostOfItem( InAppPurchaseCost InAppPurchase )
	{
		// Linear search by GooglePlay id; an unknown id is logged and the literal string "ERROR"
		// is returned.
		for (int i = 0; i < Unibiller.AllPurchasableItems.Length; i++) {
			if (Unibiller.AllPurchasableItems[i].Id == InAppPurchase.GooglePlay) {
				return Unibiller.AllPurchasableItems[i].localizedPriceString;
			}
		}
		Debug.Log( "[InAppPurchase] No such GooglePlay Purchase: '" + InAppPurchase.GooglePlay + "'" );
		return "ERROR";
	}

	/// <summary>
	/// Cached handlers, null until first built in Prepare or in the ready callback and reused after
	/// that.
	/// </summary>
	private System.Action<UnibillState> m_onBillerReady;
	private System.Action<PurchaseEvent> m_onPurchaseCompleteEvent;
	private System.Action<PurchasableItem> m_onPurchaseFailed;

	
	protected override void PrePreparationUpdate()
	{
	}
	
	protected override void PostPreparationUpdate()
	{
	}
	
	// Perform the actual purchase process with whichever store platform we are working with.
	public override void PerformPurchase( InAppPurchaseCost InAppPurchase )
	{
		// Before preparation the call is only logged; no failure event is raised.
		if( preparationIsComplete )
		{
			Unibiller.initiatePurchase( InAppPurchase.GooglePlay, string.Empty );
		}
		else
		{
			Debug.Log( "[InAppPurchase] PerformPurchase called before store is fully prepared." );	
		}
	}
}
