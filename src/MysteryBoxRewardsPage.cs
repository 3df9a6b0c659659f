/*
 * Shows queued mystery-box prizes one at a time in a cutscene view. Callers queue prizes with
 * AddPendingMysteryBoxPrize and then call ShowMenu, which runs SetupMysteryBox on the head of the
 * queue. MysteryBoxCollect grants that prize, swaps the box model for a spawned reward model and
 * starts a timed scale animation, which Update drives through MysteryBoxUpdate while
 * mysteryBoxTarget is above zero. Continuing destroys the model and drops the head of the queue.
 * It then either sets up the next prize or restores the main camera and hides the screen, while
 * LateUpdate holds the cutscene camera's field of view fixed whenever the screen is active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvneDor.Store.Core;
using EvneDor.HugoTrollRace2.StoreItems;

public class MysteryBoxRewardsPage : UISingletonScreen<MysteryBoxRewardsPage>
{
    /// <summary>
    /// Sampled at the elapsed fraction of kMysteryBoxAnimDuration, and its value is used directly
    /// as the uniform scale of the reward model, so it should run from 0 to 1 across that range.
    /// </summary>
    public AnimationCurve mysteryBoxScaleAnimation; // Evaluated over 0-1 to show reward model.
    public UILabel tokenProgressText;
    public UITexture tokenProgressSprite;

    [SerializeField]
    private GameObject m_CollectButton;

    [SerializeField]
    private GameObject m_ContinueButton;

    [SerializeField]
    private GameObject m_PrizesButton;

    [SerializeField]
    private UILabel m_RewardLabel;
    
    [SerializeField]
    private UILabel m_TapLabel;

    [SerializeField]
    private GameObject m_ProgressContainer;
    
    [SerializeField]
    private ClippedProgressBar m_TokenProgress;

    [SerializeField]
    private AudioPoolClip m_OpenAudio;

    private List<UIPanel> restorePanels;

    /// <summary>
    /// Index 0 is the prize on screen; it leaves the queue only when the player continues past it.
    /// </summary>
    private List<MysteryBox.PrizeInstance> mysteryBoxQueue = new List<MysteryBox.PrizeInstance>();
    /// <summary>
    /// Quantity of the current prize while its reveal runs. A value above zero is what makes Update
    /// call MysteryBoxUpdate, and it is set back to zero when the animation ends or the prize is
    /// dismissed.
    /// </summary>
    private int mysteryBoxTarget;
    /// <summary>
    /// Localised format string that takes the count at {0} and the pluralised prize name at {1}.
    /// </summary>
    private string mysteryBoxType;
    /// <summary>
    /// Seconds left in the reveal, counted down from kMysteryBoxAnimDuration.
    /// </summary>
    private float mysteryBoxAnimRemain;
    private Transform mysteryBoxPrizeModel;

    /// <summary>
    /// Returns null on an empty queue, but SetupMysteryBox, MysteryBoxCollect and MysteryBoxUpdate
    /// dereference it directly, so each needs at least one queued prize.
    /// </summary>
    private MysteryBox.PrizeInstance CurrentPrize
    {
        get
        {
            if( mysteryBoxQueue.Count > 0 )
            {
                return mysteryBoxQueue[0];
            }
            else
            {
                return null;
            }
        }
    }
    public int MysteryBoxQueueSize { get { return mysteryBoxQueue.Count; } }

    protected override string m_ScreenName
    {
        get { return "MysteryBoxInternal"; }
    }

    public float kMysteryBoxAnimDuration = 1.0f; // Time to animate.

    public override void ShowMenu()
    {
        // Hidden before showing so that token progress from an earlier prize is not visible on the
        // unopened box.
        m_ProgressContainer.gameObject.SetActive( false );
        base.ShowMenu();

        SetupMysteryBox();
         
    }

    public override void HideMenu()
    {
        base.HideMenu();

        m_Popup = false;
    }

    /// <summary>
    /// Back acts as whichever step button is visible; during the reveal animation neither is, so
    /// back does nothing.
    /// </summary>
    protected override void BackButton()
    {
        if( m_CollectButton.gameObject.activeSelf )
        {
            MysteryBoxCollect();
        }
        else if( m_ContinueButton.gameObject.activeSelf )
        {
            MysteryBoxTapToContinue();
        }
    }

    /// <summary>
    /// Only queues the prize; nothing is shown until ShowMenu is called.
    /// </summary>
    public void AddPendingMysteryBoxPrize( MysteryBox.PrizeInstance lPrize )
    {
        mysteryBoxQueue.Add( lPrize );
    }

    /// <summary>
    /// Resets the buttons to the unopened state, hides the main camera and puts the cutscene camera
    /// at depth 25. In the cutscene box object it enables only the child named
    /// "StarburstMysteryBox", then shows the current prize's box model.
    /// </summary>
    public void SetupMysteryBox()
    {
        m_PrizesButton.gameObject.SetActive( true );

        UIPanel lRestorePanel = DisplayPanel( "MysteryBox", true );

        m_RewardLabel.text = string.Empty;

        m_ContinueButton.gameObject.SetActive( false );
        m_TapLabel.gameObject.SetActive( true );
        m_CollectButton.gameObject.SetActive( true );

        UiInstance.m_MainCameraGO.SetActive( false );
        CutsceneManager.Instance.StopCutscene();

        CutsceneManager.Instance.CutsceneCameraGameObject = true;
        CutsceneManager.Instance.CutsceneCamera.depth = 25.0f;


        HugoController.Instance.m_CutsceneMysteryBox.SetActive( true );
        for( int lChildLoop = 0; lChildLoop < HugoController.Instance.m_CutsceneMysteryBox.transform.childCount; ++lChildLoop )
            {
            if( HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild( lChildLoop ).name == "StarburstMysteryBox" )
                {
                HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild( lChildLoop ).gameObject.SetActive( true );
                }
            else
                {
                HugoController.Instance.m_CutsceneMysteryBox.transform.GetChild( lChildLoop ).gameObject.SetActive( false );
                }
            }

        CurrentPrize.boxUIData.box3dModel.SetActive( true );

        CameraController.Instance.CurveWorld = true;
    }

    /// <summary>
    /// Grants the prize to the player at once, before any animation, so the reward is kept even if
    /// the reveal is skipped with back.
    /// </summary>
    public void MysteryBoxCollect()
    {
        m_CollectButton.gameObject.SetActive( false );
        m_TapLabel.gameObject.SetActive( false );
        m_PrizesButton.gameObject.SetActive( false );

        MysteryBox.MysteryBoxManager.Instance.RewardPrize( CurrentPrize );
        GameObject lRewardModel = GameObject.Instantiate( CurrentPrize.prizeUIData.rewardModelPrefab ) as GameObject;

        // For token prizes the reward model keeps only the child named "Token_" plus the current
        // character name active.
        if( CurrentPrize.prizeUIData.localisedName == "MysteryBox_Token" )
        {
            for( int i = 0; i < lRewardModel.transform.childCount; ++i )
            {
                Transform lChild = lRewardModel.transform.GetChild( i );
                if( lChild.name == string.Format( "Token_{0}", CharacterManager.Instance.CharacterName ) )
                {
                    lChild.gameObject.SetActive( true );
                }
                else
                {
                    lChild.gameObject.SetActive( false );
                }
            }
        }

        mysteryBoxPrizeModel = lRewardModel.transform;
        Generic.ObjectAttach( mysteryBoxPrizeModel, HugoController.Instance.m_CutsceneMysteryBox.transform );

        CurrentPrize.boxUIData.box3dModel.SetActive( false );
        mysteryBoxPrizeModel.gameObject.SetActive(true);

        // Setting a nonzero target and a full remaining time is what starts the reveal on the next
        // Update.
        mysteryBoxTarget = CurrentPrize.quantity;
        mysteryBoxType = LocalisationManager.Instance.GetLocalisation("MysteryBox_Prize");
        mysteryBoxAnimRemain = kMysteryBoxAnimDuration;

        // Show a bang of starts emitting from box
        Transform lOpenEffectTransform = HugoController.Instance.m_CutsceneMysteryBox.transform.FindChild( "OpenEffect" );
        lOpenEffectTransform.gameObject.SetActive( true );
        ParticleSystem lOpenEffect = lOpenEffectTransform.GetComponent<ParticleSystem>();
        lOpenEffect.Play();
        m_OpenAudio.PlayClip();
    }

    public void MysteryBoxTapToContinue()
    {
        CutsceneManager.Instance.StopCutscene();
        MysteryBoxFadeToBlackComplete();
    }

    /// <summary>
    /// Destroys the reward model and removes the shown prize. If more prizes are queued, the next
    /// is set up without hiding the screen; otherwise the screen exits.
    /// </summary>
    void MysteryBoxFadeToBlackComplete()
    {
        GameObject.Destroy( mysteryBoxPrizeModel.gameObject );
        mysteryBoxTarget = 0;
        mysteryBoxQueue.RemoveAt( 0 );

        if( CurrentPrize != null )
        {
            SetupMysteryBox();
        }
        else
        {
            MysteryBoxExitCallback();
        }
    }

    public void MysteryBoxExitCallback()
    {
        // CancelInvoke stops any Invoke calls still pending on this component; UnloadUnusedAssets
        // then frees assets no longer referenced after the reward models are gone.
        CancelInvoke();

        CutsceneManager.Instance.StopCutscene();
        UiInstance.m_MainCameraGO.SetActive( true );
        Resources.UnloadUnusedAssets();

        HideMenu();
        CameraController.Instance.CurveWorld = false;
    }

    private void MysteryBoxUpdate()
    {
        mysteryBoxAnimRemain -= Time.deltaTime;
        // With a duration of 1.0 and 0.25 s left, the curve is evaluated at 0.75.
        float lScale = mysteryBoxScaleAnimation.Evaluate( ( kMysteryBoxAnimDuration - mysteryBoxAnimRemain ) / kMysteryBoxAnimDuration );
        mysteryBoxPrizeModel.localScale = new Vector3( lScale, lScale, lScale );
        // On the last frame the full quantity is shown, token progress is shown if it applies, and
        // the target is cleared to stop further updates, and only then does the continue button
        // appear.
        if( mysteryBoxAnimRemain <= 0.0f )
        {
            mysteryBoxAnimRemain = 0.0f;
            m_RewardLabel.text = string.Format( mysteryBoxType, mysteryBoxTarget, LocalisationManager.Instance.GetLocalisationPlural( CurrentPrize.prizeData.localisedName, mysteryBoxTarget ) );
            if( CurrentPrize.prizeData.localisedName == "MysteryBox_Token" )
            {
                //Display their current tokens and an unlock icon
                StoreItem lUnlockItem = NextUnlockItem();
                if( lUnlockItem != null )
                {
                    int lPreviousTokens = 0;
                    // Tokens are stored per character under "Tokens_" plus the character name, and
                    // the value is read before this prize is added to it in the display.
                    User.Instance.GetSetting( string.Format( "Tokens_{0}", CharacterManager.Instance.CharacterName ), out lPreviousTokens );

                    m_ProgressContainer.gameObject.SetActive( true );
                    // Progress is measured against the first cost of the cheapest locked token
                    // item, e.g. 30 held against 120 gives 0.25 and the text "30/120".
                    m_TokenProgress.value = (float)( lPreviousTokens ) / (float)( ( lUnlockItem.Costs[ 0 ] as TokenPackage ).Tokens );
                    tokenProgressText.text = string.Format( "{0}/{1}", lPreviousTokens, ( lUnlockItem.Costs[ 0 ] as TokenPackage ).Tokens );
                    string lSpriteName = lUnlockItem.GetGenericItemSpriteName();
                    Texture2D spriteTexture = Resources.Load<Texture2D>(lSpriteName);
                    tokenProgressSprite.mainTexture = spriteTexture;
                }
            }
            else
            {
                m_ProgressContainer.gameObject.SetActive( false );
            }

            mysteryBoxTarget = 0;

            m_ContinueButton.gameObject.SetActive( true );
        }
        else
        {
            int lDisplayRewardTarget = mysteryBoxTarget;

            // Only quantities above 10 count up; e.g. 50 with 0.4 s of 1.0 s left shows Lerp(0,
            // 50, 0.6) = 30. Smaller quantities are shown in full from the first frame.
            if( mysteryBoxTarget > 10 )
            {
                lDisplayRewardTarget = (int)Mathf.Lerp( 0.0f, (float)mysteryBoxTarget, 1.0f - mysteryBoxAnimRemain / kMysteryBoxAnimDuration );
            }

            m_RewardLabel.text = string.Format( mysteryBoxType, lDisplayRewardTarget, LocalisationManager.Instance.GetLocalisationPlural( CurrentPrize.prizeData.localisedName, lDisplayRewardTarget ) );

            if( CurrentPrize.prizeData.localisedName == "MysteryBox_Token" )
            {
                //Display their current tokens and an unlock icon
                StoreItem lUnlockItem = NextUnlockItem();
                if( lUnlockItem != null )
                {
                    int lPreviousTokens;
                    User.Instance.GetSetting( string.Format( "Tokens_{0}", CharacterManager.Instance.CharacterName ), out lPreviousTokens );

                    m_ProgressContainer.gameObject.SetActive( true );
                    m_TokenProgress.value = (float)( lPreviousTokens ) / (float)( ( lUnlockItem.Costs[ 0 ] as TokenPackage ).Tokens );
                    tokenProgressText.text = string.Format( "{0}/{1}", lPreviousTokens, ( lUnlockItem.Costs[ 0 ] as TokenPackage ).Tokens );
                    string lSpriteName = lUnlockItem.GetGenericItemSpriteName();
                    Texture2D spriteTexture = Resources.Load<Texture2D>(lSpriteName);
                    tokenProgressSprite.mainTexture = spriteTexture;
                }
            }
            else
            {
                m_ProgressContainer.gameObject.SetActive( false );
            }
        }
    }
    public void Update()
    {
        if( IsScreenActive && mysteryBoxTarget > 0 )
        {
            MysteryBoxUpdate();
        }
    }

    /// <summary>
    /// Start registers a debug toggle named "MysteryFOV" that sets this flag, which turns on
    /// field-of-view logging in LateUpdate.
    /// </summary>
    private bool m_DebugFov = false;
    private float m_DesiredFov = 35f;

    private void Start()
    {
        MoonBug.AddToggle( -1, "MysteryFOV", m_DebugFov, 
            (bool lState) =>
            {
                m_DebugFov = lState;
            } );
    }

    /// <summary>
    /// Runs after every Update, so any field of view set elsewhere during the frame is overwritten
    /// with m_DesiredFov while the screen is active.
    /// </summary>
    void LateUpdate()
    {
        if( IsScreenActive )
        {
            if( m_DebugFov )
                Debug.Log( "FOV Before: " + CutsceneManager.Instance.CutsceneCamera.fieldOfView );
            if( CutsceneManager.Instance.CutsceneCamera.fieldOfView != m_DesiredFov )
            {
                if( m_DebugFov )
                    Debug.Log( "Setting FOV to " + m_DesiredFov );
                CutsceneManager.Instance.CutsceneCamera.fieldOfView = m_DesiredFov;
            }
            if( m_DebugFov )
                Debug.Log( "FOV After: " + CutsceneManager.Instance.CutsceneCamera.fieldOfView );
        }
    }

    /// <summary>
    /// Gathers enabled items from every store front whose first cost is a TokenPackage, that pass
    /// the current character check and are not yet purchased. It returns the one with the lowest
    /// token cost, or null if none qualify; ties keep store order, because OrderBy is stable.
    /// </summary>
    public StoreItem NextUnlockItem()
    {
        var lUnlockedTokenItems = StoreManager.Instance.StoreFrontList.SelectMany( lStoreFront => lStoreFront.Items
                .Where( lItem =>
                    lItem.ItemEnabled &&
                    lItem.Costs.Length > 0 &&
                    lItem.Costs[ 0 ] is TokenPackage &&
                    lItem.CheckCharacter( CharacterManager.Instance.CharacterName ) &&
                    !User.Instance.CheckPurchase( lItem.ItemId ) ) ).OrderBy( lItem => ( lItem.Costs[ 0 ] as TokenPackage ).Tokens ).ToArray();

        return lUnlockedTokenItems.FirstOrDefault();
    }
}
