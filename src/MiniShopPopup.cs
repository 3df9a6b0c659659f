/*
 * Shows a small shop popup that sets the store location to the results store while it is open and
 * resets it to Unknown when hidden. On the frame after showing, it opens the coins tab, or shows
 * an error message instead when no store data is loaded.
 */
using UnityEngine;

public class MiniShopPopup : ShopBaseSingleton<MiniShopPopup> 
{

    protected override string m_ScreenName { get { return "MiniShop"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();
        // opens a consumable store by default
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Results_Store;
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Without store fronts there is nothing to list, so the error is shown and tab selection
        // is skipped.
        if (StoreManager.Instance.StoreFrontList == null)
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                                  LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));
            return;
        }
        SelectTab(ETabs.CurrencyCoins, true);
    }

    public override void HideMenu()
    {
        base.HideMenu();
        // Resetting to Unknown on hide keeps the results store location from outlasting the popup.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }
}
