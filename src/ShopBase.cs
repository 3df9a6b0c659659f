/*
 * Builds the shop screen's item grid one tab at a time from store fronts that the store manager
 * looks up by name. SelectTab calls a Populate method only when the tab changes or a rebuild is
 * forced. Each Populate clears the grid through ResetTab, adds tiles through _CreateTile or the
 * IAP pack template, and ends with ResetList to lay the table out again. Buy buttons are wired by
 * SetupBuyButtonFull to PurchaseCallback, and OnPurchaseComplete may move a bought BoostIAP tile
 * on to the next pack. Showing the screen loads the earn-coins links from the global config and
 * disables the centering components; hiding it raises OnHidden and destroys the grid's children.
 */
using UnityEngine;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.StoreItems;
using System.Collections.Generic;
using System;
using System.Linq;
using BrivaRo.Adverts;


/// <summary>
/// Abstract, so a concrete screen such as ShopMain derives from it through ShopBaseSingleton and
/// can override SelectTab to add its own per-tab presentation.
/// </summary>
public abstract class ShopBase : UIScreen
{
  /// <summary>
  /// None is the starting value of m_CurrentTab, so the first SelectTab call for any real tab
  /// always rebuilds. CurrencyCoins and CurrencyGems build the same combined list.
  /// </summary>
  public enum ETabs
  {
    Boosts,
    EarnCoins,
    CurrencyCoins,
    CurrencyGems,
    Info,
    IAPPacks,
    None,
  }

  /// <summary>
  /// One external link in the earn-coins tab. Its localisationID also serves as a User setting key,
  /// and a true value under that key hides the entry.
  /// </summary>
  public class EarnCoinsData
  {
    public enum ERewardType
    {
      Coins,
      Gems
    }
    public string localisationID;
    public string url;
    public int reward;
    public ERewardType rewardType;
    public Color colour;
  }

  /// <summary>
  /// One config-driven offer row in the earn-coins tab. Its uniqueID forms the tile name, for
  /// example "Waterfall_abc" for uniqueID "abc".
  /// </summary>
  public class EarnCoinsWaterfall
  {
    public string localisationID;
    public string rewardType;
    public int reward;
    public int rechargeTime;
    public string uniqueID;
    public Color colour;
  }

  /// <summary>
  /// Matched against each store item's meta tags in PopulateShopTab to split the "Currency" store
  /// front into gem and coin items.
  /// </summary>
  public const string kTag_ShopTag_Coins = "ShopTab_Coins";
  public const string kTag_ShopTag_Gems = "ShopTab_Gems";


  // references
  [HeaderAttribute("Global")]
  public UITable m_storeGrid;
  public GameObject m_shopItemPrefab;
  public GameObject m_StoreItemTemplate;
  public GameObject m_storeHeadingPrefab;
  public GameObject m_iapPackTemplate; // holds references for the store IAP items templates
  [SerializeField]
  protected UIScrollView m_GridScrollView;

  /// <summary>
  /// Item names in the BoostIAP front that form a tier chain. With tiers A (bought), B and C, the
  /// pack tab shows A and B and skips C.
  /// </summary>
  public string[] m_TieredIAP;


  [HeaderAttribute("China Build")]
  public GameObject m_InfoTabRoot;
  public GameObject m_InfoButton;
  public GameObject m_EarnCoinsButton;
  public string[] m_TieredIAPChina;
  public GameObject m_ChinaTelecomButtonsRoot;

  // sfx
  [HeaderAttribute("Sounds")]
  public AudioClip m_coinsSpendSound;
  public AudioClip m_gemsSpendSound;
  public AudioClip m_iapSpendSound;

  /// <summary>
  /// Raised after base.HideMenu but before the grid's children are destroyed.
  /// </summary>
  public System.Action<ShopBase> OnHidden;
  /// <summary>
  /// When true, both ShowMenu_InvokeNextFrame overrides skip the normal first-time setup. ShopMain
  /// clears it and reselects the current tab without forcing a rebuild.
  /// </summary>
  protected bool m_RestorePanel = false;

  private ShopBase.EarnCoinsWaterfall m_ActiveVideoOffer;

  protected ETabs m_CurrentTab = ETabs.None;

