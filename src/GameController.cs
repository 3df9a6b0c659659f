/*
 * Runs the endless runner's game flow as a state machine (Null, Loading, MainMenu, Intro, Endless,
 * Boss, Death, Result), keeps run stats and user flags in User settings, and owns the endless
 * track controller. Start loads resource theme indices and stats, hooks connectivity callbacks,
 * then runs the Load coroutine, which builds the track controller and boss content before
 * switching to MainMenu. Entering MainMenu starts track pool creation as a stored enumerator that
 * Update advances once per frame, and FinishInitialisingTrack drains whatever remains, builds pool
 * objects and places the starting tracks. Every state change goes through SetState, which runs
 * EndState for the old state and then BeginState for the new one, raising will/did events around
 * each. Application pause and focus changes are funnelled into one pause callback that saves
 * stats, freezes time during play and shows the pause menu on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using UnityEngine;

using EvneDor;
using EvneDor.HugoTrollRace2.Leaderboard;
using ResourceMan;
using Debug = UnityEngine.Debug;
using EvneDor.HugoTrollRace2.LeaderboardOverride;
using EvneDor.Facebook.SignIn;
using EvneDor.Store.Core;
using BrivaRo.Adverts;




/// <summary>
/// Singleton component; its validation hook forwards to each serialized theme package data entry.
/// </summary>
public class GameController : SingletonMonoBehaviour<GameController>, ValidationUtility.IValidatable
{
	private const float kLoadingBarInitial = 0.1f;

	public bool m_FPSLimitInEditorEnabled;

    /// <summary>
    /// When set, a pause during Endless leaves the time scale running and the next resume does not
    /// open the pause menu; OnApplicationPause clears it on every resume, after the pause callback
    /// has already seen it.
    /// </summary>
    bool m_SkipPauseOnNextResume = false;

    [Tooltip("To update, play the game and record the shader variants used during a play session from the editor (under Graphics Settings), save them out as an asset")]
    [Header("~ Warmup Shaders")]
    [SerializeField]
    ShaderVariantCollection m_WarmupShaders;

    [Header("~ Technical ~")]
	public int m_FPSLimitInEditor = 60;
	public int m_FPSLimitInEditorRange = 5;

	/// <summary>
	/// Start replaces this with a new controller bound to the primary connectivity monitor, so any
	/// inspector value is overwritten; Intro entry hides it and ExitGame and the load completion
	/// show it again.
	/// </summary>
	public EvneDor.ConnectivityMonitor.IndicatorController OfflineIndicatorController;

	/// <summary>
	/// Index into themePackages read by GetActiveThemePackage with no bounds check, so it must be a
	/// valid index into the serialized data array.
	/// </summary>
	[HideInInspector, SerializeField] private int activeThemePackageId;
	[Header("~ Theme Setup ~")]
	[SerializeField] private EndlessThemePackageData[] _themePackageData;
	private EndlessThemePackage[] _themePackages;
	private double _themePackagesTime;
	/// <summary>
	/// Fallback theme used on MainMenu entry when no valid saved theme exists; Start also saves it
	/// as the current theme on every launch.
	/// </summary>
	public EndlessThemeDescriptor defaultThemeDescriptor = EndlessThemeDescriptor.CreateTheme(0, 0, false);

	[SerializeField, Tooltip("This is used to ensure the end of the animation matches up with startline correctly. See Startline.base")]
	private float endlessTrackOffsetZ = -40f;
    /// <summary>
    /// Passed to both the endless track build and the boss load in Load.
    /// </summary>
    public DecorationLevel decorationLevel = DecorationLevel.Fantastic;

    [SerializeField, HideInInspector] bool _hideTrackGizmos = false;
    [Header("~ Endless Track Builder ~")]
	[SerializeField]
	EndlessTrackControllerData endlessTrackControllerData;
	/// <summary>
	/// Created by Load from endlessTrackControllerData, so it is null until Load's build step;
	/// MainMenu entry, Update and FinishInitialisingTrack all use it.
	/// </summary>
	[HideInInspector] public EndlessTrackController endlessTrackController;

    [SerializeField] IntroController introController;

	[Tooltip("This is disabled when the intro track is out of sight. Parent things in the scene to this to only be shown when the intro track is")]
	[SerializeField]
    GameObject introRoot;

    /// <summary>
    /// Instance of the current theme's intro prefab; destroyed and recreated on each MainMenu entry
    /// and parented under introRoot.
    /// </summary>
    GameObject introModel;

    [Header("~ Track Lists ~")]
    public TrackSectionListData tutorialTrackList;
    public EndlessTrackCriteriaData startTrackCriteria;
    public EndlessTrackCriteriaData newThemeStartTrackCriteria;

    [Header("~ Debug Start Data ~")]
    public bool debugStartModeEnabled = false;
    public EndlessState.DebugStartMode debugStartMode;
    public EndlessState.DebugStartData debugStartData;

    /// <summary>
    /// Cached UserNotifications setting; null means it has not been read yet.
    /// </summary>
    bool? m_UserNotifications;
    
    public bool debugDisableRandom = false;
    /// <summary>
    /// Two distances persisted under User settings keys. LoadStats must run before SaveStats; Start
    /// loads them, and saves happen on leaving Endless or Boss, on application pause outside the
    /// Null state, at RunEnd and in ResetTutorial.
    /// </summary>
    [System.Serializable]
    public class Stats
    {
        int loaded = 0;
    	/// <summary>
    	/// Grown in Update during Endless once the tutorial is complete, by the runner's raw
    	/// per-frame velocity delta with no distance scaling.
    	/// </summary>
    	public float endlessDistanceSinceTutorial = 0;
    	/// <summary>
    	/// Grown by the velocity delta times the runner's DistanceScale, and reset to zero on any
    	/// frame whose last known theme is a transition.
    	/// </summary>
    	public float distanceInTheme = 0;
    	
    	public Stats()
    	{
    	
    	}
    	
    	public void LoadStats()
    	{
    	    loaded++;
    		SingletonMonoBehaviour<User>.Instance.GetSetting("EndlessDistanceSinceTutorial", out endlessDistanceSinceTutorial);
    		SingletonMonoBehaviour<User>.Instance.GetSetting("DistanceInTheme", out distanceInTheme);
    	}
    	
    	public void SaveStats()
    	{
    	    if (loaded == 0)
    	    {
    	        Debug.LogError("Trying to save stats without having attempted to load them first. This will wipe saved values!");
    	    }
    	    
    		SingletonMonoBehaviour<User>.Instance.SetSetting("EndlessDistanceSinceTutorial", endlessDistanceSinceTutorial);
    		SingletonMonoBehaviour<User>.Instance.SetSetting("DistanceInTheme", distanceInTheme);
    	}
	}

    /// <summary>
    /// Set on Intro entry and cleared by RunEnd.
    /// </summary>
    bool m_IsRunActive = false;

    [Header("~ Stats ~")]
    public Stats stats = new Stats();

	[Header("~ Hide items ~")]
	public float hideRangeStart = 10f;
	public float hideRangeTarget = 50f;
	public float hideRangeVelocity = 25f;

	[Header("~ Bonus ~")]
	/// <summary>
	/// Size of this array must match up with the array of DailyBonusRewardUIControllers in
	/// DailyBonusView.
	/// </summary>
	public DailyBonusRewards[] dailyRewards = new DailyBonusRewards[5];
	/// <summary>
	/// Special case as the lucky wheel can give a video reward, but it doesn't need its own
	/// obvious slot like daily rewards that are just more of the same. So instead of using
	/// DailyBonusRewardUIControllers, it gets its own field here.
	/// </summary>
	public int dailyVideoGemRewards = 2;

	public delegate void PauseDelegate(bool lState);
	/// <summary>
	/// Last pause value forwarded to the callback; repeated notifications with the same value are
	/// ignored.
	/// </summary>
	private bool m_Paused;
	PauseDelegate m_PauseCallback;
	/// <summary>
	/// Wraps m_PauseCallback; Awake assigns that delegate directly, so handlers added before Awake
	/// are dropped and ApplicationPauseCallback runs ahead of any added later.
	/// </summary>
	public event PauseDelegate PauseCallback
	{
		add { m_PauseCallback += value; }
		remove { m_PauseCallback -= value; }
	}

	private State m_GameState;

    public delegate void backButtonDelegate();
    /// <summary>
    /// Cleared by every BeginState and by ExitGame, so a screen's handler must be assigned after
    /// the state change it belongs to; Update calls it when Escape is released.
    /// </summary>
    backButtonDelegate m_backButtonDel = null;
    public backButtonDelegate BackButtonFN { get { return m_backButtonDel; } set { m_backButtonDel = value; } }

	/// <summary>
	/// Looked up by the "Default" key on every access rather than cached.
	/// </summary>
	public EvneDor.AuthenticatedFuzzNetter fuzzNetter
	{
		get
		{
			return FuzzNetterManager.Instance["Default"];
		}
	}

    /// <summary>
    /// Built once from the serialized data on first read, one package per data entry in the same
    /// order; stays null while the data array is null.
    /// </summary>
    public EndlessThemePackage[] themePackages
    {
        get
        {
            // Lazy init.
            if (_themePackages == null && _themePackageData != null)
            {
                _themePackages = new EndlessThemePackage[_themePackageData.Length];
                for (int i = 0; i < _themePackageData.Length; i++)
                {
                    _themePackages[i] = new EndlessThemePackage(_themePackageData[i]);
                }
            }
            
            return _themePackages;
        }
    }

    // Allows identifying all of the EndlessThemePackageData's, e.g. from an editor
    public string[] GetThemeDataIdentifiers()
    {
        // Null packages leave a null name in their slot, so the result length matches the package
        // count.
        if (themePackages == null)
        {
            return null;
        }
        string[] results = new string[themePackages.Length];
        for (int i = 0; i < themePackages.Length; ++i)
        {
            if (themePackages[i] != null)
            {
                results[i] = themePackages[i].name;
            }
        }
        return results;
    }

    public EndlessThemePackage GetActiveThemePackage()
    {
        return themePackages[activeThemePackageId];
    }

    /// <summary>
    /// Reads true when either the local or the shared static flag is set; setting writes both so
    /// they agree afterwards, and Awake copies the combined value into the static.
    /// </summary>
    public bool hideTrackGizmos
    {
        get
        {
            return _hideTrackGizmos || TrackSystemHelper.hideTrackGizmos;
        }
        set
        {
            _hideTrackGizmos = value;
            TrackSystemHelper.hideTrackGizmos = value;
        }
    }

    /// <summary>
    /// True from the start of Load until its completion callback runs.
    /// </summary>
    public bool isLoading { get; private set; }
	/// <summary>
	/// Incremented on each Boss entry and reset to zero by RunEnd.
	/// </summary>
	public int BossPlayCounterThisRun { get; private set; }

	/// <summary>
	/// The first read loads the setting and defaults to true when none is stored; the setter
	/// compares through the getter, so the cache is filled first, and persists only on a real
	/// change. Registration is not redone here; UpdatePushNotificaitonRegistration reads this
	/// value.
	/// </summary>
	public bool UserNotificationsEnabled
	{
		get
		{
			if (m_UserNotifications == null)
			{
				bool notificationsEnabled;
				if (!User.Instance.GetSetting("UserNotifications", out notificationsEnabled))
				{
					notificationsEnabled = true; // Default to true.
				}

				m_UserNotifications = notificationsEnabled;
			}

			return m_UserNotifications.Value;
		}
		set
		{
			if (UserNotificationsEnabled != value)
			{
				m_UserNotifications = value;

				User.Instance.SetSetting("UserNotifications", m_UserNotifications.Value);
			}
		}
	}

    /// <summary>
    /// Reset to zero in BeginState and advanced by unscaled delta in Update, so it keeps counting
    /// while the time scale is zero.
    /// </summary>
    public float gameStateAge { get; private set; }

    public float MainMenuLoadingProgress { get; private set; }

	/// <summary>
	/// Set by ResetLaneItemsNextFixedUpdate and consumed in FixedUpdate once an active track
	/// controller exists.
	/// </summary>
	private bool resetLaneItemsPending;

	public bool BackButtonEnabled { get; set; }

    public State state
    {
        get
        {
            return m_GameState;
        }
    }
    
    [SerializeField] private bool _tutorialComplete;
    /// <summary>
    /// Debug start mode makes this read true. The setter compares against the stored field, not the
    /// debug-adjusted value, and writes the TutorialComplete setting only on a change.
    /// </summary>
    public bool tutorialComplete
    {
        get
        {
            if (debugStartModeEnabled)
            {
                return true;
            }

            return _tutorialComplete;
        }
        set
        {
            if (_tutorialComplete != value)
            {
                SingletonMonoBehaviour<User>.Instance.SetSetting("TutorialComplete", value);
                _tutorialComplete = value;
            }
        }
    }

    /// <summary>
    /// Reset to zero on every application resume.
    /// </summary>
    public int RunCount
	{
		get; set;
	}

    /// <summary>
    /// Set to the endless controller on Endless entry and to the boss track controller on Boss
    /// entry; null before the first of these.
    /// </summary>
    public ITrackController ActiveTrackController { get; private set; }
    
    public delegate void StateChange(State pOldState, State pNewState);

    public event StateChange OnWillExitState;
    public event StateChange OnDidExitState;
    public event StateChange OnWillBeginState;
    public event StateChange OnDidBeginState;

    /// <summary>
    /// Raised on Intro entry with the current track node's theme context.
    /// </summary>
    public delegate void EndlessStart(ResourceMan.Context pTheme);
    public event EndlessStart OnRunWillStart;
    /// <summary>
    /// Raised on every MainMenu entry, before the runner and mission progress are reset.
    /// </summary>
    public event Action OnRunWillReset;
    public event Action OnRunWillEnd;



    public enum State
    {
        Null,
        Loading,
        MainMenu,
        Intro,
        Endless,
        Boss,
        Death,
        Result,
    };
    
    /// <summary>
    /// Kept between frames so the transition check in Update still has a theme on frames where the
    /// track has no current node.
    /// </summary>
    EndlessThemeDescriptor lastEndlessTheme;

    /// <summary>
    /// Values are Unity layer indices, which range from 0 to 31.
    /// </summary>
    public enum GameLayers
    {
        Default = 0,
        GUI = 5,
        ObstacleTrigger = 8,
        Tap = 9,
        Track = 10,
        Obstacle = 11,
        Collectable = 12,
        Scylla = 13,
        Triggers = 14,
        LaneChaser = 15,
        RespawnZones = 17,
		TextureCompositing = 18,
		Cutscene = 19,
        Hugo = 20,
        HugoCollect = 21,
        ShadowCast = 23,
        ShadowReceive = 24,
        UIFore = 26,
        Avatar = 30,    // Last layer. Used by character creator etc.
    }

    /// <summary>
    /// Each single flag is 1 shifted by the matching GameLayers index, except bit 14, which is
    /// called Triggers there and RenderTransition here. Composites add distinct bits, which equals
    /// OR-ing them: Obstacles is 2048 + 256 = 2304.
    /// </summary>
    [Flags]
    public enum GameLayersFlags
    {
        Default =       1,
        GUI =           1 << 5,
        ObstacleTrigger = 1 << 8,
        Tap =           1 << 9,
        Track =         1 << 10,
        Obstacle =      1 << 11,
        Collectable =   1 << 12,
        Scylla =        1 << 13,
        LaneChaser =    1 << 15,
        RenderTransition  =    1 << 14,
        RespawnZones =  1 << 17,
		TextureCompositing = 1 << 18,
		Cutscene =     1 << 19,
        Hugo =          1 << 20,
        HugoCollect =   1 << 21,
        ShadowCast =    1 << 23,
        ShadowReceive =    1 << 24,
        UIFore =        1 << 26,
        Avatar =        1 << 30,
        
        Obstacles = Obstacle + ObstacleTrigger,
        NearMiss = Obstacle,
        Rideable = Track + Obstacle,
        GameTriggers = RenderTransition + RespawnZones,
        /// <summary>
        /// Bits 14, 17, 11 and 8: 16384 + 131072 + 2048 + 256 = 149760.
        /// </summary>
        HugoCollision = GameTriggers + Obstacles,
        AllCharacter = Hugo,
    }

    /// <summary>
    /// Time of the last pause, used to log how many minutes passed before the resume.
    /// </summary>
    private DateTime m_SystemTime;
	private float lastFrameTime;
    public override void Awake()
    {
        base.Awake();
        
        // Seeded from the millisecond part of the current time, a value from 0 to 999.
        UnityEngine.Random.seed = DateTime.Now.Millisecond;
        TrackSystemHelper.hideTrackGizmos = hideTrackGizmos;

        Debug.Log("Cheats Inactive");
        
        // Expects a MoonBug component on the same GameObject and leaves it invisible and disabled.
        MoonBug moonBug = GetComponent<MoonBug>();
        moonBug.m_State = MoonBug.eBehaviors.Invisible;
        moonBug.enabled = false;

        BackButtonEnabled = true;

        m_PauseCallback = new PauseDelegate(ApplicationPauseCallback);
    }
    
    
    #region State Controls
    
    /// <summary>
    /// Does nothing when the state is unchanged unless forced; otherwise the old state's exit work
    /// runs fully before the new state's entry work.
    /// </summary>
    private void SetState(State pState, bool pForceReapply = false)
    {
        if (m_GameState != pState || pForceReapply)
        {
            EndState(m_GameState, pState);
            BeginState(pState);
        }
    }
    
    /// <summary>
    /// Order: OnWillBeginState, state and age updated, back handler cleared, per-state entry work,
    /// sleep timeout applied, then OnDidBeginState with the old and new states.
    /// </summary>
    protected void BeginState(State pState)
    {
        if (OnWillBeginState != null)
        {
            // m_GameState still holds the old state here, so will-begin handlers receive the same
            // (old, new) pair as the did-begin event.
            OnWillBeginState(m_GameState, pState);
        }
        
        State oldState = m_GameState;
        m_GameState = pState;
        gameStateAge = 0;
        BackButtonFN = null;
    
        switch(pState)
        {
            case State.MainMenu:
            {
                if (OnRunWillReset != null)
                {
                    OnRunWillReset();
                }
                
                FFEndlessRunnerBase<HugoController>.Instance.ResetCamera();
                FFEndlessRunnerBase<HugoController>.Instance.ResetDistance();
                FFEndlessRunnerBase<HugoController>.Instance.ClearRespawnPoint();
                FFEndlessRunnerBase<HugoController>.Instance.ResetVelocity();
                FFEndlessRunnerBase<HugoController>.Instance.ResetSessionScoreMultipler();
                SingletonMonoBehaviour<MissionManager>.Instance.ResetSessionProgress();
                
                EndlessThemeDescriptor theme;
                // A saved theme is used only if one exists and fits the active package; otherwise
                // the default descriptor is used.
                if (!EndlessState.TryGetSavedTheme(out theme) || !theme.IsValidForThemePackage(GetActiveThemePackage()))
                {
                    theme = defaultThemeDescriptor;
                }
                // The track is reset before the theme is pushed so it starts fresh from the chosen
                // theme.
                endlessTrackController.Reset();
                endlessTrackController.endlessState.PushState(theme);
                
                SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
                SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;
                
                EndlessTheme endlessTheme = theme.GetTheme(GetActiveThemePackage());
                EndlessSubTheme endlessSub = theme.GetSubTheme(GetActiveThemePackage());
                // Texture replacements are presented for every sub-theme of the chosen theme.
                for(int i = 0; i < endlessTheme.subThemes.Length; i++)
                {
                    EndlessSubTheme subtheme = endlessTheme.subThemes[i];
                    
                    subtheme.PresentTextureReplacements();
                }
                
                // The previous intro model is destroyed first so re-entering MainMenu leaves a
                // single instance.
                if (introModel)
                {
                    Destroy(introModel.gameObject);
                }
                
                introRoot.SetActive(true);
                // The prefab is loaded through the theme's resource context; introRot is applied
                // as Euler angles.
                GameObject prefab = ResourceMan.ResMan.Instance.LoadObjectWithContext<GameObject>(theme.GetThemeContext(GetActiveThemePackage()), endlessTheme.introModel);
                introModel = Instantiate(prefab);
                introModel.transform.position = endlessTheme.introPos;
                introModel.transform.rotation = Quaternion.Euler(endlessTheme.introRot);
                introModel.transform.parent = introRoot.transform;
                
				// The door shows halfway when the track pools are already built and closed
				// otherwise; FinishInitialisingTrack drives it from there.
				introController.SetDoorMaterialProgress(isTrackIntitialised? 0.5f : 0);

				// The pool builder is stored, not started as a coroutine: Update steps it once per
				// frame and FinishInitialisingTrack drains the rest.
				if (!isTrackIntitialised)
				{
					trackInitialiser = CreateTrackObjectPools(theme.themeIndex);
				}
            }
            break;

            case State.Intro:
            {
                CameraController.Instance.BeginUse("FollowCutscene", true);
                OfflineIndicatorController.IsInsideDisplayableZone = false;
                SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
                
                m_IsRunActive = true;
                if (OnRunWillStart != null)
                {
                    OnRunWillStart(endlessTrackController.currentNode.themeContext);
                }
            }
            break;

            case State.Endless:
            {
                ActiveTrackController = endlessTrackController;
				// Logs the Facebook play metric once per day: with a stored day of 45 and today 46
				// it logs and stores 46; a second Endless entry on day 46 logs nothing.
				if (FB.IsLoggedIn)
				{
					int lastDay;
					if (!User.Instance.GetSetting("LastFacebookDay", out lastDay))
					{
						lastDay = -1;
					}
					
					int thisDay = DateTime.Now.DayOfYear;
					if (lastDay == -1 || thisDay != lastDay)
					{
						MetricsManager.LogEvent("PlayedWithFacebook");
						User.Instance.SetSetting("LastFacebookDay", thisDay);
					}
				}

                // Reset on every Endless entry, including returns from the boss and SaveMe
                // resumes.
                SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController.Reset();
            }
            break;

            case State.Death:
            {
            }
            break;

            case State.Result:
            {
            }
            break;

            case State.Boss:
            {
                // The endless track is hidden while the boss track is active; the boss exit
                // transition or EndState for Boss shows it again.
                endlessTrackController.gameObject.SetActive(false);
                BossPlayCounterThisRun++;
                
                FFEndlessRunnerBase<HugoController>.Instance.StartBoss();
				Scylla.Instance.StartBossBattle();
				ActiveTrackController = Scylla.Instance.TrackController;
                EffectsManager.Instance.DoEffect("Boss");
                // Removing before adding keeps exactly one subscription across repeated boss
                // fights.
                Scylla.Instance.OnOutroTrackPlaced -= BeginBossExitTransition;
                Scylla.Instance.OnOutroTrackPlaced += BeginBossExitTransition;
            }
            break;


        }
		// Applied after the entry work; in MainMenu, Update may later switch to the system setting
		// once the pool builder finishes.
		Screen.sleepTimeout = GetSleepSettingsForState(pState);
        if (OnDidBeginState != null)
        {
            OnDidBeginState(oldState, pState);
        }
    }
    
    /// <summary>
    /// Exit work depends only on the state being left; Intro, Endless and Boss have work, other
    /// states only raise the events.
    /// </summary>
    protected void EndState(State endingState, State nextState)
    {
        if (OnWillExitState != null)
        {
            OnWillExitState(endingState, nextState);
        }
        
        switch(endingState)
        {
            case State.Intro:
            {
                // Leaving Intro for any state starts the runner.
                FFEndlessRunnerBase<HugoController>.Instance.StartRunning(false);
            }
            break;

            case State.Endless:
            {
                stats.SaveStats();
            }
            break;
            
            case State.Boss:
            {
                // Leaving Boss ends the boss battle, shows the endless track again and saves
                // stats, as leaving Endless does.
                Scylla.Instance.ExitBossBattle();
                endlessTrackController.gameObject.SetActive(true);
                stats.SaveStats();
            }
            break;
        }
        
        if (OnDidExitState != null)
        {
            OnDidExitState(endingState, nextState);
        }
    }
    
    /// <summary>
    /// Called when the boss outro track is placed: pushes the boss exit state at that position with
    /// the current endless theme and waits for the boss track to go offscreen.
    /// </summary>
    void BeginBossExitTransition(Vector3 trackPosition)
    {
        GameController.Instance.endlessTrackController.bossExitState.PushState(trackPosition, endlessTrackController.endlessState.currentTheme);
        GameController.Instance.endlessTrackController.gameObject.SetActive(true);
        GameController.Instance.endlessTrackController.bossExitState.OnBossTrackOffscreen -= EndBossExitTransition;
        GameController.Instance.endlessTrackController.bossExitState.OnBossTrackOffscreen += EndBossExitTransition;
    }
    
    /// <summary>
    /// Switching to Endless here runs EndState for Boss first, which ends the boss battle and saves
    /// stats.
    /// </summary>
    void EndBossExitTransition()
    {
        SetState(State.Endless);
    }
    
    public void MainMenu(bool pForceReapply)
    {
        SetState(State.MainMenu, pForceReapply);
    }
    
    public void GameIntro()
    {
        SetState(State.Intro);
    }

    /// <summary>
    /// A death during the boss logs an error but still moves to Death.
    /// </summary>
    public void Death()
    {
        if (state == GameController.State.Boss)
        {
            Debug.LogError("TODO Handle death in the boss");
        }
        
        SetState(State.Death);
    }

    public void Result()
    {
        SetState(State.Result);
    }

    /// <summary>
    /// Same transition as StartEndless; it does nothing if the state is already Endless.
    /// </summary>
    public void SaveMeResume()
    {
        SetState(State.Endless);
    }
    
    public void StartEndless()
    {
        MoonBug.Log("[GameController] StartEndless");
        SetState(State.Endless);
    }
    
    public void StartBoss()
    {
        MoonBug.Log("[GameController] StartBoss");
        SetState(State.Boss);
    }
    #endregion

    #region MoonBug
    int moonbugToggleDebugStartFuncId = -1;
    void AddMoonBugFuncs()
    {
        ToggleDebugStart(true);
    }

    // Toggles between debugStart on/off and modes
    void ToggleDebugStart()
    {
        ToggleDebugStart(false);
    }
    
    /// <summary>
    /// With setup true nothing changes. Otherwise it cycles: off turns on with the previous mode,
    /// on moves to the next mode, and moving past the last mode wraps to mode 0 and turns off. With
    /// three modes and mode 2 active, i becomes 3, reaches the count, so mode resets to 0 and debug
    /// start is disabled.
    /// </summary>
    void ToggleDebugStart(bool setup)
    {
        if (!setup)
        {
            if (!debugStartModeEnabled)
            {
                // Activate, using same mode as before
                debugStartModeEnabled = true;
            }
            else
            {
                // Change mode, deactivate if the last one has been reached
                int i = (int)debugStartMode + 1;
                if (i >= Enum.GetValues(typeof(EndlessState.DebugStartMode)).Length)
                {
                    i = 0;
                    debugStartModeEnabled = false;
                }
                debugStartMode = (EndlessState.DebugStartMode)i;
            }
            MoonBug.RemoveFunction(moonbugToggleDebugStartFuncId);
        }
    }

    /// <summary>
    /// Returns the active debug mode's name, or "Default" while debug start is off.
    /// </summary>
    public string DebugStartToString()
    {
        if (debugStartModeEnabled)
        {
            return debugStartMode.ToString();
        }
        return "Default";
    }

    #endregion

    /// <summary>
    /// Static, so the debug window's rectangle and visibility are shared by all instances.
    /// </summary>
    static DebugWin debugProps = new DebugWin();

    class DebugWin
    {
        public Rect window;
        public bool show = false;
    }

	bool? _hasFBLoggedInEver;
	/// <summary>
	/// Same cached pattern as UserNotificationsEnabled but defaulting to false; the setter persists
	/// FacebookLoggedIn only when the value changes.
	/// </summary>
	public bool hasFBLoggedInEver
	{
		get
		{
			if (_hasFBLoggedInEver == null)
			{
				bool value = false;
				if (User.Instance.GetSetting("FacebookLoggedIn", out value))
				{
					_hasFBLoggedInEver = value;
				}
				else
				{
					_hasFBLoggedInEver = false;
				}
			}
			
			return _hasFBLoggedInEver.Value;
		}
		set
		{
			if (value != hasFBLoggedInEver)
			{
				_hasFBLoggedInEver = value;
				User.Instance.SetSetting("FacebookLoggedIn", value);
			}
		}
	}

	/// <summary>
	/// Returns true only on the first connection ever recorded, when it also sets the flag and
	/// shows the Facebook reward screen; later connections return false.
	/// </summary>
	public bool FacebookConnected()
	{
		MoonBug.Log("[Facebook] Connected");
		if (!hasFBLoggedInEver)
		{
			hasFBLoggedInEver = true;
			UISingletonScreen<FacebookReward>.Instance.ShowMenu();
			return true;
		}
		return false;
	}

	void ToggleDebugWindow()
    {
        debugProps.show = !debugProps.show;
    }

    /// <summary>
    /// Window contents callback; GUI.DragWindow is called last so the whole window can be dragged
    /// after the buttons have handled input.
    /// </summary>
    void DrawWindow(int pWindowId)
    {
        string timeout;
        switch (Screen.sleepTimeout)
        {
            case SleepTimeout.NeverSleep: timeout = "NeverSleep"; break;
            case SleepTimeout.SystemSetting: timeout = "SystemSetting"; break;
            // Positive timeouts are seconds.
            default: timeout = Screen.sleepTimeout.ToString() + " secs"; break;
        }
        
        GUILayout.Label(string.Format("Sleep timer: {0}", timeout));
        GUILayout.Label(string.Format("Target FPS: {0}", Application.targetFrameRate));
        
        GUILayout.Space(4);
        
        if (GUILayout.Button("Close"))
        {
            debugProps.show = false;
        }
        
        GUI.DragWindow();
    }

	/// <summary>
	/// Clears the tutorial flag and both distances, then persists the distances straight away.
	/// </summary>
	public void ResetTutorial()
	{
		tutorialComplete = false;
		stats.distanceInTheme = 0;
		stats.endlessDistanceSinceTutorial = 0;
		stats.SaveStats();
	}

    private void OnTrackScenesLoaded()
    {
        Debug.Log("[TrackBuilder] Track scenes loaded");
    }

	public void LoadLocalisationMetric()
	{
		string eventID = "Loaded Localisation";
		Dictionary<string, string> metricParams = new Dictionary<string, string>();
		metricParams.Add("Locale",LocalisationManager.Instance.CurrentLanguage);
		MetricsManager.LogEventWithParameters(eventID, metricParams);
	}
	
	/// <summary>
	/// Asks the server for friends' race counts and badges each friend who has reached the maximum
	/// run count.
	/// </summary>
	public void CheckCollectLeaderboard()
	{
		GetFriendRaceCounts req = new GetFriendRaceCounts();

        req.fuzznetRequestCompleteCallback = (FuzzNetRequest lReq) =>
        {
            // On a request error it logs and returns without refreshing badges.
            if (lReq.fuzznetError != null)
            {
                MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);
                return;
            }
            GetFriendRaceCountsResponse response = lReq.fuzznetResponse as GetFriendRaceCountsResponse;
            if (response != null)
            {
                for (int i = 0; i < response.FriendCounters.Length; i++)
                {
                    // Each qualifying friend adds a badge path from the main menu's Leaderboards
                    // button through the social menu's Friends button to a Collect_ entry keyed by
                    // the friend's identifier.
                    if (response.FriendCounters[i].Count >= LeaderboardHelper.MaxRunCount)
                    {
                        SingletonMonoBehaviour<BadgeManager>.Instance.AddPath
                        (
                                "MainMenu",
                                "Leaderboards",
                                BadgeManager.EBadgeType.BasicBadge,
                                null
                        )
                        .AddPath
                        (
                                "InnerSocialMenu",
                                "FriendsButton",
                                null
                        )
                        .AddPath
                        (
                                "Friends",
                                string.Format("Collect_{0}",response.FriendCounters[i].User.Identifier),
                                null
                        ).FinalizePath();
                    }
                }
            }
            // Runs for a missing response as well, but not after an error.
            SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(UI.Instance.GetPanel("MainMenu"));
        };
        GameController.Instance.fuzzNetter.Send(req, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
	}
	
	/// <summary>
	/// Both managers get the same store fronts, with purchases prepared before the store is
	/// initialised.
	/// </summary>
	public void OnStoreDataCacheManagerReady(GetStoreFrontsResponse response)
	{
		// call all the managers that need the store data
		InAppPurchaseManager.Instance.Prepare(response.StoreFronts);
		StoreManager.Instance.InitStore(response.StoreFronts);
	}
	
	public void OnConnectivityStatusDisplayChange(bool showOfflineIndicator)
	{
		// Nothing to do here yet.
	}
	
	/// <summary>
	/// Reads UserNotificationsEnabled after the wait, so a change made during the wait is honoured.
	/// </summary>
	public IEnumerator UpdatePushNotificaitonRegistration(float waitTime = 0f)
	{
		yield return new WaitForSeconds(waitTime);
		
		if (UserNotificationsEnabled)
		{
			HugoNotificationMgr.Instance.RegisterForNotifications(fuzzNetter, LocalisationManager.Instance.GetLocalisationAs2CharCode());
		}
		else
		{
			HugoNotificationMgr.Instance.UnregisterForNotifications();
		}
    }
    
	/// <summary>
	/// Listeners are told before stats are saved and the boss counter and run flag are cleared.
	/// </summary>
	public void RunEnd()
	{
		if (OnRunWillEnd != null)
		{
			OnRunWillEnd();
		}
		stats.SaveStats();
		BossPlayCounterThisRun = 0;
        m_IsRunActive = false;
	}
	
	public void ExitGame()
	{
		MoonBug.Log("[GameController] ExitGame");
        BackButtonFN = null;
        
		// BeginState for MainMenu also clears the back handler; the indicator is shown again after
		// the menu state is in place.
		SetState(State.MainMenu);
		OfflineIndicatorController.IsInsideDisplayableZone = true;
	}

	/// <summary>
	/// Defers the lane item reset to the physics step.
	/// </summary>
	public void ResetLaneItemsNextFixedUpdate()
	{
		resetLaneItemsPending = true;
	}

    void Update()
    {
        // Unscaled time keeps the state age counting while paused.
        gameStateAge += Time.unscaledDeltaTime;

        // All per-state work stops while the time scale is zero, which is how a pause freezes the
        // run.
        if (Time.timeScale > 0f)
        {
            switch (m_GameState)
            {
                case State.MainMenu:
                {
                    // Steps the pool builder once per frame; when it ends, the reference is
                    // dropped and the screen may sleep again.
                    if (trackInitialiser != null && !trackInitialiser.MoveNext())
                    {
                        trackInitialiser = null;
                        Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    }
                }
                break;

                case State.Endless:
                {
                    // Hides the intro scenery once the runner is past it.
                    if (introRoot.activeSelf && FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront().z > endlessTrackOffsetZ + 100f)
                    {
                        introRoot.SetActive(false);
                    }

                    // The camera curve advances by the same distance the runner moved this frame,
                    // and the runner's target speed follows the track's.
                    CameraController.Instance.trackCurveAnimator.AddDistance(FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocityDelta, EffectsManager.Instance.GetMaxDrawDistance());
                    FFEndlessRunnerBase<HugoController>.Instance.TargetVelocity = endlessTrackController.GetHugoTargetVelocity();

                    if (tutorialComplete)
                    {
                        stats.endlessDistanceSinceTutorial += FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocityDelta;
                        if (endlessTrackController.currentNode)
                        {
                            lastEndlessTheme = ((EndlessTrackNodeData)endlessTrackController.currentNode.userData).themeDescriptor;
                        }

                        // Uses the last known theme, which may come from an earlier frame if there
                        // is no current node.
                        if (lastEndlessTheme.isTransition)
                        {
                            stats.distanceInTheme = 0;
                        }
                        else
                        {
                            stats.distanceInTheme += FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocityDelta * FFEndlessRunnerBase<HugoController>.Instance.DistanceScale;
                        }
                    }
                }
                break;
            }
        }

        // Escape release triggers the handler only when the back button is enabled and a handler
        // is set.
        if (BackButtonEnabled && Input.GetKeyUp(KeyCode.Escape) && BackButtonFN != null)
        {
            BackButtonFN();
        }
    }

    public void FixedUpdate()
    {
		// Runs the deferred reset once; if no active track controller exists yet, the flag stays
		// set until one does.
		if (resetLaneItemsPending && ActiveTrackController != null)
		{
			resetLaneItemsPending = false;
			ActiveTrackController.ResetLaneItems();
		}
    }


    /// <summary>
    /// Receives the deduplicated pause value from OnApplicationPause.
    /// </summary>
    private void ApplicationPauseCallback(bool lPause)
    {
        if (lPause)
        {
            Debug.Log("[AdvertTest] System Paused");
            m_SystemTime = System.DateTime.Now;
            // Stats are saved on every pause except in the Null state.
            if (state != State.Null)
            {
                stats.SaveStats();
            }

            // Time freezes only in Endless with the runner neither dead nor damaged, and not when
            // the skip flag is set.
            if(!m_SkipPauseOnNextResume && state == GameController.State.Endless && FFEndlessRunnerBase<HugoController>.Instance.HugoState != HugoController.eState.Death && FFEndlessRunnerBase<HugoController>.Instance.HugoState != HugoController.eState.Damaged)
            {
                Time.timeScale = 0;
            }
        }
        else
        {
            // On resume the run count resets and the time away is logged before the pause menu is
            // considered.
            RunCount = 0;
            Debug.Log(string.Format("[AdvertTest] System Resume Delay = {0} Minutes", (DateTime.Now - m_SystemTime).TotalMinutes.ToString()));
            Debug.Log("[HACK]Skip flag state: " + m_SkipPauseOnNextResume);
            if (!m_SkipPauseOnNextResume)
            {
                // Only handle the Game Pause Menu in-game (otherwise it'll go to LevelResult etc if no screens are in the stack).
                if (state == State.Endless || state == State.Boss)
                {
                    // If Hugo isn't dead, resume player with game pause menu.
                    if (FFEndlessRunnerBase<HugoController>.Instance.HugoState != HugoController.eState.Death && FFEndlessRunnerBase<HugoController>.Instance.HugoState != HugoController.eState.Damaged &&
                        !UIScreen.IsScreenInStack(UISingletonScreen<PauseMenu>.Instance))
                    {
                        // Only opened if the pause menu is not already on the screen stack.
                        UISingletonScreen<PauseMenu>.Instance.ShowMenu();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Focus loss is treated as a pause and focus gain as a resume.
    /// </summary>
    private void OnApplicationFocus(bool lPause)
    {
        OnApplicationPause(!lPause);
    }

    private void OnApplicationPause(bool lPause)
    {
        // Pauses are always handled; a resume is ignored while a takeover advert is active.
        if (lPause || !HugoAdverts.Instance.isTakeoverAdActive)
        {
            Debug.Log("OnApplicationPause " + lPause);
            // Focus and pause notifications can both arrive for one event, so the callback runs
            // only when the value flips.
            if (m_Paused != lPause)
            {
                Debug.Log("OnApplicationPuase - pause flip passed");
                m_Paused = lPause;
                if (m_PauseCallback != null)
                {
                    Debug.Log("OnApplicationPause - pause callback found");
                    m_PauseCallback(m_Paused);
                }
            }
        }

        // Cleared after the callback so the callback sees the flag for this resume.
        if (!lPause)
        {
            m_SkipPauseOnNextResume = false;
        }
    }

    public void SkipPauseOnNextResume(bool lSkip)
    {
        m_SkipPauseOnNextResume = lSkip;
    }

    public void Start()
    {
        // Debug start mode set in the inspector is turned off at launch.
        if (debugStartModeEnabled)
        {
            debugStartModeEnabled = false;
        }
        
        AddMoonBugFuncs();

        // Forced because the initial state already equals Null, so listeners still get a Null
        // begin event.
        SetState(State.Null, true);

        Time.timeScale = 1.0f;

		CameraController.Instance.focusTransform = FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransformRoot;

        long firstPlayedEpoch = 0;
        // The first launch stores the current time as an epoch value; later launches keep the
        // stored one.
        if (!User.Instance.GetSetting("FirstPlayedDate", out firstPlayedEpoch))
        {
            MoonBug.Log("Day 1 Offer - FirstPlayedDate " + DateTime.Now.ToShortTimeString());
            long epochFirstPlayedDate = FuzzNetTime.DateTimeToEpoch(DateTime.Now);
            User.Instance.SetSetting("FirstPlayedDate", epochFirstPlayedDate);
        }

		// A fresh resource manager is created, then each theme used by the active package and the
		// boss content have their indices loaded.
		ResourceMan.ResMan.Instance = new ResourceMan.ResMan(false);
		List<string> uniqueThemesInUse = GetActiveThemePackage().GetUniqueThemeUsage();
		StringBuilder result = new StringBuilder();
		for (int i = 0; i < uniqueThemesInUse.Count; i++)
		{
			ResourceMan.ResMan.Instance.LoadThemeIndex(uniqueThemesInUse[i], null);
			result.Append(uniqueThemesInUse[i]);
			result.Append(", ");
		}
		
		ResourceMan.ResMan.Instance.LoadThemeIndex("Boss", null);

		// Stats and the tutorial flag are loaded before any state that saves them; a missing
		// tutorial setting means not complete.
		stats.LoadStats();
		if (!User.Instance.GetSetting("TutorialComplete", out _tutorialComplete))
		{
			_tutorialComplete = false;
		}
        
        // Need to save default theme so that fucked up player state can "reset to main menu" and still be able to continue playing the game in default theme.
        EndlessState.SaveTheme(defaultThemeDescriptor);
        
        Debug.Log("Loaded Tutorial Complete state: " + (_tutorialComplete ? "true" : "false"));

		// This first request passes no fuzzNetter and answers from cached store data.
		StoreDataCacheManager.GetCachedStoreData(null, OnStoreDataCacheManagerReady);

        // Each time the connection comes up, this re-registers push notifications, refreshes store
        // data and tries to restore the Facebook session, then fetches bulletins and challenges.
        // The first store request above passes no fuzzNetter and reads only cached data.
        ConnectivityMonitor.Primary.OnConnectionUp += (BasicFuzzNetter fuzznet) =>
        {
			StartCoroutine(UpdatePushNotificaitonRegistration());

			StoreDataCacheManager.GetCachedStoreData(fuzzNetter, OnStoreDataCacheManagerReady);

	        // Lazily try to RestoreFacebookSession immediately, don't block the callback.
	        FacebookLoginManager.Singleton.RestoreFacebookSession(fuzzNetter, (ConnectFacebook facebookRequest) =>
		    {
			    Debug.Log("[Facebook] RestoreFacebookSession callback was called.");
			    if (facebookRequest != null && facebookRequest.fuzznetResponse != null)
			    {
				    FacebookConnected();
				    StartCoroutine(UpdatePushNotificaitonRegistration());
			    }
			    BulletinManager.Instance.RequestBulletins();
			    ChallengeManager.Instance.RequestEventChallenges();
			    ChallengeManager.Instance.RequestFriendChallenges();
		    });
        };
		ConnectivityMonitor.Primary.OnConnectionDown += fuzzNetter =>
		{
		   
		};

		// The indicator is built here, after the connectivity handlers are attached.
		OfflineIndicatorController = new EvneDor.ConnectivityMonitor.IndicatorController(ConnectivityMonitor.Primary);
		OfflineIndicatorController.OnDisplayStatusChange +=
			OnConnectivityStatusDisplayChange;

		UI.Instance.BeginGame();
		
		// Loading state keeps the screen awake while Load runs.
		SetState(State.Loading);

		// Runs when Load finishes: reloads characters, collects garbage, enters MainMenu and ends
		// the loading screen.
		Action onComplete = () =>
        {
            CharacterManager.Instance.ReloadCharacter();
            CharacterManager.Instance.InitOppositeCharacter(eAvatar.None);
            
            System.GC.Collect();
            SetState(State.MainMenu);
            isLoading = false;
            
			UI.Instance.LoadingEndCallback();

            GameController.Instance.OfflineIndicatorController.IsInsideDisplayableZone = true;
        };
		
		Action<float> lReportProcess = delegate(float pProgress) {
			LoadingScreen.Instance.SetLoadingProgress(pProgress);
		};
			
		// Load uses the active package and yieldTime as its per-step budget; progress drives the
		// loading screen.
		IEnumerator loader = Load(GetActiveThemePackage(), false, new YieldTimer(yieldTime), onComplete, lReportProcess);
		StartCoroutine(loader);

		// The metric callback is assigned before Init so it is in place for the first language
		// load.
		LocalisationManager.Instance.LoadLanguageCallback = LoadLocalisationMetric;
		LocalisationManager.Instance.Init();
    }

    /// <summary>
    /// Set only at the end of FinishInitialisingTrack; pool creation is skipped afterwards.
    /// </summary>
    bool isTrackIntitialised;

    /// <summary>
    /// Pool builder started on MainMenu entry; null when not running or finished.
    /// </summary>
    IEnumerator trackInitialiser;

    /// <summary>
    /// Progress from 0 to 1 reported by the pool builder.
    /// </summary>
    public float trackInitialiserProgress { get; private set; }

    YieldTimer trackYieldTimer;
    /// <summary>
    /// Yields the pool update steps for the theme; when the track is already initialised it ends at
    /// once.
    /// </summary>
    public IEnumerator CreateTrackObjectPools(int pThemeIndex)
	{
		if (!isTrackIntitialised)
		{
			trackInitialiserProgress = 0;
			// A budget of 1/120 s, about 8.3 ms per step, keeps the menu responsive while Update
			// steps it.
			trackYieldTimer = new YieldTimer(1f / 120f);
			IEnumerator builder = endlessTrackController.UpdatePoolsForTheme(pThemeIndex, true, trackYieldTimer, delegate(float progress) {
			    if (progress < trackInitialiserProgress)
			        Debug.LogError("[Track] Sanity check failed - did not expect progress report to go backwards! Delta: " + (progress - trackInitialiserProgress));

                trackInitialiserProgress = progress;
            });

			while(builder.MoveNext())
			{
				yield return builder.Current;
			}
		}
	}

	/// <summary>
	/// Finishes track setup, maps progress across two halves for the door and OnProgress, places
	/// the starting tracks and the runner, then calls OnComplete.
	/// </summary>
	public IEnumerator FinishInitialisingTrack(Action OnComplete = null, Action<float> OnProgress = null)
	{
	    Screen.sleepTimeout = SleepTimeout.NeverSleep; // Temporarily turn screen sleeping off.
        if (!isTrackIntitialised)
        {
            // Progress already made in the menu is excluded so the first half still spans 0 to
            // 0.5.
            float startProgress = trackInitialiserProgress;
            introController.Animate(true);

			// We need time to animate the intro after the track has stopped
			trackYieldTimer.maxProcessTime = 1f / 45f;

            float sanityProgress = 0f;
            introController.SetDoorMaterialProgress(0.01f);
            while (trackInitialiser != null && trackInitialiser.MoveNext())
            {
                // Example: started at 0.4, now at 0.7, gives 0.5 × (0.3 / 0.6) = 0.25.
                float totalProgress = 0.5f * ((trackInitialiserProgress - startProgress) / (1 - startProgress));
                if (totalProgress < sanityProgress)
                    Debug.LogError("Expected total progress to only increase, but it decreased:" + (totalProgress - sanityProgress));
                sanityProgress = totalProgress;
                introController.SetDoorMaterialProgress(totalProgress + 0.01f);

                if (OnProgress != null)
                    OnProgress(totalProgress);

                yield return trackInitialiser.Current;
            }
            // Dropping the reference stops Update from stepping the finished builder.
            trackInitialiser = null;

            Screen.sleepTimeout = SleepTimeout.NeverSleep; // Temporarily turn screen sleeping off.

            // Pool objects are created far below and behind the track at (0, -1000, -1000).
            var rm = endlessTrackController.builder.InitialisePoolObjects(new Vector3(0, -1000, -1000), false, new YieldTimer(yieldTime), delegate(float jobProgress)
            {
                // The second half maps job progress into 0.5 to 1: job progress 0.5 gives 0.75.
                float totalProgress = 0.5f + 0.5f * jobProgress;
                if (totalProgress < sanityProgress)
                    Debug.LogError("Err");
                sanityProgress = totalProgress;
                introController.SetDoorMaterialProgress(totalProgress);

                if (OnProgress != null)
                    OnProgress(totalProgress);
            });
            while (rm.MoveNext())
            {
                yield return rm.Current;
            }

            introController.Animate(false);
        }
        else
        {
            introController.SetDoorMaterialProgress(1f);
        }
		
		// If debug enabled, load tracks based on the selected point
		if(debugStartModeEnabled && debugStartMode != EndlessState.DebugStartMode.Default)
		{
			// Debug tracks are used only when debug start is on with a non-default mode.
			endlessTrackController.endlessState.AddStartingTracksDebug(debugStartData, debugStartMode);
		}
		// Else play the intro for first runs
		else
		{
			// Players who finished the tutorial get the new-game start; others get the tutorial.
			endlessTrackController.endlessState.AddStartingTracks(tutorialComplete? EndlessState.StartMode.NewGame : EndlessState.StartMode.Tutorial);
		}
		
        // Puts the runner 40 units ahead along z of the first node with the default offset.
        SetHugoToEndlessCurrentNode(-endlessTrackOffsetZ);
		
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// Waits three frames before marking the track initialised and calling back.
		for (int i = 0; i < 3; i++)
        {
            yield return null;
        }

        isTrackIntitialised = true;
        
        if (OnComplete != null)
            OnComplete();
	}
	
	/// <summary>
	/// Needs the track to be built so a current node exists.
	/// </summary>
	private void SetHugoToEndlessCurrentNode(float pZOffset = 0)
    {
        if (endlessTrackController.currentNode == null)
        {
            Debug.LogError("Programmer error, Track hasn't been built");
        }
        
        FFEndlessRunnerBase<HugoController>.Instance.SetPositionAndOrientation(endlessTrackController.currentNode.trackInstance.transform.position + new Vector3(0f, 0, pZOffset));
    }

    /// <summary>
    /// Loading and all play states keep the screen awake; Null and MainMenu do too until the track
    /// is initialised, then follow the system setting.
    /// </summary>
    public int GetSleepSettingsForState(State pState)
    {
        switch (pState)
        {
            case State.Loading:
            case State.Intro:
            case State.Endless:
            case State.Boss:
            case State.Death:
            case State.Result:
                return SleepTimeout.NeverSleep;

            default:
                if (isTrackIntitialised)
                {
                    return SleepTimeout.SystemSetting;
                }
                return SleepTimeout.NeverSleep;
        }
    }

    /// <summary>
    /// Per-step time budget in seconds for Load and pool object creation.
    /// </summary>
    public float yieldTime = 0.05f;
    /// <summary>
    /// Builds the endless track and boss content as sequential jobs, reporting progress from 0 to
    /// 1, then calls pOnEndlessTrackReady.
    /// </summary>
    IEnumerator Load(EndlessThemePackage pThemePackageToLoad, bool pForceTutorial, YieldTimer pTimer, Action pOnEndlessTrackReady, Action<float> pOnProgressReport = null)
    {
        isLoading = true;
        
        if (pOnProgressReport != null)
        {
            pOnProgressReport(0);
        }

        // Waits at least one frame before starting the heavy work.
        int startFrame = Time.frameCount;
        while (Time.frameCount - startFrame < 1)
        {
            yield return null;
        }
        
		Stopwatch overallTimer = new Stopwatch();
		Stopwatch processTimer = new Stopwatch();
		overallTimer.Start();

		// Waits for the performance detector to finish before building.
		PerformanceDetector.Instance.calculatePerformanceLevel();
		while (!PerformanceDetector.Instance.isComplete)
		{
			yield return null;
		}
		Debug.Log("[TrackBuilder] Performance detector took: " + overallTimer.Elapsed.TotalSeconds);

        startFrame = Time.frameCount;

        // The controller is created here and moved to the track offset.
        endlessTrackController = EndlessTrackController.Create(endlessTrackControllerData);
        endlessTrackController.transform.position = new Vector3(0f, 0f, endlessTrackOffsetZ);
        
        List<IEnumerator> jobs = new List<IEnumerator>();
        
        // The track build maps into the first third: progress 0.5 gives 0.5 / 3, about 0.17.
        IEnumerator initBuilder = endlessTrackController.Build(pThemePackageToLoad, decorationLevel, pTimer, delegate(float progress)
        {
            if (pOnProgressReport != null) 
                pOnProgressReport((0 + progress) / 3f);
        });
        jobs.Add(initBuilder);
        
        // The boss load maps into the second third: progress 0.5 gives 1.5 / 3 = 0.5.
        initBuilder = Scylla.Instance.Load(decorationLevel, pTimer, delegate(float progress)
        {
            if (pOnProgressReport != null) 
                pOnProgressReport((1 + progress) / 3f);
        });
        jobs.Add(initBuilder);
        
        // Jobs run one after the other in list order.
        for (int i = 0; i < jobs.Count; ++i)
        {
			processTimer.Start();
            while(jobs[i].MoveNext())
			{
				processTimer.Stop();
				yield return initBuilder.Current;
				processTimer.Start();
				
				// Tells the timer a yield happened so the next step gets a fresh budget.
				pTimer.ResumedFromYield();
			}
        }

        if (pOnProgressReport != null) 
            pOnProgressReport(2 / 3f);


        m_WarmupShaders.WarmUp();

        if (pOnProgressReport != null)
            pOnProgressReport(1f);
        
        // Two extra frames pass before the ready callback.
        for (int i = 0; i < 2; i++)
        {
            yield return 0;
        }
        
        if (pOnEndlessTrackReady != null)
        {
            pOnEndlessTrackReady();
        }
    }

    /// <summary>
    /// Validates each serialized theme package data entry; needs the array to be set.
    /// </summary>
    public void RunValidation()
    {
        for (int i = 0; i < _themePackageData.Length; i++)
        {
            _themePackageData[i].RunValidation();
        }
    }

    /// <summary>
    /// Counts signals down from the start count and raises OnZero when the count reaches exactly
    /// zero; further signals go negative without raising it again.
    /// </summary>
    public class CountdownEvent
    {
        public event Action OnZero;

        public int CurrentCount { get; protected set; }
        public int InitialCount { get; protected set; }

        public CountdownEvent(int signalCount)
        {
            InitialCount = CurrentCount = signalCount;
        }

        public void Signal()
        {
            CurrentCount--;
            if (CurrentCount == 0 && OnZero != null)
            {
                OnZero();
            }
        }
    }

    /// <summary>
    /// One daily bonus slot: a quantity of coins or super mystery boxes.
    /// </summary>
    [System.Serializable]
	public class DailyBonusRewards
    {
        public enum ERewardType
        {
            kRewardCoins = 0,
            kRewardSuperMysteryBox = 1
        }

		public int quantity;
		public DailyBonusRewards.ERewardType rewardType;
	}
}
