/*
 * Maps costs to their iOS product id; everything else uses base defaults.
 */
using UnityEngine;
using EvneDor.Store.Core;

public class IOSInAppPurchasePlatform : GenericInAppPurchasePlatform {

	public override string GetActivePlatformProductId(InAppPurchaseCost inAppPurchaseCost)
	{
		return inAppPurchaseCost.iOS;
	}
}