  /// <summary>
  /// Default links. They are used until ShowMenu finds non-null EarnCoinsLinks in the global
  /// config, which then replace the whole array.
  /// </summary>
  private ShopBase.EarnCoinsData[] m_EarnCoinsList = new ShopBase.EarnCoinsData[] {
    new ShopBase.EarnCoinsData() { localisationID = "EarnCoins_HGFacebook", url = @"https://social.example/game-page", reward = 300 },
    new ShopBase.EarnCoinsData() { localisationID = "EarnCoins_FFFacebook", url = @"https://social.example/studio-page", reward = 300 },
    new ShopBase.EarnCoinsData() { localisationID = "EarnCoins_YouTube", url = @"https://video.example/channel/studio-channel?sub_confirmation=1", reward = 300 },
    new ShopBase.EarnCoinsData() { localisationID = "EarnCoins_Twitter", url = @"https://microblog.example/game-account", reward = 300 },
    new ShopBase.EarnCoinsData() { localisationID = "EarnCoins_FFTwitter", url =  @"https://microblog.example/studio-account", reward = 300 },
  };

  /// <summary>
  /// The config array replaces the defaults before the base class shows the screen, so a later
  /// PopulateEarnCoinsTab sees it.
  /// </summary>
  public override void ShowMenu()
  {
    ShopBase.EarnCoinsData[] earnCoinsLinks = HTR2GlobalConfig.Instance.EarnCoinsLinks;
    if(earnCoinsLinks != null)
    {
      m_EarnCoinsList = earnCoinsLinks;
    }
    base.ShowMenu();
  }

  /// <summary>
  /// Runs one frame after showing. The base call comes first, and the restore case returns before
  /// the centering components are touched.
  /// </summary>
  public override void ShowMenu_InvokeNextFrame()
  {
    base.ShowMenu_InvokeNextFrame();
    // update store for first time?
    if (m_RestorePanel == true)
      return;

    // disable UI center because we want to put our own stuff into it.
    // When we are ready we'll re-enable it.
    UICenterOnChild[] children = this.GetComponentsInChildren<UICenterOnChild>(true);
    // The true argument to GetComponentsInChildren includes inactive children, so every
    // UICenterOnChild under the screen is switched off. ShopMain re-enables one only while
    // scrolling to a mystery box.
    for(int child = 0; child < children.Length; ++child)
    {
      children[child].enabled = false;
    }

    if(m_EarnCoinsButton)
    {
      // An unset config flag counts as false, which hides the button.
      m_EarnCoinsButton.SetActive(HTR2GlobalConfig.Instance.EarnCoinsEnabled.GetValueOrDefault(false));
    }
  }

  public override void Start()
  {
    base.Start();
    // The Info tab button is removed on every start.
    DestroyTabButton(m_InfoButton);
  }

  private void DestroyTabButton(GameObject lRoot)
  {
    if (lRoot)
    {
      // Detaching first takes the button out of the hierarchy at once, because Destroy only takes
      // effect at the end of the frame.
      lRoot.transform.parent = null;
      GameObject.Destroy(lRoot);
    }
  }

  public override void HideMenu()
  {
    base.HideMenu();
    if (OnHidden != null)
      OnHidden(this);

    // destroy items
    if (m_storeGrid)
      Generic.DestroyChildren(m_storeGrid.gameObject);
  }

  // Select the specified tab. Refresh is true if required to rebuild.
  protected virtual void SelectTab(ETabs tab, bool forceRebuild = false)
  {
    // Selecting the tab that is already current does nothing unless forceRebuild is true. For
    // example, tapping Boosts twice builds the grid once.
    if (m_CurrentTab != tab || forceRebuild == true)
    {
      switch (tab)
      {
        case ETabs.Boosts:
          PopulateBoostsTab(m_storeGrid);
          break;
        case ETabs.EarnCoins:
          PopulateEarnCoinsTab(m_storeGrid);
          break;
        // Gems items are added first and clear the grid. Coins items are then appended without
        // clearing, so gems come before coins.
        case ETabs.CurrencyCoins:
        case ETabs.CurrencyGems:
          PopulateShopTab(m_storeGrid, true, kTag_ShopTag_Gems);
          PopulateShopTab(m_storeGrid, false, kTag_ShopTag_Coins);
          break;
        case ETabs.Info:
          PopulateInfoTab(m_storeGrid);
          break;
        case ETabs.IAPPacks:
          PopulateIAPPacksTab(m_storeGrid);
          break;
      }

      // Recorded even for tabs with no case, such as None.
      m_CurrentTab = tab;
    }
  }

