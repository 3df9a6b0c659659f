/*
 * Runs a time-limited starter-pack offer as a message-queue popup: it decides whether to show,
 * starts a countdown on first reveal, fills in price and rewards, and drives the purchase. The
 * countdown lives in user settings as a first-reveal tick that is cleared when the day of year
 * changes, so each new day restarts the window. ReadyToDisplayMessage and ShouldShowNotification
 * both read the remaining time that ShowMenu begins, and the price callback decides whether
 * OnPurchasePressed may buy. OnTestMessage forces one display past the checks.
 */
using System.Collections;
using EvneDor;
using EvneDor.Store.Core;

using MessageScreens;
using UnityEngine;

public class StarterPackPromoPopup : UISingletonScreen<StarterPackPromoPopup>, MessageScreens.IMessage
{
    /// <summary>
    /// Settings key holding DateTime.Now.Ticks from the first show of the current day; its presence
    /// is what starts the countdown.
    /// </summary>
    private const string            FIRST_REVEAL_TICK   = "StarterPromoRevealTick";
    /// <summary>
    /// Settings key holding the day of year of the last show or check, used to detect a new day.
    /// </summary>
    private const string            LAST_MENU_DAY       = "StarterPromoLastMenuDay";
    private const string            TIME_FORMAT         = @"hh\:mm\:ss";
    private const string            MESSAGE_TYPE        = "StarterPackPromo";

    [SerializeField]
    [Header("-= Setup =-")]
    private float           m_PromoHours            = 4f;

    private const string            m_PromoStoreFront = "BoostIAP";
    private const string            m_PromoItemID = "StarterPack";

    [Header("-= Popup Specific =-")]
    [SerializeField]
    private UILabel         m_PriceLabel;

    [SerializeField]
    private UILabel         m_ABLabel;

    [SerializeField]
    private UILabel         m_TimerLabel;

    [SerializeField]
    private UIGrid          m_Grid;

    [Header("-= Character Anchors =-")]
    public bool                 m_TestCharacterPositions;
    /// <summary>
    /// Per-character popup layout, indexed by CharacterManager.Instance.CharacterIndex, so it needs
    /// one entry per character name.
    /// </summary>
    public CharacterManager.WindowDisplayData[]   m_CharacterData;

    [Header("-= Other =-")]
    [SerializeField]
    private GameObject      m_BuyButton;

    /// <summary>
    /// Set by the asynchronous price callback; false until a real price string arrives, which
    /// blocks OnPurchasePressed.
    /// </summary>
    private bool            m_IsValidPrice      = false;
    private bool            m_IsGroupA          = false;

    private string          m_TimePrefix;
    private StoreItem       m_PromoItem;
    private PopupCharacterHandler m_CharacterHandler;
    /// <summary>
    /// Set by OnTestMessage to bypass the display checks; ShowMenu clears it, so the bypass lasts
    /// one showing.
    /// </summary>
    private bool            m_SkipConditions    = false;

    public override void Start()
    {
        base.Start();

        // SetupCharacterForPopup indexes m_CharacterData by character index, so a shorter array
        // fails for later characters; this check only logs and does not stop.
        if( m_CharacterData.Length != CharacterManager.Instance.CharacterNames.Length)
        {
            Debug.LogError( "[StartPackPromo] Not setup for all available characters" );
        }
    }

    /// <summary>
    /// Refreshes the timer label once per second for as long as it runs; ShowMenu starts it by name
    /// so HideMenu can stop it by the same name.
    /// </summary>
    private IEnumerator _Tick()
    {
        while(true)
        {
            m_TimerLabel.text = m_TimePrefix + GetTimeRemainingAsString();
            yield return new WaitForSeconds( 1f );
        }
    }

    private void Update()
    {
        if( IsScreenActive == false )
        {
            return ;
        }

        // Live repositioning for tuning layouts; the handler exists only after
        // SetupCharacterForPopup has run.
        if( m_TestCharacterPositions == true && m_CharacterHandler != null )
        {
            m_CharacterHandler.UpdateCharacterPosition();
        }
    }

    //================================================
    // MESSAGE IMPLEMENTATION
    //================================================

    public void MessageSetup(MessageManager.MessageData pMsg)
    {
    }

    public void OnTestMessage(out object pMessageData)
    {
        m_SkipConditions = true;
        pMessageData = null;
    }

