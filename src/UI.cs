/*
 * Runs the screen flow around a run: loading into the front end, showing the main menu, pausing,
 * restarting or leaving a run, and building the stack of end-of-run screens. Most work is handed
 * to singletons reached through SingletonMonoBehaviour<T>.Instance and
 * UISingletonScreen<T>.Instance, with panels looked up by name through the inherited DisplayPanel,
 * GetPanel and m_PanelList. Restart and exit continue in a screen-fade callback that ends the
 * current run and returns through StartFrontend, which calls ResetGame before the front-end
 * cutscene starts. Per-run counters such as distance, tokens, magnet coins and pickups live here
 * and are cleared by ResetValues, while boost counts are reloaded from User settings by
 * UpdateValues. Currency labels, the wait panel's cancel button and the Facebook login flow also
 * read and write User settings and GameController state from here.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using EvneDor.HugoTrollRace2;
using LeaderboardOverride = EvneDor.HugoTrollRace2.LeaderboardOverride;
using BrivaRo.Adverts;
using UnityEngine;
using EvneDor;
using EvneDor.Store.Core;
using Object = System.Object;
using RUI = UnityEngine.Object;

public class UI : UIBase<UI>
{
	public delegate void WaitBackButtonPressedDelegate();
	/// <summary>
	/// Backing store for OnWaitBackButtonPressed; it stays null until a handler is added, which
	/// WaitCancelButtonCallback checks before invoking it.
	/// </summary>
	private WaitBackButtonPressedDelegate m_OnWaitBackButtonPressed;
	/// <summary>
	/// Custom add and remove accessors log every subscription change, so an unmatched add or remove
	/// shows up in the MoonBug log.
	/// </summary>
	public event WaitBackButtonPressedDelegate OnWaitBackButtonPressed
	{
		add 
		{
			m_OnWaitBackButtonPressed += value;
			MoonBug.Log("Adding callback to OnWaitBackButtonPressed");
		}
		remove 
		{
			m_OnWaitBackButtonPressed -= value;
			MoonBug.Log("Removing callback from OnWaitBackButtonPressed");
		}
	}
	
	/// <summary>
	/// Write-only switch: setting it turns m_MainCameraGO on or off, and there is no getter.
	/// </summary>
	public bool MainCameraGO
	{
		set { this.m_MainCameraGO.SetActive(value); }
	}
	
	private GameController.backButtonDelegate m_prevBackButtonCallback = null;
	
	/// <summary>
	/// Whole-unit run distance, overwritten every frame by Update and zeroed by ResetValues.
	/// </summary>
	[NonSerialized, HideInInspector] public int m_Distance = 0;
	/// <summary>
	/// ObscuredInt from the anti-cheat library keeps the token count obscured in memory;
	/// ResetValues sets it back to 0 at each reset.
	/// </summary>
	[NonSerialized, HideInInspector] public ObscuredInt m_Tokens = 0;
	[NonSerialized, HideInInspector] public ObscuredInt m_WitchCoins = 0;
	/// <summary>
	/// Boost counts are not reset per run; UpdateValues reloads them from the Boost_BoostStart and
	/// Boost_ScoreBoost settings.
	/// </summary>
	[NonSerialized, HideInInspector] public int m_BoostStarts = 0;
	[NonSerialized, HideInInspector] public int m_ScoreBoosts = 0;
	
	public GameObject m_MainCameraGO = null;
	public GameObject m_AvertControls = null;
	public Material m_BlurredBackgroundMaterial = null;
	public CameraBehaviourFollowCutscene m_CutsceneCameraBehaviour = null;
	/// <summary>
	/// Tint that ButtonSetting applies to a button sprite whose status is true; false status uses
	/// white.
	/// </summary>
	public Color m_HilightColor = Color.yellow;
	public Transform m_CutsceneCameraTransform = null;
	public Transform[] m_CharacterCameraList = null;
	
	[Header("-RateThisApp-")]
	public string m_RatingAppleAppStoreURL = string.Empty;
	public string m_RatingGooglePlayURL = string.Empty;
	public string m_RatingAmazonAppStoreURL = string.Empty;
	public string m_RatingWindowsPhoneAppStoreURL = string.Empty;
	public string m_RatingWindowsAppStoreURL = string.Empty;

	[Header("-Friends-")]
	public UIGrid m_FriendsGrid = null;
	/// <summary>
	/// Selector marker that the FriendsTab methods move onto the pressed tab button.
	/// </summary>
	public Transform m_LeaderboardSelect = null;

	[Header("-HUD-")]
	public TweenScale m_BossHealthTween = null;
	public UIFont m_dynamicFontCache = null;

	[Header("-Grind Combo-")]
	public UILabel[] m_GrindComboLabel = null;
	public Color m_ComboStartColor = Color.white;
	public Color m_ComboEndColor = Color.blue;
	public float m_ComboColorScale = 1f;
	
	/// <summary>
	/// Set to true by DoDoubleGemIAP when a gem doubler purchase is found; nothing in this class
	/// sets it back to false.
	/// </summary>
	private ObscuredBool m_DoubleGemIAP = false;

	public ObscuredBool DoubleGemIAP
	{
		get { return m_DoubleGemIAP; }
	}

	[Header("-Debug-")]
	public Transform m_DebugControlStart = null;
	public Transform m_DebugControlDo = null;
	public Transform m_DebugControlEnd = null;
	public GameObject m_DebugControlPanel = null;
	
	[Header("-Tutorial-")]
	public PurchaseTutorial PurchaseTutorial;
	
	/// <summary>
	/// Fallback atlases that SetSprite searches in array order when a sprite's own atlas lacks the
	/// requested name.
	/// </summary>
	public UIAtlas[] m_AtlasList = null;
	
		public AudioPoolRandomClip m_RadialMenuAudio_MoveHeavy;
	public AudioPoolRandomClip m_RadialMenuAudio_MoveLight;
	private bool m_InterstitialPending = false;
	private bool m_FirstBoot = false;
	
	public ObscuredInt MagnetCoins
	{
		get { return m_MagnetCoins; }
		set { m_MagnetCoins = value; }
	}

	public ObscuredInt PickupCounter
	{
		get { return m_PickupCounter; }
		set { m_PickupCounter = value; }
	}

	/// <summary>
	/// Backing fields for MagnetCoins and PickupCounter, both cleared by ResetValues.
	/// </summary>
	private ObscuredInt m_MagnetCoins = 0;
	private ObscuredInt m_PickupCounter = 0;
	
	public HUDEndlessPage GetHUDEndlessPage
	{
		get { return m_HUDEndlessPage; }
	}

	int m_GrindComboSide = 0;
	
	[SerializeField] private Texture2D m_BlurredBackground;
	private HUDEndlessPage m_HUDEndlessPage = null;
	
	/// <summary>
	/// base.Awake runs first, then the HUD page singleton is cached, so GetHUDEndlessPage works for
	/// callers once Awake has run.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		m_HUDEndlessPage = UISingletonScreen<HUDEndlessPage>.Instance;
	}

	void Start()
	{
		// The dynamic font is prepared before the HUD page is initialised, and Unity runs Start
		// only after every Awake, so the cached HUD page is already set.
		PrepareDynamicFont();
		UISingletonScreen<HUDEndlessPage>.Instance.Initialise();
	}
	
	void Update()
	{
		// The controller's distance is truncated, not rounded, to an int, so 123.9 becomes 123.
		m_Distance = (int)HugoController.Instance.Distance;
	}

	/// <summary>
	/// ResetGame runs before the camera and cutscene start, so the front end always begins with
	/// cleared counters and Hugo back at the origin.
	/// </summary>
	public void StartFrontend()
	{
		ResetGame();
		m_MainCameraGO.SetActive(true);

		SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowCutscene");
		SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend");
		HugoController.Instance.AnimationPrefix = HugoController.eAnimationPrefix.FrontEnd;
		FrontendCharacterUpdate();
	}

	public void StartFrontendStartCallback()
	{
		UISingletonScreen<LoadingScreen>.Instance.HideMenu();
	}
	
	/// <summary>
	/// Hides the floor, shows the animated character and resets Hugo, the character anchor
	/// (locally) and the opposite character's transform for the front-end pose.
	/// </summary>
	public void FrontendCharacterUpdate()
	{
		HugoController.Instance.m_FloorTransform.gameObject.SetActive(false);
		HugoController.Instance.m_HugoAnimationTransform.gameObject.SetActive(true);

		Generic.ObjectReset(HugoController.Instance.m_HugoTransform);
		Generic.ObjectLocalReset(HugoController.Instance.m_CharacterAnchor);
		Generic.ObjectReset(SingletonMonoBehaviour<CharacterManager>.Instance.OppositCharacterHandler.transform);
	}

	public void WaitCancelButtonCallback()
	{
		MoonBug.Log("Running UI.WaitCancelButtonCallback");
		// Handlers added to OnWaitBackButtonPressed run first; with none added, only the back
		// button is enabled again.
		if (m_OnWaitBackButtonPressed != null)
			m_OnWaitBackButtonPressed();
	    SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
	}
	
	/// <summary>
	/// The panel must have a child named BackButton or FindChild returns null and the next line
	/// throws. While the cancel button shows, the GameController back button is disabled; hiding it
	/// enables that button again.
	/// </summary>
	public void ShowWaitCancelButton(UIPanel lCurrentWaitPanel, bool lShow)
	{
		Transform lButtonTransform = lCurrentWaitPanel.transform.FindChild("BackButton");
		lButtonTransform.gameObject.SetActive(lShow);

	    if (lShow)
	    {
	        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = false;
	    }
	    else
	    {
	        SingletonMonoBehaviour<GameController>.Instance.BackButtonEnabled = true;
	    }
	}
		
	/// <summary>
	/// Relies on DisplayPanel returning the Wait panel so its cancel button can be shown or hidden
	/// in step with the panel.
	/// </summary>
	public void DisplayWaitPanelWithCancelButton(bool lShow)
	{
		SingletonMonoBehaviour<UI>.Instance.ShowWaitCancelButton(SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", lShow), lShow);
	}
	
	/// <summary>
	/// Shows the loading screen with progress reset, then starts achievement sign-in;
	/// LoadingEndCallback is the matching end of this step.
	/// </summary>
	public void BeginGame()
	{
		UISingletonScreen<LoadingScreen>.Instance.ShowMenu();
		UISingletonScreen<LoadingScreen>.Instance.ResetLoadingProgress();
		AchievmentInit ();
	}
	
	/// <summary>
	/// DoDoubleGemIAP runs before StartFrontend and MainMenuDisplay, so the gem doubler flag is
	/// already set when the menu first appears.
	/// </summary>
	public void LoadingEndCallback()
	{
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null, 0.25f, 0.5f);
		UISingletonScreen<LoadingScreen>.Instance.HideMenu();
		DoDoubleGemIAP();
		StartFrontend();
		MainMenuDisplay();
	}
	
	void ResetPanelAnimations()
	{
		Dictionary<string, UIPanel>.Enumerator lSceneEnumerate = m_PanelList.GetEnumerator();
		while(lSceneEnumerate.MoveNext())
		{
			KeyValuePair<string, UIPanel> lPanelPair = lSceneEnumerate.Current;
			ResetAnimations lResetAnimations = lPanelPair.Value.GetComponentInChildren<ResetAnimations>();
			if(lResetAnimations != null)
				lResetAnimations.DoReset();
		}
	}

	public bool CheckVersion()
	{
		if (!string.IsNullOrEmpty(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.RequiredClientVersion))
		{
			string[] lRequiredArray = SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.RequiredClientVersion.Split('.');

			// Worked examples against this local string: required 1.1.1 gives 1=1, 1=1, then 0<1,
			// so false; required 1.0.9 gives 1=1, then 1>0, so true; required 1.1.0.8.2 compares a
			// missing fifth part as 0 against 2, so false.
			string[] lThisArray = "1.1.0.8".Split('.');
			int lRequired  = 0;
			int lThis  = 0;

			// The loop runs over the required parts only, and a local part that is missing counts
			// as 0; a non-numeric part on either side ends the check as passing, and equal
			// versions fall through to true.
			for(int i = 0; i < lRequiredArray.Length; ++i)
			{
				if(int.TryParse(lRequiredArray[i], out lRequired) == true && int.TryParse(i < lThisArray.Length ? lThisArray[i] : "0", out lThis) == true)
				{
					if(lThis < lRequired)
						return false;

					if(lThis > lRequired)
						return true;
				}
				else
					return true;
			}
		}

		return true;
	}
	
	/// <summary>
	/// The No handler puts this method back as GameController.BackButtonFN, so pressing back again
	/// shows the quit prompt again; Yes calls Application.Quit.
	/// </summary>
	public void ExitApplicationCallback()
	{
		UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
			 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Quit.ToString()),
			 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.ExitMessage.ToString()),
			 ExitApplicationYesCallback,
			 delegate() {SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = this.ExitApplicationCallback;});
	}
	
	void ExitApplicationYesCallback()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Switches music and ambience to menu, lets RateThisApp queue a RateMe message through its
	/// callback, then shows the main menu.
	/// </summary>
	void MainMenuDisplay()
	{
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;
		
		RateThisApp.OpenOrResume(delegate() { MessageScreens.MessageManager.Instance.CreateMessage("RateMe");});
		
		UISingletonScreen<MainMenuScreen>.Instance.ShowMenu();

		SingletonMonoBehaviour<ChallengeManager>.Instance.UpdateAlertValue(0);
	}
	
	/// <summary>
	/// When GetSetting returns false for GameCenter and the Android API level is 21 or higher,
	/// sign-in is switched on by default. Sign-in is tried only when lGameCenter ends true, and a
	/// SignIn call that returns false writes false to the GameCenter setting.
	/// </summary>
	private void AchievmentInit()
	{
		bool lGameCenter = false;
		
		if(SingletonMonoBehaviour<User>.Instance.GetSetting("GameCenter", out lGameCenter) == false &&
		   SingletonMonoBehaviour<PerformanceDetector>.Instance.androidApiVersion() >= 21) // All devices over api 21 are fast enough
		{
			lGameCenter = true;
		}
		
		if(lGameCenter == true && SingletonMonoBehaviour<FFAchievementManager>.Instance.SignIn(AchievmentInitCallback) == false)
				SingletonMonoBehaviour<User>.Instance.SetSetting("GameCenter", false);
	}
	
	private void AchievmentInitCallback(bool lResult)
	{
	}
	
	public void EarnCallback()
	{
		
	}
	
	/// <summary>
	/// Music is paused for the advert; WatchVideoCallback resumes it whatever the result.
	/// </summary>
	public void WatchCallback()
	{
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
		SingletonMonoBehaviour<HugoAdverts>.Instance.DisplayAdvert(HugoAdverts.AdSector.MENU_OFFERS, this.WatchVideoCallback);
	}
	private void WatchVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
	{
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
		
		// Only a Complete result refreshes the MainMenu TopRightBar currency labels; skipped or
		// failed adverts just resume music.
		if(lResult == BrivaRo.Adverts.AdvertDisplayResult.Complete)
		{
			string lMessage = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TapjoyPointsEarned.ToString());
	
			RefreshCurrency("MainMenu", "TopRightBar");
		}
	}
	
	/// <summary>
	/// lRoot must contain a child named lName that has a UISprite, or this throws.
	/// </summary>
	public void ButtonSetting(Transform lRoot, string lName, bool lStatus)
	{
		Transform lButtonTransform = lRoot.FindChild(lName);
		UISprite lSprite = lButtonTransform.GetComponent<UISprite>();
		lSprite.color = (lStatus == true) ? m_HilightColor : Color.white;
	}
	
	public void ResetGame()
	{
		// BroadcastMessage reaches this GameObject and its children; DontRequireReceiver means
		// objects without a UIResetGame method are skipped without error.
		BroadcastMessage("UIResetGame", SendMessageOptions.DontRequireReceiver);
		
		UISingletonScreen<SaveMeScreen>.Instance.Reset();
		
		// Place Hugo back at the middle of the road
		HugoController.Instance.SetInitialPositionAndRotation(Vector3.zero, Quaternion.identity);
		
		// Values are cleared first and boost counts reloaded after, so the HUD reset inside
		// ResetValues runs before the boost counts are read again.
		ResetValues();
		UpdateValues();

		// Make sure that the Collect animation is removed
		SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.ReturnAllTokensToPool();
	}

	public void ResetValues()
	{
		// Child handlers of UIResetValues run before this object's own counters are zeroed.
		BroadcastMessage("UIResetValues", SendMessageOptions.DontRequireReceiver);

		// Make sure the base UI is ready for play
		m_Distance = 0;
		m_Tokens = 0;
		
		m_MagnetCoins = 0;
		m_PickupCounter = 0;
		
		UISingletonScreen<HUDEndlessPage>.Instance.Reset();
		UISingletonScreen<HUDEndlessPage>.Instance.ResetMetrics();
	}
	
	public void UpdateValues()
	{
		// GetSetting writes straight into the public fields through its out parameters.
		SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_BoostStart", out m_BoostStarts);
		SingletonMonoBehaviour<User>.Instance.GetSetting("Boost_ScoreBoost", out m_ScoreBoosts);
	}
		
	public void MainMenuChallengeButtonPressed()
	{
	}

	/// <summary>
	/// Both optional extra handlers may be null. Exactly one of the wrapped complete or cancelled
	/// handlers is expected per login, and each one removes both subscriptions when it runs.
	/// </summary>
	public void MainMenuFacebookCallback(FacebookLoginManager.FacebookLoginCompleteHandler lExtraCompleteHandler = null, FacebookLoginManager.FacebookLoginCancelledHandler lExtraCancelledHandler = null)
	{
		MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Login", "1" } }, false);
		
		// Declared as null first so each lambda below can refer to the other when unsubscribing.
		FacebookLoginManager.FacebookLoginCompleteHandler lCompleteHandler = null;
		FacebookLoginManager.FacebookLoginCancelledHandler lCancelledHandler = null;
		
		lCompleteHandler = delegate (EvneDor.Facebook.SignIn.ConnectFacebook lConnectFacebookRequest) {
			
			// Unsubscribing both handlers here means a later login attempt does not run this
			// closure again.
			FacebookLoginManager.Singleton.FacebookLoginComplete -= lCompleteHandler;
			FacebookLoginManager.Singleton.FacebookLoginCancelled -= lCancelledHandler;
			
			// Wraps the caller's complete handler so it can be passed as a message-close callback
			// or called directly.
			System.Action lExtraComplete = delegate { 
				if (lExtraCompleteHandler != null) {
					lExtraCompleteHandler(lConnectFacebookRequest);
				}	
			}; 
			
			// On a server error, the error message is shown and the extra handler runs only when
			// that message is closed.
			if (lConnectFacebookRequest.fuzznetError != null) {
				Debug.Log("[Facebook] ConnectFacebookRequest failed.");
								
				UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
					 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
					 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()),
					 lExtraComplete);
			} else {

				MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Logged In", "1" } }, false);

				bool lFirstLoginTry = false;
				SingletonMonoBehaviour<User>.Instance.GetSetting("LoggedFacebookConnect", out lFirstLoginTry);

				// The LoggedFacebookConnect flag makes this block run once per user: the first
				// successful connect logs a metric and posts the stored BestScore to the BestScore
				// leaderboard.
				if (!lFirstLoginTry) {
					SingletonMonoBehaviour<User>.Instance.SetSetting("LoggedFacebookConnect", true);

					MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "First Connect", "1" } }, false);
					
					var nScoreRequest = new LeaderboardOverride.SubmitScore();
					nScoreRequest.LeaderboardKey = Leaderboard.LeaderboardType.BestScore.ToString();
					nScoreRequest.Score = SingletonMonoBehaviour<User>.Instance.BestScore;
					// The submit result is only logged; a failed post is not retried here.
					nScoreRequest.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest lRequest) {
						if (lRequest.fuzznetError == null) {
							Debug.Log("No error, BestScore posted to server for new facebook login");
						} else {
							Debug.LogError("An error occurred posting the BestScore to the server for the first facebook login.");
						}
					};
					
					SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(nScoreRequest);      
				}
				
				Debug.Log("[Facebook] ConnectFacebookRequest succeeded.");
				
				// Cloud sync and push notification registration start on every successful connect,
				// not only the first.
				SingletonMonoBehaviour<User>.Instance.TryCloudSync(true);
				base.StartCoroutine(SingletonMonoBehaviour<GameController>.Instance.UpdatePushNotificaitonRegistration(0.0f));

				// When GameController does not report a connection, the logged-in message is shown
				// and the extra handler runs from its close callback; otherwise it runs at once.
				if (!SingletonMonoBehaviour<GameController>.Instance.FacebookConnected())
				{
					UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
						 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Facebook.ToString()),
						 SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.LoggedIn.ToString()),
						 lExtraComplete);
				} else {
					lExtraComplete();
				}
			}
		};
		
		lCancelledHandler = delegate () {
				
			FacebookLoginManager.Singleton.FacebookLoginComplete -= lCompleteHandler;
			FacebookLoginManager.Singleton.FacebookLoginCancelled -= lCancelledHandler;
			
			if (lExtraCancelledHandler != null) {
				lExtraCancelledHandler();
			}
		};

		// Handlers are attached before Login is called so a result raised during the call is not
		// missed.
		FacebookLoginManager.Singleton.FacebookLoginComplete  += lCompleteHandler;
		FacebookLoginManager.Singleton.FacebookLoginCancelled += lCancelledHandler;

		FacebookLoginManager.Singleton.Login(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter);
	}
	
	public void HideFacebookReward()
	{
		UISingletonScreen<FacebookReward>.Instance.HideMenu();
	}

	public void FriendsPageCallback()
	{
		// FriendsTabScore moves the selector to the pressed button, and the line after it then
		// puts the selector back at local zero.
		DisplayPanel("Leaderboards", true);
		UISingletonScreen<MainMenuScreen>.Instance.HideMenu();

		FriendsTabScore();
		m_LeaderboardSelect.localPosition = Vector3.zero;
	}

	/// <summary>
	/// The selector follows UIButton.current only when called from a button press. The grid is
	/// cleared before the friends BestScore leaderboard is requested, with
	/// FriendsTabGenerateLeaderboardContent as the result callback.
	/// </summary>
	public void FriendsTabScore()
	{
		if(UIButton.current != null)
			m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
		
		Generic.DestroyChildren(m_FriendsGrid.transform);
		LeaderboardHelper.AggregateLeaderboardsForType(
			LeaderboardHelper.LeaderboardScope.Friends,
			Leaderboard.LeaderboardType.BestScore,
			FriendsTabGenerateLeaderboardContent,
			20
		);
	}

	/// <summary>
	/// Same flow as FriendsTabScore, for the BestDistance leaderboard.
	/// </summary>
	public void FriendsTabDistance()
	{
		if(UIButton.current != null)
			m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
		
		Generic.DestroyChildren(m_FriendsGrid.transform);
		LeaderboardHelper.AggregateLeaderboardsForType(
			LeaderboardHelper.LeaderboardScope.Friends,
			Leaderboard.LeaderboardType.BestDistance,
			FriendsTabGenerateLeaderboardContent,
			20
		);
	}

	/// <summary>
	/// Same flow as FriendsTabScore, for the BestCoins leaderboard.
	/// </summary>
	public void FriendsTabCoins()
	{
		if(UIButton.current != null)
			m_LeaderboardSelect.localPosition = UIButton.current.transform.localPosition;
		
		Generic.DestroyChildren(m_FriendsGrid.transform);
		LeaderboardHelper.AggregateLeaderboardsForType(
			LeaderboardHelper.LeaderboardScope.Friends,
			Leaderboard.LeaderboardType.BestCoins,
			FriendsTabGenerateLeaderboardContent,
			20
		);
	}

	void 
	FriendsTabGenerateLeaderboardContent(EvneDor.Leaderboards.Standard.LeaderboardEntry[] Entries, Leaderboard.LeaderboardType lLeaderboardType) {
		// Not implemented. Leave frontend code for Friends Leaderboards.
	}
	
	public void TutorialDisplay(string lName)
	{
		DisplayPanel(lName, true);
	}
	
	public void TutorialHide(string lName)
	{
		DisplayPanel(lName, false);
	}
	
	/// <summary>
	/// A timeScale of 0 stops scaled time for gameplay; Unpause does not touch Time.timeScale.
	/// </summary>
	public void Pause()
	{
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(true);
		Time.timeScale = 0.0f;
	}
	
	public void Unpause(bool lShowResume)
	{
		// Music is re-enabled only if the AudioController setting allows it, before playback
		// resumes.
		SingletonMonoBehaviour<MusicBehaviour>.Instance.OnOff = SingletonMonoBehaviour<AudioController>.Instance.musicEnabled;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PauseMusic(false);
		
		// Clears the swipe interpreter so input from before the pause is not carried over.
		SingletonMonoBehaviour<SwipeInterpreter>.Instance.Reset();
		if (lShowResume)
			DisplayPanel("Resume", true);
	}

	/// <summary>
	/// Hides active panels and returns them in the order found. It skips a panel whose object name
	/// matches ignoreMe, any panel tagged IgnorePanel and the panel stored under the key Fade. The
	/// dictionary is scanned once per entry it holds.
	/// </summary>
	public List<UIPanel> GetAndDisableActivePanels(string ignoreMe)
	{
		List<UIPanel> panels = new List<UIPanel>();
		for(int index=0; index<m_PanelList.Count; index++) {
			foreach(var panel in m_PanelList) {
				if(panel.Value.name == ignoreMe || panel.Value.gameObject.tag == "IgnorePanel") continue;
				if(panel.Value.gameObject.activeSelf) {
					if(panel.Key != "Fade") {
						panels.Add(panel.Value);
						DisplayPanel(panel.Value.name, false);
					}
				}
			}
		}
		return panels;
	}
	
	public PickupBar CreatePickupBar(ePickups lPickup, float lTime)
	{
		return SingletonMonoBehaviour<UI>.Instance.GetHUDEndlessPage.CreatePickupBar(lPickup, lTime);
	}
	
	public void NearMissCallback()
	{
		DisplayPanel("NearMiss", true);
	}
	
	/// <summary>
	/// The true argument includes inactive children, so every Animation under lGo is stopped and
	/// its transform scale set back to one.
	/// </summary>
	public void ResetAnimators(GameObject lGo)
	{
		Animation[] lAnimationComponentList = lGo.GetComponentsInChildren<Animation>(true);
		
		for(int i = 0; i < lAnimationComponentList.Length; ++i)
		{
			lAnimationComponentList[i].Stop();
			lAnimationComponentList[i].transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// The fade callback ExitGameFadedOutCallback hides the pause menu, ends the run and returns to
	/// the main menu; completed missions are processed quietly straight away, without waiting for
	/// the fade.
	/// </summary>
	public void PauseMenuExitYesCallback()
	{
		SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, ExitGameFadedOutCallback, 0f, 0.5f);
		SingletonMonoBehaviour<MissionManager>.Instance.QuietlyProcessCompletedMissions();
	}
	
	/// <summary>
	/// Music and ambience are silenced before the fade; RestartFadedOutCallback then resets and
	/// starts a new endless run.
	/// </summary>
	public void PauseMenuRestartYesCallback()
	{
		SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;

		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, RestartFadedOutCallback, 0f, 0.5f);
	}
	
	/// <summary>
	/// ResetGame runs here and again inside StartFrontend through RestartGameTrackBuilt, so HUD and
	/// counters are cleared both before and after the run is ended.
	/// </summary>
	void RestartFadedOutCallback()
	{		
		UISingletonScreen<PauseMenu>.Instance.HideMenu();
		ResetGame();
		ExitCurrentGame();

		RestartGameTrackBuilt();
	}
	
	void ExitGameFadedOutCallback()
	{
		UISingletonScreen<PauseMenu>.Instance.HideMenu();
		ExitCurrentGame();
		ExitGameTrackBuilt();
	}
	
	/// <summary>
	/// Order matters: pickups are cleared and Hugo's game ended before GameController records the
	/// run end and exits the game, and then the same-lane timed mission is stopped.
	/// </summary>
	void ExitCurrentGame()
	{
	    SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
		HugoController.Instance.EndGame();
		SingletonMonoBehaviour<GameController>.Instance.RunEnd();
		SingletonMonoBehaviour<GameController>.Instance.ExitGame();
		SingletonMonoBehaviour<MissionManager>.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
	}
	
	/// <summary>
	/// The caller's action, when given, runs inside the fade callback before the Result panel is
	/// hidden and the restart begins.
	/// </summary>
	public void EndFlowRestartGame(Action lFadeOutComplete)
	{
		SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.None;

		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black,
		                                                       () => {if (lFadeOutComplete != null) { lFadeOutComplete(); } EndflowRestartFadedOutCallback();},
		                                                       0f, 0.5f);
	}
	
	/// <summary>
	/// Unlike the pause-menu restart, this path does not call ExitCurrentGame; it only asks
	/// GameController to exit the game before restarting.
	/// </summary>
	void EndflowRestartFadedOutCallback()
	{
		DisplayPanel("Result", false);
		ResetGame();
		SingletonMonoBehaviour<GameController>.Instance.ExitGame();
		RestartGameTrackBuilt();
	}
	
	/// <summary>
	/// Rebuilds the front end, shows the main menu and then fades the screen back in.
	/// </summary>
	void ExitGameTrackBuilt()
	{
		StartFrontend();
		MainMenuDisplay();
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null, 0.25f, 0.5f);
	}
	
	public void EndGameCompleteRestartMainMenu()
	{
		ExitGameTrackBuilt();
	}
	
	/// <summary>
	/// After the front end is rebuilt, camera shake is turned off and MainMenuScreen starts the
	/// endless run again straight away, without showing the menu.
	/// </summary>
	void RestartGameTrackBuilt()
	{
		StartFrontend();
		m_CutsceneCameraBehaviour.CamersShake = false;
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(false, Color.black, null, 0.25f, 0.5f);
		UISingletonScreen<MainMenuScreen>.Instance.RestartEndlessStartCallback();
		
		SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = false;
	}
	
	public void ResetEndGameState()
	{
		SetupEndGameFlow();
	}
	
	/// <summary>
	/// Builds the end-of-run screen list in order: ScoreEndFlow, any prepared GameEndMessages
	/// screens, GoalsEndScreen and MysteryBoxRewardsPage when needed, BossUnlockEndScreen when
	/// needed, and always DeathCutsceneScreen last.
	/// </summary>
	public void SetupEndGameFlow()
	{
		SingletonMonoBehaviour<GameController>.Instance.Result();
		
		var lScreens = new List<UIScreen>();
		
		if(SingletonMonoBehaviour<ToastManager>.Instance != null)
		{
			SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
		}
		
		// The screen stack is cleared first so the end-of-run screens are pushed onto an empty
		// stack.
		UIScreen.ClearStack(true);
		
		lScreens.Add(UISingletonScreen<ScoreEndFlow>.Instance);
		
		// prepare MessageScreens for endgame flow
		UIScreen screen;
		while(MessageScreens.MessageManager.Instance.TryPrepareNextMessageScreen("GameEndMessages", out screen)) {
			lScreens.Add(screen);
		}
		
		if (UISingletonScreen<GoalsEndScreen>.Instance.NeedToShow()) {
			lScreens.Add(UISingletonScreen<GoalsEndScreen>.Instance);
		}
		
		// prepare MysteryBoxes for endgame flow if needed
		if(HugoController.Instance.MysteryBoxesCollectedCount > 0) {
			do {
				UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize( HugoController.Instance.PopFrontMysteryBoxPrize() );
			} while(HugoController.Instance.MysteryBoxesCollectedCount > 0);
			lScreens.Add(UISingletonScreen<MysteryBoxRewardsPage>.Instance);
		}
		
		if (UISingletonScreen<BossUnlockEndScreen>.Instance.NeedToShow()) {
			lScreens.Add(UISingletonScreen<BossUnlockEndScreen>.Instance);
		}
		
		lScreens.Add(UISingletonScreen<DeathCutsceneScreen>.Instance);

		// Every screen but the last is pushed without showing and only DeathCutsceneScreen is
		// shown now. With no messages, goals, boxes or boss unlock, that is one push
		// (ScoreEndFlow) and one show.
		for(int i = 0; i < lScreens.Count; ++i)
		{
			if(i == lScreens.Count-1)
			{
				lScreens[i].ShowMenu();
			} 
			else 
			{
				UIScreen.PushWithoutShowing(lScreens[i]);
			}
		}
		
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;
	}
	
	///-------------Different Currency Values Start-------------///
	
	public void RefreshCurrency(string lPanelName, string lPath)
	{
		// With lPath TopRightBar, the coin label is looked up at TopRightBar/Coins/Label Coins and
		// set from Currency_Coins; an unknown panel name changes nothing.
		UIPanel lPanelTransform = GetPanel(lPanelName);
		if(lPanelTransform != null)
		{
			Transform lTransform = lPanelTransform.transform;
			
			RefreshCurrencyValue(lTransform, string.Format("{0}/Coins/Label Coins", lPath), "Currency_Coins");
			RefreshCurrencyValue(lTransform, string.Format("{0}/Gems/Label Gems", lPath), "Currency_Gems");
			RefreshCurrencyValue(lTransform, string.Format("{0}/Boosts/Label Boosts", lPath), "Boost_BoostStart");
			RefreshCurrencyValue(lTransform, string.Format("{0}/Boards/Label Boards", lPath), "Boost_Skateboard");
		}
	}
	
	/// <summary>
	/// A missing label path is skipped silently, but a found transform must carry a UILabel.
	/// </summary>
	void RefreshCurrencyValue(Transform lTransformPanel, string lPath, string lValueName)
	{
		Transform lTransform = lTransformPanel.FindChild(lPath);
		if(lTransform != null)
		{
			int lCoin = 0;
			SingletonMonoBehaviour<User>.Instance.GetSetting(lValueName, out lCoin);
			
			lTransform.GetComponent<UILabel>().text = lCoin.ToString();
		}
	}
	
	public string CurrencyValue(string lValueName)
	{
		int lCoin = 0;
		SingletonMonoBehaviour<User>.Instance.GetSetting(lValueName, out lCoin);
		return lCoin.ToString();
	}
	
	///-------------Different Currency Values End-------------///
	
	public override UIPanel GetPanel(string lName)
	{
		UIPanel lPanel = null;

		lPanel = base.GetPanel(lName);
		
		return lPanel;
	}
	
	internal void BossHitCallback()
	{
		Debug.LogError("TODO BossHitCallback");
	}
	
	/// <summary>
	/// Returns true only when the sprite is moved to a fallback atlas or a new name there. It
	/// returns false when its own atlas has the name (the name is still set), when the first
	/// fallback atlas holding the name already matches, or when no atlas has it.
	/// </summary>
	public bool SetSprite(UISprite lSprite, string lName)
	{
		UISpriteData lSpriteData = null;
		if(lSprite.atlas != null)
		{
			lSpriteData = lSprite.atlas.GetSprite(lName);
		}
		
		if(lSpriteData == null)
		{
			// Search for the sprite in the list we have
			for(int i = 0; i < m_AtlasList.Length; ++i)
			{
				lSpriteData = m_AtlasList[i].GetSprite(lName);
				if(lSpriteData != null)
				{
					if(lSprite.spriteName != lName || lSprite.atlas != m_AtlasList[i])
					{
						lSprite.atlas = m_AtlasList[i];
						lSprite.spriteName = lName;
						return true;
					}
					break;
				}
			}
		}
		else
		{
			lSprite.spriteName = lName;
		}
		
		return false;
	}
	
	/// <summary>
	/// The offset is picked by current character index when the array is long enough: with 3
	/// offsets, index 2 uses the third, and index 3 falls back to a zero offset.
	/// </summary>
	public void NewCameraPosition(Transform lPos, float lTime)
	{
		Vector3 lOffset = Vector3.zero;

		CameraCharacterOffset lCharOffset = lPos.GetComponent<CameraCharacterOffset>();
		// Make sure that this camera position has a character offset for this camera and that the offset at least includes the current character
		if(lCharOffset != null && lCharOffset.m_CharacterOffset.Length > SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
			lOffset = lCharOffset.m_CharacterOffset[SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex];
			
		m_CutsceneCameraBehaviour.NewCameraPositon(lPos, lOffset, lTime);
	}
	
	public void PrepareDynamicFont()
	{
		// The same dynamic font is prepared at the two sizes passed, 65 and 45.
		SingletonMonoBehaviour<LocalisationManager>.Instance.PrepareDynamicFont(m_dynamicFontCache.dynamicFont, 65);
		SingletonMonoBehaviour<LocalisationManager>.Instance.PrepareDynamicFont(m_dynamicFontCache.dynamicFont, 45);
	}

	public void DoDoubleGemIAP()
	{
		 StoreItem lGemDoublerItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("BoostIAP", "GemDoubler");
		 StoreItem lGemDoublerDiscountItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Discounts", "DoubleCoins_Discount");
		
		// && binds tighter than ||, so this reads as (doubler found and bought) or (discount item
		// found and bought); either one turns the flag on.
		if(lGemDoublerItem != null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(lGemDoublerItem.ItemId) 
			|| 
			lGemDoublerDiscountItem!= null && SingletonMonoBehaviour<User>.Instance.CheckPurchase(lGemDoublerDiscountItem.ItemId))
		{
			m_DoubleGemIAP = true;
		}
	}
	
	/// <summary>
	/// Either label may be null, and a null label is skipped; each non-null label shows its stored
	/// currency amount.
	/// </summary>
	public void UpdateCurrencyUI(UILabel lGemLabel, UILabel lCoinLabel)
	{
		int lGems = 0;
	    if (lGemLabel != null)
		{
			SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out lGems);
			lGemLabel.text = lGems.ToString();
		}
		
		int lCoins = 0;
	    if (lCoinLabel != null)
		{
			SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out lCoins);
			lCoinLabel.text = lCoins.ToString();
		}
	}
}
