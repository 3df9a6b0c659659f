/*
 * Keeps the player's event and friend challenges, stores them in the user settings store, merges
 * in fresh lists from the server and turns a finished run's numbers into reward tiles. Start
 * restores event challenges from the settings cache, or marks the file cache as done on first run.
 * It then creates ChallengeStats and starts a coroutine that waits for the game controller's
 * network client; until that client exists, request methods just hand back the current lists.
 * After a run, CheckStatsForRewards compares HUD and stat values against friend and event targets,
 * flags the tiers reached, submits leaderboard entries and shows the rewards. CollectReward and
 * RemoveEventChallenge then write the list back to the cache, while personal bests live under
 * per-challenge keys built from CHALLENGE_BEST_PREFIX.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using EvneDor;
using EvneDor.HugoTrollRace2;
using EvneDor.HugoTrollRace2.Challenge;
using EvneDor.HugoTrollRace2.FriendChallenge;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Single scene-wide instance reached through SingletonMonoBehaviour; other code in this class also
/// reads its own state back through that Instance.
/// </summary>
public class ChallengeManager : SingletonMonoBehaviour<ChallengeManager>
{
    public enum ChallengeType { Daily, Event, Friend };
    /// <summary>
    /// Member names are matched by Enum.Parse against the challenge's m_GoalType string, so a goal
    /// string that names no member makes that parse throw.
    /// </summary>
    public enum ChallengeGoalType
    {
        Score,
        Coins,
        Distance,
        Grind,
        Trains,
        Air,
        Boards,
        Powerup,
        Sculla,
        Pipes,
        Obstacles
    };
    /// <summary>
    /// Parsed from a reward's m_RewardType string in CollectReward; the friend reward built in
    /// CheckStatsForRewards writes Gems.ToString() into that string.
    /// </summary>
    public enum ChallengeRewardType
    {
        Gems,
        Coins,
        Skateboards,
        Boosts
    };

    /// <summary>
    /// Picks which target GetSummary puts into the text; Gold maps to m_TargetValue rather than a
    /// field of its own.
    /// </summary>
    public enum EventReward
    {
        Bronze,
        Silver,
        Gold
    };

    /// <summary>
    /// Settings key holding a bool; once it is true, Start loads events from the settings cache
    /// instead of the file cache.
    /// </summary>
    public const string HAS_INITIALIZED_LOCAL_CACHE = "Cache_HasChallengeCacheInitialzed";
    public const string CACHED_EVENT_CHALLENGES_KEY = "Cache_EventChallenges";
    public const string LAST_PLAYED_TICKS_KEY = "LastPlayed_Ticks";
    public const string DAILY_CHALLENGE_INDEX_KEY = "DailyChallenge_CurrentIndex";
    /// <summary>
    /// Joined with a challenge ID to key the local personal best, e.g. ID 42 gives
    /// "Challenge_Best_42".
    /// </summary>
    public const string CHALLENGE_BEST_PREFIX = "Challenge_Best_";
    private const string INIT_EVENT_CACHE = "Cache_EventChallenges";
    private const string INIT_DAILY_CACHE = "Cache_DailyChallenges";

    public const int COIN_BAG_THRESHOLD = 2147483647;

    /// <summary>
    /// Set at the end of Start and checked by ApplicationPause.
    /// </summary>
    private bool m_Initialised = false;
    [HideInInspector]
    public bool m_CanShowRewards = false;

    private AuthenticatedFuzzNetter m_Fuzznet;
    private List<FuzznetChallengeBasic> m_EventChallenges;
    private List<FriendChallenge> m_FriendChallenges;
    private FriendChallenge m_ActiveFriendChallenge;
    /// <summary>
    /// Records a daily-stats reset asked for before Stats existed; Start applies it right after
    /// creating Stats.
    /// </summary>
    private bool m_NeedToResetDailyStats = false;

    /// <summary>
    /// One list of challenged identifiers per LeaderboardType member, indexed by casting the type
    /// to int, so indexing relies on the enum values running from zero to count minus one. Each
    /// list is created only when first needed.
    /// </summary>
    private List<string>[] m_ChallengedIdentifiers = new List<string>[Enum.GetNames(typeof(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType)).Length];

    public List<FuzznetChallengeBasic> EventChallenges { get { return m_EventChallenges; } }
    public List<FriendChallenge> FriendChallenges { get { return m_FriendChallenges; } }
    public FriendChallenge ActiveFriendChallenge { get { return m_ActiveFriendChallenge; } }
    public ObscuredInt DailyChallengeIndex { get; private set; }
    public ChallengeStats Stats { get; private set; }
    private static Texture2D m_StaticTempTexture;

    /// <summary>
    /// Order matters: the lists are created before any cache load, Stats is created before a
    /// pending daily reset is applied, and the network client is picked up later by the coroutine.
    /// </summary>
    private void Start()
    {
        m_EventChallenges = new List<FuzznetChallengeBasic>();
        m_FriendChallenges = new List<FriendChallenge>();

        bool localCacheInitialized = false;
        User.Instance.GetSetting(HAS_INITIALIZED_LOCAL_CACHE, out localCacheInitialized);

        if (!localCacheInitialized)
        {
            Debug.LogWarning("First Run, initializing events from file cache.");
            _InitFromFileCache();
        }
        else
        {
            Debug.LogWarning("Attempting to load challenges from player prefs cache.");
            // Returns null when the key is absent or the stored text fails to deserialise; the
            // list then stays empty.
            ChallengeResponse cachedEvents = _GetCachedResponse(CACHED_EVENT_CHALLENGES_KEY);
            if (cachedEvents != null)
            {
                // Copies the cached array into a new list so that later merges and removals can
                // grow or shrink it.
                m_EventChallenges = new List<FuzznetChallengeBasic>(cachedEvents.m_Challenges);
            }
            else
            {
                Debug.LogWarning("Unable to locate cache for challenge key: " + CACHED_EVENT_CHALLENGES_KEY);
            }
        }

        Stats = new ChallengeStats();
        if (m_NeedToResetDailyStats)
        {
            Stats.ResetDailyStats();
            m_NeedToResetDailyStats = false;
        }

        // m_Fuzznet stays null until this coroutine finds the client, so early requests fall back
        // to the local lists.
        StartCoroutine(_DelayNetworkInit());
        m_Initialised = true;
        
        // Subscribed here and never removed in this class.
        GameController.Instance.PauseCallback += ApplicationPause;
    }

    private void ApplicationPause(bool pauseState)
    {
        if (!pauseState && m_Initialised)
        {
        }
    }

    /// <summary>
    /// Takes the goal-type text from _GetSummaryString and replaces any '#' with the chosen tier's
    /// target, e.g. a Silver target of 500 turns "#" into "500"; an undefined tier value returns
    /// the text unchanged.
    /// </summary>
    public string GetSummary(FuzznetEventChallenge lChallenge, EventReward lRewardLevel)
    {
        switch (lRewardLevel)
        {
            case EventReward.Bronze:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValueBronze.ToString());
            case EventReward.Silver:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValueSilver.ToString());
            case EventReward.Gold:
                return _GetSummaryString(lChallenge).Replace("#", lChallenge.m_TargetValue.ToString());
            default:
                return _GetSummaryString(lChallenge);
        }
    }

    /// <summary>
    /// Daily challenges have a single target, so '#' always takes m_TargetValue.
    /// </summary>
    public string GetSummary(FuzznetChallengeDaily lChallenge)
    {
        string output = _GetSummaryString(lChallenge);
        output = output.Replace("#", lChallenge.m_TargetValue.ToString());
        return output;
    }

    private string _GetSummaryString(FuzznetChallengeBasic lChallenge)
    {
        // Enum.Parse throws for a name that matches no member, while a numeric string such as "99"
        // parses to an undefined value and falls through to the default case.
        ChallengeGoalType goalType = (ChallengeGoalType)(Enum.Parse(typeof(ChallengeGoalType), lChallenge.m_GoalType));
        switch (goalType)
        {
            case ChallengeGoalType.Air: return "NEED_AIR_SUMMARY";
            case ChallengeGoalType.Boards: return "NEED_BOARDS_SUMMARY";
            // Coins, Distance and Score have no summary text of their own and yield an empty
            // string.
            case ChallengeGoalType.Coins: return string.Empty;
            case ChallengeGoalType.Distance: return string.Empty;
            case ChallengeGoalType.Grind: return "NEED_GRIND_SUMMAY";
            case ChallengeGoalType.Obstacles: return "NEED_OBSTACLE_SUMMAY";
            case ChallengeGoalType.Pipes: return "NEED_PIPES_SUMMARY";
            case ChallengeGoalType.Powerup: return "NEED_POWERUP_SUMMARY";
            case ChallengeGoalType.Score: return string.Empty;
            case ChallengeGoalType.Sculla: return "NEED_SCULLA_SUMMARY";
            case ChallengeGoalType.Trains: return "NEED_TRAINS_SUMMARY";
            default: return "NO_SUMMARY";
        }
    }

    /// <summary>
    /// Linear search by ID; returns the first match or -1, and the list is never reordered, so
    /// indices stay valid until an item is removed.
    /// </summary>
    public int GetEventChallengeIndexByID(int lChallengeID)
    {
        return _GetChallengeIndexByID(lChallengeID, m_EventChallenges);
    }

    public FuzznetChallengeBasic GetEventChallengeByID(int lChallengeID)
    {
        return _GetChallengeByID(lChallengeID, m_EventChallenges);
    }

    /// <summary>
    /// Wraps the index lookup, turning -1 into null.
    /// </summary>
    private FuzznetChallengeBasic _GetChallengeByID(int lChallengeID, List<FuzznetChallengeBasic> lCollection)
    {
        int collectionIndex = _GetChallengeIndexByID(lChallengeID, lCollection);
        return collectionIndex == -1 ? null : lCollection[collectionIndex];
    }

    private int _GetChallengeIndexByID(int lChallengeID, List<FuzznetChallengeBasic> lCollection)
    {
        for (int index = 0; index < lCollection.Count; index++)
        {
            if (lCollection[index].m_ChallengeID == lChallengeID)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Polls once per frame until the game controller has created its network client.
    /// </summary>
    private IEnumerator _DelayNetworkInit()
    {
        while (GameController.Instance.fuzzNetter == null)
        {
            yield return null;
        }
        m_Fuzznet = GameController.Instance.fuzzNetter;
    }

    /// <summary>
    /// With a client, the list is replaced only when the response carries a non-null array, and the
    /// callback is skipped on an error or a response of another type. Without a client, the
    /// callback receives the current list at once.
    /// </summary>
    public void RequestFriendChallenges(Action<List<FriendChallenge>> lCallback = null)
    {
        if (m_Fuzznet != null)
        {
            GetFriendChallenges getFriendChallenge = new GetFriendChallenges();
            getFriendChallenge.fuzznetRequestCompleteCallback = (lRequest) =>
            {
                if (lRequest.fuzznetError != null)
                {
                    Debug.LogError(lRequest.fuzznetError.message);
                }
                else
                {
                    GetFriendChallengesResponse getFriendChallengesResponse = lRequest.fuzznetResponse as GetFriendChallengesResponse;
                    if (getFriendChallengesResponse != null)
                    {
                        if (getFriendChallengesResponse.FriendChallenges != null)
                        {
                            m_FriendChallenges = new List<FriendChallenge>(getFriendChallengesResponse.FriendChallenges);
                        }
                        if (lCallback != null)
                        {
                            lCallback(m_FriendChallenges);
                        }
                    }
                }
            };
            m_Fuzznet.Send(getFriendChallenge);
        }
        else
        {
            if (lCallback != null)
            {
                lCallback(m_FriendChallenges);
            }
        }
    }

    /// <summary>
    /// Merges the server list into the local one by challenge ID, so challenges missing from the
    /// response stay in the list. The callback runs whether or not the request failed, always with
    /// the local list.
    /// </summary>
    public void RequestEventChallenges(Action<List<FuzznetChallengeBasic>> lCallback = null)
    {
        if (m_Fuzznet != null)
        {
            EventChallengeRequest request = new EventChallengeRequest();

            request.fuzznetRequestCompleteCallback = (lRequest) =>
            {
                if (lRequest.fuzznetError != null)
                {
                    Debug.LogError(lRequest.fuzznetError.message);
                }
                else
                {
                    ChallengeResponse response = lRequest.fuzznetResponse as ChallengeResponse;
                    if (response.m_Challenges != null)
                    {
                        for (int index = 0; index < response.m_Challenges.Length; index++)
                        {
                            if (response.m_Challenges[index] != null)
                            {
                                // A known ID is replaced by the server copy but keeps its local
                                // collected and completed flags, so a refresh cannot reopen a tier
                                // that was already paid out.
                                int existingIndex = _GetChallengeIndexByID(response.m_Challenges[index].m_ChallengeID, m_EventChallenges);
                                if (existingIndex > -1)
                                {
                                    // Merge
                                    FuzznetEventChallenge existing = m_EventChallenges[existingIndex] as FuzznetEventChallenge;
                                    // Both casts assume event challenges; the flags copied below
                                    // exist only on FuzznetEventChallenge.
                                    FuzznetEventChallenge resultChallenge = response.m_Challenges[index] as FuzznetEventChallenge;
                                    
                                    resultChallenge.m_BronzeReward.m_IsCollected = existing.m_BronzeReward.m_IsCollected;
                                    resultChallenge.m_SilverReward.m_IsCollected = existing.m_SilverReward.m_IsCollected;
                                    resultChallenge.m_GoldReward.m_IsCollected = existing.m_GoldReward.m_IsCollected;
                                    
                                    resultChallenge.m_IsBronzeComplete = existing.m_IsBronzeComplete;
                                    resultChallenge.m_IsSilverComplete = existing.m_IsSilverComplete;
                                    resultChallenge.m_IsComplete = existing.m_IsComplete;
                                    
                                    m_EventChallenges[existingIndex] = resultChallenge;
                                }
                                else
                                {
                                    // New
                                    m_EventChallenges.Add(response.m_Challenges[index]);
                                }
                            }
                        }
                        // The merged list is written back to the settings cache after every
                        // successful response.
                        _CacheChallenges(m_EventChallenges.ToArray(), CACHED_EVENT_CHALLENGES_KEY);
                    }
                }
                if (lCallback != null)
                {
                    lCallback(m_EventChallenges);
                }
            };
            m_Fuzznet.Send(request, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
        }
        else
        {
            if (lCallback != null)
            {
                lCallback(m_EventChallenges);
            }
        }
    }

    /// <summary>
    /// A callback is required because the texture arrives on a later frame through a coroutine.
    /// </summary>
    public void GetEventChallengeThumbnail(FuzznetEventChallenge lChallenge, Action<Texture2D> lCallback)
    {
        if (lCallback != null)
        {
            StartCoroutine(_LoadEventChallengeThumbnail(lChallenge, lCallback));
        }
        else
        {
            Debug.LogError("Unable to load event challenge thumbnail, must provide a callback method.");
        }
    }
    private IEnumerator _LoadEventChallengeThumbnail(FuzznetEventChallenge lChallenge, Action<Texture2D> lCallback)
    {
        // Waits one frame, so the callback never runs during the calling frame, even when the
        // thumbnail is already cached.
        yield return null;
        if (lChallenge != null && !string.IsNullOrEmpty(lChallenge.m_ImageURL))
        {
            if (lChallenge.m_CachedThumbnail != null)
            {
                lCallback(lChallenge.m_CachedThumbnail);
            }
            else
            {
                // Downloads the image; on a download error the callback is never invoked.
                WWW getImageWWW = new WWW(lChallenge.m_ImageURL);
                yield return getImageWWW;

                if (!string.IsNullOrEmpty(getImageWWW.error))
                {
                    MoonBug.Log("[UI] Error downloading image at url:" + lChallenge.m_ImageURL + "  error: " + getImageWWW.error);
                }
                else
                {
                    // The decoded texture is only a temporary: its pixels are loaded into a new
                    // RGB565 texture of the same size, which is cached on the challenge so later
                    // calls skip the download, and the temporary is destroyed after the callback
                    // runs.
                    m_StaticTempTexture = getImageWWW.textureNonReadable;
                    m_StaticTempTexture.name = "www_image_" + lChallenge.m_ChallengeName;
                    Texture2D lResultTexture = new Texture2D(m_StaticTempTexture.width, m_StaticTempTexture.height, TextureFormat.RGB565, false);
                    lResultTexture.name = "ProfilePic_" + lChallenge.m_ChallengeName;

                    getImageWWW.LoadImageIntoTexture(lResultTexture);
                    lChallenge.m_CachedThumbnail = lResultTexture;
                    lCallback(lResultTexture);
                    DestroyImmediate(m_StaticTempTexture);
                }
                // Disposed on both the error and the success path.
                getImageWWW.Dispose();
                getImageWWW = null;
            }
        }
        else
        {
            // With no image URL, a bundled resource named after the goal type is loaded, with the
            // Trains image used when that resource does not exist.
            Debug.LogWarning("Attempting to load challenge thumbnail: EventImages/EventImage_" + lChallenge.m_GoalType);

            Texture2D lResult = Resources.Load<Texture2D>("EventImages/EventImage_" + lChallenge.m_GoalType);
            if (lResult == null)
            {
                lResult = Resources.Load<Texture2D>("EventImages/EventImage_Trains");
            }

            lCallback(lResult);

        }
    }

    /// <summary>
    /// Serialises the current event list over the previous cache entry.
    /// </summary>
    public void SaveChallengeCache()
    {
        _CacheChallenges(m_EventChallenges.ToArray(), CACHED_EVENT_CHALLENGES_KEY);
    }

    private void _ClearCachedEvents(string lCacheKey)
    {
        User.Instance.DeleteKey(lCacheKey);
    }

    /// <summary>
    /// Wraps the array in a ChallengeResponse, serialises it and overwrites the settings entry for
    /// the key.
    /// </summary>
    private void _CacheChallenges(FuzznetChallengeBasic[] lChallenges, string lCacheKey)
    {
        Debug.Log("[ChallengeManager] Caching response for challenge key '" + lCacheKey);

        ChallengeResponse lCachedResponse = new ChallengeResponse();
        lCachedResponse.m_Challenges = lChallenges;

        string response = lCachedResponse.Serialise();
        User.Instance.SetSetting(lCacheKey, response);
    }

    private ChallengeResponse _GetCachedResponse(string lCacheKey)
    {
        Debug.Log("[ChallengeManager] Loading local cache for challenge key '" + lCacheKey + "'");
        string uContentString = string.Empty;
        // On success the string is parsed as JSON into a dictionary before being handed to
        // Deserialise.
        bool didGetContent = User.Instance.GetSetting(lCacheKey, out uContentString);
        if (didGetContent)
        {
            Dictionary<string, object> map = Json.Deserialize(uContentString) as Dictionary<string, object>;
            ChallengeResponse uResponse = new ChallengeResponse();

            try
            {
                uResponse.Deserialise(map);
            }
            catch (Exception e)
            {
                // A deserialisation failure is logged and reported as a missing cache.
                Debug.LogWarning("Error deserializing data from response. likely key not found, this will be remedied with the safer deserialize soon. \n" + e.Message);
                return null;
            }

            return uResponse;
        }

        return null;
    }

    /// <summary>
    /// Reads and parses the bundled daily challenge file; the flag is set even when the file is
    /// absent, so this runs only on the first start.
    /// </summary>
    private void _InitFromFileCache()
    {
        TextAsset dailyFileContent = CacheManager.Instance.LoadCachedFile(INIT_DAILY_CACHE);
        if (dailyFileContent != null)
        {
            Dictionary<string, object> dailyJsonMap = Json.Deserialize(dailyFileContent.text) as Dictionary<string, object>;

            ChallengeResponse uResponse = new ChallengeResponse();
            uResponse.Deserialise(dailyJsonMap);
        }

        User.Instance.SetSetting(HAS_INITIALIZED_LOCAL_CACHE, true);
        Debug.LogWarning("Challenge Cache initialzed from file store.");
    }

    /// <summary>
    /// Builds the list of reward tiles for the run that just ended, then submits leaderboard
    /// scores. It must run after the HUD and stats hold that run's final values.
    /// </summary>
    public void CheckStatsForRewards()
    {
        List<ChallengeRewardTile.DataPack> rewardCollection = new List<ChallengeRewardTile.DataPack>();

        if (m_ActiveFriendChallenge != null)
        {
            // The friend challenge's LeaderboardType string must name a member, or Enum.Parse
            // throws.
            EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType leaderboardType = (EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType)Enum.Parse(typeof(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType), m_ActiveFriendChallenge.LeaderboardType);

            bool wasSuccessfulRun = false;
            string challengeSummary = string.Empty;
            int compareVal = 0;
            // Only coins, distance and score are handled; any other type leaves the run
            // unsuccessful with a value of 0. The run must beat the stored result strictly, so
            // 1200 coins against a result of 1200 is not a win.
            switch (leaderboardType)
            {
                case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestCoins:
                    compareVal = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
                    wasSuccessfulRun = UISingletonScreen<HUDEndlessPage>.Instance.Coins > m_ActiveFriendChallenge.Result;
                    challengeSummary = "NEED_BEAT_COINS_SUMMARY";
                    break;
                case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestDistance:
                    compareVal = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                    wasSuccessfulRun = SingletonMonoBehaviour<UI>.Instance.m_Distance > m_ActiveFriendChallenge.Result;
                    challengeSummary = "NEED_BEAT_DISTANCE_SUMMARY";
                    break;
                case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestScore:
                    compareVal = UISingletonScreen<HUDEndlessPage>.Instance.Score;
                    wasSuccessfulRun = UISingletonScreen<HUDEndlessPage>.Instance.Score > m_ActiveFriendChallenge.Result;
                    challengeSummary = "NEED_BEAT_SCORE_SUMMARY";
                    break;
            }

            if (wasSuccessfulRun)
            {
                ChallengeRewardTile.DataPack lRewardPack = new ChallengeRewardTile.DataPack();
                lRewardPack.m_ChallengeName = string.Empty;
                lRewardPack.m_ChallengeSummary = challengeSummary;
                lRewardPack.m_WasFriendChallengeReward = true;
                // A beaten friend challenge always yields a single gem.
                lRewardPack.m_Reward = new FuzznetChallengeReward() { m_RewardType = ChallengeRewardType.Gems.ToString(), m_RewardValue = 1 };
                rewardCollection.Add(lRewardPack);

                // The challenge is marked Attempted whether or not it was beaten.
                m_ActiveFriendChallenge.State = ChallengeState.Attempted.ToString();
            }
            else
            {
                m_ActiveFriendChallenge.State = ChallengeState.Attempted.ToString();

                switch (leaderboardType)
                {
                    case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestCoins:
                        challengeSummary = string.Empty;
                        break;
                    case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestDistance:
                        challengeSummary = string.Empty;
                        break;
                    case EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType.BestScore:
                        challengeSummary = string.Empty;
                        break;
                }
                challengeSummary = challengeSummary.Replace("#", m_ActiveFriendChallenge.Challenger.DisplayName);

                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum._Platform.ToString()), challengeSummary, null, null);
            }
            // Reports the run value to the server whatever the outcome; the completion callback
            // ignores the reply.
            CompleteFriendChallenge complete = new CompleteFriendChallenge(m_ActiveFriendChallenge.ChallengeId, compareVal);
            complete.fuzznetRequestCompleteCallback = (lRequest) =>
            {
                return;
            };
            m_Fuzznet.Send(complete);
        }

        FuzznetEventChallenge lChallenge = null;
        for (int eventIndex = 0; eventIndex < m_EventChallenges.Count; eventIndex++)
        {
            lChallenge = m_EventChallenges[eventIndex] as FuzznetEventChallenge;
            // Only challenges whose window is open count: start time at or before now and end time
            // after now.
            if (lChallenge != null && lChallenge.GetEndTime() > FuzzNetTime.UtcNow && FuzzNetTime.UtcNow >= lChallenge.GetStartTime())
            {
                // Reads this challenge's accumulated stat, keyed by its ID rather than the daily
                // key.
                int statScore = GetStatScoreForChallenge(lChallenge, false);
                // The three tiers are checked independently, so one run can award several, e.g.
                // targets 100, 250 and 500 with a stat of 300 add bronze and silver tiles but not
                // gold. Each tier's flag stops it being awarded twice.
                if (!lChallenge.m_IsBronzeComplete && statScore >= lChallenge.m_TargetValueBronze)
                {
                    rewardCollection.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lChallenge, EventReward.Bronze), m_Reward = lChallenge.m_BronzeReward });
                    lChallenge.m_IsBronzeComplete = true;
                }

                if (!lChallenge.m_IsSilverComplete && statScore >= lChallenge.m_TargetValueSilver)
                {
                    rewardCollection.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lChallenge, EventReward.Silver), m_Reward = lChallenge.m_SilverReward });
                    lChallenge.m_IsSilverComplete = true;
                }

                if (!lChallenge.m_IsComplete && statScore >= lChallenge.m_TargetValue)
                {
                    rewardCollection.Add(new ChallengeRewardTile.DataPack() { m_ChallengeName = lChallenge.m_ChallengeName, m_ChallengeSummary = GetSummary(lChallenge, EventReward.Gold), m_Reward = lChallenge.m_GoldReward });
                    lChallenge.m_IsComplete = true;
                }

                m_EventChallenges[eventIndex] = lChallenge;

                // Try submitting score to challenge leaderboard
                int actualScore = -1;
                // Only Score, Coins and Distance goals map to a HUD value; other goals leave -1
                // and nothing is submitted, and a zero value is skipped too.
                ChallengeGoalType goalType = (ChallengeGoalType)(Enum.Parse(typeof(ChallengeGoalType), lChallenge.m_GoalType));

                switch (goalType)
                {
                    case ChallengeGoalType.Score:
                        actualScore = UISingletonScreen<HUDEndlessPage>.Instance.Score;
                        break;
                    case ChallengeGoalType.Coins:
                        actualScore = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
                        break;
                    case ChallengeGoalType.Distance:
                        actualScore = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                        break;
                }

                if (actualScore > 0)
                {
                    // Passes false, so a score is sent only when it beats the stored personal
                    // best.
                    SubmitEntryToChallengeLeaderboard(lChallenge, actualScore, false);
                }
            }
        }

        Debug.Log("Checks complete, total rewards calculated as available: " + rewardCollection.Count);
        // The reward screen opens only when at least one tile was earned.
        if (rewardCollection.Count > 0)
        {
            ChallengeRewardScreen.DisplayRewards(rewardCollection);
        }

        m_CanShowRewards = false;
    }

    /// <summary>
    /// Drops the stats of single-run challenges so their progress counts one run at a time, and
    /// empties every challenged-identifier list; lists that were never created stay null.
    /// </summary>
    public void ResetSingleRunStats()
    {
        for (int i = 0; i < m_EventChallenges.Count; i++)
        {
            if (m_EventChallenges[i].m_InSingleRun)
            {
                Stats.RemoveChallenge(m_EventChallenges[i].m_ChallengeID.ToString());
            }
        }

        for (int i = 0; i < m_ChallengedIdentifiers.Length; i++)
        {
            if (m_ChallengedIdentifiers[i] != null)
            {
                m_ChallengedIdentifiers[i].Clear();
            }
        }
    }

    /// <summary>
    /// Defers the reset through m_NeedToResetDailyStats when Stats has not been created yet.
    /// </summary>
    private void _ResetDailyStats()
    {
        if (Stats != null)
        {
            Stats.ResetDailyStats();
        }
        else
        {
            m_NeedToResetDailyStats = true;
        }
    }

    /// <summary>
    /// Daily challenges read the "DAILY" key and event challenges their ID. With no character, the
    /// goal type is summed over every stat key containing it; with a character, the exact
    /// "goal_character" key is read, e.g. goal Coins with character X gives "Coins_X".
    /// </summary>
    public int GetStatScoreForChallenge(FuzznetChallengeBasic lChallenge, bool lIsDaily)
    {
        int currentValue = 0;
        if (GetChallengeCharacter(lChallenge) == eAvatar.None) // General statistic, no character specification
        {
            currentValue = SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.GetTotalStatValueForKeysContaining(lIsDaily ? "DAILY" : lChallenge.m_ChallengeID.ToString(), lChallenge.m_GoalType);
        }
        else
        {
            currentValue = SingletonMonoBehaviour<ChallengeManager>.Instance.Stats.GetStatsValue(lIsDaily ? "DAILY" : lChallenge.m_ChallengeID.ToString(), lChallenge.m_GoalType + "_" + lChallenge.m_Character.ToString());
        }

        return currentValue;
    }

    /// <summary>
    /// Creates the list for this leaderboard type on first use; the same identifier can be added
    /// more than once.
    /// </summary>
    public void AddUserAsChallenged(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType leaderboardType, string Identifier)
    {
        if (m_ChallengedIdentifiers[(int)leaderboardType] == null)
        {
            m_ChallengedIdentifiers[(int)leaderboardType] = new List<string>();
        }
        m_ChallengedIdentifiers[(int)leaderboardType].Add(Identifier);
    }

    /// <summary>
    /// A type with no list yet means nobody has been challenged on it.
    /// </summary>
    public bool HasUserAlreadyBeenChallenged(EvneDor.HugoTrollRace2.Leaderboard.LeaderboardType leaderboardType, string Identifier)
    {
        if (m_ChallengedIdentifiers[(int)leaderboardType] == null)
        {
            return false;
        }
        return m_ChallengedIdentifiers[(int)leaderboardType].Contains(Identifier);
    }

    public void AttemptFriendChallenge(FriendChallenge lChallenge)
    {
    }

    /// <summary>
    /// Sends the current HUD values for every event challenge and bypasses the personal-best check.
    /// It does not look at the challenge's time window, and it casts each entry to an event
    /// challenge.
    /// </summary>
    public void ResubmitLeaderboardEntries()
    {
        FuzznetEventChallenge lChallenge = null;
        for (int eventIndex = 0; eventIndex < m_EventChallenges.Count; eventIndex++)
        {
            lChallenge = m_EventChallenges[eventIndex] as FuzznetEventChallenge;

            // Try submitting score to challenge leaderboard
            int actualScore = -1;
            ChallengeGoalType lGoalType = (ChallengeGoalType)(Enum.Parse(typeof(ChallengeGoalType), lChallenge.m_GoalType));

            switch (lGoalType)
            {
                case ChallengeGoalType.Score:
                    actualScore = UISingletonScreen<HUDEndlessPage>.Instance.Score;
                    break;
                case ChallengeGoalType.Coins:
                    actualScore = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
                    break;
                case ChallengeGoalType.Distance:
                    actualScore = SingletonMonoBehaviour<UI>.Instance.m_Distance;
                    break;
            }

            if (actualScore > 0)
            {
                SubmitEntryToChallengeLeaderboard(lChallenge, actualScore, true);
            }
        }
    }

    /// <summary>
    /// Deletes each event challenge's local personal best and empties the friend list; the event
    /// list itself is kept.
    /// </summary>
    public void RespondToFacebookLogout()
    {
        // Remove all cached event key records since those people might be playing this challenge.
        for (int eventIndex = 0; eventIndex < m_EventChallenges.Count; eventIndex++)
        {
            User.Instance.DeleteKey(CHALLENGE_BEST_PREFIX + m_EventChallenges[eventIndex].m_ChallengeID);
        }
        // Remove all friend challenges
        m_FriendChallenges.Clear();
    }

    /// <summary>
    /// Counts event challenges whose end time has passed, adds the offset and shows the total on
    /// both menu pages, e.g. two ended challenges with an offset of 1 show 3.
    /// </summary>
    public void UpdateAlertValue(int lOffset = 0)
    {
        int lAlertValue = 0;
        for (int eventIndex = 0; eventIndex < m_EventChallenges.Count; eventIndex++)
        {
            FuzznetEventChallenge efc = m_EventChallenges[eventIndex] as FuzznetEventChallenge;
            if (efc != null && efc.GetEndTime() <= FuzzNetTime.UtcNow)
            {
                lAlertValue++;
            }
        }

        _SetAlerts("MainMenu", lAlertValue + lOffset);
        _SetAlerts("Result", lAlertValue + lOffset);
    }

    /// <summary>
    /// Looks up the notification sprite and label by name; if either is missing nothing changes. A
    /// count of zero or less hides the sprite and leaves the label text as it was.
    /// </summary>
    private void _SetAlerts(string lMenuPage, int lAlertCount)
    {
        UISprite sprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite " + lMenuPage + " Notifications");
        UILabel notificationLabel = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel " + lMenuPage + " Notifications");
        if (sprite != null && notificationLabel != null)
        {
            if (lAlertCount > 0)
            {
                sprite.gameObject.SetActive(true);
                notificationLabel.text = lAlertCount.ToString();
            }
            else
            {
                sprite.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Adds the reward amount to the matching cloud setting, then flags the reward as collected and
    /// saves the cache so the flag persists and survives later server merges. An unknown reward
    /// type makes Enum.Parse throw before anything is granted.
    /// </summary>
    public void CollectReward(FuzznetChallengeReward lReward)
    {
        switch ((ChallengeRewardType)(Enum.Parse(typeof(ChallengeRewardType), lReward.m_RewardType)))
        {
            case ChallengeRewardType.Boosts:
                User.Instance.IncrementSettingCloud("Boost_BoostStart", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Coins:
                User.Instance.IncrementSettingCloud("Currency_Coins", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Gems:
                User.Instance.IncrementSettingCloud("Currency_Gems", lReward.m_RewardValue);
                break;
            case ChallengeRewardType.Skateboards:
                User.Instance.IncrementSettingCloud("Boost_Skateboard", lReward.m_RewardValue);
                break;
        }
        lReward.m_IsCollected = true;
        SaveChallengeCache();
    }

    /// <summary>
    /// The stored best is updated whenever the result beats it or the check is bypassed, even when
    /// no network client exists yet. An offline result therefore is not sent again unless a later
    /// submission bypasses the check.
    /// </summary>
    public void SubmitEntryToChallengeLeaderboard(FuzznetChallengeBasic lChallenge, int lResult, bool bypassPersonalBestCheck = false)
    {
        int personalBest = -1;
        string eventKey = CHALLENGE_BEST_PREFIX + lChallenge.m_ChallengeID;
        User.Instance.GetSetting(eventKey, out personalBest);
        if (lResult > personalBest || bypassPersonalBestCheck)
        {
            User.Instance.SetSetting(eventKey, lResult);

            if (m_Fuzznet != null)
            {
                SubmitChallengeLeaderboardEntry submitEntry = new SubmitChallengeLeaderboardEntry { ChallengeId = lChallenge.m_ChallengeID, Score = lResult };
                m_Fuzznet.Send(submitEntry);
            }
        }
    }

    /// <summary>
    /// Removal is by reference; the personal-best key is deleted and the cache saved even when the
    /// challenge was not in the list.
    /// </summary>
    public void RemoveEventChallenge(FuzznetChallengeBasic lChallengeToRemove)
    {
        if (m_EventChallenges.Contains(lChallengeToRemove))
        {
            m_EventChallenges.Remove(lChallengeToRemove);
        }

        User.Instance.DeleteKey(CHALLENGE_BEST_PREFIX + lChallengeToRemove.m_ChallengeID);
        SaveChallengeCache();
    }

    /// <summary>
    /// Any character string that fails to parse, such as an empty or unknown name, is logged and
    /// treated as None, meaning the challenge has no character condition.
    /// </summary>
    public eAvatar GetChallengeCharacter(FuzznetChallengeBasic lChallenge)
    {
        try
        {
            return (eAvatar)(Enum.Parse(typeof(eAvatar), lChallenge.m_Character));
        }
        catch (System.Exception e)
        {
            Debug.Log("Failed to convert challenge character specification '" + lChallenge.m_Character + "' to GameController.Character.\n" + e.Message);
            return eAvatar.None;
        }
    }

    /// <summary>
    /// For single-run challenges, a full stop is added when missing and the localised single-run
    /// condition is appended, e.g. "Collect 50 coins" becomes "Collect 50 coins. " followed by that
    /// text.
    /// </summary>
    public string GetConditionalEventSummary(FuzznetEventChallenge lChallenge, bool lIncludeCharacterCondition = false)
    {
        string summary = lChallenge.m_ChallengeSummary;

        if (lChallenge.m_InSingleRun)
        {
            if (!summary.EndsWith("."))
            {
                summary += ".";
            }
            summary += " " + SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Condition_SingleRun.ToString());
        }

        return summary;
    }
}