    public bool ReadyToDisplayMessage()
    {
        if( m_SkipConditions == true )
        {
            return true;
        }

        DebugLog( "Processing conditions." );

        bool lCanDisplay    = false;

        int lLastDay        = -1;
        int lToday          = System.DateTime.Now.DayOfYear;

        User.Instance.GetSetting( LAST_MENU_DAY, out lLastDay );

        // A new day wipes the reveal tick, so GetTimeRemaining returns null and the offer counts
        // as unrevealed again; e.g. stored day 45 and today 46 resets, while both 46 keeps the
        // running countdown.
        if( lLastDay == -1 || lLastDay != lToday )
        {
            User.Instance.SetSetting( LAST_MENU_DAY, lToday );
            User.Instance.DeleteKey( FIRST_REVEAL_TICK );
        }

        GetItemIfNull();

        // An already-bought pack never shows. Otherwise display is allowed unless a countdown
        // exists and has reached zero; GetTimeRemaining clamps to zero, so the <= 0.0 test catches
        // expiry.
        if( User.Instance.CheckPurchase( m_PromoItem.ItemId ) == false )
        {
            lCanDisplay         = true;

            System.TimeSpan? lTimeRemaining = GetTimeRemaining();

            if( lTimeRemaining == null )
            {
                DebugLog( "Initial reveal not occurred, we can use the dispaly lag as is." );
            }
            else
            {
                DebugLog( "First reveal has occured, are we within the time limit? seconds: " + lTimeRemaining.Value.TotalSeconds );

                if( lTimeRemaining.Value.TotalSeconds <= 0.0 )
                {
                    DebugLog( "No more time left, cancel the display flag." );

                    lCanDisplay     = false;
                }
            }
        }

        return lCanDisplay;
    }

    [ContextMenu("Reset PlayerPrefs to show again")]
    private void DebugResetPlayerPrefs()
    {
        User.Instance.DeleteKey( FIRST_REVEAL_TICK );
        User.Instance.DeleteKey( LAST_MENU_DAY );
    }

    public bool ShouldShowNotification()
    {
        GetItemIfNull();

        // Requires a started, unexpired countdown, a found item and no purchase; unlike
        // ReadyToDisplayMessage, an unrevealed offer returns false here.
        return GetTimeRemaining() != null && GetTimeRemaining().Value.TotalMilliseconds > 0 && m_PromoItem != null && User.Instance.CheckPurchase(m_PromoItem.ItemId) == false;
    }

    public void OnMessageManagerWillShow()
    {

    }

    //================================================
    // DISPLAYING MENU
    //================================================

    protected override string m_ScreenName { get { return MESSAGE_TYPE; } }

    public override void ShowMenu()
    {
        long lFirstTick;
        // Only the first show writes the reveal tick, so reopening the popup later the same day
        // keeps the original deadline.
        if( User.Instance.GetSetting( FIRST_REVEAL_TICK, out lFirstTick ) == false )
        {
            User.Instance.SetSetting( FIRST_REVEAL_TICK, System.DateTime.Now.Ticks );
        }

        // Recording today here stops ReadyToDisplayMessage from treating a later check today as a
        // new day and wiping the tick just set.
        User.Instance.SetSetting( LAST_MENU_DAY, System.DateTime.Now.DayOfYear );

        GetItemIfNull();
        
        if( m_PromoItem != null )
        {
            //
            // async request, we show id if there is an issue
            //
            InAppPurchaseManager.Instance.GetCostOfItem( (InAppPurchaseCost)m_PromoItem.Costs[ 0 ], ( string lCostString ) =>
            {
                // The buy button appears only once the cost lookup answers; an empty result or the
                // literal "ERROR" shows the localized Buy text and marks the price invalid.
                m_BuyButton.SetActive( true );

                if( string.IsNullOrEmpty( lCostString ) || lCostString.Equals( "ERROR" ) == true )
                {
                    m_PriceLabel.text       = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Buy.ToString() );
                    m_IsValidPrice          = false;
                }
                else 
                {
                    m_PriceLabel.text       = lCostString;
                    m_IsValidPrice          = true;
                }
            });

            // Exactly four rewards get 90-unit rows and any other count gets 120, before the
            // rewards are populated into the grid.
            if( m_PromoItem.Rewards.Length == 4 )
            {
                m_Grid.cellHeight = 90;
            }
            else
            {
                m_Grid.cellHeight = 120;
            }

            FacebookReward.Instance.PopulateGrid( m_Grid.gameObject, m_PromoItem );

            if( m_ABLabel != null )
            {
                int     lCalculatedValue    = 80;
                // The localized save-percent text has its line breaks turned into spaces and 80
                // inserted as the format argument.
                m_ABLabel.text              = string.Format( LocalisationManager.Instance.GetLocalisation( LocalisationEnum.SavePercent.ToString() ).Replace( '\n', ' ' ), lCalculatedValue );
            }
        }
        else
        {
            DebugLog( "Unable to locate item: BoostIAP - StarterPack" );
        }


