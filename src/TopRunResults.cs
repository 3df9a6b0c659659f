/*
 * Plays the weekly top-run results screen as a tap-driven sequence: intro, score, counting the
 * score up, and a final medal or no-medal scene. ShowMenu stores the target score, medal name and
 * week and picks a focal transform that the character window follows every frame in Update. Each
 * OnPressed advances one state; reaching Complete switches to the cutscene camera, plays character
 * animations and, for a medal, fireworks, and CharacterTransitionComplete then places the medal
 * model. HideMenu undoes the camera, medal, coroutine and focal transform changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TopRunResults : UISingletonScreen<TopRunResults>
{

    //================================================
    // DATA
    //================================================

    private enum State
    {
        /// <summary>
        /// Order matches OnPressed: Intro goes to Score, Score starts counting, Counting skips to
        /// the final result, Complete closes the screen.
        /// </summary>
        Intro,
        Score,
        Counting,
        Complete
    }

    [SerializeField]
    [Header("-= Intro Group =-")]
    private GameObject m_IntroGroup;
    [Header("-= Score Group =-")]
    [SerializeField]
    private GameObject m_ScoreGroup;
    [SerializeField]
    private BlurCounter m_ScoreLabel;
    [SerializeField]
    private UILabel m_WeekName;
    [SerializeField]
    private UILabel m_MedalName;
    [SerializeField]
    private TweenPosition m_InitialScoreTween;
    /// <summary>
    /// Seconds given to the score counter's count-up from zero to the target.
    /// </summary>
    [SerializeField]
    private float m_CountingTime;

    [SerializeField]
    [Header("-= Medal Models =-")]
    private GameObject m_Platinum;
    [SerializeField]
    private GameObject m_Gold;
    [SerializeField]
    private GameObject m_Silver;
    [SerializeField]
    private GameObject m_Bronze;
    [SerializeField]
    private GameObject m_NoMedal;

    [Header("-= Character Rendering =-")]
    [SerializeField]
    private Transform m_FocalControllerRonaldo;
    [SerializeField]
    private Transform m_FocalControllerHugo;

    [Header("-= Particles =-")]
    [SerializeField]
    private float m_HighScoreDuration;
    /// <summary>
    /// Seconds between starting each high-score particle system in StartFireworks.
    /// </summary>
    [SerializeField]
    private float m_ParticleDelayStep;
    [SerializeField]
    private ParticleSystem[] m_HighScoreParticles;
    [SerializeField]
    private GameObject m_MedalBurst;

    /// <summary>
    /// Chosen in ShowMenu by character index; Update, DisplayCharacter and HideMenu all read it, so
    /// it must be set before the screen is active.
    /// </summary>
    private Transform m_FocalController;
    private TweenPosition m_FocalPositionTween;
    private TweenScale m_FocalScaleTween;

    private int m_TargetScore;
    private int m_WeekNumber;
    /// <summary>
    /// Time until Update queues the idle animation again; started negative so the first replay
    /// waits for the queued animations to play out.
    /// </summary>
    private float m_AnimTimer;
    /// <summary>
    /// Award name such as Bronze or Platinum; empty or null means no medal.
    /// </summary>
    private string m_medal;
    private GameObject m_medalInstance;

    private State m_State = State.Intro;

    protected override string m_ScreenName
    {
        get { return "TopRunResultsInternal"; }
    }

    #region Public methods

    //================================================
    // PUBLIC METHODS
    //================================================

    public void ShowMenu(int lTargetScore, int weekNumber, string AwardType)
    {
        base.ShowMenu();

        // Persists the week shown under the TopRunWeek setting.
        User.Instance.SetSetting("TopRunWeek", weekNumber);
        //
        // SETUP
        //

        // show the correct work intro screen
            m_IntroGroup.SetActive(true);
            m_ScoreGroup.SetActive(false);

       
        m_TargetScore = lTargetScore;
        m_medal = AwardType;
        m_WeekNumber = weekNumber;

        // Character index 1 uses one focal transform, and every other index uses the other.
        m_FocalController = CharacterManager.Instance.CharacterIndex == 1 ? m_FocalControllerRonaldo : m_FocalControllerHugo;

            m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
            m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();

            // The tweens stay off until ShowCompleteScore plays them for a medal, so the character
            // starts at the transform's current spot.
            m_FocalPositionTween.enabled = false;
            m_FocalScaleTween.enabled = false;

        DisplayCharacter(true);

        m_ScoreLabel.ShowValue(0);

        m_WeekName.text = string.Format( LocalisationManager.Instance.GetLocalisation("Week_X"), m_WeekNumber);

        // With an award, the localized reward text gets the localized award name; without one the
        // losing text is used.
        if (!string.IsNullOrEmpty(AwardType))
        { m_MedalName.text = string.Format(LocalisationManager.Instance.GetLocalisation("TopRunMag_Reward"), LocalisationManager.Instance.GetLocalisation(AwardType)); }
        else
        { m_MedalName.text = LocalisationManager.Instance.GetLocalisation("TopRunMag_Loser"); }


        // particles
        for( int lCurrentParticle = 0; lCurrentParticle < m_HighScoreParticles.Length; lCurrentParticle++ )
        {
            m_HighScoreParticles[ lCurrentParticle ].Stop();
            m_HighScoreParticles[ lCurrentParticle ].gameObject.SetActive( false );
            // Reparenting under the focal transform makes the fireworks move and scale with the
            // character tweens.
            m_HighScoreParticles[ lCurrentParticle ].transform.parent = m_FocalController;
        }

        //
        // SCREEN SETUP
        //

        m_State = State.Intro;
    }

    public override void HideMenu()
    {
        base.HideMenu();

        DisplayCharacter( false );

        if (m_medalInstance != null)
        {
            // Removes the medal clone made by CharacterTransitionComplete so it does not remain on
            // the mystery box.
            Destroy(m_medalInstance);
        }

        StopCoroutine("StartFireworks");
        
        CutsceneManager.Instance.StopCutscene();
        UiInstance.m_MainCameraGO.SetActive(true);
        // Restores the focal transform to the tween start values so a later showing begins in the
        // same place.
        m_FocalController.localPosition = m_FocalPositionTween.from;
        m_FocalController.localScale = m_FocalScaleTween.from;
        m_MedalBurst.SetActive(false);
    }

    #endregion 

    #region Private methods

    //================================================
    // SCORE LOGIC
    //================================================

    public void StartCounting()
    {
        // Snaps the score's entry tween to its end so the counter is in final position even if
        // tapped early.
        m_InitialScoreTween.enabled = false;
        m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

        m_State = State.Counting;

        // Stops fireworks or any other running coroutine before counting; ShowCompleteScore is
        // passed as the finish callback.
        StopAllCoroutines();
        m_ScoreLabel.CountUp(0, m_TargetScore, m_CountingTime, ShowCompleteScore, 50);
    }

    private void ShowCompleteScore()
    {
        // Reached either from the count callback or from a tap mid-count; in both cases the
        // counter is told to complete instantly.
        StopAllCoroutines();

        m_ScoreLabel.CompleteCountInstant( false );

        m_ScoreGroup.SetActive(true);

        // focal char
        if (!string.IsNullOrEmpty(m_medal))
        {
            m_FocalPositionTween.ResetToBeginning();
            m_FocalPositionTween.PlayForward();

            m_FocalScaleTween.ResetToBeginning();
            m_FocalScaleTween.PlayForward();
            
        }

        // Medal: queue Idle then Purchase and start fireworks. No medal: queue Idle then
        // HighscoreIdle. The timer starts at minus one clip length, e.g. a 2-second Idle gives -2,
        // so Update re-queues Idle only after about 4 seconds.
        if (!string.IsNullOrEmpty(m_medal))
        {
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Idle");
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Purchase");
            m_AnimTimer = FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("Idle") * -1;
            StartCoroutine("StartFireworks");
        }
        else
        {
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Idle");
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("HighscoreIdle");
            m_AnimTimer = FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("IdleTwitch01") * -1;
        }
        
        // Hands rendering to the cutscene camera at depth 15; HideMenu turns the main camera back
        // on.
        UiInstance.m_MainCameraGO.SetActive(false);
        CutsceneManager.Instance.StopCutscene();
        CutsceneManager.Instance.CutsceneCameraGameObject = true;
        CutsceneManager.Instance.CutsceneCamera.depth = 15;

        // unhide challenge mode only elements
        FFEndlessRunnerBase<HugoController>.Instance.m_CutsceneMysteryBox.SetActive(true);

        // Shows the mystery box as an anchor but hides all its children, leaving it empty for the
        // medal clone.
        for (int i = 0; i < FFEndlessRunnerBase<HugoController>.Instance.m_CutsceneMysteryBox.transform.childCount; i++ )
            { FFEndlessRunnerBase<HugoController>.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(false); }

        m_State = State.Complete;
    }

    public void CharacterTransitionComplete()
    {
        // Ignored before Complete so an early transition event cannot spawn a medal.
        if( m_State != State.Complete )
        {
            return ;
        }

        GameObject lSelectedModel = null;

        switch( m_medal)
        {
            case "Bronze":
                lSelectedModel = m_Bronze;
                break;

            case "Silver":
                lSelectedModel = m_Silver;
                break;

            case "Gold":
                lSelectedModel = m_Gold;
                break;

            case "Platinum":
                lSelectedModel = m_Platinum;
                break;

            // Empty or unknown award names leave no model, so no medal or burst appears.
            default:
                lSelectedModel = null;
                break;
        }

        if( lSelectedModel != null )
        {
            GameObject lMedalClone                                                    = Instantiate( lSelectedModel );
            // The copy is moved to the Default layer, then parented to the mystery box and shifted
            // -1.1 along its own x axis.
            UIUtil.SetLayerRecursive( lMedalClone, LayerMask.NameToLayer( "Default" ) );

            m_medalInstance                                                           = lMedalClone;

            Generic.ObjectAttach(lMedalClone.transform, FFEndlessRunnerBase<HugoController>.Instance.m_CutsceneMysteryBox.transform);

            lMedalClone.transform.Translate( -1.1f, 0, 0 );

            lMedalClone.SetActive( true );

            m_MedalBurst.SetActive(true);
        }
        else
        {
            m_medalInstance = null;
        }
    }

    private IEnumerator StartFireworks()
    {
        float lParticleDelayTotal = m_HighScoreParticles.Length * m_ParticleDelayStep;

        // Starts each particle system in turn, waiting the delay step after each; e.g. three
        // systems with a 0.5 step start at 0, 0.5 and 1.0 seconds.
        for (int i = 0; i < m_HighScoreParticles.Length; i++)
        {
            m_HighScoreParticles[i].gameObject.SetActive(true);

            m_HighScoreParticles[i].Play();
            yield return new WaitForSeconds(m_ParticleDelayStep);
        }
    }

    private void Update()
    {
        if( IsScreenActive == false )
        {
            return ;
        }

        // Every active frame the character window is pushed to the focal transform's position, x
        // scale and y rotation, so the focal tweens move the character.
        CharacterManager.Instance.DisplayWindowPosition(new Vector2(m_FocalController.localPosition.x,
                                                        m_FocalController.localPosition.y),
                                                        m_FocalController.localScale.x,
                                                        m_FocalController.localEulerAngles.y );

        m_AnimTimer += Time.deltaTime;
        // Re-queues Idle each time the timer passes one Idle length, then restarts from zero.
        if (m_AnimTimer >= FFEndlessRunnerBase<HugoController>.Instance.AnimationTime("Idle"))
        {
            m_AnimTimer = 0f;
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationQueued("Idle");
        }
    }

    //================================================
    // INPUT
    //================================================

    public void OnPressed()
    {
        switch( m_State )
        {
            case State.Intro:
                m_State                 = State.Score;
                break;

            case State.Score:
                StartCounting();
                break;

            case State.Counting:
                ShowCompleteScore();
                break;

            case State.Complete:
                HideMenu();
                break;
        }
    }

    private void DisplayCharacter( bool lShow )
    {
        // Showing opens the window at the focal transform and snaps to Idle; hiding also snaps to
        // Idle before closing the window, so the next showing starts from a rest pose.
        if( lShow == true )
        {
            CharacterManager.Instance.DisplayCharacterWindow(   new Vector2( m_FocalController.localPosition.x, m_FocalController.localPosition.y ),
                                                                m_FocalController.localScale.x, m_FocalController.localEulerAngles.y );

            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationInstant( "Idle", true );
        }
        else
        {
            FFEndlessRunnerBase<HugoController>.Instance.PlayAnimationInstant( "Idle", true );
            CharacterManager.Instance.StopDisplayWindow();
        }
    }

    #endregion // private methods

}
