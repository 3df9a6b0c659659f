/*
 * Offers the start-boost and score-boost buttons at the beginning of an endless run and tracks
 * their use. Game-state events from GameController drive SetState. Entering Endless from Intro
 * with the tutorial complete makes the panel Active, which loads both inventories from User
 * settings and opens a five-second window. Update counts that window down and moves to Boosting
 * when the BoostStart pickup becomes enabled. It returns to Inactive when the window lapses or the
 * pickup ends, and meanwhile shows or hides the buttons and gauge each frame. Button handlers
 * spend inventory or play an advert, then TriggerBoost fires the pickup and switches to Boosting.
 */
using UnityEngine;
using BrivaRo.Adverts;
using CodeStage.AntiCheat.ObscuredTypes;

public class BoostStartUIController : SingletonMonoBehaviour<BoostStartUIController>
{
    /// <summary>
    /// After every visibility change repositionNow is set on this table, so the remaining visible
    /// buttons are laid out again.
    /// </summary>
    public UITable m_tableLayout;

    private GameObject m_StartBoostPanel; //Boost Start Button
    private GameObject m_StartBoostPanelGauge; //Boost Start counter displayed top left
    private GameObject m_ScoreBoost; //Score Boost button
    private GameObject m_WatchVideoButton; //Video button, shown when no boosts remains
    private GameObject m_LabelBoostStarts; //Boost countdown, shown when no boosts remains
    /// <summary>
    /// Inactive skips all per-frame work; Active offers the boost for a limited time; Boosting
    /// follows the running BoostStart pickup.
    /// </summary>
    public enum PanelState
    {
        Inactive,
        Active,
        Boosting
    }

    PanelState panelState = PanelState.Inactive;
    /// <summary>
    /// Seconds left in which the Active panel stays offered; set to 5 on entering Active and
    /// reduced by frame time in Update.
    /// </summary>
    float m_SelectabilityCountdown = 0.0f;
    /// <summary>
    /// Start boosts owned; read from the "Boost_BoostStart" setting on Active and replaced by the
    /// decremented count on each inventory use.
    /// </summary>
    ObscuredInt m_BoostInventory = 0;
    /// <summary>
    /// Boosts triggered since the panel last went Active; Update stops offering more at three, and
    /// the gauge uses it to pick its entry.
    /// </summary>
    int m_BoostsUsedThisRun = 0;

    ObscuredInt m_ScoreBoostInventory = 0;
    /// <summary>
    /// Update hides the score-boost button once this reaches 1, so at most one score boost is used
    /// per run.
    /// </summary>
    int m_ScoreBoostsUsedThisRun = 0;

    /// <summary>
    /// Set when a video boost completes; IntroCutsceneBoost1Callback reads it to stop a second
    /// video offer in the same run.
    /// </summary>
    ObscuredBool m_WatchedVideoThisRun = false;

    [SerializeField]
    private float repeatMinTimeLeft = 2f;

    [SerializeField]
    private GameObject[] m_BoostStartGuages;

    /// <summary>
    /// Set by the advert callback so that the unpause happens from Update on a later frame rather
    /// than inside the callback.
    /// </summary>
    private bool m_UnpauseNextFrame = false;

    void Start()
    {
        base.Awake();

        m_StartBoostPanel = Transform_FindInChildren.FindInChildren(transform, "BoostStart").gameObject;
        m_StartBoostPanelGauge = SingletonMonoBehaviour<UI>.Instance.GetPanel("BoostStartGauge").gameObject;
        m_ScoreBoost = Transform_FindInChildren.FindInChildren(transform, "ScoreBoost").gameObject;

        // Starts hidden; nothing appears until a game state change moves the panel to Active.
        SetState(PanelState.Inactive);
        m_tableLayout.repositionNow = true;
        // GameController state transitions drive SetState through this subscription.
        SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateChanged;
    }