  /// <summary>
  /// Used by every Populate method except the coins pass of the currency tabs. It also hides the
  /// info root so grid tiles and info content are not shown together.
  /// </summary>
  void ResetTab()
  {
    Generic.DestroyChildren(m_storeGrid.gameObject);
    if(m_InfoTabRoot)
        m_InfoTabRoot.SetActive(false);
  }

  /// <summary>
  /// The info tab uses the prebuilt m_InfoTabRoot instead of grid tiles. The operator buttons
  /// appear only when the SDK helper reports the exact string "ChinaTelecom".
  /// </summary>
  void PopulateInfoTab(UITable lStoreGrid)
  {
    ResetTab();
    bool isChinaBuild = SingletonMonoBehaviour<WelsaNoSDKHelper>.Instance.GetOperator() == "ChinaTelecom";
    m_ChinaTelecomButtonsRoot.SetActive(isChinaBuild);
    m_InfoTabRoot.SetActive(true);
  }

  /// <summary>
  /// Keeps a store item when any one of its meta tags appears in lAnyShopTag. lClearItems chooses
  /// whether to empty the grid first or append to it.
  /// </summary>
  void PopulateShopTab(UITable lStoreGrid, bool lClearItems, params string[] lAnyShopTag)
  {
    if (lClearItems) { ResetTab(); }

    StoreFront shopFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Currency");
    if (shopFront == null) { return; }

    // If the "Currency" store front is missing, nothing is added and ResetList is skipped.
    StoreItem[] shopItems = shopFront.Items.Where(lItem => lItem.GetMetaTags().Any(lMetaTag => lAnyShopTag.Contains(lMetaTag))).ToArray();
    StoreItemTile storeTile = null;
    for(int i = 0; i < shopItems.Length; ++i)
    {
      StoreItem item = shopItems[i];

      if(!item.ItemEnabled)
          continue;
      
      // We have a custom reward type for controlling tutorial shiny backgrounds
      // Because of this we only want to show these items during the tutorial.
      // Check here if this item is for controlling the Shiny object in the tutorial.
      if(item.Rewards.Any(lReward=>lReward.GetType() == typeof(ObjectTagRewardPackage)))
      {
        // Only the first ObjectTagRewardPackage on the item decides whether it is a tutorial item.
        ObjectTagRewardPackage objectReward = item.Rewards.First(lReward=>lReward.GetType() == typeof(ObjectTagRewardPackage)) as ObjectTagRewardPackage;
        
        // If the item we are currently looking at is for the tutorial
        // check if the tutorial is active. If it isn't we can skip the current item.
        if(objectReward.Tag == "Tutorial" && (PurchaseTutorial.Instance == null || !PurchaseTutorial.Instance.IsTutorialActive()))
        {
          continue;
        }
      }

      // The tile is named by formatting the prefix with ItemId, for example "Currency_7";
      // item.Name is ignored here.
      storeTile = _CreateTile(m_StoreItemTemplate, item, item.Name, "Currency_{0}", lStoreGrid);
      storeTile.Init(item, shopFront.Name);
    }

    ResetList(lStoreGrid);
  }

