/*
 * Offers a gem-doubler purchase in a popup. On first show it finds the store item and requests its
 * price. While the popup is open it marks the popup as the active store location, and on hide it
 * resets that location and raises OnHidden. A completed purchase applies the gem doubling and
 * closes the popup.
 */
using EvneDor.Store.Core;
using System;
using UnityEngine;

public class DoubleGemsPopup : UISingletonScreen<DoubleGemsPopup>
{
    public UILabel priceTag;

    //Params
    private StoreItem _storeItem;
    public Action<DoubleGemsPopup> OnHidden;

    #region Custom Screen impementatoin
    protected override string m_ScreenName
    {
        get { return "DoubleGemsPopup"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        // The lookup and price request run only on the first show, and later shows keep the label
        // text from that request.
        if (_storeItem == null)
        {
            _storeItem = FindStoreItem();
            GetPriceFromStore(_storeItem, priceTag);
        }

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }


    public override void HideMenu()
    {
        base.HideMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
        if (OnHidden != null)
        {
            OnHidden(this);
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// This method attempts to locate the store item to display in the popup.
    /// </summary>
    /// <returns></returns>
    public static StoreItem FindStoreItem()
    {
        // Returns whatever the store finds under the "BoostIAP" category; the result may be null.
        return StoreManager.Instance.FindItemName("BoostIAP", "GemDoubler");
    }

    public static void GetPriceFromStore(StoreItem item, UILabel label)
    {
        // The localised "Buy" text stays on the label until the cost callback replaces it. The
        // item's first cost must be an InAppPurchaseCost, or the cast throws.
        label.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
        InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)item.Costs[0], delegate(string costString)
        {
            label.text = costString;
        });
    }

    #endregion

    /// <summary>
    /// This method starts the purchasing request.
    /// </summary>
    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");
        GameController.backButtonDelegate back = GameController.Instance.BackButtonFN;
        GameController.Instance.BackButtonFN = back;
        StoreManager.Instance.Purchase(_storeItem, Instance_PurchaseComplete, null);
    }

    void Instance_PurchaseComplete(StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");
        UI.Instance.DoDoubleGemIAP();

        // Hides the popup only if it is still open, so OnHidden is not raised by a second hide.
        if (IsScreenActive)
        {
            HideMenu();
        }
    }
}
