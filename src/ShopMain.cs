/*
 * Runs the main shop screen as a singleton. Callers open it with ShowMenuWithOptions to choose the
 * starting tab and popup mode. One frame after showing, it either reselects the remembered tab on
 * restore, reports missing store data, or force-rebuilds the chosen tab. Its SelectTab override
 * adds a per-tab title and highlight. SpringToMysteryBox sets a flag that the table's reposition
 * event uses to scroll to the first mystery box tile after a short delay.
 */
using UnityEngine;
using EvneDor.Store.Core;
using System.Collections.Generic;

public class ShopMain : ShopBaseSingleton<ShopMain>
{
  public delegate void VoidCallback();

  [System.Serializable]
  private class TabInfo
  {
    public string m_TitleSprite;
    [UILocalisation]
    public string m_TitleLocalisation;
    public GameObject m_Highlight;
  }

  /// <summary>
  /// The defaults, the coins tab as a popup, apply whenever ShowMenu is called without options.
  /// </summary>
  public class OpenOptions
  {
    public ETabs openTab = ETabs.CurrencyCoins;
    public bool isPopup = true;
  }

  [HeaderAttribute("Shop Main")]
  [SerializeField]
  private UILabel m_TitleLabel;
  [SerializeField]
  private UISprite m_TitleSprite;
  [SerializeField]
  private TabInfo m_TabCoins;
  [SerializeField]
  private TabInfo m_TabGems;
  [SerializeField]
  private TabInfo m_TabBoosts;

  /// <summary>
  /// Cleared on hide, so a later plain ShowMenu falls back to the defaults.
  /// </summary>
  private OpenOptions m_NextOptions;
  private VoidCallback m_CloseCallback;

  protected override string m_ScreenName
  {
    get { return "ShopMain"; }
  }

  public override void Awake()
  {
    base.Awake();
    // m_storeGrid must be assigned before Awake runs. Every table reposition then gives the
    // mystery box scroll a chance to run.
    m_storeGrid.onReposition += OnTableRepositioned;
  }

  public void ShowMenuWithOptions(OpenOptions lOptions = null, VoidCallback lVoidCallback = null)
  {
    //send an event to metrics indicating which screen they've opened it on.
    if(lOptions != null)
    {
      var eventName = "Screen";
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      // The event's single parameter is the tab name with the value "1", for example Boosts=1. No
      // event is sent when the options are null.
      parameters.Add(lOptions.openTab.ToString(), "1");
      MetricsManager.LogEventWithParameters(eventName, parameters, false);
    }
    m_NextOptions = lOptions;
    m_CloseCallback = lVoidCallback;
    ShowMenu();
  }

  public override void ShowMenu()
  {
    if(m_NextOptions == null)
    {
      m_NextOptions = new OpenOptions();
    }
    // Set before base.ShowMenu so the base screen opens in the requested popup mode.
    m_Popup = m_NextOptions.isPopup;
    base.ShowMenu();
  }