  /// <summary>
  /// Tiles are added in this order: ad waterfall offers, then the FacebookOffer tile, then untapped
  /// links. All are made with a null StoreItem, so each is named after its itemName.
  /// </summary>
  void PopulateEarnCoinsTab(UITable lStoreGrid)
  {
    ResetTab();
    StoreItemTile storeTile = null;
    // Waterfall offers appear only while the MENU_OFFERS ad sector is available.
    if(HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.MENU_OFFERS))
    {
      for(int i = 0; i < HTR2GlobalConfig.Instance.EarnCoinsWaterfall.Length; ++i)
      {
        var waterfallData = HTR2GlobalConfig.Instance.EarnCoinsWaterfall[i];
        storeTile = _CreateTile(m_StoreItemTemplate, null, string.Format("Waterfall_{0}", waterfallData.uniqueID), string.Empty, lStoreGrid);
        storeTile.Init(waterfallData);
      }
    }
    // The FacebookOffer tile appears only if the user has never logged in, as reported by
    // hasFBLoggedInEver.
    if(!GameController.Instance.hasFBLoggedInEver)
    {
      storeTile = _CreateTile(m_StoreItemTemplate, null, "FacebookOffer", string.Empty, lStoreGrid);
      storeTile.InitAsFacebook();
    }
    for(int i = 0; i < m_EarnCoinsList.Length; ++i)
    {
      bool tapped = false;
      // Reads a bool setting keyed by the link's localisationID; true hides the link.
      User.Instance.GetSetting(m_EarnCoinsList[i].localisationID, out tapped);
      if(tapped)
      {
        continue;
      }
      storeTile = _CreateTile(m_StoreItemTemplate, null, string.Format("Earn_{0}", m_EarnCoinsList[i].localisationID), string.Empty, lStoreGrid);
      storeTile.Init(m_EarnCoinsList[i]);
    }
    ResetList(lStoreGrid);
  }

  /// <summary>
  /// Builds one IAPPackItemTile per enabled BoostIAP item. It skips the two named special packs and
  /// any tier after the first unbought one, and instantiates the template directly instead of going
  /// through _CreateTile.
  /// </summary>
  public void PopulateIAPPacksTab(UITable lStoreGrid)
  {
    ResetTab();

    StoreFront store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("BoostIAP");
    if (store != null)
    {
      List<Transform> iapObjects = new List<Transform>();
      bool hasAvailableTier = false;
      for (int i = 0; i < store.Items.Length; ++i)
      {
        if (store.Items[i].ItemEnabled)
        {
          // Checked before the name filter so the result can be passed to the tile's Init.
          bool purchased = User.Instance.CheckPurchase(store.Items[i].ItemId);
          if (store.Items[i].Name == "SkateboardPack" || store.Items[i].Name == "GemDoubler")
          {
            continue;
          }

          if (Array.Find(m_TieredIAP, s => s == store.Items[i].Name) != null)
          {
            if (hasAvailableTier)
            {
              continue;
            }

            // Only an unbought tier closes the chain. Bought tiers before it stay visible.
            if (!purchased)
              hasAvailableTier = true;
          }

          GameObject instance = GameObject.Instantiate(m_iapPackTemplate) as GameObject;
          IAPPackItemTile iapTile = instance.GetComponent<IAPPackItemTile>();
          iapTile.Init(store.Items[i], store.Name, purchased);
          iapObjects.Add(instance.transform);
        }
      }

      // Tiles are attached in the reverse of store order.
      for (int i = iapObjects.Count - 1; i >= 0; --i)
      {
        Generic.ObjectAttach(iapObjects[i], lStoreGrid.transform);
      }
    }

    ResetList(lStoreGrid);

    //We do this the frame after, so that all the tiles have instantiated themselves
    this.InvokeFrameFF("RefreshBadges", 1, new object[0]);
  }

  /// <summary>
  /// Looks up the panel by the name "Shop Window", so badges refresh only if a panel with that name
  /// exists.
  /// </summary>
  public void RefreshBadges()
  {
    //We need to refresh the badge manager
    BadgeManager.Instance.RefreshBadgesForScreen(UI.Instance.GetPanel("Shop Window"));
  }

  /// <summary>
  /// Adds every enabled item in the "Boosts" front, then one tile for each ePickups value from Hugo
  /// up to, but not including, _END.
  /// </summary>
  public void PopulateBoostsTab(UITable lStoreGrid)
  {
    ResetTab();

    // Add Boosts
    StoreItemTile storeTile = null;
    StoreFront store = null;

    store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Boosts");
    if (store != null)
    {
      for (int i = 0; i < store.Items.Length; ++i)
      {
        if (store.Items[i].ItemEnabled)
        {
          storeTile = _CreateTile(m_StoreItemTemplate, store.Items[i], store.Items[i].Name, "Boosts_{0}", lStoreGrid);
          storeTile.Init(store.Items[i], store.Name);
        }
      }
    }
    // Add Upgrades
    store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Upgrades");
    if (store != null)
    {
      int currentLevel = 0;
      StoreItem item = null;
      for(ePickups pickUp = ePickups.Hugo; pickUp < ePickups._END; ++pickUp)
      {
        // The stored level defaults to 0 when unset (assumed from the initialiser), and the tile
        // offers the next level.
        SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Upgrade_{0}", pickUp.ToString()), out currentLevel);
       
        item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(store, pickUp.ToString(), currentLevel + 1);
        // Steps down when no next level exists. For example, at level 3 with no level-4 item, it
        // looks up level 3 and stops if that is found, so a maxed upgrade shows its top item. At
        // level 0 with no level-1 item, the loop is skipped and the failure is logged.
        while(item == null && currentLevel > 0)
        {
          item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemUpgrade(store, pickUp.ToString(), currentLevel);
          --currentLevel;
        }
        if (item != null && item.ItemEnabled)
        {
          // _CreateTile names the tile "Upgrade_<ItemId>", and the next lines rename it to the
          // pickup name, such as "Hugo".
          storeTile = _CreateTile(m_StoreItemTemplate, item, pickUp.ToString(), "Upgrade_{0}", lStoreGrid);
          storeTile.Init(item, store.Name);
          storeTile.name = pickUp.ToString();
        }
        else
        {
          MoonBug.Log(string.Format("[Shop] Failed to find upgrade StoreItem for {0} ", pickUp), false);
        }
      }
    }

    ResetList(lStoreGrid);
  }

  /// <summary>
  /// Lays out the table again and, when an FFGrid is attached, resets its scroll position and
  /// starts a new list. Each Populate ends here.
  /// </summary>
  void ResetList(UITable lStoreGrid)
  {
    lStoreGrid.Reposition();
    FFGrid grid = lStoreGrid.GetComponent<FFGrid>();
    if (grid != null)
    {
      grid.ResetPosition();
      grid.NewList();
    }
  }

  /// <summary>
  /// Adds a heading under the grid, named "Upgrades" plus itemName and labelled with the localised
  /// itemName. The prefab must contain a UILabel.
  /// </summary>
  void SetupTitle(GameObject lPrefab, string itemName)
  {
    GameObject title = GameObject.Instantiate(lPrefab) as GameObject;
    UIUtil.SetLayerRecursive(title, m_storeGrid.transform.gameObject.layer);
    title.name = string.Format("Upgrades{0}", itemName);
    Transform titleTrans = title.transform;
    Generic.ObjectAttach(titleTrans, m_storeGrid.transform);

    title.GetComponentInChildren<UILabel>().text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(itemName);
  }

  // Setup a simple button with one callback to buy the item, plus optional remaining price label
  public void SetupBuyButtonFull(UIButton lButtonRoot, StoreItem lStoreItem, string lStoreFrontName, PriceRewardLabel lPriceLabel = null)
  {
    if (lButtonRoot == null) { return; }

    // register the oncomplete handler to our purchase button
    EventDelegate del = null;
    if (lButtonRoot.onClick == null || lButtonRoot.onClick.Count == 0)
    {
      del = new EventDelegate(this, "PurchaseCallback");
    }
    else
    {
      del = new EventDelegate(lButtonRoot.onClick[0].target, lButtonRoot.onClick[0].methodName);
    }
    del.parameters[0].value = lStoreItem;
    lButtonRoot.onClick = new List<EventDelegate>() { del };

    SetupBuyButtonSounds(lButtonRoot, lStoreItem);

    if (lPriceLabel != null)
    {
      lPriceLabel.SetFromItem(lStoreItem);
    }
  }

  /// <summary>
  /// Chooses the click sound from the type of the item's first cost only. Other cost types keep the
  /// clip already set, and the item needs at least one cost.
  /// </summary>
  public void SetupBuyButtonSounds(UIButton lButtonRoot, StoreItem lStoreItem)
  {
    if (lButtonRoot == null) { return; }

    UIPlaySound buttonAudio = lButtonRoot.GetComponentInChildren<UIPlaySound>();
    if (buttonAudio != null)
    {
      // figure out what sound we want to use for this item. We currently only have sounds for the first purchase cost.
      if (lStoreItem.Costs[0] is CoinPackage)
      {
        buttonAudio.audioClip = m_coinsSpendSound;
      }
      else if (lStoreItem.Costs[0] is GemPackage)
      {
        buttonAudio.audioClip = m_gemsSpendSound;
      }
      else if (lStoreItem.Costs[0] is InAppPurchaseCost)
      {
        buttonAudio.audioClip = m_iapSpendSound;
      }
    }
  }

  /// <summary>
  /// Called through the button's EventDelegate by method name. OnPurchaseComplete runs when the
  /// store manager reports completion.
  /// </summary>
  public void PurchaseCallback(StoreItem lItem)
  {
    SingletonMonoBehaviour<StoreManager>.Instance.Purchase(lItem, OnPurchaseComplete);
  }

  public virtual void OnMoreInfo()
  {
    UISingletonScreen<DisclaimerPopup>.Instance.ShowMenu();
  }

  public virtual void OnMoreGamez()
  {
  }

  /// <summary>
  /// Acts only while the Boosts tab is current and the item's front is "BoostIAP". It finds the
  /// tile by the name "BoostIAP_&lt;ItemId&gt;" and, if found, either moves it on to the next pack
  /// or hides its buy button.
  /// </summary>
  private void OnPurchaseComplete(StoreItem lItem)
  {
    if (m_CurrentTab == ETabs.Boosts)
    {
      StoreFront storeFront = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lItem.ItemId);

      Transform purchasedItem = null;
      int index = -1;

      if (storeFront.Name.Equals("BoostIAP"))
      {
        purchasedItem = m_storeGrid.transform.FindChild(string.Format("BoostIAP_{0}", lItem.ItemId));
        if (purchasedItem != null)
        {
          StoreItemTile iapTile = purchasedItem.GetComponent<StoreItemTile>();
          // A non-consumable pack cannot be bought again, so its button is hidden straight away.
          if (!iapTile.StoreItem.Consumable)
          {
            iapTile.SetBuyButtonVisible(false);
          }

          if (lItem.Name != "GemDoubler")
          {
            // Moves to the next item in the same front. For example, a pack bought at index 2
            // gives index 3, which is used only if it exists and is enabled.
            index = SingletonMonoBehaviour<StoreManager>.Instance.FindItemIndex("BoostIAP", lItem.ItemId);
            index = ++index;                // +1 to index!

            // do we have another item after this one that needs unlocking?
            if (index < storeFront.Items.Length && storeFront.Items[index].ItemEnabled)
            {
              lItem = storeFront.Items[index];
              // Analytics - unlocked next IAP package
              var eventName = "Unlocked IAP pack";
              Dictionary<string, string> parameters = new Dictionary<string, string>();
              parameters.Add("Pack Name", lItem.Name);
              parameters.Add("Pack ID", lItem.ItemId.ToString());
              MetricsManager.LogEventWithParameters(eventName, parameters, false);

              // Setup new item
              iapTile.Init(lItem, storeFront.Name);
              // The tile is renamed to the new ItemId so a later purchase of that pack finds it
              // again.
              purchasedItem.name = string.Format("BoostIAP_{0}", lItem.ItemId);
            }
            else // no more items. disable this tile
            {
              iapTile.SetBuyButtonVisible(false);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Works in two ways. With a prefab, it instantiates a tile on the grid's layer, names it and
  /// attaches it; without one, it looks for an existing grid child with the same name. The name is
  /// lNamePrefix formatted with ItemId when an item is given, for example "Boosts_12", and itemName
  /// otherwise. It returns null when nothing is found or the object has no StoreItemTile.
  /// </summary>
  StoreItemTile _CreateTile(GameObject lPrefab, StoreItem lStoreItem, string itemName, string lNamePrefix, UITable lStoreGrid)
  {
    GameObject tile = null;
    Transform tileTransform = null;

    if (lPrefab != null)
    {
      tile = GameObject.Instantiate(lPrefab) as GameObject;
      UIUtil.SetLayerRecursive(tile, lStoreGrid.transform.gameObject.layer);

      if (lStoreItem != null)
      {
        tile.name = string.Format(lNamePrefix, lStoreItem.ItemId);
      }
      else
      {
        tile.name = itemName;
      }

      tileTransform = tile.transform;
      Generic.ObjectAttach(tileTransform, lStoreGrid.transform);
    }
    else
    {
      if (lStoreItem != null)
      {
        tileTransform = lStoreGrid.transform.FindChild(string.Format(lNamePrefix, lStoreItem.ItemId));
      }
      else
      {
        tileTransform = lStoreGrid.transform.FindChild(itemName);
      }

      if (tileTransform != null)
      {
        tile = tileTransform.gameObject;
      }
    }

    if(tile != null)
    {
      // Activated on both paths, so an inactive template or a hidden existing child becomes
      // visible.
      tile.SetActive(true);
      return tile.GetComponent<StoreItemTile>();
    }
    return null;
  }
}
