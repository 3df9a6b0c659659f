using System;
using EvneDor;
using EvneDor.Store.Core;
using UnityEngine;

public class DoubleCoinsPromoPopup : UISingletonScreen<DoubleCoinsPromoPopup>, MessageScreens.IMessage
{
    #region Private Static Const Params
    /// <summary>
    /// Reset to zero whenever the popup is about to show and by ResetResultsCounter.
    /// </summary>
    const string TRIGGER_COUNTER = "DoubleCoinsPromoTriggerCount";
    /// <summary>
    /// Records the timestamp for the very first time that this
    /// execution has been reached.
    /// </summary>
    const string FIRST_REVEAL_TICK = "DoubleCoinsPromoRevealTick";
    const string LAST_SHOW_DAY = "DoubleCoinsPromoRevealTick";
    #endregion

    #region Private Static Const Params
    /// <summary>
    /// This is the string format to use when displaying the remaining time.
    /// </summary>
    const string TIME_FORMAT = @"hh\:mm\:ss";
    #endregion

    #region Exposed Properties
    /// <summary>
    /// The label for the time remaining until this offer is no longer available.
    /// </summary>
    [SerializeField, HeaderAttribute("-= Popup Specific =-")]
    UILabel m_TimerLabel;

    [SerializeField]
    UILabel m_PriceLabel;
    [SerializeField]
    UILabel m_DiscountLabel;
    [SerializeField]
    GameObject m_BuyButton;
    #endregion

    #region Private Params
    /// <summary>
    /// The store item to use for this popup.
    /// </summary>
    static StoreItem m_StoreItem;
    static StoreItem m_NonDiscountItem;

    bool m_PrevCutsceneCamera;
    bool m_SkipConditions;
    string m_Prefix;
    bool m_IsValidPrice;
    #endregion

    #region Base Overrides
    /// <summary>
    /// The name this screen is to be found as.
    /// </summary>
    protected override string m_ScreenName { get { return "DoubleCoinsPromo"; } }


    /// <summary>
    /// The countdown label is rebuilt every frame while the popup is visible.
    /// </summary>
    public void Update()
    {
        if (IsScreenActive)
        {
            m_TimerLabel.text = m_Prefix + GetTimeRemainingAsString();
        }
    }


    /// <summary>
    /// Decides whether the message manager may show the popup. Without the discounted store item it
    /// is always false.
    /// </summary>
    public bool ReadyToDisplayMessage()
    {
        DebugLog("Processing conditions.");

        //First off and as a precondition we require a store item to work from.
        GetItemIfNull();

        if (m_StoreItem == null)
        {
            DebugLog("[DoubleCoinsPromo] Could not find storeitem");
            return false;
        }

        // One-shot bypass set by OnTestMessage. It is cleared here so only the next check skips
        // the conditions.
        if (m_SkipConditions)
        {
            m_SkipConditions = false;
            return true;
        }

        //Second. This item hasn't been purchased.
        if (ItemsPurchased())
        {
            return false;
        }

        // Stays -1 when no setting is stored.
        int day = -1;
        int now = DateTime.Now.DayOfYear;

        //Third. Find out if this is the first time this tick has occurred, and to make it
        //       so that this is based off a day and not a time, there is a check for day
        //       change and a prefernce reset to handle the rest.
        User.Instance.GetSetting(FIRST_REVEAL_TICK, out day);
        if (day == -1 || day != now)
        {
            //If we don't have the setting, we have never played this again
            //and or the day has rolled ove, so store and proceed
            User.Instance.SetSetting(FIRST_REVEAL_TICK, now);
            User.Instance.DeleteKey(FIRST_REVEAL_TICK);
        }

        //Fourth. Do we have any time remaining?
        bool lResult = false;

        // Null means no reveal tick has been stored yet.
        TimeSpan? remaining = GetTimeRemaining();
        if (remaining == null || remaining.HasValue == false)
        {
            DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
        }
        else
        {
            DebugLog("First reveal has occured, are we within the time limit? " +
                             "seconds: " + remaining.Value.TotalSeconds);

            if (remaining.Value.TotalSeconds <= 0)
            {
                DebugLog("No more time left, cancel the display flag.");
                lResult = false;
            }
        }

        return lResult;
    }

