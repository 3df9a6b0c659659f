using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.GameBulletins;
using EvneDor.HugoTrollRace2.StoreItems;
using MessageScreens;
using MiniJSON;
using UnityEngine;
using System.Linq;

/// <summary>
/// Class to represent a popup for the outfit promotion.
/// </summary>
public class OutfitPromoPopup : UISingletonScreen<OutfitPromoPopup>, IMessage
{
  [SerializeField]
  [Header("-= Popup Specific =-")]
  private UILabel m_TimerLabel;
  [SerializeField]
  private PriceRewardLabel m_PriceLabel;
  [SerializeField]
  private UILabel m_OfferLabel;
  [SerializeField]
  private GameObject m_BuyButton;
  [SerializeField]
  private UILabel m_TitleLabel;
  [Header("-= Thumbnails =-")]
  [SerializeField]
  private UITexture m_ItemThumbnail;
  [SerializeField]
  private UITexture m_ItemWhiteFadeThumbnail;
  [Header("-= Character Specific =-")]
  [SerializeField]
  private CharacterInfo[] m_CharacterInfo;
  public Transform m_CharacterAnchor;
  private PopupCharacterHandler m_CharacterHandler = new PopupCharacterHandler();
  private FFWindow m_Window;
  private BulletinData m_Data;
  /// <summary>
  /// Static and never written in the shown code, so DidJustShow always returns false.
  /// </summary>
  private static bool m_DidJustShow = false;
  private bool m_PrevCutsceneCamera = false;
  private string m_Prefix;
  private Camera m_UICamera;
  public bool m_TestCharacterPosition;
  [SerializeField]
  [Multiline]
  private string debugOutfitSaleBulletinJSON;
  private const string POPUP_SHOWN = "OutfitPromoHasFirstShown_ItemV2";
  private const string FIRST_SHOW_TIME = "OutfitPromoFirstShowTime_ItemV2";
  /// <summary>
  /// Declared constant and never read by the code shown.
  /// </summary>
  private const bool USE_FALLBACK = false;
  private bool m_IsValidPrice = false;
  private static string m_PriceString = string.Empty;

  #region accessors

  /// <summary>
  /// Accessor to get the character info attached to this popup matching to outfit
  /// </summary>
  public CharacterInfo CurrentCharacterInfo
  {
    get
    {
      // Indexed by the avatar enum value, so the serialized array must hold one entry per avatar
      // in enum order; a character value past its length throws.
      return m_CharacterInfo[(int)m_Data.character];
    }
  }

  /// <summary>
  /// Accessorfor accessing the static DidJustShow variable.
  /// </summary>
  public static bool DidJustShow
  {
    get
    {
      return m_DidJustShow;
    }
  }

  protected override string m_ScreenName
  {
    get { return "OutfitPromo"; }
  }

  bool IMessage.IsScreenActive
  {
    get { return IsScreenActive; }
  }

  #endregion

  /// <summary>
  /// Awake function. Gets references to components and validates them.
  /// </summary>
  public override void Awake()
  {
    base.Awake();
    // Takes the first FFWindow found, including inactive children; throws if the prefab holds
    // none.
    m_Window = GetComponentsInChildren<FFWindow>(true)[0];
    // GameObject.Find returns null when the object is absent, which makes GetComponent throw
    // before the null check below is reached.
    m_UICamera = GameObject.Find("_UICamera Fore").GetComponent<Camera>();
    if (m_UICamera == null)
    {
      Debug.LogError("[OutfitPromoPopup] Expected to find a UICamera!");
    }
  }

