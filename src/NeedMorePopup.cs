/*
 * A popup shown when the player lacks coins or gems for a purchase. DisplayPanel fills the title
 * and message from the shortfall, chooses one product from the "Currency" store front for the
 * tile, and then opens the screen. ShowMenu and HideMenu mark the store location as Popup while it
 * is open. Buying the tile's product logs a metric, closes the popup and retries the original
 * purchase, while ShowStore_Callback opens the main shop on the matching currency tab instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.StoreItems;

public class NeedMorePopup : UISingletonScreen<NeedMorePopup>
{
    public enum ECurrencyType
    {
        Coins,
        Gems
    }

    public UISprite m_dialogIcon;
    public UILabel m_title;
    public UILabel m_msg;

    public StoreItemTile m_ProductTile;

    /// <summary>
    /// Retries the purchase that ran short after a top-up succeeds; it is cleared when no single
    /// pack covers the shortfall.
    /// </summary>
    private Action _retryPurchaseCallback;
    private String _currentButtonName;
    /// <summary>
    /// Remembered so that ShowStore_Callback can open the matching shop tab.
    /// </summary>
    private ECurrencyType m_CurrencyType;

    protected override string m_ScreenName
    {
        get { return "NeedMorePopup"; }
    }


    public override void ShowMenu()
    {
        base.ShowMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    public override void HideMenu()
    {
        base.HideMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    public void DisplayPanel(ECurrencyType pType, int required, Action retryPurchaseCallback)
    {
        string lCurrencyType = "";
        string lCurrencySpriteName = "";
        string lCurrencyUserSettingName = "";
        m_CurrencyType = pType;

        switch( pType )
        {
            case ECurrencyType.Coins:
                {
                    lCurrencyType = "Coins";
                    lCurrencySpriteName = "Icon_Graphic_Coin";
                    lCurrencyUserSettingName = "Currency_Coins";
                    break;
                }
            case ECurrencyType.Gems:
                {
                    lCurrencyType = "Gems";
                    lCurrencySpriteName = "Icon_Graphic_Gem";
                    lCurrencyUserSettingName = "Currency_Gems";
                    break;
                }
        }

        _retryPurchaseCallback = retryPurchaseCallback;

        int lPlayerCurrency = 0;
        User.Instance.GetSetting( lCurrencyUserSettingName, out lPlayerCurrency );

        m_title.text = string.Format( LocalisationManager.Instance.GetLocalisation( "Need_More_Title" ), LocalisationManager.Instance.GetLocalisation( lCurrencyType ) );
        // The amount shown is required minus held, e.g. 500 required with 320 held gives 180.
        m_msg.text = string.Format( LocalisationManager.Instance.GetLocalisation( "Need_More_Msg" ), LocalisationManager.Instance.GetLocalisation( lCurrencyType ), required - lPlayerCurrency );

        UI.Instance.SetSprite(m_dialogIcon, lCurrencySpriteName);

        // Tracks the smallest pack that exceeds the shortfall; starting at int.MaxValue lets the
        // first qualifying pack win.
        StoreItem lNeededAmountCoinsItem = null;
        int lNeededAmount = int.MaxValue;

        // Tracks the largest pack of the requested currency, used as the fallback.
        StoreItem lBiggestCoinsItem = null;
        int lBiggestNumCoins = 0;

        var lStoreFront = StoreManager.Instance.FindStoreFront("Currency");
        for(int j = 0; j < lStoreFront.Items.Length; j++)
        {
            if(lStoreFront.Items[j].ItemEnabled)
            {
                StoreItem lCoinsItem = lStoreFront.Items[j];
                
                // Only items whose first reward matches the requested currency are considered. A
                // pack must strictly exceed the shortfall: with 180 short and packs of 100, 200
                // and 500, the pack of 200 is chosen.
                if( pType == ECurrencyType.Gems && lCoinsItem.Rewards[ 0 ] is GemRewardPackage )
                {
                    var lGemPackage = lCoinsItem.Rewards[ 0 ] as GemRewardPackage;
                    int lNumGems = lGemPackage.Gems;

                    if( lNumGems > ( required - lPlayerCurrency ) && lNumGems < lNeededAmount )
                    {
                        lNeededAmount = lNumGems;
                        lNeededAmountCoinsItem = lCoinsItem;
                    }
                    if( lNumGems > lBiggestNumCoins )
                    {
                        lBiggestNumCoins = lNumGems;
                        lBiggestCoinsItem = lCoinsItem;
                    }
                }
                else if( pType == ECurrencyType.Coins && lCoinsItem.Rewards[ 0 ] is CoinRewardPackage )
                {
                    var lCoinPackage = lCoinsItem.Rewards[0] as CoinRewardPackage;
                    int lNumCoins = lCoinPackage.Coins;
    
                    if( lNumCoins > ( required - lPlayerCurrency ) && lNumCoins < lNeededAmount )
                    {
                        lNeededAmount = lNumCoins;
                        lNeededAmountCoinsItem = lCoinsItem;

                    }
                    if( lNumCoins > lBiggestNumCoins )
                    {
                        lBiggestNumCoins = lNumCoins;
                        lBiggestCoinsItem = lCoinsItem;
                    }
                }
            }
        }

        // When no pack exceeds the shortfall, the largest pack is offered instead.
        if( lNeededAmountCoinsItem == null )
        {
            lNeededAmountCoinsItem = lBiggestCoinsItem;

            // This is to make sure that if when you hit backbutton it doesn't just retry the coins.
            _retryPurchaseCallback = null;
        }

        m_ProductTile.Init( lNeededAmountCoinsItem, "Currency", OnPurchaseSuccess );

        ShowMenu();
    }

    /// <summary>
    /// Logs "NeedMorePurchase" with the item name. It hides and retries only if the popup is still
    /// active, so a purchase that completes after the popup has closed does not rerun the original
    /// purchase.
    /// </summary>
    void OnPurchaseSuccess(StoreItem item)
    {
        string lMetricEventName = "NeedMorePurchase";
        var lMetricParameters = new Dictionary<string, string>();
        lMetricParameters.Add("Item", item.Name);
        MetricsManager.LogEventWithParameters(lMetricEventName, lMetricParameters, false);

        if (IsScreenActive)
        {
            HideMenu();
            if (_retryPurchaseCallback != null)
            {
                _retryPurchaseCallback.Invoke();
            }
        }
    }

    public void ShowStore_Callback()
    {
        // Closes this popup before opening the shop as a popup on the coins or gems tab.
        CloseMenu();

        switch( m_CurrencyType )
        {
            case ECurrencyType.Coins:
                {
                    ShopMain.OpenOptions lOptions = new ShopMain.OpenOptions();
                    lOptions.openTab = ShopBase.ETabs.CurrencyCoins;
                    lOptions.isPopup = true;
                    ShopBaseSingleton<ShopMain>.Instance.ShowMenuWithOptions( lOptions );
                    break;
                }
            case ECurrencyType.Gems:
                {
                    ShopMain.OpenOptions lOptions = new ShopMain.OpenOptions();
                    lOptions.openTab = ShopBase.ETabs.CurrencyGems;
                    lOptions.isPopup = true;
                    ShopBaseSingleton<ShopMain>.Instance.ShowMenuWithOptions( lOptions );
                    break;
                }
        }
    }
}