  public override void ShowMenu_InvokeNextFrame()
  {
    base.ShowMenu_InvokeNextFrame();

    // update store for first time?
    if(m_RestorePanel == true)
    {
      m_RestorePanel = false;
      // Not forced, so the grid is kept and only the title and highlights are refreshed.
      SelectTab(m_CurrentTab);
    }
    else
    {
      if (SingletonMonoBehaviour<StoreManager>.Instance.StoreFrontList == null)
      {
        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()));
      }
      else
      {
        // Forced because HideMenu destroyed the grid's tiles while m_CurrentTab kept its old
        // value.
        SelectTab(m_NextOptions.openTab, true);
      }
    }

    // Marks the store as open from the menu; HideMenu sets it back to Unknown.
    SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Menu_Store;
  }

  public override void HideMenu()
  {
    base.HideMenu();
    springToMysetryBox = false;
    m_NextOptions = null;

    SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;

    // Cleared after the call so each callback runs at most once.
    if (m_CloseCallback != null)
    {
      m_CloseCallback();
      m_CloseCallback = null;
    }
  }

  public void OpenCurrencyCoinsCallback()
  {
    SelectTab(ETabs.CurrencyCoins);
  }

  public void OpenCurrencyGemsCallback()
  {
    SelectTab(ETabs.CurrencyGems);
  }

  public void OpenBoostsCallback()
  {
    SelectTab(ETabs.Boosts);
  }

  /// <summary>
  /// Returns null for tabs without a header entry, which clears the title in SelectTab.
  /// </summary>
  TabInfo GetTabInfo(ETabs tab)
  {
    switch (tab)
    {
      case ETabs.CurrencyCoins:
        return m_TabCoins;
      case ETabs.CurrencyGems:
        return m_TabGems;
      case ETabs.Boosts:
        return m_TabBoosts;
      default:
        return null;
    }
  }

  protected override void SelectTab(ETabs tab, bool forceRebuild = false)
  {
    base.SelectTab(tab, forceRebuild);

    TabInfo info = GetTabInfo(tab);

    // update title
    if (info != null)
    {
      m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(info.m_TitleLocalisation);
      SingletonMonoBehaviour<UI>.Instance.SetSprite(m_TitleSprite, info.m_TitleSprite);
    }
    else
    {
      m_TitleLabel.text = string.Empty;
      m_TitleSprite.atlas = null;
      m_TitleSprite.spriteName = null;
    }

    // update highlights
    m_TabGems.m_Highlight.SetActive(tab == ETabs.CurrencyGems);
    m_TabCoins.m_Highlight.SetActive(tab == ETabs.CurrencyCoins);
    m_TabBoosts.m_Highlight.SetActive(tab == ETabs.Boosts);
  }

  /// <summary>
  /// Invoked by name after a delay. It enables the SpringPanel, centers on the tile, and waits for
  /// the centering to finish.
  /// </summary>
  public void ScrollToItemDelayed(StoreItemTile data)
  {
    UIScrollView scrollLayout = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
    SpringPanel layoutSpring = scrollLayout.GetComponent<SpringPanel>();
    layoutSpring.enabled = true;

    UICenterOnChild center = scrollLayout.transform.GetChild(0).GetComponent<UICenterOnChild>();
    center.CenterOn(data.transform);
    center.onFinished += SpringToMysteryBoxComplete;
    
  }

  /// <summary>
  /// Unsubscribes and turns the centering component off again, back to the state set when the
  /// screen was shown.
  /// </summary>
  void SpringToMysteryBoxComplete()
  {
    UIScrollView scrollLayout = m_storeGrid.transform.parent.GetComponent<UIScrollView>();
    UICenterOnChild center = scrollLayout.transform.GetChild(0).GetComponent<UICenterOnChild>();
    center.onFinished -= SpringToMysteryBoxComplete;
    center.enabled = false;
  }

  bool springToMysetryBox = false;
  public void SpringToMysteryBox()
  {
    springToMysetryBox = true;
  }

  /// <summary>
  /// Picks the first grid child whose store item name starts with "MysteryBox_". If none is found,
  /// the flag stays set for a later reposition.
  /// </summary>
  void OnTableRepositioned()
  {
    if (springToMysetryBox)
    {
      UIScrollView scrollLayout = m_storeGrid.transform.parent.GetComponent<UIScrollView>();

      for (int i = 0; i < m_storeGrid.transform.childCount; ++i)
      {
        StoreItemTile item = m_storeGrid.transform.GetChild(i).GetComponent<StoreItemTile>();
        if (item != null && item.StoreItem != null && item.StoreItem.Name.StartsWith("MysteryBox_"))
        {
          UICenterOnChild center = scrollLayout.transform.GetChild(0).GetComponent<UICenterOnChild>();
          center.enabled = true;
          //We do this on a delay because, for some reason, the scrolling doesn't work until you've done other spring to
          //commands.
          this.InvokeFF("ScrollToItemDelayed", .3f, new object[] { item });
          
          springToMysetryBox = false;
          break;
        }
      }
    }
  }

  /// <summary>
  /// Returns the first enabled, unbought BoostIAP item other than the two special packs. It ignores
  /// the tier list and returns null when the front is missing or no item qualifies.
  /// </summary>
  public StoreItem GetActiveIAPPack()
  {
    StoreFront store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("BoostIAP");
    if (store != null)
    {
      for (int i = 0; i < store.Items.Length; ++i)
      {
        if (store.Items[i].ItemEnabled)
        {
          bool purchased = User.Instance.CheckPurchase(store.Items[i].ItemId);
          if(purchased)
          {
            continue;
          }
          if (store.Items[i].Name == "SkateboardPack" || store.Items[i].Name == "GemDoubler")
          {
            continue;
          }

          return store.Items[i];
        }
      }
    }
    return null;
  }

}
