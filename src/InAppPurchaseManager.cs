/*
 * Declares the purchase delegate types and exposes the active platform component, which is found
 * once by scene search and then cached.
 */
using UnityEngine;
using EvneDor.Store.Core;

public class InAppPurchaseManager : MonoBehaviour
{
	public delegate void PreparationCompleteDelegate();
	public delegate void PurchaseFailureDelegate(string productId);
	public delegate void PurchaseSuccessDelegate(string productId, string countryCode, double price, string receipt, string signature);

	private static GenericInAppPurchasePlatform _instance;

    public static GenericInAppPurchasePlatform Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = 
                    (GenericInAppPurchasePlatform)FindObjectOfType(typeof(GenericInAppPurchasePlatform));
            }
			
            return _instance;
        }
    }

	/// <summary>
	/// Adds the Google Play platform on start; the generic platform is added only if the lookup
	/// still finds no platform component.
	/// </summary>
	void Awake()
	{
		this.gameObject.AddComponent<GooglePlayInAppPurchasePlatform>();

		if( Instance == null )
		{
			Debug.Log( "InAppPurchaseManager: Falling back on Generic IAPs Platform. IAPS will not function." );
			this.gameObject.AddComponent<GenericInAppPurchasePlatform>();
		}
	}
}
