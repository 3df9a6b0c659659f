/*
 * Drives the game's main menu screen: showing it refreshes the advert button, promo popups, gift
 * badges and the best score, and hiding it re-arms the one-time popup work and drops the bulletin
 * subscription. While the screen is active, Update polls every frame to toggle the advert button,
 * the flash-sale tile and the timed promo tiles, and flags the left grid for layout when a tile
 * appears or disappears. Starting a run hides the menu and plays the intro cutscene. A cutscene
 * callback pauses it while PlayEndless finishes loading the track and resets game state, then
 * resumes it, and a later callback starts the endless run and cleans up. Static helpers build
 * badge paths that mark gift items the user has not yet collected in the character screens.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvneDor.Store.Core;
using BrivaRo.Adverts;
using MessageScreens;
using MysteryBox;

public class MainMenuScreen : UISingletonScreen<MainMenuScreen>
{
    /// <summary>
    /// Pairs a store front name with the static method that adds a badge for a gift item found in
    /// it; CheckForCharacterGifts walks StoreNames and calls AddBadgeFn for each gift item, passing
    /// ButtonName along.
    /// </summary>
    public class FreeGiftBadge
    {
        public string StoreFront;
        public Action<StoreItem, string> AddBadgeFn;
        public string ButtonName;
    }

    [Header("-References-")]
    public UIGrid m_LeftGrid;
    public GameObject m_MainContent;
    public GameObject m_FacebookLogin;

    [Header("-Button References-")]
    public GameObject m_watchVideo;
    public GameObject m_watchVideoIconGems;
    public GameObject m_watchVideoIconMysteryBox;

    [Header("- Notifications-")]
    [SerializeField]
    private GameObject m_DoubleCoinTimerTile;
    [SerializeField]
    private GameObject m_OutfitTimerTile;
    [SerializeField]
    private GameObject m_flashSale;
    [SerializeField]
    private GameObject m_DailyEvent;
    [SerializeField]
    private GameObject m_StarterPackTile;

    [Header("-Intro-")]
    public TextMesh m_ScoreTextMesh;
    public TextMesh m_ScoreTitleTextMesh;
    /// <summary>
    /// Each timer label is looked up from its tile the first time Update sees that tile active,
    /// then cached for later frames.
    /// </summary>
    private UILabel m_DoubleCoinTimerLabel = null;
    private UILabel m_OutfitTimerLabel = null;
    private UILabel m_StarterPackTimerLabel = null;

    /// <summary>
    /// Mirrors the advert button's visibility as last set by UpdateAdvertAvailable.
    /// </summary>
    private bool adAvailable = false;
    /// <summary>
    /// True while the flash-sale tile is shown; Update uses it to choose between deciding whether
    /// to show the tile and refreshing its countdown.
    /// </summary>
    private bool showingFlashSale = false;
    private UILabel flashSaleTimer = null;
    private DateTime _flashSaleEndTime;
    private int m_Tokens = 0;

    protected override string m_ScreenName { get { return "MainMenu"; } }
    public int Tokens
    {
        get { return m_Tokens; }
    }

    /// <summary>
    /// Paths built by the last CreateGiftBadges call, kept so the next call can remove them before
    /// building one per current gift.
    /// </summary>
    private BadgeManager.BadgePath[] giftBoxBadges;
    FreeGiftBadge[] StoreNames = new FreeGiftBadge[]
    {
        new FreeGiftBadge {StoreFront = "Skateboard", AddBadgeFn = AddSkateboardBadge, ButtonName = "Collect"},
        new FreeGiftBadge {StoreFront = "Accessory", AddBadgeFn = AddAccessoryBadge, ButtonName = "Collect"},
    };
    /// <summary>
    /// Static, so it is shared across instances; once CheckForCharacterGifts completes a pass,
    /// later calls return at once.
    /// </summary>
    static bool _createdBadges = false;

    [Header("-Update-")]
    public string m_AppleAppStoreURL = string.Empty;
    public string m_GooglePlayURL = string.Empty;
    public string m_AmazonAppStoreURL = string.Empty;
    public string m_WindowsPhoneAppStoreURL = string.Empty;
    public string m_WindowsAppStoreURL = string.Empty;

    public float m_IntroStartTime = 2.5f;
    public float m_IntroReStartTime = 3f;

    /// <summary>
    /// Starts true and is set true again by HideMenu, so the message trigger reset and promo popup
    /// creation in ShowMenu run on the first show and on each show after a hide, but not on
    /// repeated shows in between.
    /// </summary>
    private bool m_ShouldResetMessageTrigger = true;

    ShuffleBag<string> m_AnimationVarients =
        new ShuffleBag<string>(new string[]{"FrontEndVariation01", "FrontEndVariation02", "FrontEndVariation03"});

    ShuffleBag<string> m_AnimationIdleVarients = new ShuffleBag<string>(new string[] { "FrontEnd", "FrontEndAlt", "FrontEnd", "FrontEndAlt" });

    /// <summary>
    /// Time of the last global config refresh, read and updated in ShowMenu.
    /// </summary>
    DateTime m_TimePassed = DateTime.Now;
    public override void Start()
    {
        base.Start();
        m_ScoreTitleTextMesh.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.HiScore.ToString());
    }

    private void UpdateAdvertAvailable()
    {
        // The watch-video button needs both an advert available for the menu offers sector and a
        // mystery box reward that can be displayed.
        bool adVisible = MenuAdAvailable() && MysteryBoxManager.Instance.CanDisplayMysteryBoxReward();

        if (adVisible) 
        {
            m_watchVideo.SetActive(true);
            adAvailable = true;
        }
        else if (!adVisible)
        {
            m_watchVideo.SetActive(false);
            adAvailable = false;
        }
        // The icon is refreshed on every call, so it follows the current reward type even when the
        // button's visibility does not change.
        SetVideoReward();
    }

    public override void ShowMenu()
    {

        // Refresh all animations in active screens
        UiInstance.ResetAnimators(gameObject);
        SetVideoReward();
        UpdateAdvertAvailable();

        // repositionNow asks the grid to lay out on its next update, while the Reposition call
        // below lays it out at once after the update check.
        m_LeftGrid.repositionNow = true;
        if (UI.Instance.CheckVersion())
        {
            // When the stored version is older than the built-in one, the built-in version is
            // stored, so the next show compares equal and CheckNewUpdate returns false.
            if (CheckNewUpdate())
            {
                User.Instance.SetSetting("LastAppVersion", "1.1.0.8");
            }
        }

        m_LeftGrid.Reposition();

        SetAnimationVariationEnabled(true);

        if (m_ShouldResetMessageTrigger)
        {
            // Cleared first so this block does not run again until HideMenu sets the flag.
            m_ShouldResetMessageTrigger = false;
            MessageScreens.MessageManager.Instance.ResetTriggerEvent();
            StarterPackPromoPopup.CreateMessage();           
            NotificationsUpsellPopup.CreateMessage();
            // The tile follows the popup's notification state here, and Update hides it again once
            // that state turns false.
            SetStarterPackPromoVisible(UISingletonScreen<StarterPackPromoPopup>.Instance.ShouldShowNotification());
        }

        if (FacebookLoginManager.Singleton.IsLoggedIn())
        {
            GameController.Instance.CheckCollectLeaderboard();
        }

        // Builds badges from gifts already loaded; the handler subscribed below rebuilds them when
        // bulletins load later while the menu is up.
        if (BulletinManager.Instance.giftList.Count > 0)
        {
            CreateGiftBadges();
        }

        // Removing before adding keeps the handler subscribed only once however often ShowMenu
        // runs; HideMenu removes it again.
        BulletinManager.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;
        BulletinManager.Instance.OnBulletinsLoaded += Instance_OnBulletinsLoaded;

        // Main content is shown only once the tutorial is complete; while it is hidden, Update
        // shows the social login button for users without an account.
        m_MainContent.SetActive(GameController.Instance.tutorialComplete);

        LetterPickupManager.Instance.ResetPerRunValues();

        base.ShowMenu();
        ShowScore();

        // Starts the frontend cutscene only when none is current, so a cutscene already playing is
        // not restarted.
        if (String.IsNullOrEmpty(CutsceneManager.Instance.CurrentCutscene))
        {
            CutsceneManager.Instance.PlayCutscene("Frontend");
        }

        if (DateTime.Now.Subtract(m_TimePassed).Minutes >= 15)
        {
            HTR2GlobalConfig.Instance.UpdateGlobalConfig();
            m_TimePassed = DateTime.Now;
        }
    }

    public void ShowSettingsScreen()
    {
        UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
    }

    public void ShowFacebookLogin()
    {
        UISingletonScreen<FacebookUpsellPopup>.Instance.ShowMenu();
    }

    /// <summary>
    /// Left empty and without a call to the base version, so this screen does no extra work on the
    /// frame after it is shown.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
    }

    public override void HideMenu()
    {
        base.HideMenu();
        // Re-arms the one-time popup work for the next ShowMenu.
        m_ShouldResetMessageTrigger = true;
        if (GameController.Instance.tutorialComplete)
        {
            // The first-run flag is stored only once the tutorial is done, so hiding the menu
            // during the tutorial leaves it unset.
            User.Instance.SetSetting("FirstRunComplete", true);
        }

        BulletinManager.Instance.OnBulletinsLoaded -= Instance_OnBulletinsLoaded;
    }

    /// <summary>
    /// Back on the main menu goes to the application's exit callback.
    /// </summary>
    protected override void BackButton()
    {
        UiInstance.ExitApplicationCallback();
    }

    public void Update()
    {
        // All polling below is skipped while the screen is inactive.
        if (IsScreenActive)
        {
            UpdateAdvertAvailable();

            // While the tile is hidden, it is shown only when the manager has an active sale, the
            // popup is ready and the sale's end time is still in the future; in every other case
            // the tile is hidden and the grid laid out again.
            if (!showingFlashSale)
            {
                if (FlashSaleMgr.Instance.HasActiveSale() && UISingletonScreen<FlashSalePopup>.Instance.IsReadyToDisplay())
                {
                    // The sale end is an epoch timestamp; it is converted and compared with
                    // network UTC time, so a sale already past its end stays hidden even while the
                    // manager reports it active.
                    _flashSaleEndTime = EvneDor.FuzzNetTime.EpochToDateTime(FlashSaleMgr.Instance.activeSale.EndTimestamp);

                    if ((_flashSaleEndTime - EvneDor.FuzzNetTime.UtcNow).TotalSeconds > 0)
                    {
                        showingFlashSale = true;
                        m_flashSale.SetActive(true);
                        m_LeftGrid.Reposition();
                        // The countdown label is found once when the tile appears and is reused by
                        // the refresh branch below.
                        flashSaleTimer = m_flashSale.transform.FindInChildren("Timer").GetComponent<UILabel>();
                    }
                    else
                    {
                        showingFlashSale = false;
                        if (m_flashSale.activeInHierarchy)
                        {
                            m_flashSale.SetActive(false);
                            m_LeftGrid.Reposition();
                        }
                    }
                }
                else
                {
                    showingFlashSale = false;
                    if (m_flashSale.activeInHierarchy)
                    {                        
                        m_flashSale.SetActive(false);
                        m_LeftGrid.Reposition();
                    }
                }
            }
            else if (!FlashSaleMgr.Instance.HasActiveSale())
            {
                showingFlashSale = false;
                if (m_flashSale.activeInHierarchy)
                {
                    m_flashSale.SetActive(false);
                    m_LeftGrid.Reposition();
                }
            }
            else if (flashSaleTimer != null)
            {
                flashSaleTimer.text = UISingletonScreen<FlashSalePopup>.Instance.GetTimeRemainString();
            }

            // Shown only while the main content is hidden, which ShowMenu ties to an incomplete
            // tutorial, and no social account exists.
            m_FacebookLogin.SetActive(!m_MainContent.activeSelf && !FacebookLoginManager.Singleton.HasFacebookAccount());

            if (m_DoubleCoinTimerTile.activeInHierarchy)
            {
                // On the first active frame the label is only cached; the text is set from the
                // next frame on, and the tile is hidden once the timer is no longer valid or the
                // items are bought.
                if (m_DoubleCoinTimerLabel == null)
                {
                    m_DoubleCoinTimerLabel = m_DoubleCoinTimerTile.GetComponentInChildren<UILabel>();
                }
                else if (DoubleCoinsPromoPopup.IsTimerValid() && !DoubleCoinsPromoPopup.ItemsPurchased())
                {
                    m_DoubleCoinTimerLabel.text = DoubleCoinsPromoPopup.GetTimeRemainingAsString();
                }
                else
                {
                    SetDoubleCoinPromoVisible(false);
                }
            }

            if (m_OutfitTimerTile.activeInHierarchy)
            {
                if (m_OutfitTimerLabel == null)
                {
                    m_OutfitTimerLabel = m_OutfitTimerTile.GetComponentInChildren<UILabel>();
                }
                else if (UISingletonScreen<OutfitPromoPopup>.Instance.IsTimerValid() && !UISingletonScreen<OutfitPromoPopup>.Instance.ItemsPurchased())
                {
                    m_OutfitTimerLabel.text = UISingletonScreen<OutfitPromoPopup>.Instance.GetTimeRemainingAsString();
                }
                else
                {
                    SetOutfitPromoVisible(false);
                }
            }

            if (m_StarterPackTile.activeInHierarchy)
            {
                // Unlike the two tiles above, the label is written in the same frame it is cached.
                if (m_StarterPackTimerLabel == null)
                {
                    m_StarterPackTimerLabel = m_StarterPackTile.GetComponentInChildren<UILabel>();
                }

                if (UISingletonScreen<StarterPackPromoPopup>.Instance.ShouldShowNotification())
                {
                    m_StarterPackTimerLabel.text = UISingletonScreen<StarterPackPromoPopup>.Instance.GetTimeRemainingAsString();
                }
                else
                {
                    SetStarterPackPromoVisible(false);
                }
            }

            // Cloud state is checked on every frame the menu is active, and each pending action
            // opens its own screen.
            switch (User.Instance.CloudActionRequired)
            {
                case User.eCloudActionRequired.ConflictResolution:
                    User.Instance.GetCloudConflictResolutionScreen().ShowMenu();
                    break;

                case User.eCloudActionRequired.NotifyClientUpdateRequired:
                    User.Instance.GetCloudNotifyUpdateScreen().ShowMenu();
                    break;

                case User.eCloudActionRequired.None:
                    // Do nothing
                    break;
            }
        }
    }

    /// <summary>
    /// Hides the menu before the intro cutscene starts; the cutscene callbacks below carry the
    /// start sequence on.
    /// </summary>
    public void Callback_StartGame()
    {
        HideMenu();
        PlayEndlessStartCallback();
    }

    private void Instance_OnBulletinsLoaded()
    {
        if (BulletinManager.Instance.giftList.Count > 0)
        {
            CreateGiftBadges();
        }
    }

    public void CreateGiftBadges()
    {
        // Old paths are removed first so repeated calls, such as one from ShowMenu and one from a
        // bulletin load, do not stack duplicate badges.
        if (giftBoxBadges != null)
        {
            for (int i = 0; i < giftBoxBadges.Length; i++)
            {
                BadgeManager.Instance.RemoveBadgePath(giftBoxBadges[i]);
            }
        }

        giftBoxBadges = new BadgeManager.BadgePath[BulletinManager.Instance.giftList.Count];
        for (int i = 0; i < BulletinManager.Instance.giftList.Count; i++)
        {
            // Each gift gets a path from the main menu's leaderboards button through the social
            // menu to its own entry; with three gifts the entries are GiftEntry_0, GiftEntry_1 and
            // GiftEntry_2.
            giftBoxBadges[i] = BadgeManager.Instance.AddPath("MainMenu", "Leaderboards", BadgeManager.EBadgeType.BasicBadge).
                                                     AddPath("InnerSocialMenu", "Gifts").
                                                     AddPath("Gifts", "GiftEntry_" + i);
            giftBoxBadges[i].FinalizePath();
        }

        // Refreshes this screen's panel so the rebuilt badges show at once.
        BadgeManager.Instance.RefreshBadgesForScreen(GetPanel(m_ScreenName));
    }

    private static bool MenuAdAvailable()
    {
        return HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.MENU_OFFERS);
    }

    void CheckForCharacterGifts()
    {
        // Returns early after a completed pass and until the bonus character is unlocked.
        if (_createdBadges || !CharacterManager.Instance.IsBonusCharacterUnlocked())
        {
            return;
        }
        for (var i = 0; i < StoreNames.Length; ++i)
        {
            StoreFront sf = StoreManager.Instance.FindStoreFront(StoreNames[i].StoreFront);
            for (int j = 0; j < sf.Items.Length; ++j)
            {
                StoreItem item = sf.Items[j];
                for (int k = 0; k < item.Rewards.Length; ++k)
                {
                    // A gift is an item whose reward is an object-tag reward tagged "Gift" and
                    // that the user has not bought; the badge function runs once per such reward,
                    // so an item with two of them is passed twice.
                    var ort = item.Rewards[k] as EvneDor.HugoTrollRace2.StoreItems.ObjectTagRewardPackage;
                    if (ort != null && ort.Tag == "Gift" && !User.Instance.CheckPurchase(item.ItemId))
                    {
                        StoreNames[i].AddBadgeFn(item, StoreNames[i].ButtonName);
                    }
                }
            }
        }
        BadgeManager.Instance.RefreshBadgesForScreen(GetPanel(m_ScreenName));
        _createdBadges = true;
    }

    /// <summary>
    /// Takes the character name from the text before the first underscore with the trailing
    /// "Character" removed, so "FooCharacter_Hat" gives "Foo"; a prefix without "Character" gives
    /// null. It then adds a badge path from the main menu's character button through the
    /// accessory's headgear button and info button to the purchase button, with the info step shown
    /// only while the character page's handler accepts this item.
    /// </summary>
    public static void AddAccessoryBadge(StoreItem item, string buttonName = "Collect")
    {
        Character page = UISingletonScreen<Character>.Instance;
        int ib = item.Name.IndexOf('_');
        string charName = item.Name.Substring(0, ib);
        if (charName.Contains("Character"))
        {
            charName = charName.Substring(0, charName.Length - "Character".Length);
        }
        else
        {
            charName = null;
        }
        // Items whose character name matches this one get no badge until the bonus character is
        // unlocked.
        if (charName == "Hugo" && !CharacterManager.Instance.IsBonusCharacterUnlocked())
        {
            return;
        }
        // When the prefix lacks "Character", charName is null and so is shortName.
        string shortName = charName;

        StoreItem characterItem = StoreManager.Instance.FindItemName("Character", "Character" + 
                              string.Format("{0:00}", Array.IndexOf(CharacterManager.Instance.CharacterNames, charName)));

        BadgeManager.ScreenButtonReferenceWithCallback.IsBadgeVisible isVisible = (r) =>
        {
            return page.BadgeActiveHandler_CharacterIs(shortName);
        };

        BadgeManager.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge).
                              AddPath("CharacterScreenTop", "Headgear_" + item.ItemId).
                              AddPath("CharacterScreenTop", "ManagedButton AccessoryInfoOpen", (r) =>
        {
            return page.BadgeActiveHandler_CurrentSkateboardItem(item);
        }).
                        AddPath("Accessory InfoWindow", "Purchase").
                        FinalizePath();
    }

    /// <summary>
    /// Only upgrade items get a badge. For "FooCharacter_Board_Upgrade3", the level is 3, read from
    /// the final character alone, so it must be a single digit; the base skateboard name
    /// "FooCharacter_Board" comes from the text before the last underscore, and the character "Foo"
    /// from the text before the first underscore.
    /// </summary>
    public static void AddSkateboardBadge(StoreItem item, string buttonName = "Collect")
    {
        if (item.Name.Contains("_Upgrade"))
        {
            Character page = UISingletonScreen<Character>.Instance;
            int level = item.Name[item.Name.Length - 1] - '0';
            int ib = item.Name.LastIndexOf('_');
            string skateboardItemName = item.Name.Substring(0, ib);
            // The base skateboard item supplies the item id for the skateboard button and the item
            // that the expand button's handler checks.
            StoreItem it = StoreManager.Instance.FindItemName("Skateboard", skateboardItemName);
            ib = item.Name.IndexOf('_');

            string charName = item.Name.Substring(0, ib);
            if (charName.Contains("Character"))
            {
                charName = charName.Substring(0, charName.Length - "Character".Length);
            }
            else
            {
                charName = null;
            }
            if (charName == "Hugo" && !CharacterManager.Instance.IsBonusCharacterUnlocked())
            {
                return;
            }
            string shortName = charName;

            StoreItem characterItem = StoreManager.Instance.FindItemName("Character", "Character" +
                                  string.Format("{0:00}", Array.IndexOf(CharacterManager.Instance.CharacterNames, charName)));

            // The top step is gated on the character page showing this character, and the expand
            // step on the current skateboard being the base item; the path ends at the upgrade
            // button for the parsed level.
            BadgeManager.Instance.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge, (r) =>
            {
                return page.BadgeActiveHandler_CharacterIs(shortName);
            }).
                                  AddPath("CharacterScreenBottom", "Skateboard_" + it.ItemId).
                                  AddPath("CharacterScreenBottom", "BottomExpand", (r) =>
                                  {
                                     return page.BadgeActiveHandler_CurrentSkateboardItem(it);
                                  }).
                                  AddPath("Skateboard InfoWindow", "Upgrade_" + level).
                                  FinalizePath();
        }
    }

    private bool CheckNewUpdate()
    {
        string lastVersion = null;
        var s = User.Instance.GetSetting("LastAppVersion", out lastVersion);
        if (!s)
        {
            User.Instance.SetSetting("LastAppVersion", "1.1.0.8");
            return true;
        }

        string[] lastSplit = lastVersion.Split('.');
        string[] currentSplit = "1.1.0.8".Split('.');

        int last = 0, current = 0;
        for (int i = 0; i < lastSplit.Length; ++i)
        {
            if (int.TryParse(lastSplit[i], out last) && int.TryParse(currentSplit[i], out current))
            {
                if (current < last)
                {
                    return false;
                }
                if (current > last)
                {
                    return true;
                }
            }
            else
            {
                // failure 
                return false;
            }
        }
        return false;
    }
	// simple "test" functions pretty much - used for testing popups - user will never click these buttons
	private void DebugOpenRateMe()
    {
        UISingletonScreen<RateMeScreen>.Instance.ShowMenu();
    }

    /// <summary>
    /// Requests an advert only when the menu sector has one; the outcome arrives in
    /// AdDisplayCallback.
    /// </summary>
    public void ShowVideoAd()
    {
        if(MenuAdAvailable())
        {
            HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.MENU_OFFERS, AdDisplayCallback);
        }
    }

    private void AdDisplayCallback(AdvertDisplayResult lObj)
    {
        // Any result other than a completed advert shows an error message and grants no reward.
        if (lObj != AdvertDisplayResult.Complete)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"), null, null);
            return;
        }
        MysteryBoxManager.Instance.RewardDailyVideoAd();

        int vidCount = 0;

        // The video count held in settings is logged as the event's value.
        User.Instance.GetSetting("LastGemVideoCount", out vidCount);
        MetricsManager.LogGoogleEvent("DailyVideoAd", "Count", vidCount);
    }

    public void DownloadUpdate()
    {
        Application.OpenURL(m_GooglePlayURL);
    }

    public void HideUpdateAvailable()
    {
        UISingletonScreen<UpdateAvailablePopup>.Instance.HideMenu();
    }

    public void HideNewContentPopup()
    {
        UISingletonScreen<NewContent>.Instance.HideMenu();
    }

    /// <summary>
    /// Shows exactly one of the two reward icons on the watch-video button, chosen by the mystery
    /// box manager's free reward type.
    /// </summary>
    public void SetVideoReward()
    {
        if (MysteryBoxManager.Instance.FreeRewardType())
        {
            m_watchVideoIconGems.SetActive(true);
            m_watchVideoIconMysteryBox.SetActive(false);
        }
        else
        {
            m_watchVideoIconGems.SetActive(false);
            m_watchVideoIconMysteryBox.SetActive(true);
        }
    }

    public void SetAnimationVariationEnabled(bool lEnabled)
    {
    }

    /// <summary>
    /// Acts only on a change, so the grid is flagged for layout only when the tile actually appears
    /// or disappears; the starter pack and outfit versions below follow the same rule.
    /// </summary>
    public void SetDoubleCoinPromoVisible(bool lEnabled)
    {
        if (m_DoubleCoinTimerTile.activeInHierarchy != lEnabled)
        {
            m_DoubleCoinTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
    }

    public void SetStarterPackPromoVisible(bool lEnabled)
    {
        if (m_StarterPackTile.activeInHierarchy != lEnabled)
        {
            m_StarterPackTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
    }

    public void SetOutfitPromoVisible(bool lEnabled)
    {
        if (m_OutfitTimerTile.activeInHierarchy != lEnabled)
        {
            m_OutfitTimerTile.SetActive(lEnabled);
            m_LeftGrid.repositionNow = true;
        }
    }

    public void OpenShopMain()
    {
        // Opens the main shop as a full screen, with isPopup set to false.
        ShopMain SScreen = ShopBaseSingleton<ShopMain>.Instance;
        ShopMain.OpenOptions SOptions = new ShopMain.OpenOptions();
        SOptions.isPopup = false;
        SScreen.ShowMenuWithOptions(SOptions);
    }

    public void OpenDoublerPromoWindow()
    {
        UISingletonScreen<DoubleCoinsPromoPopup>.Instance.ShowMenu();
    }

    public void OpenOutfitPromoWindow()
    {
        UISingletonScreen<OutfitPromoPopup>.Instance.ShowMenu();
    }

    public void OpenFlashSale()
    {
        UISingletonScreen<FlashSalePopup>.Instance.ShowMenu();
    }

    public void OpenStarterPack()
    {
        UISingletonScreen<StarterPackPromoPopup>.Instance.ShowMenu();
    }

    public void OpenAwards()
    {
        DisplayPanel("Awards");
    }

    public void SetCharacterToRonaldo()
    {
    }

    /// <summary>
    /// Sets up the purchase tutorial UI and hides its blackout, then rewires the cloned object so a
    /// double-click advances the tutorial while its button's click handlers are cleared.
    /// </summary>
    public void HideBlackout()
    {
        UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
        UISingletonScreen<PurchaseTutorial>.Instance.blackoutPrefab.SetActive(false);
        UIEventTrigger objectEventTrigger = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIEventTrigger>();
        UIButton objectButton = UISingletonScreen<PurchaseTutorial>.Instance.clone.GetComponentInChildren<UIButton>();
        objectEventTrigger.onDoubleClick.Add(new EventDelegate(UISingletonScreen<PurchaseTutorial>.Instance, "NextStep"));
        objectButton.onClick.Clear();
    }

    public void ResetTime()
    {
        // Normal time scale and running control are restored before the tutorial moves to its next
        // step.
        Time.timeScale = 1f;
        // put hugo back into the game
        FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Running;
        UISingletonScreen<PurchaseTutorial>.Instance.NextStep();
    }

    #region Cutscenes

    public void PlayEndlessStartCallback()
    {
        // Starts the intro cutscene part-way in, at m_IntroStartTime seconds; the restart version
        // below shows the score first and uses m_IntroReStartTime.
        CutsceneManager.Instance.PlayCutscene("GameIntro");

        CutsceneManager.Instance.SetCutsceneTime(m_IntroStartTime);
    }

    public void RestartEndlessStartCallback()
    {
        ShowScore();      
        CutsceneManager.Instance.PlayCutscene("GameIntro");

        CutsceneManager.Instance.SetCutsceneTime(m_IntroReStartTime); 
    }

    public void IntroLoad_Callback()
    {
        // The cutscene is paused here and resumed at the end of PlayEndless, so it holds still
        // while the track finishes loading.
        CutsceneManager.Instance.PauseCutscene();
        StartCoroutine(PlayEndless());
    }

    private IEnumerator PlayEndless()
    {
        // Stepping the inner enumerator by hand and yielding each value runs the track setup
        // inside this coroutine, so the steps below wait until it finishes.
        IEnumerator enumerator = GameController.Instance.FinishInitialisingTrack();
        while (enumerator.MoveNext())
        {
            yield return enumerator.Current;
        }
        yield return null;
        UiInstance.ResetGame();
        FFEndlessRunnerBase<HugoController>.Instance.NewGame();
        ChallengeManager.Instance.ResetSingleRunStats();
        GameController.Instance.GameIntro();
        // Asset unloading, pickup preparation and font preparation are handed to PLayClearInvoke
        // through InvokeFrameFF.
        this.InvokeFrameFF("PLayClearInvoke", 2);
        if (GameController.Instance.tutorialComplete)
        {
            MissionManager.Instance.ToastCurrentProgress();
        }
        MessageManager.Instance.OnNewRunStarted();

        // wait for pickups to generate
        int invokes = 0;
        // Yields three times, as invokes is 0, 1 and 2 before the test fails, giving pickups time
        // to generate before the cutscene resumes.
        while (invokes++ < 3)
        {
            yield return new WaitForSeconds(0);
        }
        CutsceneManager.Instance.ResumeCutscene();
    }

    public void PLayClearInvoke()
    {
        Resources.UnloadUnusedAssets();
        PickupManager.Instance.PreparePickups();
        UiInstance.PrepareDynamicFont();
    }

    private void ShowScore()
    {
        // The score's parent object is shown here and hidden again by IntroCleanup_Invoke.
        m_ScoreTextMesh.text = User.Instance.BestScore.ToString();
        m_ScoreTextMesh.transform.parent.gameObject.SetActive(true);
    }
    #endregion

    #region Cutscene Callbacks

    public void IntroCutsceneEndCallback()
    {
        // Cleanup runs 1.5 seconds later, so the cutscene stops and the score hides after the
        // endless run has started.
        Invoke("IntroCleanup_Invoke", 1.5f);
        GameController.Instance.StartEndless();
        ChallengeManager.Instance.m_CanShowRewards = true;
        EffectsManager.Instance.PlayCurrentEffectMusic();
        EffectsManager.Instance.PlayCurretZoneParticles();
    }

    public void IntroCleanup_Invoke()
    {
        CutsceneManager.Instance.StopCutscene();
        m_ScoreTextMesh.transform.parent.gameObject.SetActive(false);
    }

    #endregion

    #region MenuButtons

    public void ChangeOutfitCallback()
    {
        UISingletonScreen<Character>.Instance.ShowOutfitScreen();
    }

    public void ChangeTrolleyCallback()
    {
        UISingletonScreen<Character>.Instance.ShowTrolleyScreen();
    }

    public void BoostsCallback()
    {
        UISingletonScreen<Character>.Instance.ShowBoostScreen();
    }

    public void StoreCallback()
    {
        ShopBaseSingleton<ShopMain>.Instance.ShowMenu();
    }

    public void GoalsCallback()
    {
        UISingletonScreen<GoalsMenu>.Instance.ShowMenu();
    }

    #endregion

    #region Experimental Purchase screen

    public void IAPTestCallback()
    {
        UISingletonScreen<DoubleGemsPopup>.Instance.ShowMenu();
    }

    #endregion

    #region Leaderboards

    public void OpenFriendsLeaderboardCallback()
    {
        UISingletonScreen<FriendsLeaderboard>.Instance.ShowMenu();
    }

    #endregion

}
