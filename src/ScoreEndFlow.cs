/*
 * Runs the end-of-run results screen. It reads this run's score and coins from the HUD page,
 * credits coins and stats once per showing, submits the score to the leaderboard, builds a friends
 * leaderboard and fills a score progress bar toward a mystery box. The display moves through
 * State: StartCounting counts the score up, its callback ShowCompleteScore plays the intro tweens,
 * and BottomTweenComplete snaps them to their end values; Next skips ahead one stage. m_Awarded is
 * cleared by HideMenu and set at the end of ShowMenu, which limits awarding to the first ShowMenu
 * after each hide. Update keeps the rendered character window on the focal transform and loops its
 * Idle animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvneDor;
using BrivaRo.Adverts;

public class ScoreEndFlow : EndFlowPage<ScoreEndFlow>
{
    protected override string m_ScreenName { get { return "ScoreEndFlowInner"; } }

    [SerializeField, Header("-= Score Group =-")] private GameObject m_ScoreGroup;
    [SerializeField] private BlurCounter m_ScoreLabel;
    [SerializeField] private TweenPosition m_InitialScoreTween;
    [SerializeField] private GameObject m_HighScoreBanner;
    [SerializeField] private GameObject m_ScoreBanner;
    /// <summary>
    /// Duration handed to the score CountUp. When it is zero or negative, ShowMenu calls
    /// StartCounting itself; when positive, ShowMenu does not, so the public StartCounting has to
    /// be called from somewhere else.
    /// </summary>
    [SerializeField] private float m_CountingTime;

    [SerializeField, Header("-= Bottom Group =-")] private TweenPosition m_BottomIntroTween;
    [SerializeField] private GameObject m_TileGroup;
    [SerializeField] private UITable m_TileGrid;
    [SerializeField] private BlurCounter m_GoldLabel;
    [SerializeField] private GameObject m_DoubleButton;
    [SerializeField] private GameObject m_ShareButton;
    [SerializeField] private UIGrid m_ButtonGrid;

    [SerializeField] private RunCountLeaderboardTile m_ScoreTileTemplate;
    [SerializeField] private ColourData m_NormalColour;
    [SerializeField] private ColourData m_MeColour;

    [SerializeField] private GameObject m_LoggedInGroup;
    [SerializeField] private GameObject m_LoggedOutGroup;
    [SerializeField] private GameObject m_ErrorGroup;

    [SerializeField]
    private FFGrid m_FFGrid;

    [SerializeField, Header("-= Score Progress Bar =-")]
    private ClippedProgressBar m_ScoreProgressOld;
    [SerializeField]
    private ClippedProgressBar m_ScoreProgressNew;
    [SerializeField]
    private UITexture m_ScoreProgressChest;

    [SerializeField, Header("-= Downloaded From Server =-")]
    private HTR2GlobalConfig.ScoreProgressLevel[] m_ScoreProgressLevels;

    [SerializeField, Header("-= Character Rendering =-")]
    private Transform m_FocalControllerHugo;
    private Transform m_FocalController;
    private TweenPosition m_FocalPositionTween;
    private TweenScale m_FocalScaleTween;

    [SerializeField, Header("-= Particles =-")]
    private float m_HighScoreDuration;
    [SerializeField]
    private float m_ParticleDelayStep;
    [SerializeField]
    private ParticleSystem[] m_HighScoreParticles;

    [SerializeField, Header("-= Audio =-")]
    private AudioSource m_HighScoreAudio;

    private SaveMeTile[] m_SaveMeTiles;
    private TweenScale m_ScoreScaleTween;
    private TweenPosition m_ScorePositionTween;
    /// <summary>
    /// Read by ResultInitCallbackOld, which awards only while this is false. ShowMenu sets it after
    /// that call and HideMenu clears it.
    /// </summary>
    bool m_Awarded;

    /// <summary>
    /// Stages of the display in the order they run; Next moves from Counting or BottomTween to the
    /// following stage.
    /// </summary>
    enum State
    {
        InitialIntro,
        Counting,
        BottomTween,
        Complete
    }
    State m_CurrentState;
    /// <summary>
    /// Previous best minus this run's score. It is read before ResultInitCallbackOld runs, so with
    /// a best of 1200 and a score of 1500 it is -300, and a negative value shows the high-score
    /// banner.
    /// </summary>
    int m_HighScoreDiff;
    /// <summary>
    /// Set by StartTutorialStep so the purchase tutorial UI waits until BottomTweenComplete.
    /// </summary>
    bool tutorialWaitingForButtonTween;
    float m_Timer;
    /// <summary>
    /// Counts up toward the Idle clip length in Update. Giving it a negative value delays the next
    /// Idle requeue by that many seconds, which leaves room for a queued one-off clip.
    /// </summary>
    private float m_AnimTimer;
    /// <summary>
    /// Holds the name of the player's own leaderboard tile, which CenterOnChild takes, not a
    /// Transform. It stays null when the results have no IsMe entry.
    /// </summary>
    string m_MeTransform;

    public override void ShowMenu()
    {
        base.ShowMenu();

        // Refreshed before SetupScoreProgress indexes the levels at the end of this method.
        m_ScoreProgressLevels = HTR2GlobalConfig.Instance.GetScoreProgressLevels();

        m_CurrentState = State.InitialIntro;

        m_ShareButton.SetActive(false);
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;

        m_HighScoreDiff = SingletonMonoBehaviour<User>.Instance.BestScore - UISingletonScreen<HUDEndlessPage>.Instance.Score;
        m_HighScoreBanner.SetActive(false);

        m_GoldLabel.ShowValue(UISingletonScreen<HUDEndlessPage>.Instance.Coins);

        m_SaveMeTiles = GetComponentsInChildren<SaveMeTile>(true);
        // The double button needs an available DOUBLE_VIDEO ad and at least one coin, because
        // doubling zero coins would give nothing.
        m_DoubleButton.SetActive(SingletonMonoBehaviour<HugoAdverts>.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.DOUBLE_VIDEO) && UISingletonScreen<HUDEndlessPage>.Instance.Coins > 0);

        m_ScoreLabel.ShowValue(0);

        // The score tweens are reset and disabled here so they stay at their start values until
        // ShowCompleteScore plays them.
        m_ScoreScaleTween = m_ScoreGroup.GetComponent<TweenScale>();
        m_ScoreScaleTween.ResetToBeginning();
        m_ScoreScaleTween.enabled = false;

        m_ScorePositionTween = m_ScoreGroup.GetComponent<TweenPosition>();
        m_ScorePositionTween.ResetToBeginning();
        m_ScorePositionTween.enabled = false;

        m_ScoreBanner.SetActive(true);

        //first screen check 
        if ( !m_Awarded )
        {
            // Missing settings are read through out parameters, and the code treats that result as
            // false for the flag and as the count for the counter.
            bool showFirstRun;
            SingletonMonoBehaviour<User>.Instance.GetSetting("ShownFirstRunUpsell", out showFirstRun);

            int pageControl;

            SingletonMonoBehaviour<User>.Instance.GetSetting("ResultsPageCounter", out pageControl);
            // The Facebook upsell is considered once the purchase tutorial is complete and either
            // this is the fourth results page in a row or the first-run upsell has not been shown.
            // For example, a stored counter of 2 becomes 3 in the else branch; on the next showing
            // 3 + 1 >= 4, so the counter goes back to 0 and the upsell appears if the player has
            // never logged in to Facebook.
            if ((pageControl + 1 >= 4 || !showFirstRun) && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
            {
                SingletonMonoBehaviour<User>.Instance.SetSetting("ShownFirstRunUpsell", true);
                SingletonMonoBehaviour<User>.Instance.SetSetting("ResultsPageCounter", 0); //reset to 0 for more upsells

                if (!SingletonMonoBehaviour<GameController>.Instance.hasFBLoggedInEver)
                {
                    SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.CreateMessage("FacebookUpsell");
                }
            }
            else
            {
                SingletonMonoBehaviour<User>.Instance.SetSetting("ResultsPageCounter", ++pageControl);
            }
        }

        // This must run while m_Awarded is still false; setting the flag further down is what
        // stops a second award before HideMenu.
        ResultInitCallbackOld();  //this is sent to the server and is required for awarding things server side, we need to ensure milstones have been checked before this

        _InitialiseTiles();

        if( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete )
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting("FirstRunComplete", true);
        }


        m_Awarded = true;

        // The focal tweens are disabled so the character keeps its intro pose until
        // ShowCompleteScore plays them.
        m_FocalController = m_FocalControllerHugo;
        m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
        m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();
        if (m_FocalPositionTween != null)
            m_FocalPositionTween.enabled = false;
        if (m_FocalScaleTween != null)
            m_FocalScaleTween.enabled = false;

        DisplayCharacter(true);
        FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationInstant("Idle", true);
        m_AnimTimer = 0;

        m_HighScoreAudio.gameObject.SetActive(false);
        // Each particle is stopped, hidden and reparented under the focal controller, so it
        // follows the character when the celebration plays later.
        for (int i = 0; i < m_HighScoreParticles.Length; ++i)
        {
            m_HighScoreParticles[i].Stop();
            m_HighScoreParticles[i].gameObject.SetActive(false);
            m_HighScoreParticles[i].transform.parent = m_FocalController;
        }

        if (m_CountingTime <= 0)
        {
            StartCounting();
        }

        SetupScoreProgress();

        // Hands screen dimming back to the device setting while the results are shown.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public override void HideMenu()
    {
        base.HideMenu();
        // Both progress panels are hidden so the next SetupScoreProgress shows only the one it
        // chooses.
        UiInstance.DisplayPanel("ScoreProgress_Normal", false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);

        //Destroy tile objects
        Generic.DestroyChildren(m_TileGrid.gameObject);

        //reset things that animate so that we can show it again
        m_BottomIntroTween.ResetToBeginning();
        // Hidden again here; ShowCompleteScore turns it back on with the bottom intro tween.
        m_TileGroup.gameObject.SetActive(false);

        // Clearing the flag lets the next ShowMenu award the new run.
        m_Awarded = false;

        // The focal transform goes back to its tween start values so the next showing begins from
        // the intro pose.
        if (m_FocalPositionTween != null)
            m_FocalController.localPosition = m_FocalPositionTween.from;
        if (m_FocalScaleTween != null)
            m_FocalController.localScale = m_FocalScaleTween.from;

        DisplayCharacter(false);
    }

    /// <summary>
    /// Only a true status does anything, and it re-creates the character window; false leaves the
    /// screen unchanged.
    /// </summary>
    public override void ViewChange(bool lStatus)//wrapper callback for when the flow is changed from game to environment etc, can be approached from any base state
    {
        if (lStatus)
        {
            DisplayCharacter(true);
        }
    }

    void Update()
    {
        if (IsScreenActive)
        {
            // Sent every frame so the render window follows the focal tweens as they play.
            CharacterManager.Instance.DisplayWindowPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);

            m_AnimTimer += Time.deltaTime;

            // Requeues Idle once a full clip length has passed. ShowCompleteScore and the
            // high-score coroutine make the timer start lower, which gives their clips time to
            // finish first.
            if (m_AnimTimer >= FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("Idle"))
            {
                m_AnimTimer = 0;
                FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Idle");
            }
        }
    }

    /// <summary>
    /// When logged out, only the logged-out group is shown; _FacebookCallback calls this method
    /// again after a login attempt.
    /// </summary>
    void _InitialiseTiles()
    {
        // This is basically the facebook login screen now
        if( FB.IsLoggedIn )
        {
            m_LoggedInGroup.SetActive(true);
            m_LoggedOutGroup.SetActive(false);
            m_ErrorGroup.SetActive(false);


            LeaderboardHelper.GetFriendsLeaderboard(true, lResults =>
            {
                // A null result shows the error group on top; the logged-in group stays active.
                if (lResults == null)
                {
                    m_ErrorGroup.SetActive(true);
                    return;
                }

                m_MeTransform = null;

                Generic.DestroyChildren(m_TileGrid.gameObject);

                bool changedMyScore = false;
                // The server entry for the player may be lower than the local best, so the first
                // IsMe entry below it is raised to the local best. For example, a server score of
                // 800 with a local best of 1000 shows 1000, and the list is then sorted again so
                // the ranks match.
                for(int i = 0; i < lResults.Length; ++i)
                {
                    if( lResults[i].IsMe && lResults[i].Score < SingletonMonoBehaviour<User>.Instance.BestScore)
                    {
                        lResults[i].Score = SingletonMonoBehaviour<User>.Instance.BestScore;
                        changedMyScore = true;
                        break;
                    }
                }

                if( changedMyScore )
                {
                    lResults = LeaderboardHelper.DescendingBubbleSortByResultValue(lResults);
                }
                

                for (int i = 0; i < lResults.Length; ++i)
                {
                    // The rank given to each tile is its position after sorting plus one, so the
                    // first entry shows rank 1.
                    RunCountLeaderboardTile lTile = Instantiate(m_ScoreTileTemplate);
                    lTile.name = "ScoreTile_" + i;

                    if (lResults[i].IsMe)
                    {
                        lTile.Init(lResults[i], 0, i + 1, m_MeColour.BgColor, m_MeColour.FgColor, null, null, this);
                    }
                    else
                    {
                        lTile.Init(lResults[i], 0, i + 1, m_NormalColour.BgColor, m_NormalColour.FgColor, null, null, this);
                    }

                    Generic.ObjectAttach(lTile.transform, m_TileGrid.transform);
                    lTile.transform.localScale = Vector3.one;
                    lTile.gameObject.SetActive(true);

                    // If more than one entry is IsMe, the name of the last one is kept.
                    if (lResults[i].IsMe)
                        m_MeTransform = lTile.name;
                }

                m_TileGrid.gameObject.SetActive(true);

                // We need to wait a frame to let the grid initialize before repositioning it!
                StartCoroutine(_NextFrameGridReposition());
            });
        }
        else
        {
            m_LoggedInGroup.SetActive(false);
            m_LoggedOutGroup.SetActive(true);
        }
    }

    /// <summary>
    /// The first yield lets the grid initialise before the layout runs. The second lets that layout
    /// settle before the view centres on the player's tile.
    /// </summary>
    System.Collections.IEnumerator _NextFrameGridReposition()
    {
        yield return null;

        m_TileGrid.hideInactive = true;
        m_TileGrid.Reposition();
        m_TileGrid.repositionNow = true;
        m_TileGrid.GetComponent<FFGrid>().ResetPosition();

        yield return null;

        if( m_MeTransform != null )
        {
            m_FFGrid.CenterOnChild(m_MeTransform);
        } 
    }

    public void FacebookLoginRequest()
    {
        // _FacebookCallback ignores the request result and rebuilds the tiles; _InitialiseTiles
        // then checks FB.IsLoggedIn itself.
        SingletonMonoBehaviour<UI>.Instance.MainMenuFacebookCallback(_FacebookCallback);
    }

    private void _FacebookCallback(FuzzNetRequest lConnectFacebookRequest)
    {
        _InitialiseTiles();
    }

    public void StartCounting()
    {
        // The intro tween is snapped to its end, so counting can start even when the intro was
        // skipped.
        m_InitialScoreTween.enabled = false;
        m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

        m_CurrentState = State.Counting;

        // Stops every coroutine this component is running before the count starts.
        StopAllCoroutines();
        // Counts from 0 to the run score over m_CountingTime and calls ShowCompleteScore when
        // finished.
        m_ScoreLabel.CountUp(0, UISingletonScreen<HUDEndlessPage>.Instance.Score, m_CountingTime, ShowCompleteScore);
    }

    /// <summary>
    /// Reached either when CountUp finishes or when Next skips the count; CompleteCountInstant
    /// makes the label show the final score in both cases.
    /// </summary>
    void ShowCompleteScore()
    {
        StopAllCoroutines();

        m_ScoreLabel.CompleteCountInstant();

        FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("IdleTwitch01");
        // The timer is set to minus the twitch length, so Update waits twitch plus Idle before
        // requeueing. With a 2 s twitch and a 3 s Idle, that is 5 s.
        m_AnimTimer = FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("IdleTwitch01");
        m_AnimTimer *= -1;
        FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Idle");

        if (m_ScoreScaleTween != null)
        {
            m_ScoreScaleTween.ResetToBeginning();
            m_ScoreScaleTween.PlayForward();
        }

        if (m_ScorePositionTween != null)
        {
            m_ScorePositionTween.ResetToBeginning();
            m_ScorePositionTween.PlayForward();
        }

        m_TileGroup.SetActive(true);
        m_BottomIntroTween.ResetToBeginning();
        m_BottomIntroTween.PlayForward();

        if (m_FocalPositionTween != null)
        {
            m_FocalPositionTween.ResetToBeginning();
            m_FocalPositionTween.PlayForward();
        }
        if (m_FocalScaleTween != null)
        {
            m_FocalScaleTween.ResetToBeginning();
            m_FocalScaleTween.PlayForward();
        }

        m_CurrentState = State.BottomTween;

        // Started by name; this coroutine runs the banner and particle celebration one frame
        // later.
        StartCoroutine("_BottomTween_NextFrame");
    }

    IEnumerator _BottomTween_NextFrame()
    {
        // Waits one frame so the button grid repositions after the layout change.
        yield return null;

        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;

        if( m_HighScoreDiff < 0 )
        {
            m_HighScoreBanner.SetActive(true);
            m_ScoreBanner.SetActive(false);

            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Highscore");
            // Adds the Highscore clip length to the timer so Idle is not requeued over it.
            m_AnimTimer += FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("Highscore");

            if (m_HighScoreAudio != null)
            {
                m_HighScoreAudio.Play();
                m_HighScoreAudio.gameObject.SetActive(true);
            }

            // With 4 particles and a 0.25 s step the staggered starts take 1.0 s; a 2.5 s duration
            // then adds a 1.5 s wait. If the stagger is longer than the duration, the extra wait
            // is clamped to 0.
            float lParticleDelayTotal = m_HighScoreParticles.Length * m_ParticleDelayStep;
            float lExtraDelay = Mathf.Max(m_HighScoreDuration - lParticleDelayTotal, 0);

            for( int i = 0; i < m_HighScoreParticles.Length; ++i )
            {
                m_HighScoreParticles[i].gameObject.SetActive(true);
                m_HighScoreParticles[i].Play();

                yield return new WaitForSeconds(m_ParticleDelayStep);
            }

            yield return new WaitForSeconds(lExtraDelay);
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Also called by Next during BottomTween. It snaps the bottom group, score group and focal
    /// transform to their tween end values, so a skip leaves the same layout as a finished
    /// animation.
    /// </summary>
    public void BottomTweenComplete()
    {
        m_BottomIntroTween.enabled = false;
        m_BottomIntroTween.transform.localPosition = m_BottomIntroTween.to;

        m_ScoreScaleTween.enabled = false;
        m_ScoreScaleTween.transform.localScale = m_ScoreScaleTween.to;

        m_ScorePositionTween.enabled = false;
        m_ScorePositionTween.transform.localPosition = m_ScorePositionTween.to;

        if (m_FocalScaleTween != null)
        {
            m_FocalScaleTween.enabled = false;
            m_FocalScaleTween.transform.localScale = m_FocalScaleTween.to;
        }
        if (m_FocalPositionTween != null)
        {
            m_FocalPositionTween.enabled = false;
            m_FocalPositionTween.transform.localPosition = m_FocalPositionTween.to;
        }

        m_CurrentState = State.Complete;

        // If we are waiting on this animation to finish, now is the time!
        if( tutorialWaitingForButtonTween )
        {
            UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
            tutorialWaitingForButtonTween = false;
        }
    }

    /// <summary>
    /// Each call advances at most one stage. Calls during InitialIntro or after Complete do
    /// nothing, so a skip during the intro cannot jump past the count.
    /// </summary>
    public override void Next()
    {
        switch (m_CurrentState)
        {
            case State.InitialIntro:
                break;
            case State.Counting:
                ShowCompleteScore();
                break;
            case State.BottomTween:
                BottomTweenComplete();
                break;
            case State.Complete:
            default:
                break;
        }
    }

    public void SharePressed()
    {

    }

    public void ContinuePressed()
    {
        // Everything after the fade runs in its callback, so hiding the menu, clearing pickups,
        // exiting the game and restarting the main menu all happen behind a black screen.
        SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, delegate ()
        {
            HideMenu();
            SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
            SingletonMonoBehaviour<GameController>.Instance.ExitGame();
            SingletonMonoBehaviour<UI>.Instance.EndGameCompleteRestartMainMenu();
        });
    }

    public void RestartPressed()
    {
        SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
        // HideMenu is passed as a callback, so UI chooses when the results screen is torn down
        // during the restart.
        SingletonMonoBehaviour<UI>.Instance.EndFlowRestartGame(HideMenu);
    }

    public void DoubleNowPressed()
    {
        SingletonMonoBehaviour<HugoAdverts>.Instance.DisplayAdvert(HugoAdverts.AdSector.DOUBLE_VIDEO, _DoubleVideoCallback);
    }

    void _DoubleVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
    {
        if (lResult == BrivaRo.Adverts.AdvertDisplayResult.Complete)
        {
            // The coins were already credited once in ResultInitCallbackOld, so adding them again
            // doubles the total. For 50 coins, 50 are added at award and 50 here, and the label
            // counts from 50 to 100 over one second.
            m_GoldLabel.CountUp(UISingletonScreen<HUDEndlessPage>.Instance.Coins, UISingletonScreen<HUDEndlessPage>.Instance.Coins * 2, 1f);
            SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", UISingletonScreen<HUDEndlessPage>.Instance.Coins);
            // The button is hidden so the same run cannot be doubled twice.
            m_DoubleButton.SetActive(false);
        }
        else
        {
            // Any result other than Complete shows the NoAd error, and the coins stay as they
            // were.
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Error_Title"), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("NoAd"));
        }
    }

    #region Award Stuff

    /// <summary>
    /// The word fetch, the cutscene stop and the character achievement check run on every call.
    /// Currency, run count, leaderboard submission, challenge stats and per-character stats change
    /// only while m_Awarded is false.
    /// </summary>
    public void ResultInitCallbackOld()
    {
        SingletonMonoBehaviour<LetterPickupManager>.Instance.GetWordFromServer();

        //check if there are cutscenes that need to be cleaned up
        SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
        //Award stuff
        if (!m_Awarded)
        {
            // Collects the leaderboard submissions so they go to the server in one Send with error
            // reporting.
            List<FuzzNetRequest> lLeaderboardRequests = new List<FuzzNetRequest>();

            CheckBestsAndSubmitToServer(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestScore, UISingletonScreen<HUDEndlessPage>.Instance.Score, lLeaderboardRequests);
            
            // One run is counted for each award.
            SingletonMonoBehaviour<GameController>.Instance.RunCount++;
            if (lLeaderboardRequests.Count > 0)
            {
                SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lLeaderboardRequests.ToArray(), new BasicFuzzNetter.Options() { errorMode = BasicFuzzNetter.ErrorMode.REPORT_ERROR });
            }

            int lDistance = (int)SingletonMonoBehaviour<StatsController>.Instance.runTime;
            SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", UISingletonScreen<HUDEndlessPage>.Instance.Coins);
            FFEndlessRunnerBase<HugoController>.Instance.AddTokens(SingletonMonoBehaviour<UI>.Instance.m_Tokens, true);

            FFEndlessRunnerBase<HugoController>.Instance.ResultMetrics();

            // Challenge stats are keyed by goal type plus "_" and the character enum, so each
            // character builds up its own totals.
            if (SingletonMonoBehaviour<ChallengeManager>.Instance.m_CanShowRewards && SingletonMonoBehaviour<ChallengeManager>.Instance.Stats != null)
            {
                Debug.Log("Adding challenge stats for character: " + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterEnum);
                var ending = "_" + SingletonMonoBehaviour<CharacterManager>.Instance.CharacterEnum;
                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Coins + ending, UISingletonScreen<HUDEndlessPage>.Instance.Coins);
                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Distance + ending, UiInstance.m_Distance);
                SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Score + ending, UISingletonScreen<HUDEndlessPage>.Instance.Score);
                SingletonMonoBehaviour<ChallengeManager>.Instance.CheckStatsForRewards();
            }
        }

        //Check challenge tasks
        switch (SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
        {
            case 0:
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_HugoRun", "Rank{0}_HugoIsBack");
                break;
            case 1:
                SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_HugolinaRun", "Rank{0}_HugolinaRacerQueen");
                break;
        }

        if (!m_Awarded)
        {
            // Stats
            SingletonMonoBehaviour<User>.Instance.IncrementSetting(string.Format("GameStat_{0}_TotalDistance", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), UiInstance.m_Distance);
            SingletonMonoBehaviour<User>.Instance.IncrementSetting(string.Format("GameStat_{0}_TotalCoins", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), UISingletonScreen<HUDEndlessPage>.Instance.Coins);

            int lTopRun = 0;
            SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("GameStat_{0}_TopRun", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), out lTopRun);

            // The per-character top run is replaced only by a strictly higher score.
            if (UISingletonScreen<HUDEndlessPage>.Instance.Score > lTopRun)
                SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("GameStat_{0}_TopRun", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName), UISingletonScreen<HUDEndlessPage>.Instance.Score);
        }
    }

    /// <summary>
    /// Queues a score submission whatever the score and updates the achievement leaderboard. It
    /// returns whether the local best improved, using the leaderboard type name as the settings
    /// key.
    /// </summary>
    bool CheckBestsAndSubmitToServer(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType lLeaderboardType, int lScore, List<FuzzNetRequest> lLeaderboardRequests)
    {
        string lLeaderboardName = lLeaderboardType.ToString();

        lLeaderboardRequests.Add(new EvneDor.HugoTrollRace2.LeaderboardOverride.SubmitScore()
        {
            LeaderboardKey = lLeaderboardName,
            Score = lScore
        });

        SingletonMonoBehaviour<FFAchievementManager>.Instance.UpdateLeaderboard(lLeaderboardType.ToString(), lScore);

        return CheckBests(lLeaderboardType.ToString(), lScore);
    }

    /// <summary>
    /// Only a strictly higher score replaces the stored best: with 1000 stored, a new 1000 returns
    /// false and nothing is written.
    /// </summary>
    bool CheckBests(string lName, int lNewScore)
    {
        int lBestScore = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting(lName, out lBestScore);

        if (lNewScore > lBestScore) // NEW HIGH SCORE!
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(lName, lNewScore);
            return true;
        }

        return false;
    }

    #endregion

    #region Character Display

    /// <summary>
    /// Hiding resets the character to Idle before its window stops, so the next display does not
    /// resume a half-played clip.
    /// </summary>
    void DisplayCharacter(bool lShow)
    {
        if (lShow)
            CharacterManager.Instance.DisplayCharacterWindow(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
        else
        {
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationInstant("Idle", true);
            CharacterManager.Instance.StopDisplayWindow();
        }
    }

    /// <summary>
    /// A true lEnabled gives full alpha and an active collider; false gives half alpha and turns
    /// the collider off. The target needs a UIWidget, a UIButton and a BoxCollider2D.
    /// </summary>
    void SetButtonDisabled(GameObject lTarget, bool lEnabled)
    {
        UIWidget button = lTarget.GetComponent<UIWidget>();

        button.alpha = lEnabled ? 1 : 0.5f;

        UIButton uiButton = lTarget.GetComponent<UIButton>();
        uiButton.GetComponent<BoxCollider2D>().enabled = lEnabled;
    }

    #endregion

    #region Score Progress Bar

    /// <summary>
    /// The old bar shows progress stored before this run and the new bar shows it after adding the
    /// run score, so together they show what this run added.
    /// </summary>
    void SetupScoreProgress()
    {
        int lProgress = 0;
        TweenProgress lTween = null;
        int lLevel;

        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Level", out lLevel);
        // The level is clamped, so players past the last level keep using the final entry.
        lLevel = Mathf.Min(lLevel, m_ScoreProgressLevels.Length - 1);

        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Score", out lProgress);
        lTween = m_ScoreProgressOld.GetComponent<TweenProgress>();
        // The fill is progress divided by target: 2000 of 5000 gives 0.4.
        lTween.to = (1f / m_ScoreProgressLevels[lLevel].targetPoints) * lProgress;
        m_ScoreProgressOld.value = 0;
        lTween.PlayForward();

        // The run score is added only while the level is unfinished. Once the target is reached,
        // nothing more builds up until CollectScoreProgressPrize resets it.
        if (lProgress < m_ScoreProgressLevels[lLevel].targetPoints)
        {
            
            // The return value of IncrementSetting is used as the new total. With 2000 stored, a
            // 1500 run gives 3500, a fill of 0.7 and the Normal panel; a 3500 run gives 5500, a
            // fill of 1.1 and the Complete panel.
            lProgress = SingletonMonoBehaviour<User>.Instance.IncrementSetting("ScoreProgress.Score", UISingletonScreen<HUDEndlessPage>.Instance.Score);

            lTween = m_ScoreProgressNew.GetComponent<TweenProgress>();
            lTween.to = (1f / m_ScoreProgressLevels[lLevel].targetPoints) * lProgress;
            m_ScoreProgressNew.value = 0;
            lTween.PlayForward();

            if (lProgress >= m_ScoreProgressLevels[lLevel].targetPoints)
            {
                UiInstance.DisplayPanel("ScoreProgress_Complete", true);
            }
            else
            {
                UiInstance.DisplayPanel("ScoreProgress_Normal", true);
            }
        }
        else
        {
            UiInstance.DisplayPanel("ScoreProgress_Complete", true);
        }

        MysteryBox.BoxUIData lBoxUI = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.GetBoxUIData(
            m_ScoreProgressLevels[lLevel].mysteryBoxType, MysteryBox.EMysteryBoxStyle.Default);

        // The chest picture matches the mystery box type of the current level.
        m_ScoreProgressChest.mainTexture = lBoxUI.texture;
    }

    /// <summary>
    /// Resets the stored progress and both bars, moves to the next level (a player on the last
    /// level stays there) and draws the prize from the level just completed. It then opens the
    /// rewards page as a popup with the character hidden and sets the cutscene camera depth.
    /// </summary>
    public void CollectScoreProgressPrize()
    {
        DisplayCharacter(false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);
        UiInstance.DisplayPanel("ScoreProgress_Normal", true);

        m_ScoreProgressOld.value = 0;
        m_ScoreProgressNew.value = 0;
        SingletonMonoBehaviour<User>.Instance.SetSetting("ScoreProgress.Score", 0);

        int lLevel;
        SingletonMonoBehaviour<User>.Instance.GetSetting("ScoreProgress.Level", out lLevel);

        int lNewLevel = Mathf.Min(m_ScoreProgressLevels.Length - 1, lLevel + 1);
        SingletonMonoBehaviour<User>.Instance.SetSetting("ScoreProgress.Level", lNewLevel);

        MysteryBox.PrizeInstance lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RandomPrize(m_ScoreProgressLevels[lLevel].mysteryBoxType, MysteryBox.EMysteryBoxStyle.Default);

        UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(lPrize);
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_Popup = true;
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();

        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 25;
    }

    #endregion

    #region Tutorial

    /// <summary>
    /// Only sets a flag; the tutorial UI appears once BottomTweenComplete runs.
    /// </summary>
    public void StartTutorialStep()
    {
        tutorialWaitingForButtonTween = true;
    }

    #endregion
}
