/*
 * Base for store platforms: holds the preparation flag and the three events, and supplies no-op or
 * null defaults that subclasses override. Subclasses report results through the protected Fire
 * methods. Completing preparation sets the flag. Update reads that flag each frame to choose
 * between the pre- and post-preparation hooks. The callback form of GetCostOfItem reads it to
 * decide whether to wait.
 */
using UnityEngine;
using EvneDor.Store.Core;

public partial class GenericInAppPurchasePlatform : MonoBehaviour {
	/// <summary>
	/// Not serialized, so it starts false on each load and becomes true only through
	/// FirePreparationCompleteEvent or a subclass setting it.
	/// </summary>
	[System.NonSerialized]
	public bool preparationIsComplete;
	public event InAppPurchaseManager.PreparationCompleteDelegate OnPreparationComplete;

	public event InAppPurchaseManager.PurchaseSuccessDelegate OnPurchaseSuccess;

	public event InAppPurchaseManager.PurchaseFailureDelegate OnPurchaseFailure;

	protected void FirePreparationCompleteEvent()
	{
		preparationIsComplete = true;

		if( OnPreparationComplete != null )
		{
			OnPreparationComplete();
		}
	}
	/// <summary>
	/// The transaction is logged to metrics only when a MetricsManager instance exists; success
	/// listeners are invoked afterwards.
	/// </summary>
	protected void FirePurchaseSuccessEvent(string productId, string countryCode, double price, string receipt, string signature)
	{
		if (SingletonMonoBehaviour<MetricsManager>.Instance != null) {
			MetricsManager.LogTransactionUnity(productId, System.Convert.ToDecimal(price), countryCode, receipt, signature);
		}
		OnPurchaseSuccess(productId, countryCode, price, receipt, signature);
	}
	protected void FirePurchaseFailureEvent(string productId)
	{
		OnPurchaseFailure(productId);
	}

	public virtual bool CanMakePurchases()
	{
		return false;
	}

	/// <summary>
	/// Collects every InAppPurchaseCost from every item of every storefront, in order, skipping
	/// other cost types, and passes them to the array overload that subclasses override.
	/// </summary>
	public virtual void Prepare( StoreFront[] StoreFronts )
	{
		System.Collections.Generic.List<InAppPurchaseCost> inAppPurchaseCosts = new System.Collections.Generic.List<InAppPurchaseCost>();
		for (int x = 0; x < StoreFronts.Length; x++) {
			for( int i=0; i < StoreFronts[x].Items.Length; i++ )
			{
				for (int j = 0; j < StoreFronts[x].Items[i].Costs.Length; j++) {
					if (StoreFronts[x].Items[i].Costs[j] is InAppPurchaseCost) {
						inAppPurchaseCosts.Add((InAppPurchaseCost)StoreFronts[x].Items[i].Costs[j]);
					}
				}
			}
		}
		Prepare (inAppPurchaseCosts.ToArray());
	}
	public virtual void Prepare( InAppPurchaseCost[] inAppPurchaseCosts )
	{
	}

	public virtual string GetActivePlatformProductId(InAppPurchaseCost inAppPurchaseCost)
	{
		return null;
	}

	public bool MatchesProductId(string productId, InAppPurchaseCost inAppPurchaseCost)
	{
		// True when the subclass's platform id for this cost equals the given id.
		return this.GetActivePlatformProductId(inAppPurchaseCost) == productId;
	}

	// NOTE: This returns the localized user-friendly price string. If you need the literal price assigned
	// within the remote configuration dashboard for a particular payout value call the
	// CostPackage.GetStringValue method passing it the CurrencyPayout.iOS member variable.
	public virtual string GetCostOfItem( InAppPurchaseCost InAppPurchase )
	{
		return null;
	}
	
	public virtual void GetCostOfItem(InAppPurchaseCost InAppPurchase, System.Action<string> onCostStringReady)
	{
		if (!preparationIsComplete)
		{
			// The handler is declared before it is assigned so the lambda can refer to itself. It
			// unsubscribes after its first call, so the price string is delivered only once even
			// if preparation completes again.
			InAppPurchaseManager.PreparationCompleteDelegate prepCompleteCallback = null;
			prepCompleteCallback = ()=>{
				onCostStringReady (GetCostOfItem (InAppPurchase));
				OnPreparationComplete -= prepCompleteCallback;
			};
			OnPreparationComplete += prepCompleteCallback;
		}
		else
		{
			onCostStringReady (GetCostOfItem (InAppPurchase));
		}
	}

	// Update is called once per frame
	void Update()
	{
		if( !preparationIsComplete )
		{
			PrePreparationUpdate();
		}
		else
		{
			PostPreparationUpdate();
		}
	}
	
	protected virtual void PrePreparationUpdate()
	{
	}
	
	protected virtual void PostPreparationUpdate()
	{
	}

	// Perform the actual purchase process with whichever store platform we are working with.
	public virtual void PerformPurchase( InAppPurchaseCost InAppPurchase )
	{
		Debug.Log( "Unsupported platform!" );
	}
}