        // Marks the store as used from a popup while open; HideMenu sets it back to Unknown.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;

        m_TimePrefix = LocalisationManager.Instance.GetLocalisation( LocalisationEnum.TimeLeft.ToString() ) + " ";
        StartCoroutine( "_Tick" );

        // The main-menu promo marker can turn on here because the reveal tick now exists;
        // PurchaseProduct turns it off.
        if( ShouldShowNotification() == true )
        {
            MainMenuScreen.Instance.SetStarterPackPromoVisible( true );
        }

        m_SkipConditions        = false;

        base.ShowMenu();
    }

    public override void HideMenu()
    {
        // This guard keeps a second hide from stopping the coroutine and resetting the store
        // location again.
        if( IsScreenActive == false )
        {
            return ;
        }

        base.HideMenu();

        StopCoroutine( "_Tick" );
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    private System.TimeSpan? GetTimeRemaining()
    {
        long lFirstRevealTime;
        if( User.Instance.GetSetting( FIRST_REVEAL_TICK, out lFirstRevealTime ) == true )
        {
            // Example: 4 hours is 4 * 36,000,000,000 = 144,000,000,000 ticks; one hour after
            // reveal leaves 108,000,000,000 ticks, three hours. Past the deadline the difference
            // goes negative and is clamped to zero.
            long    lReleaseTime    = (long)( m_PromoHours * System.TimeSpan.TicksPerHour );
            long    lTimeRemaining  = lReleaseTime - ( System.DateTime.Now.Ticks - lFirstRevealTime );

            if( lTimeRemaining < 0 )
            {
                lTimeRemaining = 0;
            }

            return new System.TimeSpan( lTimeRemaining );
        }
        // No reveal tick means the countdown has not started.
        return null;
    }

    public string GetTimeRemainingAsString()
    {
        // An unstarted countdown reads as zero.
        System.TimeSpan     lTimeSpan   = GetTimeRemaining() ?? new System.TimeSpan(0, 0, 0);

        return TimespanExtension.ToReadableStringWithDays( lTimeSpan );
    }

    private void GetItemIfNull()
    {
        if( m_PromoItem == null )
        {
            // The lookup is cached once found; a null result is retried on the next call.
            m_PromoItem = StoreManager.Instance.FindItemName( m_PromoStoreFront, m_PromoItemID );
        }
    }

    private void SetupCharacterForPopup()
    {
        m_CharacterHandler      = new PopupCharacterHandler();
        // The current character index picks the layout entry and is also cast to the avatar enum
        // value.
        m_CharacterHandler.SetupCharacterForPopup( m_CharacterData[ CharacterManager.Instance.CharacterIndex ],
                                                   (eAvatar) CharacterManager.Instance.CharacterIndex, string.Empty, string.Empty, string.Empty );
    }

    //================================================
    // CALL TO SHOW THIS POPUP
    //================================================

    public static void CreateMessage()
    {
        if( MessageManager.Instance != null )
        {
            // Does nothing if no MessageManager exists yet.
            MessageManager.Instance.CreateMessage( MESSAGE_TYPE );
        }
    }

    //================================================
    // PURCHASING
    //================================================

    public void OnPurchasePressed()
    {
        // An invalid or not-yet-returned price shows a connectivity error instead of buying.
        if( m_IsValidPrice == false )
        {
            Message.Instance.DisplaySimpleMessage( LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Error_Title.ToString() ),
                                                   LocalisationManager.Instance.GetLocalisation( LocalisationEnum.Error_Connectivity.ToString() ),
                                                   null, null );

            return ;
        }

        PurchaseProduct();
    }

    public void PurchaseProduct()
    {
        StoreManager.Instance.Purchase( m_PromoItem, OnPurchaseComplete, null );

        // The menu marker is hidden as soon as the purchase starts, without waiting for its
        // result.
        MainMenuScreen.Instance.SetStarterPackPromoVisible( false );
    }

    //================================================
    // PURCHASE COMPLETE
    //================================================

    private void OnPurchaseComplete(StoreItem item)
    {
        DebugLog( "OnPurchaseComplete" );

        MetricsManager.LogGoogleEvent( MESSAGE_TYPE, "Purchased", 1 );

        // Logs the purchase event and closes the popup.
        HideMenu();
    }

    //================================================
    // TEMP LOG SYSTEM
    //================================================

    private void DebugLog( string lMessage )
    {
    }

    /// <summary>
    /// Explicit interface member forwarding to the screen's own active flag.
    /// </summary>
    bool IMessage.IsScreenActive { get { return IsScreenActive; } }
}