    /// <summary>
    /// Stores the first reveal tick only once, so the 10-hour window runs from the first showing
    /// and is not restarted by later showings.
    /// </summary>
    public void OnMessageManagerWillShow()
    {
        //First off and as a precondition we require a store item to work from.
        GetItemIfNull();

        if (m_StoreItem != null)
        {
            //Reset the delay conditions.
            User.Instance.SetSetting(TRIGGER_COUNTER, 0);

            long lFirstRevealTick;
            if (User.Instance.GetSetting(FIRST_REVEAL_TICK, out lFirstRevealTick) == false)
            {
                User.Instance.SetSetting(FIRST_REVEAL_TICK, DateTime.Now.Ticks);
            }
        }
    }
    
    /// <summary>
    /// Makes the next ReadyToDisplayMessage return true regardless of purchase or timer.
    /// </summary>
    public void OnTestMessage(out object pMessageData)
    {
        m_SkipConditions = true;
        pMessageData = null;
    }

    [ContextMenu("Debug Show Menu")]
    public override void ShowMenu()
    {
        //First off and as a precondition we require a store item to work from.
        GetItemIfNull();

        if (m_StoreItem == null)
        {
            Debug.Log("[DoubleCoinsPromo] Unable to find store item. Bailing from display request.");
            HideMenu();
            return;
        }

        base.ShowMenu();

        // The price arrives asynchronously. An empty or "ERROR" result leaves m_IsValidPrice
        // false, and PurchasePressed then shows a connectivity error.
        InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)m_StoreItem.Costs[0], (string lCostString) =>
        {
            m_BuyButton.SetActive(true);

            if (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
            {
                m_IsValidPrice = false;
                m_PriceLabel.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
            }
            else
            {
                m_PriceLabel.text = lCostString;
                m_IsValidPrice = true;
            }
        });

        int lDiscount = 25;
        m_DiscountLabel.text = string.Format(
            LocalisationManager.Instance.GetLocalisation(LocalisationEnum.CharacterMenu_PercentageOff.ToString()),
            lDiscount).Replace('\n', ' ');

        // Saves the cutscene camera state so HideMenu can restore it.
        m_PrevCutsceneCamera = CutsceneManager.Instance.CutsceneCameraGameObject;
        CutsceneManager.Instance.CutsceneCameraGameObject = false;

