using EvneDor.Store.Core;
using UnityEngine;

/// <summary>
/// The pause screen, displats when player hits the 'pause' button in game.
/// </summary>
public class PauseMenu : UISingletonScreen<PauseMenu>
{
  [SerializeField] UILabel m_PromoPriceTag;
  [SerializeField] GameObject m_LayoutRootPromo;
  [SerializeField] GameObject m_LayoutRootDefault;

  [Header("- Old -")]
  [SerializeField]
  private UILabel m_DailyTimer;
  [SerializeField]
  private UILabel m_DailyComplete;
  [SerializeField]
  private DailyWordDisplay m_DailyWord;
  // Daily Letters
  [SerializeField]
  private GameObject m_DailyAvailable;
  [SerializeField]
  private GameObject m_DailyUnavailable;

  [SerializeField]
  private GameObject m_TutorialRoot;

  StoreItem m_PromoStoreItem;

  private int m_SleepTimeoutPrevious;

  protected override string m_ScreenName
  {
    get { return "PauseInternal"; }
  }

  /// <summary>
  /// Show the pause menu.
  /// </summary>
  public override void ShowMenu()
  {
    // Resets the promo layout before base.ShowMenu so the screen never opens showing a stale
    // promo.
    InitialisePromoItem();
    base.ShowMenu();
    // These panels must be removed rather than hidden while paused.
    DisplayPanel("Resume", false); // We don't have something like the gift apparently so we cant just hide, we need to destroy
    DisplayPanel("Crack", false);  // Lets be safe and kill this as well
    SingletonMonoBehaviour<ScreenFade>.Instance.ResetAll();
    if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
    {
      DisplayPanel("HUDEndless", false);
    }
    else
    {
      DisplayPanel("HUDBoss", false);
    }

    // The returned panel is not used further.
    UIPanel pauseMenu = DisplayPanel("Pause", true);

    m_TutorialRoot.SetActive(false);

    // Back presses while paused go to resume.
    SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;

    UiInstance.Pause();

    // use the system sleep setting while paused
    m_SleepTimeoutPrevious = Screen.sleepTimeout;
    Screen.sleepTimeout = SleepTimeout.SystemSetting;
  }

  /// <summary>
  /// Show menu but one frame later, so that the backcallback isnt locked (in-app purchases do some sneaky hiding)
  /// </summary>
  public override void ShowMenu_InvokeNextFrame()
  {
    base.ShowMenu_InvokeNextFrame();
    // Daily Challenge
    if (m_DailyWord == null)
    {
      m_DailyWord = GetComponentInChildren<DailyWordDisplay>();
    }
    // Every daily element is cleared first; then exactly one of available or unavailable is
    // enabled, and within available exactly one of timer or complete.
    m_DailyAvailable.SetActive(false);
    m_DailyUnavailable.SetActive(false);
    m_DailyTimer.gameObject.SetActive(false);
    m_DailyComplete.gameObject.SetActive(false);
    // An empty or null word means no daily challenge is running.
    if (string.IsNullOrEmpty(SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord))
    {
      m_DailyUnavailable.SetActive(true);
    }
    else
    {
      m_DailyAvailable.SetActive(true);
      m_DailyWord.SetWord(
        SingletonMonoBehaviour<LetterPickupManager>.Instance.CurrentWord,
        SingletonMonoBehaviour<LetterPickupManager>.Instance.Progress, 0.25f);
      if (SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete)
      {
        m_DailyComplete.gameObject.SetActive(true);
      }
      else
      {
        m_DailyTimer.gameObject.SetActive(true);
      }
    }
  }

  public override void HideMenu()
  {
    // Restored before base.HideMenu, the reverse of ShowMenu.
    Screen.sleepTimeout = m_SleepTimeoutPrevious;
    m_TutorialRoot.SetActive(true);
    base.HideMenu();
  }

  protected override void BackButton()
  {
    PauseMenuBackCallback();
  }

  /// <summary>
  /// Callback for pausing menu. Will hide and switch back to main screen.
  /// </summary>
  public void PauseMenuBackCallback()
  {
    Debug.Log("[AdvertTest] Pause menu Exit");
    HideMenu();
    // Restores whichever HUD ShowMenu hid, based on the same game state.
    if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
    {
      DisplayPanel("HUDEndless", true);
    }
    else
    {
      DisplayPanel("HUDBoss", true);
    }
    UiInstance.Unpause(true);
  }

  /// <summary>
  /// Callback for clicking the restart button in the pause menu.
  /// </summary>
  public void PauseMenuRestartCallback()
  {
    UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Restart"),
        SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("RestartMessage"),
        UiInstance.PauseMenuRestartYesCallback);
  }

  /// <summary>
  /// Callback for clicking the exit button in the pause menu.
  /// </summary>
  public void PauseMenuExitCallback()
  {
    UISingletonScreen<Message>.Instance.DisplayYesNoMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("Quit"),
      SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation("QuitMessage"),
      UiInstance.PauseMenuExitYesCallback, () =>
      {
        SingletonMonoBehaviour<ToastManager>.Instance.ClearAllToasts();
        // On No, the back button is pointed back to resume.
        SingletonMonoBehaviour<GameController>.Instance.BackButtonFN = PauseMenuBackCallback;
      });
  }

  /// <summary>
  /// Callback for clicking the settings button in the pause menu.
  /// </summary>
  public void PauseMenuSettingsCallback()
  {
    UISingletonScreen<SettingsScreen>.Instance.ShowMenu();
  }

  /// <summary>
  /// Update function
  /// </summary>
  public void Update()
  {
    if (IsScreenActive && m_DailyTimer != null)
    {
      m_DailyTimer.text = SingletonMonoBehaviour<LetterPickupManager>.Instance.GetDailyChallengeTimeRemain();
    }
  }

  #region promotion IAP

  void InitialisePromoItem()
  {
    // The promo layout is always disabled here, so the default layout is shown.
    m_LayoutRootPromo.SetActive(false);
    m_LayoutRootDefault.SetActive(true);
  }

  /// <summary>
  /// Bought promo super-char boost
  /// </summary>
  public void PauseMenuBuyPromoCallback()
  {
    // m_PromoStoreItem is never assigned in the shown code.
    SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_PromoStoreItem, PromoPurchaseComplete);
  }

  void PromoPurchaseComplete(StoreItem item)
  {
    Debug.Log("PromoPurchaseComplete");
    SingletonMonoBehaviour<UI>.Instance.DoDoubleGemIAP();
    // Commits straight after the reward is granted so the purchase is persisted.
    SingletonMonoBehaviour<User>.Instance.TryCommitChanges(true);

    if (IsScreenActive)
    {
      InitialisePromoItem();
    }
  }

  #endregion
}