    /// <summary>
    /// Only Active and Inactive do work; Boosting just records the state so that Update follows the
    /// pickup.
    /// </summary>
    public void SetState(PanelState pNewState)
    {

        switch (pNewState)
        {
            case PanelState.Active:
                m_SelectabilityCountdown = 5.0f;
                // Per-run counters are reset here, so each Active entry begins a fresh allowance
                // of three start boosts and one score boost.
                m_BoostsUsedThisRun = 0;
                m_ScoreBoostsUsedThisRun = 0;
                m_WatchedVideoThisRun = false;
                int lPickupsUP;
                SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostStart", out lPickupsUP);

                int lScoreBoosts;
                SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_ScoreBoost", out lScoreBoosts);

                // The chained assignment keeps the UI's count and this class's count equal.
                SingletonMonoBehaviour<UI>.Instance.m_BoostStarts = m_BoostInventory = lPickupsUP;
                SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel BoostStartCount").text = lPickupsUP.ToString();
                // With no stock the button is hidden at once; Update also keeps it hidden while
                // inventory is zero.
                if (m_BoostInventory <= 0)
                {
                    m_StartBoostPanel.SetActive(false);
                }

                SingletonMonoBehaviour<UI>.Instance.m_ScoreBoosts = m_ScoreBoostInventory = lScoreBoosts;
                SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel BoostScoreCount").text = lScoreBoosts.ToString();
                if (m_ScoreBoostInventory <= 0)
                {
                    m_ScoreBoost.SetActive(false);
                }
                break;
            case PanelState.Inactive:
                // Hides every element whatever the previous state was; Update then returns early
                // until the next Active.
                m_StartBoostPanel.SetActive(false);
                m_StartBoostPanelGauge.SetActive(false);
                m_ScoreBoost.SetActive(false);
                m_tableLayout.repositionNow = true;
                break;
        }

        panelState = pNewState;
    }

    /// <summary>
    /// The inventory and video paths both end here: it counts the use, credits the mission
    /// objective, pulses the gauge, enables the pickup, and then enters Boosting so that Update
    /// watches it.
    /// </summary>
    void TriggerBoost()
    {
        m_BoostsUsedThisRun++;

        SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_boostStart, 1);
        UpdateStartBoostPanelGauge();

        SingletonMonoBehaviour<PickupManager>.Instance.OnPickup(null, "Pickup_BoostStart", true);