        m_Prefix = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }
    public override void HideMenu()
    {
        base.HideMenu();
        CutsceneManager.Instance.CutsceneCameraGameObject = m_PrevCutsceneCamera;

        MainMenuScreen screen = UISingletonScreen<MainMenuScreen>.Instance;
        // The main menu tile stays visible only while time remains.
        if (IsTimerValid())
            screen.SetDoubleCoinPromoVisible(true);
        else
            screen.SetDoubleCoinPromoVisible(false);

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }
    #endregion

    #region Public Static Methods

    /// <summary>
    /// This method will test to see if the item has already be purchased
    /// as a result of using this defice or having used it in other scenarios.
    /// </summary>
    /// <returns></returns>
    public static bool ItemsPurchased()
    {
        GetItemIfNull();

        // Owning either the discounted or the full-price variant counts as purchased.
        if (m_StoreItem != null && User.Instance.CheckPurchase(m_StoreItem.ItemId) ||
            m_NonDiscountItem != null && User.Instance.CheckPurchase(m_NonDiscountItem.ItemId))
        {
            DebugLog("Item or non discount item already purchased.");
            return true;
        }

        return false;
    }

    /// <summary>
    /// This method check to see if the timer is valid.
    /// </summary>
    /// <returns></returns>
    public static bool IsTimerValid()
    {
        // A zero remaining time, or no reveal at all, counts as expired.
        TimeSpan? remaining = GetTimeRemaining();
        if (remaining.HasValue)
        {
            if (remaining.Value.TotalSeconds > 0)
            {
                return true;
            }
        }

        return false;
    }

    static TimeSpan? GetTimeRemaining()
    {
        long firstRevealTickAsLong;
        if (User.Instance.GetSetting(FIRST_REVEAL_TICK, out firstRevealTickAsLong))
        {
            //Get the crrent amount of time that has passed since the first reveal
            //and make sure it is between ranges.
            long difference = TimeSpan.TicksPerHour * 10 - (DateTime.Now.Ticks - firstRevealTickAsLong);
            if (difference < 0)
                difference = 0;
            TimeSpan diff = new TimeSpan(difference);
            return diff;
        }

        return null;
    }

    /// <summary>
    /// This method catches up the work that has to be done from the UI when displaying this
    /// item the first time round.
    /// </summary>
    public static string GetTimeRemainingAsString()
    {
        TimeSpan diff;

        TimeSpan? remaining = GetTimeRemaining();
        // Without a reveal tick the label shows zero time.
        diff = remaining != null ? remaining.Value : new TimeSpan(0, 0, 0);
        return diff.ToReadableString();
    }

    /// <summary>
    /// Sets the main menu tile. It is shown only when a nonzero reveal tick exists, time remains
    /// and neither variant is owned.
    /// </summary>
    public static void InitialMainMenuTrigger()
    {
        //Grab a screen reference to the main menu.
        MainMenuScreen mainMenu = UISingletonScreen<MainMenuScreen>.Instance;
        long lFirstRevealTick = 0;
        if (User.Instance.GetSetting(FIRST_REVEAL_TICK, out lFirstRevealTick) == false)
        {
            lFirstRevealTick = 0;
        }

        //Next start processing conditions to determine if the display should be enabled or not.
        bool lIsTimerInValid = IsTimerValid();
        bool lIsItemPurchases = ItemsPurchased();
        bool lHasTimerBeenInitialised = lFirstRevealTick != 0;

        DebugLog("Double Coins Tile Requset: " +
                 "FirstShown (" + lHasTimerBeenInitialised + ")  " +
                 "TimerValid(" + lIsTimerInValid + ")  " +
                 "ItemPurchased(" + lIsItemPurchases + ")");

        //The reveal target must have been set and it didn't exist before that we can use,
        //Second, the timer must be valid.
        //Third, the item must not have been purchased.
        mainMenu.SetDoubleCoinPromoVisible(lHasTimerBeenInitialised && lIsTimerInValid && !lIsItemPurchases);
    }
    public static void ResetResultsCounter()
    {
        User.Instance.SetSetting(TRIGGER_COUNTER, 0);
    }


    public static void CreateMessage()
    {
        if (MessageScreens.MessageManager.Instance != null)
        {
            MessageScreens.MessageManager.Instance.CreateMessage("DoubleCoinsPromo");
        }
    }
    #endregion

    #region Private Static Methods
    /// <summary>
    /// Lookups are cached in static fields and retried on each call while still null.
    /// </summary>
    static void GetItemIfNull()
    {
        if (m_StoreItem == null)
        {
            m_StoreItem = StoreManager.Instance.FindItemName("Discounts", "DoubleCoins_Discount");
           if (m_StoreItem == null)
            {
                DebugLog("Failed to locate store item variant.");
            }
        }
       
        if (m_NonDiscountItem == null)
        {
            m_NonDiscountItem = StoreManager.Instance.FindItemName("BoostIAP", "DoubleCoins");
            if (m_NonDiscountItem == null)
            {
                DebugLog("Failed to locate non-discount variant.");
            }
        }
    }
    #endregion

    #region Exposed Methods
    /// <summary>
    /// Buying is blocked with an error message until a real price has been received.
    /// </summary>
    public void PurchasePressed()
    {
        if (m_IsValidPrice == false)
        {
            Message.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                                                  LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()),
                                                  null, null);
        }
        else
        {
            PurchaseProduct();
        }
    }

    /// <summary>
    /// This method starts the purchasing request.
    /// </summary>
    public void PurchaseProduct()
    {
        StoreManager.Instance.Purchase(m_StoreItem, OnPurchaseComplete, null);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Both variants are marked purchased, so ItemsPurchased returns true and the offer does not
    /// return.
    /// </summary>
    void OnPurchaseComplete(StoreItem item)
    {
        DebugLog("OnPurchaseComplete");

        StoreManager.Instance.MarkAsPurchased(m_NonDiscountItem);
        StoreManager.Instance.MarkAsPurchased(m_StoreItem);

        UI.Instance.DoDoubleGemIAP();

        MetricsManager.LogGoogleEvent("DoubleCoinsPromo", "Purchased", 1);

        if (IsScreenActive)
        {
            HideMenu();
        }
    }
    /// <summary>
    /// Has an empty body, so no log output is produced.
    /// </summary>
    static void DebugLog(string lMessage)
    {
    }
    #endregion

    #region IMessage
    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
    }

    bool MessageScreens.IMessage.IsScreenActive
    {
        get { return IsScreenActive; }
    }
    #endregion
}
