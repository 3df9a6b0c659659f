/*
 * Runs the daily word challenge: it gets a word once per day, counts the letters collected in
 * runs, and pays a reward when the word is complete. GetWordFromServer sends a request, and either
 * its callback or the ten-second timeout in Update passes the result to HandleResponse.
 * HandleResponse chooses between the saved word, the server's word and a local fallback word, then
 * hands the choice to SetDailyWord. SetDailyWord sets the streak index and progress and saves
 * everything to User settings. LetterCollected and ApplyDailyReward then move progress forward and
 * mark the day complete, and the next new word reads that state to decide whether the streak goes
 * on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvneDor;
using Random = UnityEngine.Random;

using EvneDor.HugoTrollRace2.DailyChallenge;

using UnityEngine;

internal class LetterPickupManager : SingletonMonoBehaviour<LetterPickupManager>
{
    public static bool enabled = true;
    event Action m_OnWordComplete;
    /// <summary>
    /// Subscribers are called from LetterCollected once the final letter of the current word is
    /// picked up.
    /// </summary>
    public event Action OnWordComplete
    {
        add
        {
            m_OnWordComplete += value;
        }
        remove
        {
            m_OnWordComplete -= value;
        }
    }
    private const string REWARDED_KEY = "HasAwardedDailyPrize";

	private const string BONUS_UNLOCK_KEY = "BonusCharacterUnlockDayStart";

    private bool m_wordReady = false;
    private int m_letterProgress = 0;
    private UILabel m_frontendText;
    private UILabel m_menuTimer;
    private bool m_CollectedThisRun = false;

    public bool CollectedLetterThisRun {  get { return m_CollectedThisRun; }}

    [SerializeField]
    private bool m_Debug_IgnoreServerDailyWord = false;
    public int DailyChallengeIndex = 0;

    /// <summary>
    /// Keeps the streak index inside the dailyRewards array. For example, with 7 rewards an index
    /// of 9 reads reward 6, so long streaks keep getting the last reward.
    /// </summary>
    public int DailyChallengeIndexSafe { get { return Mathf.Clamp( DailyChallengeIndex, 0, GameController.Instance.dailyRewards.Length-1 );}}

    public AudioPoolClip m_WordCompleteSound;
    public AudioPoolClip m_ChallengeCompleteSound;
    public AudioPoolClip m_BossUnlockSound;

	

    private string m_currentWord;

    private float m_GetWordFromServerRequestTime = 0f;

    public string CurrentWord
    {
        get
        {
            return m_currentWord;
        }
		set
		{
			m_currentWord = value;
		}
    }
    private int m_WordDayOfYear = -1;

    public int Progress { get { return m_letterProgress; } }

    // Expecting daily word lists to be of a fixed set size, and each day corresponds with an index in the words.
    public int DailyChallengeDaysCompleted
    {
        get
        {
            // As we start at -1 complete; but have completed day one; we add one to correct the number of days done.
            return TodayComplete ? DailyChallengeIndex + 1 : DailyChallengeIndex;
        }
    }

    public int WordDayOfYear { get { return m_WordDayOfYear; } private set { m_WordDayOfYear = value; } }
    /// <summary>
    /// True once a word is loaded and every one of its letters has been collected.
    /// </summary>
    public bool TodayComplete { get { return !WordActive && WordAvailable; } }
    /// <summary>
    /// Checks WordAvailable first, so CurrentWord is only read after SetDailyWord has assigned it.
    /// </summary>
    public bool WordActive { get { if (!WordAvailable) return false; return m_letterProgress < CurrentWord.Length; } }

    public bool WordAvailable { get { return m_wordReady; } }
    public System.DateTime WordExpiryTimeUTC { get; set; }

    /// <summary>
    /// Reads the per-word flag that SetDailyWord clears for each new word and ApplyDailyReward
    /// sets. This allows at most one payout per word.
    /// </summary>
    public bool HasRewardBeenGiven
    {
        get
        {
            Boolean lResult = false;
            User.Instance.GetSetting(REWARDED_KEY, out lResult);
            return lResult;
        }
    }

    public void Start()
    {
        // When the game resumes from pause, ApplicationPause asks for the word again.
        GameController.Instance.PauseCallback += ApplicationPause;
    }

    public void GetWordFromServer()
    {
        var lTimeToExpiry = WordExpiryTimeUTC - FuzzNetTime.UtcNow;
        // Returns early while a word is loaded with an unexpired time. This makes repeated calls,
        // such as on every resume, harmless until expiry.
        if (this.DailyChallengeIndex != -1 && lTimeToExpiry.TotalSeconds > 0)
        {
            MoonBug.Log(string.Format("We dont need to get a new daily word. Time remain = {0} DailyChallengeIndex = {1}", lTimeToExpiry.TotalSeconds, this.DailyChallengeIndex));
            return;
        }
        MoonBug.Log("Getting new daily word from server");

        DailyChallengeRequest nowChallengeRequest = new DailyChallengeRequest();
        // Local offset from UTC in milliseconds. For example, a device two hours ahead of UTC
        // sends 7,200,000.
        nowChallengeRequest.TimeZoneOffset = (long)(System.DateTime.Now - System.DateTime.UtcNow).TotalMilliseconds;
        nowChallengeRequest.fuzznetRequestCompleteCallback += (FuzzNetRequest req) =>
        {
            DailyChallengeResponse response = (DailyChallengeResponse)req.fuzznetResponse;
            // A missing response or a network access error is turned into null, so HandleResponse
            // uses a fallback word instead.
            if (response == null || req.fuzznetError is FuzznetNetworkAccessError)
            {
                Debug.LogError("Could not get daily challenge from server. " + (req.fuzznetError != null ? req.fuzznetError.message : string.Empty));
                response = null;
            }

            HandleResponse(response);
        };

        GameController.Instance.fuzzNetter.Send(nowChallengeRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });

        // Starts the ten-second timeout that Update watches.
        m_GetWordFromServerRequestTime = Time.realtimeSinceStartup;
    }
    void Update()
    {
        // A value of zero means no request is pending. HandleResponse resets the value to zero, so
        // the timeout fires at most once per request.
        if (m_GetWordFromServerRequestTime != 0f &&
            Time.realtimeSinceStartup - m_GetWordFromServerRequestTime > 10f)
        {
            HandleResponse(null);
        }
    }

    private void HandleResponse(DailyChallengeResponse response)
    {
        String lWord;
        Int32 lDayOfYear;
        DateTime lExpiryTime;
        Boolean lIsNewWord;

        Int64 lExpiryDateEpoch;
        if (User.Instance.GetSetting("DailyWord.Current.ExpiryDateUTC", out lExpiryDateEpoch))
            lExpiryTime = FuzzNetTime.EpochToDateTime(lExpiryDateEpoch, true);
        else
            lExpiryTime = FuzzNetTime.EpochToDateTime(0, true);

        // While the saved word has not expired, it is reused and marked not new, so saved letter
        // progress and the streak stay as they are.
        if (lExpiryTime > DateTime.UtcNow)
        {
            User.Instance.GetSetting("DailyWord.Current.Word", out lWord);
            User.Instance.GetSetting("DailyWord.Current.DayOfYear", out lDayOfYear);

            lIsNewWord = false;
        }
        else
        {
            if (response != null)
            {
                lWord = response.DailyWord;
                lDayOfYear = response.DayOfYear;
                // Server words expire SecondsRemaining after the current network time.
                lExpiryTime = (FuzzNetTime.UtcNow).AddSeconds(response.SecondsRemaining);

                lIsNewWord = true;
            }
            else
            {
                // Fallbacks 
                lDayOfYear = FuzzNetTime.UtcNow.DayOfYear;
                // The fallback word expires at 23:59:59 local time today, converted to UTC.
                lExpiryTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59).ToUniversalTime();
                
                Int32 lWordId;
                User.Instance.GetSetting("DailyWord.FallbackWordId", out lWordId);
                // Moves to the next fallback word and wraps around. For example, with 5 fallback
                // words a stored id of 4 becomes 0.
                lWordId = (lWordId + 1) % HTR2GlobalConfig.Instance.DailyWordFallbacks.Length;
                User.Instance.SetSetting("DailyWord.FallbackWordId", lWordId);
                lWord = HTR2GlobalConfig.Instance.DailyWordFallbacks[lWordId];
                

                lIsNewWord = true;
            }
        }

        SetDailyWord(lWord, lDayOfYear, lExpiryTime, lIsNewWord);

        m_GetWordFromServerRequestTime = 0f;
    }

    void SetDailyWord(String lWord, Int32 lDayOfYear, DateTime lExpiryDate, Boolean lIsNewWord)
    {
        // GetSetting returning false means no index is stored yet, and the streak then starts at
        // 0.
        if (!User.Instance.GetSetting("DailyChallenge_CurrentIndex", out DailyChallengeIndex))
            DailyChallengeIndex = 0;

        CurrentWord = lWord;
        WordDayOfYear = lDayOfYear;
        WordExpiryTimeUTC = lExpiryDate;

        m_wordReady = true;

        if (lIsNewWord)
        {
            User.Instance.SetSetting(REWARDED_KEY, false);

			MetricsManager.LogEventWithParameters("Daily Word", new Dictionary<string, string>() { { "Start", "1" } });
			

            Boolean lDailyChallengeComplete;
            if (!User.Instance.GetSetting("DailyChallengeComplete", out lDailyChallengeComplete))
                lDailyChallengeComplete = false;

            Int64 lDailyChallengeCompleteTime;
            if (!User.Instance.GetSetting("DailyChallengeCompleteTime", out lDailyChallengeCompleteTime))
                lDailyChallengeCompleteTime = 0;

            // The streak continues only if the last challenge was finished and its completion time
            // plus 24 hours (86,400,000 ms) is still later than now. ApplyDailyReward stores that
            // completion time as the end of the finished word's day.
            if (lDailyChallengeComplete && ((lDailyChallengeCompleteTime + 24*60*60*1000) > FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false)))
            {
                DailyChallengeIndex++;
                User.Instance.SetSetting("DailyChallenge_CurrentIndex", DailyChallengeIndex);
                FFAchievementManager.Instance.CompleteChallengeTriple(DailyChallengeIndex, "Rank{0}_WordWizard");
            }
            else
            {
                //logevent for breaking streak
                MetricsManager.LogEventWithParameters("Daily Word", new Dictionary<string, string>() { { "Streak", DailyChallengeIndex.ToString() } });

                DailyChallengeIndex = 0;
                User.Instance.SetSetting("DailyChallenge_CurrentIndex", DailyChallengeIndex);
            }

            m_letterProgress = 0;

            User.Instance.SetSetting("DailyChallengeComplete", false);
            User.Instance.SetSetting("LetterPickupProgress", m_letterProgress);

			User.Instance.SetSetting("BossUnlocked", false);
        }
        else
        {
            // For a word that is not new, the saved letter progress is restored instead of being
            // reset.
            User.Instance.GetSetting("LetterPickupProgress", out m_letterProgress);
        }

        // Passes the word length to the placeholder pickup system as the maximum number of letter
        // pickups.
        PlaceholderPickupMgr.Instance.OverrideMaxPickups(ePickups.LetterPickup, CurrentWord.Length);

        // Saving the word, day and expiry here lets HandleResponse reuse them until they expire.
        User.Instance.SetSetting("DailyWord.Current.Word", CurrentWord);
        User.Instance.SetSetting("DailyWord.Current.DayOfYear", WordDayOfYear);
        User.Instance.SetSetting("DailyWord.Current.ExpiryDateUTC", FuzzNetTime.DateTimeToEpoch(WordExpiryTimeUTC, false));

        Debug.Log(String.Format("[DailyWord] Word Loaded Word:{0} DayOfYear:{1} Expires:{2}", CurrentWord, WordDayOfYear, WordExpiryTimeUTC));
    }

    private string WordToHUD(string currentWord)
    {
        bool highlightOn = false;
        var displayString = new StringBuilder();

        for (int i = 0; i < currentWord.Length; ++i)
        {
            if (!highlightOn && m_letterProgress > i)
            {
                displayString.Append("[FAB600]");
                highlightOn = true;
            }
            else if (highlightOn && m_letterProgress <= i)
            {
                displayString.Append("[-]");
                highlightOn = false;
            }
            displayString.Append(currentWord[i] + " ");
        }
        return displayString.ToString();
    }

    public char GetCurrentLetter()
    {
        return CurrentWord[m_letterProgress];
    }

    internal void LetterCollected()
    {
        Boolean lResult;
        // A word that is already complete only logs the daily completion metric once, using the
        // LoggedDailyComplete flag, and then returns without changing progress.
        if (m_letterProgress >= CurrentWord.Length)
        {
            lResult = false;
            User.Instance.GetSetting("LoggedDailyComplete", out lResult);
            if (!lResult)
            {
                // Log that today is complete.
                User.Instance.SetSetting("LoggedDailyComplete", true);
                MetricsManager.LogEventWithParameters("Daily Word", new Dictionary<string, string>() { { "Complete", "1" } });
            }
            MoonBug.LogError(String.Format("Already collected all letters for todays word. Progress: {0} Word: {1}", m_letterProgress, CurrentWord));
            return;
        }

        // Clearing the flag lets the completion metric be logged again for a later word.
        User.Instance.SetSetting("LoggedDailyComplete", false);
        m_CollectedThisRun = true;
        ++m_letterProgress;
        MoonBug.Log("Current word progress : " + (CurrentWord.Substring(0, m_letterProgress)));

        bool wordIsComplete = m_letterProgress >= CurrentWord.Length;

        // Collected letters come first, then a colour tag, then the letters still to find. For
        // example, "TROLL" at progress 2 shows "TR", the tag, then "OLL". The word-complete sound
        // plays only with the final letter.
        SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateDailyWord(
            CurrentWord.Substring(0, m_letterProgress) + "[ffffff01]" + CurrentWord.Substring(m_letterProgress), 
			CurrentWord,
			null,
            wordIsComplete ? m_WordCompleteSound : null));

        User.Instance.SetSetting("LetterPickupProgress", m_letterProgress);

        // The final letter also queues the boss-unlocked toast and raises OnWordComplete.
        if (wordIsComplete)
        {
            SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( LocalisationEnum.BossUnlocked ), null, null, m_BossUnlockSound));

            if (m_OnWordComplete != null)
            {
                m_OnWordComplete();
            }
        }
    }

    public int GetRewardValue()
    {
        // Returns the coin quantity for the current streak reward, or -1 when that reward is not
        // coins.
        return GameController.Instance.dailyRewards[DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins ? GameController.Instance.dailyRewards[DailyChallengeIndexSafe].quantity : -1;
    }

    public void ApplyDailyReward(bool lDouble)
    {
        // Once the rewarded flag is set, every later call for the same word does nothing.
        if (!HasRewardBeenGiven) {

            // Only give the reward when the daily challenge is complete.
            if (m_letterProgress >= CurrentWord.Length)
            {
                // Give a 'double' reward if an ad was played.
                if (GameController.Instance.dailyRewards[DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins)
                {
                    // A doubled reward multiplies the coins by two. For example, a quantity of 50
                    // pays 100.
                    User.Instance.IncrementSettingCloud("Currency_Coins", GameController.Instance.dailyRewards[DailyChallengeIndexSafe].quantity * (lDouble ? 2 : 1));
                }
                else
                {
                    FFEndlessRunnerBase<HugoController>.Instance.AddMysteryBoxCollected(MysteryBox.MysteryBoxManager.Instance.RandomPrize(MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default));
                    UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
                }

                string lRewardType;
                if (GameController.Instance.dailyRewards[DailyChallengeIndexSafe].rewardType == GameController.DailyBonusRewards.ERewardType.kRewardCoins)
                {
                    lRewardType = "Icon_Graphic_CoinBag";
                }
                else {
					lRewardType = "Icon_Graphic_MysteryBox_gold";
                }
                
                MissionManager.Instance.IncrementMissionScore(Mission.EObjectiveType.k_completeDailyChallenge, 1);

                User.Instance.SetSetting("DailyChallengeComplete", true);
                // SetDailyWord uses this completion time to decide whether the next word continues
                // the streak.
                User.Instance.SetSetting("DailyChallengeCompleteTime", FuzzNetTime.GetEndOfDay(WordExpiryTimeUTC));
            }

            User.Instance.SetSetting(REWARDED_KEY, true);
        }
    }

    public void ResetPerRunValues()
    {
        m_CollectedThisRun = false;
    }

    private void ApplicationPause(bool pauseState)
    {
        // Only resuming (pauseState false) triggers a fetch, and GetWordFromServer skips the
        // request while the word is still valid.
        if (!pauseState)
        {
            // Get the daily word again when regaining focus; in case it's now expired.
            this.GetWordFromServer();
        }
    }

    public string GetDailyChallengeTimeRemain()
    {
        // Display time remaining until the daily challenge expires.
        return string.Format(LocalisationManager.Instance.GetLocalisation("DailyChallenge_TimeVar"), this.GetTimeStringWithoutPrefix());
    }

    public string GetTimeStringWithoutPrefix()
    {
        TimeSpan lTimeSpan = LetterPickupManager.Instance.WordExpiryTimeUTC - FuzzNetTime.UtcNow;

        // Negative time left after expiry is clamped to zero, so the display shows 00:00:00.
        if (lTimeSpan.TotalSeconds <= 0f)
            lTimeSpan = new TimeSpan(0);

        // The span is added to the minimum DateTime so it can use clock formatting. For example,
        // 3h 5m 9s becomes "03:05:09".
        return new DateTime((new DateTime()).Add(lTimeSpan).Ticks).ToString("HH\\:mm\\:ss");
    }
}
