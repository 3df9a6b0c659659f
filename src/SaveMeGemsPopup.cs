/*
 * A popup that offers one gem pack when the player lacks gems for a save-me and pauses the game
 * while it is shown. ShowMenu(cost, delegate, callback) saves and zeroes the time scale and picks
 * the smallest enabled gem pack covering the shortfall. It hands that pack to the product tile and
 * then runs the plain ShowMenu, which fills the upsell text. A completed purchase reports
 * OnPurchased to the delegate before hiding. Any other hide reports OnCancelled. Either way,
 * hiding restores the time scale and the store location.
 */
using UnityEngine;
using EvneDor.HugoTrollRace2.StoreItems;
using System.Linq;

/// <summary>
/// Direct to the gem section from the save me prompt so the player can buy after dieing.
/// </summary>
public class SaveMeGemsPopup : UISingletonScreen<SaveMeGemsPopup>
{
    /// <summary>
    /// Instance_PurchaseComplete clears the field before calling HideMenu, so a purchase gets
    /// OnPurchased without a following OnCancelled.
    /// </summary>
    public interface IPurchaseDelegate
    {
        void OnPurchased();
        void OnCancelled();
    }

    public GameObject friendChase;
	public UILabel description;
	public UILabel descriptionTwo;
	public StoreItemTile m_ProductTile;
	EvneDor.Store.Core.StoreItem _storeItem;
	float lastTimeScale = 0;
	int _required = 0;
	bool purchasePending = false;
	ShopMain.VoidCallback m_CloseCallback;
    IPurchaseDelegate purchaseDelegate = null;
    protected override string m_ScreenName { get{ return "SaveMeGemsInternal"; } }

    #region ScreenOverride
    public override void ShowMenu()
    {
        base.ShowMenu();

        HUDEndlessPage hudEndless = HUDEndlessPage.Instance;
        // The friend text is used only when a friend chase is displayable. It fills in the score
        // gap and the friend's upper-cased name, and loads that friend's picture into the child
        // texture.
        if (hudEndless._friendChaser != null && hudEndless._friendChaser.DisplayableFriendChase != null)
        {
            friendChase.SetActive(true);

            UITexture lTex = friendChase.GetComponentInChildren<UITexture>();
            StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(hudEndless._friendChaser.DisplayableFriendChase.ImageUrl, lTex, null, "SaveMeGemsPopup"));
            description.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_FriendUpsell1.ToString()),
                hudEndless._friendChaser.DisplayableScoreDifference, hudEndless._friendChaser.DisplayableFriendChase.DisplayName.ToUpper());

            descriptionTwo.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_FriendUpsell2.ToString());

        }
        else
        {
            friendChase.SetActive(false);
            int lPlayerBestScore = 0;
            User.Instance.GetSetting("BestScore", out lPlayerBestScore);
            // With a best score of 1200 and a current score of 900, the gap of 300 goes into the
            // Upsell text. At or above the best, the HighUpsell text gets a gap of zero or below.
            if(lPlayerBestScore - HUDEndlessPage.Instance.Score > 0)
            { 
                description.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_Upsell1.ToString()), 
                    lPlayerBestScore - HUDEndlessPage.Instance.Score);
                descriptionTwo.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_Upsell2.ToString());
            }
            else
            {
                description.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_HighUpsell1.ToString()),
                    lPlayerBestScore - HUDEndlessPage.Instance.Score);
                descriptionTwo.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SaveMeGemIAP_HighUpsell2.ToString());
            
            }
        }
        // Marks the store as opened from a popup while shown; HideMenu sets it back to Unknown.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;

        purchasePending = false;
    }

    /// <summary>
    /// Shows the menu with a required cost.
    /// </summary>
    /// <param name="cost">Cost.</param>
    public void ShowMenu(int cost, IPurchaseDelegate gemPurchaseDelegate, ShopMain.VoidCallback lReturnCallback)
    {
        purchaseDelegate = gemPurchaseDelegate;
        m_CloseCallback = lReturnCallback;
        // The scale is saved before pausing so HideMenu can restore it rather than forcing 1.
        lastTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        _required = cost;
        // FindProduct must run first because DisplayProduct reads _storeItem.
        FindProduct();

        DisplayProduct();
        ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;

        Time.timeScale = lastTimeScale;
        //unsubscribe
        if (purchaseDelegate != null)
        {
            purchaseDelegate.OnCancelled();
            purchaseDelegate = null;
        }
    }
	#endregion

	#region Menu Logic
	/// <summary>
	/// Find the cheapest gem pack that will get the user those missing gems
	/// </summary>
	void FindProduct()
	{
		// lCost tracks the smallest qualifying gem count, not a price, and starts at int.MaxValue
		// so the first qualifying pack wins.
		int lCost = int.MaxValue;
		int lStoredGems;
		User.Instance.GetSetting("Currency_Gems", out lStoredGems);
        EvneDor.Store.Core.StoreFront storeFront = StoreManager.Instance.FindStoreFront("Currency");
        for (int i = 0; i < storeFront.Items.Length; i++)
		{
            if(storeFront.Items[i].ItemEnabled)
            {
                EvneDor.Store.Core.StoreItem lStoreItem = storeFront.Items[i];
                // Only the first reward of each item is checked.
                if (lStoreItem.Rewards[0] is EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage)
                {
                    EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage lGemPack = lStoreItem.Rewards[0] as EvneDor.HugoTrollRace2.StoreItems.GemRewardPackage;
                    // The check is strictly greater than the shortfall. Needing 50 gems with 20
                    // stored leaves a shortfall of 30. From packs of 30, 40 and 100, the 30 pack
                    // fails and the 40 pack is chosen.
                    if (lGemPack.Gems > (_required - lStoredGems))
                    {
                        if (lGemPack.Gems < lCost)
                        {
                            lCost = lGemPack.Gems;
                            _storeItem = lStoreItem;
                        }
                    }
                }
            }
		}

		// _storeItem is not cleared first, so this logs only when no qualifying pack was found in
		// this or any earlier call.
		if (_storeItem == null)
		{
			Debug.LogError("Couldn't find any GemRewardPackages in store for saveme");
		}
	}

	/// <summary>
	/// Displaies the product.
	/// </summary>
	void DisplayProduct()
	{
	    // The tile reports a completed purchase back through Instance_PurchaseComplete.
	    m_ProductTile.Init(_storeItem, "Currency", Instance_PurchaseComplete);
    }

	private void Instance_PurchaseComplete(EvneDor.Store.Core.StoreItem item)
	{
		Debug.Log("Instance_PurchaseComplete");
		// Only while the popup is shown is the delegate told of the purchase and the popup hidden.
		if (IsScreenActive)
		{ 
			purchaseDelegate.OnPurchased();
			purchaseDelegate = null;
			HideMenu();
		}
    }

    #endregion
    #region Callbacks

    /// <summary>
    /// Shows the store callback.
    /// </summary>
    public void ShowStore_Callback()
    {
        CloseMenu();
        // The shop opens as a popup on the gem tab and receives the caller's close callback, so
        // closing the shop returns control there.
        ShopMain.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions() { openTab = ShopBase.ETabs.CurrencyGems, isPopup = true}, m_CloseCallback);
	}
	#endregion
}