  /// <summary>
  /// Shows the screen
  /// </summary>
  public override void ShowMenu()
  {
    base.ShowMenu();
    // ShowMenu can be reached before SetBulletins has picked an offer; with no offer the screen
    // closes itself straight away.
    if (m_Data == null)
    {
      HideMenu();
      return;
    }

    // Only the first cost is used. Gem and coin prices are known locally, so they are valid at
    // once; anything else is treated as an IAP cost and priced asynchronously.
    if (m_Data.bulletin.RewardItem.Costs[0] is GemPackage)
    {
      GemPackage gemPackageCost = m_Data.bulletin.RewardItem.Costs[0] as GemPackage;
      m_BuyButton.SetActive(true);
      m_PriceLabel.Set(gemPackageCost.Gems.ToString(), PriceRewardLabel.PriceRewardType.Gems);
      m_IsValidPrice = true;
    }
    else if (m_Data.bulletin.RewardItem.Costs[0] is CoinPackage)
    {

      CoinPackage coinCost = m_Data.bulletin.RewardItem.Costs[0] as CoinPackage;
      m_BuyButton.SetActive(true);
      m_PriceLabel.Set(coinCost.Coins.ToString(), PriceRewardLabel.PriceRewardType.Coins);
      m_IsValidPrice = true;
    }
    else
    {

      // The callback may run after ShowMenu returns, so m_IsValidPrice stays at its previous value
      // until the store answers.
      InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)m_Data.bulletin.RewardItem.Costs[0], (string lCostString) =>
      {
        m_BuyButton.SetActive(true);
        // An empty or "ERROR" price shows the generic Buy text and blocks PurchasePressed from
        // starting a purchase.
        if (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
        {
          m_PriceLabel.Set(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString()), PriceRewardLabel.PriceRewardType.IAP);
          m_IsValidPrice = false;
        }
        else
        {
          m_PriceLabel.Set(lCostString, PriceRewardLabel.PriceRewardType.IAP);
          m_IsValidPrice = true;
        }
      });
    }

    string offerString = string.Empty;
    m_OfferLabel.text = offerString;
    // Set that this has been displayed once
    SingletonMonoBehaviour<User>.Instance.SetSetting(POPUP_SHOWN + m_Data.bulletin.RewardItem.ItemId, true);
    string userSettingKey = FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId;
    long firstShownUTC = 0;
    // The first-show time is written only once, in Unix milliseconds, e.g. 1,700,000,000,000. The
    // end time is then recalculated because a TimeWindow offer ends at first show plus window.
    if (!SingletonMonoBehaviour<User>.Instance.GetSetting(userSettingKey, out firstShownUTC))
    {
      SingletonMonoBehaviour<User>.Instance.SetSetting(FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId, (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds));
      RecalcTimeForActive(m_Data);
    }

    m_ItemThumbnail.mainTexture = Resources.Load<Texture2D>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));
    m_ItemWhiteFadeThumbnail.mainTexture = Resources.Load<Texture2D>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));
    m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Data.chosenItem.GetLocaleId());

    LocalisationEnum powerupLocalisation = LocalisationEnum.Any;
    string value = "";
    string value2 = "";

    m_OfferLabel.gameObject.SetActive(false);
    // For skateboards the chosen power is looked up but not used, so powerupLocalisation stays Any
    // on both branches.
    if (m_Data.chosenItem.Name.StartsWith("Skateboard"))
    {
      OutfitPowerManager.SkateboardPower powerup = GetDisplayableSkateboardPower(m_Data.chosenItem.Name);
    }
    else
    {
      OutfitPowerManager.OutfitPower powerup = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetPower(m_Data.chosenItem.Name);
      if (powerup != null)
      {
        value = powerup.m_Value.ToString();
      }
    }
    if (powerupLocalisation == LocalisationEnum.Any)
    {
      Debug.LogError("Outfit has invlaid powerup, unable to display powerup label");
    }
    else
    {
      m_OfferLabel.gameObject.SetActive(true);
    }

    //Need to populate the number so the panel anchors itln time
    InitialMainMenuTrigger();

    m_Prefix = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
    SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;

    // The character is set up half a second later; HideMenu cancels this so a quick close does not
    // spawn it.
    Invoke("SetupCharacterForPopup", 0.5f);
  }

  public void SetupCharacterForPopup()
  {
    // Throws if any of the three keys is missing; ProcessBulletins always adds all three, using
    // empty strings for absent parts.
    m_CharacterHandler.SetupCharacterForPopup(CurrentCharacterInfo.displayData, m_Data.character,
      m_Data.clothingIds["Gear"], m_Data.clothingIds["Headgear"], m_Data.clothingIds["Skateboard"]);
  }
  /// <summary>
  /// Hides the screen
  /// </summary>
  public override void HideMenu()
  {
    // Cancel before base.HideMenu so a pending character setup cannot run on a hidden screen.
    CancelInvoke("SetupCharacterForPopup");
    base.HideMenu();
    SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    m_CharacterHandler.ResetCharacter();
  }

  /// <summary>
  /// Update function. Updates the timer to show how long is left.
  /// </summary>
  public void Update()
  {
    if (IsScreenActive == false) { return; }
    if (HasBulletinData == false) { Debug.LogError("Was not expecting this"); HideMenu(); return; }

    if (m_TestCharacterPosition)
    {
      m_CharacterHandler.UpdateCharacterPosition();
    }

    // endTime is local time, because UnixTimeStampToDateTime converts with ToLocalTime, so it is
    // compared with DateTime.Now rather than UtcNow.
    if (DateTime.Now > m_Data.endTime)
    {
      HideMenu();
    }
    else
    {
      m_TimerLabel.text = m_Prefix + GetTimeRemainingAsString();
    }
  }

  public void MessageSetup(MessageManager.MessageData pMsg)
  {
  }

  public void OnMessageManagerWillShow()
  {
  }

  public void OnTestMessage(out object pMessageData)
  {
    if (HasBulletinData == false)
    {
      object debugActiveBulleltinObject = Json.Deserialize(debugOutfitSaleBulletinJSON);
      OutfitSaleBulletin bulletin = new OutfitSaleBulletin();
      bulletin.Deserialise((Dictionary<string, object>)debugActiveBulleltinObject);

      if (bulletin.RewardItem == null)
      {
        Debug.LogError("[OutfitPromo] Test message cannot be created because the reward item cannot be parsed. This is probably because it is a SelnoRelReference object which gets converted by the server. Catch the bulletin data using fiddler and copy that instead of copying JSON directly from the AdminPanel AFTER it has been processed", gameObject);
        pMessageData = null;
        return;
      }

      // Starts the test offer 12 hours in the past so it passes the start-time check in
      // ProcessBulletins.
      bulletin.StartTimestamp = FuzzNetTime.DateTimeToEpoch(DateTime.Now - new TimeSpan(12, 00, 00));
      // Clearing the first-show time gives the test offer a full TimeWindow again.
      SingletonMonoBehaviour<User>.Instance.DeleteKey(FIRST_SHOW_TIME + bulletin.RewardItem.ItemId);
      SetBulletins(new List<OutfitSaleBulletin>() { bulletin });
      Debug.LogWarning("[OutfitPromo] No bulletin received so creating test message data from local JSON");
    }
    else
    {
      // This is a If someone has triggered the outfit message and decided to show it once more...
      Debug.Log("[OutfitPromo] Using server bulletin for test message. Disable internet on startup to trigger local JSON message instead.");
      SingletonMonoBehaviour<User>.Instance.DeleteKey(FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId);
    }
    pMessageData = null;
  }

  /// <summary>
  /// The manager calls this function to check if the screen is ready to come up.
  /// </summary>
  /// <returns>True if this screen is ready to be seen.</returns>
  public bool ReadyToDisplayMessage()
  {
    if (HasBulletinData == false)
    {
      return false;
    }
    else
    {
      // Hidden if either the bundle or the single chosen clothing item is already owned.
      if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.bulletin.RewardItem.ItemId) ||
           SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.chosenItem.ItemId))
      {
        return false;
      }
      if (DateTime.Now < m_Data.startTime || DateTime.Now > m_Data.endTime)
      {
        DebugLog("Invalid time");
        return false;
      }
      // TimeWindow is in milliseconds, matching the epoch-millisecond first-show value. E.g. a
      // 86,400,000 window expires one day after the first show.
      if (m_Data.bulletin.TimeWindow > 0)
      {
        string userSettingKey = FIRST_SHOW_TIME + m_Data.bulletin.RewardItem.ItemId;
        long firstShownUTC = 0;
        long system_now = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting(userSettingKey, out firstShownUTC))
        {
          firstShownUTC = 0;
        }
        // Zero means never shown, so the window has not started and the offer stays eligible.
        if (firstShownUTC != 0)
        {
          if ((system_now - firstShownUTC) > m_Data.bulletin.TimeWindow)
          {
            return false;
          }
        }
      }
      return true;
    }
  }

  public bool ItemsPurchased()
  {
    if (HasBulletinData && m_Data.bulletin.RewardItem != null && m_Data.bulletin.RewardItem != null
        && SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_Data.bulletin.RewardItem.ItemId))
    {
      return true;
    }
    return false;
  }

  public bool HasBulletinData
  {
    get
    {
      return m_Data != null;
    }
  }

  public bool IsTimerValid()
  {
    if (HasBulletinData == false)
    {
      return false;
    }
    // A locked character cannot wear the outfit, so the timer counts as invalid even when time
    // remains.
    if (SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterUnlocked(m_Data.character) == false)
    {
      DebugLog(m_Data.character + " not unlocked");
      return false;
    }
    TimeSpan? time = GetTimeRemaining();
    if (time != null)
    {
      if (time.Value.TotalSeconds <= 0f)
      {
        DebugLog("Timer invalid for sale.");
        return false;
      }
    }
    return true;
  }

  private TimeSpan? GetTimeRemaining()
  {
    if (HasBulletinData)
    {
      return m_Data.endTime - DateTime.Now;
    }
    return null;
  }

  /// <summary>
  /// Gets the remaining time to show for popup as string.
  /// </summary>
  /// <returns>Formatted string showing time remaining.</returns>
  public string GetTimeRemainingAsString()
  {
    TimeSpan timeRemaining = GetTimeRemaining() ?? new TimeSpan(0, 0, 0);
    return timeRemaining.ToReadableStringWithDays();
  }

  public void InitialMainMenuTrigger()
  {
    MainMenuScreen mms = UISingletonScreen<MainMenuScreen>.Instance;
    if (HasBulletinData)
    {
      bool hasBeenShown = false;
      if (!SingletonMonoBehaviour<User>.Instance.GetSetting(POPUP_SHOWN + m_Data.bulletin.RewardItem.ItemId, out hasBeenShown))
      {
        hasBeenShown = false;
      }
      bool timerValid = IsTimerValid();
      bool itemPurchased = ItemsPurchased();
      DebugLog("Outfit Promo Coins Tile Requset: FirstShown (" + hasBeenShown + ")  TimerValid(" + timerValid
        + ")  ItemPurchased(" + itemPurchased + ")");

      // The same texture is looked up twice by name; throws if "ManagedTexture OutfitTile" is not
      // registered.
      SingletonMonoBehaviour<UI>.Instance.GetTexture("ManagedTexture OutfitTile").gameObject.SetActive(true);
      SingletonMonoBehaviour<UI>.Instance.GetTexture("ManagedTexture OutfitTile").mainTexture = Resources.Load<Texture>(m_Data.chosenItem.GetClothingItemTexturePath((int)m_Data.character));
      // The tile appears only after the popup has been seen once, while time remains and before
      // purchase.
      mms.SetOutfitPromoVisible(hasBeenShown && timerValid && !itemPurchased);
    }
    else
    {
      mms.SetOutfitPromoVisible(false);
    }
  }

  /// <summary>
  /// Called from outside this script to notify the Message Manager to display this as soon as it can.
  /// </summary>
  public static void CreateMessage()
  {
    if (SingletonMonoBehaviour<MessageManager>.Instance != null)
    {
      SingletonMonoBehaviour<MessageManager>.Instance.CreateMessage("OutfitPromo");
    }
  }

  /// <summary>
  /// Chooses a skateboard upgrade to display based on criteria
  /// </summary>
  /// <returns></returns>
  public static OutfitPowerManager.SkateboardPower GetDisplayableSkateboardPower(string lSkateboardBaseName)
  {
    // Currently we only poll the upgrade names up to 3 levels deep as that is enough for all known use cases.
    // Consider making it generic
    for (int i = 0; i < 3; ++i)
    {
      // Probes ids such as "Board_Upgrade0" to "Board_Upgrade2" and returns the first whose power
      // is neither Default nor TrailEffect. Null means none of the three qualified.
      string powerId = string.Format("{0}_Upgrade{1}", lSkateboardBaseName, i.ToString());
      var skateboardPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.GetSkateboardPower(powerId);
      // Dereferences the result directly, so GetSkateboardPower must not return null for any
      // probed id.
      if (skateboardPower.m_PowerType != eSkateboardPower.None && skateboardPower.m_PowerType != eSkateboardPower.TrailEffect)
      {
        return skateboardPower;
      }
    }
    return null;
  }

  private static string GetClothingID(OutfitSaleBulletin lBulletin, string lFromStore)
  {
    for (int i = 0; i < lBulletin.RewardItem.Rewards.Length; i++)
    {
      ItemReferenceReward irr = lBulletin.RewardItem.Rewards[i] as ItemReferenceReward;
      // Matched by suffix of the store reference. The first match wins, and the empty string means
      // no item from that store.
      if (irr != null && irr.StoreRef.EndsWith(lFromStore))
      {
        return irr.ItemRef;
      }
    }
    return string.Empty;
  }

  private static void RecalcTimeForActive(BulletinData lData)
  {
    if (lData != null)
    {
      lData.startTime = UnixTimeStampToDateTime(lData.bulletin.StartTimestamp);
      lData.endTime = _CalculateEndTime(lData.bulletin);
    }
  }

  private static DateTime _CalculateEndTime(OutfitSaleBulletin lBulletin)
  {
    if (lBulletin.TimeWindow > 0)
    {
      // Use mostly copy/pasted from IsVaildToShow. Now we know it has been shown
      // we need to account for a finite time the promo lasts once it's been shown or purchased
      string userSettingKey = FIRST_SHOW_TIME + lBulletin.RewardItem.ItemId;
      long firstShownUTC = 0;
      long system_now = (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
      if (!SingletonMonoBehaviour<User>.Instance.GetSetting(userSettingKey, out firstShownUTC))
      {
        firstShownUTC = 0;
      }
      // Once shown, the end is first show plus window, e.g. shown at T ms with a 3,600,000 window
      // ends at T+1h, even if that is before or after EndTimestamp.
      if (firstShownUTC > 0)
      {
        return UnixTimeStampToDateTime(firstShownUTC + lBulletin.TimeWindow);
      }
      // else hasn't been shown so clamp to finite window.
      // Maybe in this case we should ignore the window entirely and give up earlier,
      // but that can be an infinteley large value and we need to clamp the round trip of converting units...
    }
    return UnixTimeStampToDateTime(lBulletin.EndTimestamp);
  }

  /// <summary>
  /// Sets a list of bulletins to be used to get the data for this popup
  /// </summary>
  /// <remarks>
  /// We get the bulletin list in the order (priority or createtime) we need, so
  /// we jump to the end of the list and look backwards for when to show the next bulletin
  /// </remarks>
  /// <param name="lBulletins"></param>
  public void SetBulletins(List<OutfitSaleBulletin> lBulletins)
  {
    m_Data = ProcessBulletins(lBulletins);
    if (m_Data != null && UISingletonScreen<MainMenuScreen>.Instance.IsScreenActive)
      InitialMainMenuTrigger();
  }

  /// <summary>
  /// Processes a list of bulletins to populate an outfit promo
  /// </summary>
  /// <remarks>
  /// We get the bulletin list in the order (priority or createtime) we need, so
  /// we jump to the end of the list and look backwards for when to show the next bulletin
  /// </remarks>
  /// <param name="lBulletins"></param>
  public static BulletinData ProcessBulletins(List<OutfitSaleBulletin> lBulletins)
  {
    if (lBulletins == null || lBulletins.Count == 0)
    {
      return null;
    }

    List<BulletinData> potentials = new List<BulletinData>();

    long system_now;
    DateTime now = DateTime.UtcNow;
    TimeSpan timeSinceEpoch = now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc));
    system_now = (long)timeSinceEpoch.TotalMilliseconds;
    // Walks from the back, but the final pick is by lowest Priority. On equal Priority the first
    // one added wins, which is the later one in the list.
    for (int i = lBulletins.Count - 1; i >= 0; i--)
    {
      if (lBulletins[i] == null || lBulletins[i].RewardItem == null)
      {
        continue;
      }
      BulletinData data = new BulletinData();
      data.bulletin = lBulletins[i];
      data.startTime = UnixTimeStampToDateTime(lBulletins[i].StartTimestamp);
      data.endTime = _CalculateEndTime(lBulletins[i]);
      // Compared in local time, because both values come from UnixTimeStampToDateTime.
      if (data.startTime > DateTime.Now || data.endTime < DateTime.Now)
      {
        continue;
      }
      if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lBulletins[i].RewardItem.ItemId))
      {
        continue;
      }
      if (lBulletins[i].TimeWindow > 0)
      {
        // Use mostly copy/pasted from IsVaildToShow. Now we know it has been shown
        // we need to account for a finite time the promo lasts once it's been shown or purchased
        string userSettingKey = FIRST_SHOW_TIME + lBulletins[i].RewardItem.ItemId;
        long firstShownUTC = 0;
        if (!SingletonMonoBehaviour<User>.Instance.GetSetting(userSettingKey, out firstShownUTC))
        {
          firstShownUTC = 0;
        }
        if (firstShownUTC != 0)
        {
          if ((system_now - firstShownUTC) > lBulletins[i].TimeWindow)
          {
            continue;
          }
        }
      }

      data.clothingIds = new Dictionary<string, string>()
      {
        { "Gear", GetClothingID(data.bulletin, "Gear") },
        { "Skateboard", GetClothingID(data.bulletin, "Skateboard") },
        { "Headgear", GetClothingID(data.bulletin, "Headgear") }
      };

      string valueFromWhichStore = null;
      // Gear is preferred over Skateboard, and Skateboard over Headgear, for the displayed item
      // and thumbnail.
      if (data.clothingIds["Gear"].Length > 0)
      {
        valueFromWhichStore = "Gear";
      }
      else if (data.clothingIds["Skateboard"].Length > 0)
      {
        valueFromWhichStore = "Skateboard";
      }
      else if (data.clothingIds["Headgear"].Length > 0)
      {
        valueFromWhichStore = "Headgear";
      }
      else
      {
        Debug.LogError("[OutfitPromo] Invalid bulletin. Expected some Gear, Skateboard or HeadGear in OutfitPromoBulletin");
        continue;
      }

      data.chosenItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(valueFromWhichStore, data.clothingIds[valueFromWhichStore]);

      // Dereferences chosenItem; FindItemName must find the referenced item.
      if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(data.chosenItem.ItemId))
      {
        continue;
      }

      eAvatar[] availableCharacters = data.bulletin.RewardItem.GetCharacters();
      int choosenCharacter = -1;
      // Keeps the last enabled and unlocked character, but stops early at Racneel so that avatar
      // is preferred when available.
      for (int j = 0; j < availableCharacters.Length; j++)
      {
        if (SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterEnabled((int)availableCharacters[j])
            && SingletonMonoBehaviour<CharacterManager>.Instance.IsCharacterUnlocked(availableCharacters[j]))
        {
          choosenCharacter = j;
          if (availableCharacters[j] == eAvatar.Racneel)
          {
            break;
          }
        }
      }
      if (choosenCharacter == -1)
      {
        continue;
      }
      data.character = availableCharacters[choosenCharacter];
      RecalcTimeForActive(data);
      potentials.Add(data);
    }
    if (potentials.Count == 0)
    {
      Debug.Log("[OutfitPromo] All bulletins dismissed");
      return null;
    }
    BulletinData chosenBulletin = null;
    for (int i = 0; i < potentials.Count; ++i)
    {
      // Strictly lower Priority wins, so a lower number means higher priority.
      if (chosenBulletin == null || potentials[i].bulletin.Priority < chosenBulletin.bulletin.Priority)
      {
        chosenBulletin = potentials[i];
      }
    }
    return chosenBulletin;
  }

  private static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
  {
    // Unix timestamp is milliseconds past epoch
    System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
    // The input is milliseconds, not seconds; the result is local time.
    dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
    return dtDateTime;
  }

  public void PurchasePressed()
  {
    if (m_IsValidPrice == false)
    {
      UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()));
    }
    else
    {
      PurchaseProduct();
    }
  }

  /// <summary>
  /// Function to purchase the outfit for this popup
  /// </summary>
  public void PurchaseProduct()
  {
    SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_Data.bulletin.RewardItem, OnPurchaseComplete);
  }

  private void OnPurchaseComplete(StoreItem item)
  {
    // The purchase callback may report other items, so anything that is not this offer's bundle is
    // ignored.
    if (item.ItemId != m_Data.bulletin.RewardItem.ItemId)
    {
      return;
    }

    DebugLog("OnPurchaseComplete");
    // Need to convert this into a usable character reference
    eAvatar character = m_Data.character;

    foreach (var item_reference in item.Rewards)
    {
      if (item_reference is ItemReferenceReward)
      {
        ItemReferenceReward irr = item_reference as ItemReferenceReward;
        StoreFront store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(irr.StoreRef);
        StoreItem itemRef = SingletonMonoBehaviour<StoreManager>.Instance.FindItemFromReference(item_reference as ItemReferenceReward);
        if (store != null)
        {
          // Throws if the store is found but the item reference is not, because itemRef is null.
          SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_{1}", character, store.Name), itemRef.Name);
        }
      }
    }
    // Saved outfit settings are written before the reset so the character reloads wearing the new
    // items.
    SingletonMonoBehaviour<CharacterManager>.Instance.ResetCharacter();
    HideMenu();
  }

  private static void DebugLog(string lMessage)
  {
  }

  [Serializable]
  public class CharacterInfo
  {
    [SerializeField]
    private string _debugName;
    public CharacterManager.WindowDisplayData displayData;
  }

  public class BulletinData
  {
    public OutfitSaleBulletin bulletin;
    public eAvatar character;
    public Dictionary<string, string> clothingIds;
    public StoreItem chosenItem;
    public DateTime startTime;
    public DateTime endTime;
  }
}