        SetState(PanelState.Boosting);
    }

    /// <summary>
    /// Only the entry matching the count used is restarted and shown, and entries above it are
    /// hidden; entries below are left as they are. Example: after the second boost, entry 1 replays
    /// its scale tween, entry 2 is hidden and entry 0 keeps its state.
    /// </summary>
    private void UpdateStartBoostPanelGauge()
    {
        for (int i = 1; i <= 3; i++)
        {
            if (i == m_BoostsUsedThisRun)    //Active boost
            {
                TweenScale lTweenScale = m_BoostStartGuages[i - 1].transform.GetChild(0).GetComponent<TweenScale>();
                lTweenScale.ResetToBeginning();
                lTweenScale.enabled = true;

                m_BoostStartGuages[i - 1].SetActive(i == m_BoostsUsedThisRun);
            }
            else if (i > m_BoostsUsedThisRun) //Disabled boost
            {
                m_BoostStartGuages[i - 1].SetActive(false);
            }
        }
    }

    /**
     * If in the inactive state, don't bother running any per-frame logic until we have to.
     */
    void Update()
    {
        if (panelState == PanelState.Inactive)
        {
            return;
        }

		if (m_UnpauseNextFrame)
		{
			if (Time.timeScale <= 0f)
			{
				SingletonMonoBehaviour<UI>.Instance.Unpause( true );
			}

			m_UnpauseNextFrame = false;
		}

        switch (panelState)
        {
            case PanelState.Active:
                // This catches a BoostStart pickup enabled by any route, not only by this panel's
                // buttons.
                if (SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart)) //We picked one up
                {
                    SetState(PanelState.Boosting);
                }
                else
                {
                    // Example: at 60 frames per second the 5-second window closes after about 300
                    // frames, and the panel goes Inactive.
                    m_SelectabilityCountdown -= Time.deltaTime;
                    if (m_SelectabilityCountdown <= 0.0f)
                    {
                        SetState(PanelState.Inactive);
                        return;
                    }
                }
                break;
            case PanelState.Boosting:
                // Once the boost pickup ends the panel closes; no new window opens until the next
                // Active.
                if (!SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart))
                {
                    SetState(PanelState.Inactive);
                    return;
                }
                break;
        }

        // While the game is paused (time scale zero) every element is hidden.
        if (Time.timeScale <= 0.0)
        {
            m_StartBoostPanel.SetActive(false);
            m_StartBoostPanelGauge.SetActive(false);
            m_ScoreBoost.SetActive(false);
            m_tableLayout.repositionNow = true;
        }
        else
        {
            bool hasNetworkAccessAndHasnt = false;
            // True throughout Active. While Boosting it is true only while the running boost has
            // more than repeatMinTimeLeft seconds left: with the default 2, a boost with 3.5
            // seconds left keeps the buttons shown and one with 1.5 seconds left hides them.
            bool lLessThanThreeSeconds = panelState == PanelState.Active || SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.BoostStart).TimeLeft > repeatMinTimeLeft;

            if (lLessThanThreeSeconds)
            {
                // The start-boost button shows while fewer than three boosts were used this run
                // and stock remains.
                if (m_BoostsUsedThisRun < 3 && (hasNetworkAccessAndHasnt || m_BoostInventory > 0))
                {
                    m_StartBoostPanel.SetActive(true);

                    if (m_WatchVideoButton != null)
                    {
                        if (hasNetworkAccessAndHasnt && m_BoostInventory <= 0)
                        {
                            if (!m_WatchVideoButton.activeInHierarchy)
                            {
                                m_WatchVideoButton.SetActive(true);
                                m_LabelBoostStarts.SetActive(false);
                            }
                        }
                        else
                        {
                            if (m_WatchVideoButton.activeInHierarchy)
                            {
                                m_WatchVideoButton.SetActive(false);
                                m_LabelBoostStarts.SetActive(true);
                            }
                        }
                    }
                    m_tableLayout.repositionNow = true;
                }
                else
                {
                    if (m_StartBoostPanel.activeInHierarchy)
                    {
                        m_StartBoostPanel.SetActive(false);
                        m_tableLayout.repositionNow = true;
                    }
                }

                // This check is separate from the start-boost one: the button shows while stock
                // remains and no score boost was used this run.
                if (m_ScoreBoostInventory > 0 && m_ScoreBoostsUsedThisRun < 1)
                {
                    if (!m_ScoreBoost.activeInHierarchy)
                    {
                        m_ScoreBoost.SetActive(true);
                        m_tableLayout.repositionNow = true;
                    }
                }
                else
                {
                    if (m_ScoreBoost.activeInHierarchy)
                    {
                        m_ScoreBoost.SetActive(false);
                        m_tableLayout.repositionNow = true;
                    }
                }
            }
            else
            {
                // Outside the window both buttons are hidden, but only when the start-boost button
                // was showing.
                if (m_StartBoostPanel.activeInHierarchy)
                {
                    m_StartBoostPanel.SetActive(false);
                    m_ScoreBoost.SetActive(false);
                    m_tableLayout.repositionNow = true;
                }
            }


            // The gauge follows the pickup's enabled state and is written only when that state
            // changes.
            bool lDesiredStartBoostPanelGaugeState = SingletonMonoBehaviour<PickupManager>.Instance.IsPickupEnabled(ePickups.BoostStart);
            if (m_StartBoostPanelGauge.activeInHierarchy != lDesiredStartBoostPanelGaugeState)
            {
                m_StartBoostPanelGauge.SetActive(lDesiredStartBoostPanelGaugeState);
            }
        }

    }

    /// <summary>
    /// Owned stock is used first. An advert is played only when the device has network reach, no
    /// video boost was watched this run and the START_BOOST ad sector is available; otherwise
    /// nothing happens.
    /// </summary>
    public void IntroCutsceneBoost1Callback()
    {
        bool hasNetworkAccessAndHasntAndKnows = (Application.internetReachability != NetworkReachability.NotReachable && !m_WatchedVideoThisRun && SingletonMonoBehaviour<HugoAdverts>.Instance.IsAdSectorAvailable(BrivaRo.Adverts.HugoAdverts.AdSector.START_BOOST));

        if (m_BoostInventory > 0)
        {
            OnButtonBoostInventory();
        }
        else if (hasNetworkAccessAndHasntAndKnows)
        {
            OnButtonBoostVideo();
        }
    }

    /// <summary>
    /// Plays the video boost directly, with none of the checks made by the first callback.
    /// </summary>
    public void IntroCutsceneBoost2Callback()
    {
        OnButtonBoostVideo();
    }

    /// <summary>
    /// Spends one score boost through the cloud setting, hides its button and starts the boost on
    /// the endless HUD. m_ScoreBoostInventory is not reduced here; the used-this-run count alone
    /// keeps the button hidden for the rest of the run.
    /// </summary>
    public void ActivateScoreBoost()
    {
        m_ScoreBoostsUsedThisRun++;
        SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Boost_ScoreBoost", 1);
        m_ScoreBoost.SetActive(false);
        m_tableLayout.repositionNow = true;

        SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.ActivateScoreBoost();
    }

    /// <summary>
    /// Any state other than Endless closes the panel if it is open; Endless reached from any state
    /// but Intro also leaves it Inactive.
    /// </summary>
    void OnGameStateChanged(GameController.State pPrev, GameController.State pNewState)
    {
        switch (pNewState)
        {
            case GameController.State.Endless:
                switch (pPrev)
                {
                    // Previous state was Intro, so we're displaying the start boost.
                    case GameController.State.Intro:
                        if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
                        {
                            SetState(PanelState.Active);
                        }
                        else
                        {
                            SetState(PanelState.Inactive);
                        }
                        break;

                    default:
                        SetState(PanelState.Inactive);
                        break;
                }
                break;

            default:
                if (panelState != PanelState.Inactive)
                {
                    SetState(PanelState.Inactive);
                }
                break;
        }
    }

    /// <summary>
    /// The count returned by DecrementSettingCloud becomes the new inventory and label text.
    /// Nothing happens when stock is already zero.
    /// </summary>
    public void OnButtonBoostInventory()
    {
        if (m_BoostInventory > 0)
        {
            SingletonMonoBehaviour<UI>.Instance.m_BoostStarts = m_BoostInventory = SingletonMonoBehaviour<User>.Instance.DecrementSettingCloud("Boost_BoostStart", 1);
            SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel BoostStartCount").text = m_BoostInventory.ToString();
            SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_RapidAndRaging", "Rank{0}_RapidAndRaging");

            // The button is hidden as soon as the last boost is spent.
            if (m_BoostInventory <= 0) 
            {
                m_StartBoostPanel.SetActive(false);
                m_tableLayout.repositionNow = true;
            }

            TriggerBoost();
        }
    }

    public void OnButtonBoostVideo()
    {
        // The game is paused before the advert and resumed from Update once the callback sets
        // m_UnpauseNextFrame.
        SingletonMonoBehaviour<UI>.Instance.Pause();
        SingletonMonoBehaviour<GameController>.Instance.SkipPauseOnNextResume( true );
        SingletonMonoBehaviour<HugoAdverts>.Instance.DisplayAdvert(BrivaRo.Adverts.HugoAdverts.AdSector.START_BOOST, OnVideoWatched);
    }

    public void OnVideoWatched(AdvertDisplayResult pResult)
    {
		// Can't unpause here because of scene cascades
		m_UnpauseNextFrame = true;

        // Only a completed advert grants the boost, and the time scale is restored at once so the
        // boost can run.
        if (pResult == AdvertDisplayResult.Complete)
        {  
            Time.timeScale = 1.0f;

            MetricsManager.LogEvent("BoostStart_Video", false, true);
            
            m_WatchedVideoThisRun = true;	
            TriggerBoost();
        }
        else
        {
            // Any other result shows an error message whose confirm action restores the time
            // scale; no boost is granted.
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NoAd),
                () => { Time.timeScale = 1.0f; },
                null
            );
        }
    }
}
