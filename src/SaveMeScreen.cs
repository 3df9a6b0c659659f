/*
 * Runs the revive prompt shown when a run ends. The player can pay gems, watch an advert or make a
 * store purchase to continue, or let a countdown expire. ShowMenu pauses music and plays audio,
 * and ShowMenu_InvokeNextFrame lays out the buttons and starts the countdown. Update drains the
 * timer in unscaled time and calls ExitRun at zero. Every revive path stops the countdown first,
 * and each successful one goes through ResumeGame. SaveMeCount and the watched-video flag carry
 * over between prompts until Reset clears them.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using BrivaRo.Adverts;
using EvneDor.Store.Core;

public class SaveMeScreen : UISingletonScreen<SaveMeScreen>, SaveMeGemsPopup.IPurchaseDelegate {
	#region SaveMeGemsPopup.IPurchaseDelegate
	/// <summary>
	/// Called by the gem popup after a gem purchase, so the gem revive is retried with the new
	/// balance.
	/// </summary>
	void SaveMeGemsPopup.IPurchaseDelegate.OnPurchased() {
		SaveMeWithGems();
	}
	/// <summary>
	/// The popup was dismissed, so the countdown stopped by SaveMeWithGems starts again from where
	/// it was.
	/// </summary>
	void SaveMeGemsPopup.IPurchaseDelegate.OnCancelled() {
		ResumeTimer();
	}
	#endregion

	#region Properties
	protected override string m_ScreenName { get{ return "SaveMeGame"; } }
	#endregion

	#region Editor Params
	[SerializeField] [Header("-= General =-")] GameObject m_GemsContainer;
	/// <summary>
	/// Length of the countdown in seconds, and the divisor that turns the remaining time into a
	/// progress-bar fraction.
	/// </summary>
	[SerializeField] float m_SaveMeDuration = 4f;
	[SerializeField] float m_ScyllaLaughDelay = 0.5f;
	[SerializeField] float m_AudioSmokeDelay = 0.5f; 
	/// <summary>
	/// Seconds removed from the countdown on each skip or back press.
	/// </summary>
	[SerializeField] float m_SkipIncrement;

	[SerializeField] [Header("-= Audio =-")] AudioPoolRandomClip m_ScyllaLaugh;
	[SerializeField] AudioPoolRandomClip m_AudioSmoke;

	[SerializeField] [Header("-= Bottom Tiles =-")]
	UIGrid m_BottomGrid;
	[SerializeField] GameObject m_GemsButton;
	[SerializeField] GameObject m_WatchVideoButton;
	[SerializeField] GameObject m_ChinaButton;
	[SerializeField] UILabel m_ChinaLabel;
	[SerializeField] ClippedProgressBar[] m_ProgressBars;

	[SerializeField] [Header("-= Side Tiles =-")] 
	UIGrid m_SideGrid;
    [SerializeField] SaveMeTile m_TopTile;
    [SerializeField] SaveMeTile m_BottomTile;
    #endregion

    #region Private Variables
    /// <summary>
    /// Keeps the availability metric to one event for each Reset cycle.
    /// </summary>
    private bool m_loggedAvailabilityMetric = false;
	private bool m_saveMeActive = false;

	/// <summary>
	/// Seconds left in the countdown, restored to m_SaveMeDuration by ResetTime on every hide.
	/// </summary>
	private float m_saveMeTimer = 4f;
	private ObscuredBool m_WatchedSaveMeVideo = false;
	
	//This is the current cost in gems to save yourself, which starts with 2 and increases.
	private int SaveMeCount = 2;
	/// <summary>
	/// Remembers where the watch-video button was attached while it is detached, so it can be
	/// re-parented later.
	/// </summary>
	private Transform m_WatchVideoButtonParent;
	private StoreItem m_SaveMeStoreItem;

	/// <summary>
	/// Ensures the gem tutorial is requested at most once for each time the menu is shown.
	/// </summary>
	private bool m_GemTutorial = false;
	#endregion

	#region Methods
	public override void ShowMenu() {
		base.ShowMenu();
		MusicBehaviour.Instance.PauseMusic(true);

        bool saveMeAvailable = HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.SAVE_ME);

        // The metric is skipped once the video has been used, because the video option is no
        // longer offered then.
        if(!m_WatchedSaveMeVideo && !m_loggedAvailabilityMetric){
			m_loggedAvailabilityMetric = true;
			MetricsManager.LogEventWithParameters("Save Me", new Dictionary<string,string>{{"Video Available", saveMeAvailable.ToString()}});
		}
		
		m_GemsButton.SetActive(false);
		m_WatchVideoButton.SetActive(false);
        m_ChinaButton.SetActive(false);

        m_ScyllaLaugh.PlayClipTimed(m_ScyllaLaughDelay);
		m_AudioSmoke.PlayClipTimed(m_AudioSmokeDelay);

		m_GemTutorial = false;
	}

	public override void ShowMenu_InvokeNextFrame() {
		base.ShowMenu_InvokeNextFrame();

        bool saveMeAvailable = HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.SAVE_ME);

        m_ChinaButton.SetActive(false);
        // Detaching the button removes it from its parent's children before the grid repositions.
        m_ChinaButton.transform.parent = null;

		m_GemsButton.SetActive(true);
		//check whether we have the watch save me advert available
		if (!m_WatchedSaveMeVideo && saveMeAvailable) {
			m_ChinaButton.SetActive(false);
            //re-enable the watch button if it has been disabled
            if(m_WatchVideoButton.transform.parent == null) {
                m_WatchVideoButton.transform.parent = m_WatchVideoButtonParent;
            }
			m_WatchVideoButton.SetActive(true);
		} else {
			// When no video is offered, the button is hidden and detached, and its old parent is
			// stored only if it still has one. This stops a second detach from overwriting the
			// stored parent with null.
			m_WatchVideoButton.gameObject.SetActive(false);
            if (m_WatchVideoButton.transform.parent != null)
            {
                m_WatchVideoButtonParent = m_WatchVideoButton.transform.parent;
                m_WatchVideoButton.transform.parent = null;
            }
		}

        // Shows the current gem price, for example 2 on a first prompt or 1 after Reset.
        transform.FindInChildren("SaveMe Gems Cost").GetComponent<UILabel>().text = SaveMeCount.ToString();

        m_BottomGrid.Reposition();
        m_BottomGrid.repositionNow = true;

		m_saveMeActive = true;

        List<SaveMeTile> tiles = new List<SaveMeTile>()
        {
            m_TopTile,
            m_BottomTile
        };

        int tilesCount = tiles.Count;
        for (int i = 0; i < tiles.Count; ++i)
        {
            tiles[i].gameObject.SetActive(false);
        }

        m_SideGrid.Reposition();


		// Bars start full, and Update then shrinks them as the timer runs down.
		for(int i = 0; i < m_ProgressBars.Length; ++i) {
			m_ProgressBars[i].SetValue(1, 0);
		}
	}

    /// <summary>
    /// Each SetTileAs method fills the tile and returns true only when its condition holds, so a
    /// caller can try them in turn until one succeeds.
    /// </summary>
    bool SetTileAsFriendChase(SaveMeTile lTile)
    {
        HUDEndlessPage hudEndlessPage = UISingletonScreen<HUDEndlessPage>.Instance;

        if(hudEndlessPage._friendChaser != null && hudEndlessPage._friendChaser.DisplayableFriendChase != null)
        {
            lTile.InitWithFriendChase(string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.VariableAway), hudEndlessPage.m_FriendScore),
                                      string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FromBeating), hudEndlessPage._friendChaser.DisplayableFriendChase.DisplayName), 
                                      hudEndlessPage._friendChaser.DisplayableFriendChase);

            return true;
        }

        return false;
    }

    bool SetTileAsNextRank(SaveMeTile lTile)
    {
        bool lIsInTopTwoRank = false;

        lIsInTopTwoRank = FacebookLoginManager.Singleton.IsLoggedIn();

        if (lIsInTopTwoRank)
        {
            // A result of zero or less means there is no next rank to chase, so the tile is left
            // alone.
            int scoreToNextRank = LeaderboardHelper.GetScoreToNextRank(UISingletonScreen<HUDEndlessPage>.Instance.Score);


            if(scoreToNextRank <= 0){
                return false;
            }
            
            
            lTile.InitWithSprite(
                string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.VariableAway), scoreToNextRank),
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FromNextRank),
                "GPG_leaderboards");

            return true;
        }

        return false;
    }

    bool SetTileAsHighScore(SaveMeTile lTile)
    {
        // For example, a best score of 5000 and a current score of 4200 give a tile that shows 800
        // away. A score at or above the best gives false.
        int distanceToHighscore = User.Instance.BestScore - UISingletonScreen<HUDEndlessPage>.Instance.Score;

        if (distanceToHighscore > 0)
        {
            lTile.InitWithSprite(
                    string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.VariableAway), distanceToHighscore),
                    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.FromYourHighscore),
                    "GPG_achievements");

            return true;
        }

        return false;
    }

    bool SetTileAsLogin(SaveMeTile lTile)
    {
        if (!FacebookLoginManager.Singleton.IsLoggedIn())
        {
            lTile.InitWithSprite(
                    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Login),
                    LocalisationManager.Instance.GetLocalisation(LocalisationEnum.ToBeatYourFriends),
                    "Icon_Facebook");

            return true;
        }

        return false;
    }

    /// <summary>
    /// Has no condition and always returns true, so it works as a final fallback.
    /// </summary>
    bool SetTileAsGoOnline(SaveMeTile lTile)
    {
        lTile.InitWithSprite(
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.GoOnline),
                LocalisationManager.Instance.GetLocalisation(LocalisationEnum.ToBeatYourFriends),
                "Icon_Facebook");

        return true;
    }
    
	public override void HideMenu() {
		m_saveMeActive = false;
		m_ScyllaLaugh.Stop();
		m_AudioSmoke.Stop();
		base.HideMenu();
		// Resetting after the base hide leaves the timer full and the bars at 1 for the next
		// showing.
		ResetTime();
	}
	
	public void Reset() {
		Debug.Log("[UI] Resetting the SaveMe count to 1, and re-enabling video save me.");
		m_WatchedSaveMeVideo = false;
        m_loggedAvailabilityMetric = false;
		// The gem price restarts at 1 and doubles on each gem or store revive: 1, 2, 4.
		SaveMeCount = 1;

		//Update leaderboards in the background
		LeaderboardHelper.RequestServerRanksList();
	}
	
	public void Update() {
		if (IsScreenActive && m_saveMeActive) {
			// Unscaled time keeps the countdown moving even while Time.timeScale is 0.
			m_saveMeTimer -= Time.unscaledDeltaTime;

			// One second into the countdown (3 of 4 seconds left), the gem tutorial is requested
			// once. If it actually opens, the countdown pauses behind it.
			if(!m_GemTutorial && m_saveMeTimer <= (m_SaveMeDuration - 1f))
			{
				UISingletonScreen<GemTutorial>.Instance.ShowMenu();
				m_GemTutorial = true;

				if(UISingletonScreen<GemTutorial>.Instance.IsScreenActive)
				{
					m_saveMeActive = false;
				}
			}
			else if(m_saveMeTimer <= 0)
			{
				// The timer is clamped at zero so the bars never show a negative fraction.
				m_saveMeTimer = 0;
				ExitRun();
			}

			// For example, 2 seconds left of 4 sets the bars to 0.5.
			UpdateProgressBars(m_saveMeTimer / m_SaveMeDuration);
		}
	}

	private void ExitRun() {
		m_saveMeActive = false;
		// HideMenu runs before the run-end calls so this screen is closed before the end-game flow
		// is set up.
		HideMenu();
		FFEndlessRunnerBase<HugoController>.Instance.RunEnd();
		GameController.Instance.RunEnd();
		UiInstance.SetupEndGameFlow();
	}

	private void UpdateProgressBars(float lValue) {
		for(int i = 0; i < m_ProgressBars.Length; ++i) {
			// Only bars active in the hierarchy are updated.
			if(m_ProgressBars[i].gameObject.activeInHierarchy) {
				m_ProgressBars[i].SetValue(lValue, 0);
			}
		}
	}

	public void ResetTime() {
		UpdateProgressBars(1f);
		m_saveMeTimer = m_SaveMeDuration;
	}

	public void SaveMeSkip(){
		// The timer can go below zero here, and Update clamps it and ends the run on its next
		// tick.
		m_saveMeTimer -= m_SkipIncrement;

	}

	public void SaveMeWithGems() {
		m_saveMeActive = false;

		// A non-negative return is treated as a successful spend. Anything else opens the gem
		// popup with this screen as its delegate.
		if(User.Instance.DecrementSettingCloud("Currency_Gems", SaveMeCount) >= 0) {
			Debug.Log("SaveMeWithGems");
			// Setting this also stops the video option from appearing on later prompts in this
			// cycle.
			m_WatchedSaveMeVideo = true;
			ResumeGame();
			SaveMeCount += SaveMeCount;
			// The metric records SaveMeCount after it has doubled.
			MetricsManager.LogEventWithParameters("Save Me", new Dictionary<string,string>{{"Gems Cost", SaveMeCount.ToString()}, {"Gems Count" ,"1"}});
		} else {
			UISingletonScreen<SaveMeGemsPopup>.Instance.ShowMenu(SaveMeCount, this, StoreReturnCallback);
		}
	}

	public void ResumeTimer() {
		m_saveMeActive = true;
	}

	public void StoreReturnCallback(){
		// The store flow may leave time scaled to 0, so time is restored before the revive is
		// retried.
		Time.timeScale = 1;
		SaveMeWithGems();
	}

	public void SaveMeWithVideo() {
		// The video revive is offered once per Reset cycle. The flag is set before the advert
		// starts, so a repeated tap does nothing.
		if(!m_WatchedSaveMeVideo) {
			HideMenu();
			CutsceneManager.Instance.PauseCutscene();
			m_saveMeActive = false;

			m_WatchedSaveMeVideo = true;

			ScreenFade.Instance.FadeScreen(true, Color.white, null, 0.0f, 0.5f);

			HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.SAVE_ME, WatchVideoSaveMeCallback);
		}
	}

	public void SaveMeWithChinaPurchase()
	{
		// Tells the game controller to skip its pause when the game next resumes.
		GameController.Instance.SkipPauseOnNextResume(true);
	
		m_saveMeActive = false;
		StoreManager.Instance.Purchase(m_SaveMeStoreItem, _OnPurchaseSuccess, _OnPurchaseFailed);
	}

    void _OnPurchaseFailed(StoreItem item)
    {
        Debug.Log("SaveMeScreen _OnPurcahseFailed called.");
        // A failed purchase restarts the countdown so the player can still pick another option.
        m_saveMeActive = true;


    }

    void _OnPurchaseSuccess(StoreItem lStoreItem)
    {
        // If the screen has already closed, for example because the countdown expired, a late
        // success does not revive the player.
        if (IsScreenActive)
        {
            Debug.Log("SaveMeWithChinaPurchase");
            ResumeGame();
            SaveMeCount += SaveMeCount;

            m_saveMeActive = false;
        }
    }

	void WatchVideoSaveMeCallback(AdvertDisplayResult lResult){
		ScreenFade.Instance.FadeScreen(false, Color.white, null, 0.0f, 0.5f);

		if(lResult == AdvertDisplayResult.Complete){
			MetricsManager.LogEventWithParameters("Save Me", new Dictionary<string,string>{{"Video", "1"}});
			ResumeGame();
		} else {
			// The advert was not completed, so the prompt returns. The watched flag stays set, so
			// the video button is not shown again.
			CutsceneManager.Instance.ResumeCutscene();
			UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
			m_saveMeActive = true;
		}
	}
	
	private void ResumeGame() {
		HideMenu();
		ClearStack(false);
		CutsceneManager.Instance.StopCutscene();
		// Boss fights use their own resume path.
		if(GameController.Instance.state == GameController.State.Boss) {
			FFEndlessRunnerBase<HugoController>.Instance.SaveMeBossResumeGame();
		} else {
			FFEndlessRunnerBase<HugoController>.Instance.SaveMeResumeGame();
		}


		MusicBehaviour.Instance.PauseMusic(false);
		// Each successful revive counts toward revival missions.
		MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_triggerRevivals, 1);
	}

	protected override void BackButton()
	{
		// The back button shortens the countdown instead of closing the screen.
		SaveMeSkip();
	}

	#endregion

}
