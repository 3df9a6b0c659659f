using UnityEngine;
using System.Collections;
using EvneDor.Store.Core;

/// <summary>
/// Fakes a store: always ready, always able to buy, and reports success or failure after a
/// configurable delay.
/// </summary>
public class TestPurchaseProvider : GenericInAppPurchasePlatform {
	public enum TestState
	{
		Success,
		LongDelay,
		Failure
	}

	public TestState testState = TestState.Success;

	[SerializeField]
	private float artificialPurchaseDelay = 2.0f;

	[SerializeField]
	private float artificialPurchaseDelayLong = 30.0f;

	public override string GetActivePlatformProductId(InAppPurchaseCost inAppPurchaseCost)
	{
		return inAppPurchaseCost.GooglePlay;
	}

	public override bool CanMakePurchases()
	{
		return true;
	}
	
	public override void Prepare( StoreFront[] StoreFronts )
	{
		// Preparation completes synchronously, so deferred price callbacks run immediately.
		preparationIsComplete = true;
		FirePreparationCompleteEvent();
	}
	public override void Prepare( InAppPurchaseCost[] inAppPurchaseCosts )
	{
		preparationIsComplete = true;
		FirePreparationCompleteEvent();
	}

	// NOTE: This returns the localized user-friendly price string. If you need the literal price assigned
	// within the remote configuration dashboard for a particular payout value call the
	// CostPackage.GetStringValue method passing it the CurrencyPayout.iOS member variable.
	public override string GetCostOfItem( InAppPurchaseCost InAppPurchase )
	{
		// Prices show the localised "Free" text, or "IAP" when no LocalisationManager exists.
		if (SingletonMonoBehaviour<LocalisationManager>.Instance != null) {
			return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Free.ToString());
		}

		return "IAP";
	}

	/// <summary>
	/// Preparation is always complete here, so the callback runs immediately; a null callback is
	/// ignored.
	/// </summary>
	public override void GetCostOfItem(InAppPurchaseCost InAppPurchase, System.Action<string> onCostStringReady)
	{
		if( onCostStringReady != null )
		{
			onCostStringReady( GetCostOfItem( InAppPurchase ) );
		}
	}

	// Update is called once per frame
	protected override void PrePreparationUpdate()
	{
	}
	
	protected override void PostPreparationUpdate()
	{
	}

	// Perform the actual purchase process with whichever store platform we are working with.
	public override void PerformPurchase( InAppPurchaseCost InAppPurchase )
	{
		// LongDelay uses the long delay; Success and Failure both use the short one, by default 2
		// seconds rather than 30.
		StartCoroutine( DelayedPurchase( InAppPurchase, (testState == TestState.LongDelay) ? artificialPurchaseDelayLong : artificialPurchaseDelay ) );
	}

	IEnumerator DelayedPurchase( InAppPurchaseCost inAppPurchase, float delaySeconds )
	{
		// Real time is used so the delay is unaffected by Time.timeScale, including a paused game.
		float startTime = Time.realtimeSinceStartup;
		while (startTime + delaySeconds > Time.realtimeSinceStartup) {
			yield return null;
		}

		if (testState == TestState.Failure) {
			FirePurchaseFailureEvent( inAppPurchase.GooglePlay );
		}else{
			// Test success reports a zero price, currency "NONE" and empty receipt and signature.
			FirePurchaseSuccessEvent( inAppPurchase.GooglePlay, "NONE", 0.0d, string.Empty, string.Empty );
		}
	}
}
