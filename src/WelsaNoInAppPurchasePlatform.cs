using UnityEngine;

/// <summary>
/// Adds nothing to the generic platform, so purchases are unsupported here.
/// </summary>
public class WelsaNoInAppPurchasePlatform : GenericInAppPurchasePlatform {

	//Note, this is an empty class to help you in your integration
	
}
