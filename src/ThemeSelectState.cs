// Disabled this annoying warning because it spams the console and hides actual bugs!
#pragma warning disable 414

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Track state that enqueues a tunnel entry track and then waits for the player to pick one of two
/// themed tunnels or the boss. It then hands over to the theme load state or starts the boss.
/// </summary>
public class ThemeSelectState : EndlessStateBase
{
    /// <summary>
    /// This method was only added to make it easier to find the save keys that we store user settings in.
    /// </summary>
    private static bool GetUserSetting(string pKey, out int pValue)
    {
        return SingletonMonoBehaviour<User>.Instance.GetSetting(pKey, out pValue);
    }

    /// <summary>
    /// This method was only added to make it easier to find the save keys that we store user settings in.
    /// </summary>
    private static void SetUserSetting(string pKey, int pValue)
    {
        SingletonMonoBehaviour<User>.Instance.SetSetting(pKey, pValue);
    }

    /// <summary>
    /// Chooses which entry track is enqueued; BossUnlocked is used the first time the boss is
    /// offered for a word day, BossNormal after that.
    /// </summary>
    public enum Mode
    {
        None = -1,
        ThemeTransition = 0,
        BossUnlocked = 1,
        BossNormal = 2,
    }

    /// <summary>
    /// DequeueingTrack lasts until the entry track is enqueued, then TunnelSelect holds until a
    /// tunnel or the boss is chosen.
    /// </summary>
    public enum eState
    {
        DequeueingTrack,
        TunnelSelect
    }

    protected ThemeSelectStateData data;

    /// <summary>
    /// -1 marks the value as unset; OnTunnelEntered logs an error if it is still -1.
    /// </summary>
    [SerializeField]
    private float transitionLength = -1;
    private float maxBendXZ = 0f;
    private float maxBendYZ = 0f;
    private bool bossStartPending = false;
    private int lastShownBossDay = -1;
    private System.Action<EndlessThemeDescriptor> themeSelectedAction = null;

    /// <summary>
    /// Stores the word day-of-year on which the boss-unlocked entry was last shown.
    /// </summary>
    private static readonly string kKey_LastBossUnlockedDay = "Endless.ThemeTransitionState.lastBossUnlockedDay";
    /// <summary>
    /// All settings deleted by ResetLetterPickups.
    /// </summary>
    private static string[] kBossUnlockKeys = new string[]
    {
        "DailyWord.Current.DayOfYear",          /* eg LetterPickupManager */
        "LetterPickupProgress",             /* eg LetterPickupManager */
        kKey_LastBossUnlockedDay,           /* eg ThemeSelectState */
        "DailyChallengeComplete",           /* eg DailyChallengeState */
        "BossUnlocked",                     /* eg GameController.StartEndRun */
    };


    private EndlessThemeDescriptor startTheme = default(EndlessThemeDescriptor);

    Dictionary<ResourceMan.Context, AssetPool> tunnelEntrancePools = new Dictionary<ResourceMan.Context, AssetPool>();

    /// <summary>
    /// One entry per sub-theme, holding a pool of that sub-theme's tunnel entrance models loaded
    /// from its resource context.
    /// </summary>
    private class TunnelData
    {
        public EndlessThemeDescriptor   themeDescriptor;
        public ResourceMan.Context      themeContext;
        public AssetPool                entranceAssetPool;
    }
    private TunnelData[] tunnelData = null;

	private Mode mode = Mode.None;
	private Mode forceMode = Mode.None;
    private eState state = eState.DequeueingTrack;

    /// <summary>
    /// A package of 2 themes with 3 sub-themes each yields 6 tunnel entries, each with an entrance
    /// pool parented to this transform.
    /// </summary>
    public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, ThemeSelectStateData pData, float pMaxBendXZ, float pMaxBendYZ)
    {
        base.Initialise(pTarget, pStateStack);

        data            = pData;
        transitionLength = -1;
        maxBendXZ       = pMaxBendXZ;
        maxBendYZ       = pMaxBendYZ;

        var themePackage = pTarget.themePackage;

        var tempTunnelData = new List<TunnelData>();
        for (int i = 0; i < themePackage.themes.Length; ++i)
        {
            var subThemes = themePackage.themes[i].subThemes;
            for (int j = 0; j < subThemes.Length; ++j)
            {
                var entry = new TunnelData();
                entry.themeDescriptor = EndlessThemeDescriptor.CreateTheme(i, j, false);
                entry.themeContext = subThemes[j].themeContext;

                var tunnelPrefab = ResourceMan.ResMan.Instance.LoadObjectWithContext<GameObject>(entry.themeContext, data.entranceModelPath);
                entry.entranceAssetPool = new AssetPool(tunnelPrefab, 2, transform);
                // The pool is brought to its instance count right away, during Initialise.
                entry.entranceAssetPool.UpdateInstanceCountImmediately();
                tempTunnelData.Add(entry);
            }
        }
        tunnelData = tempTunnelData.ToArray();
    }

    /// <summary>
    /// Drops each pool's target count to zero and applies it immediately; this needs Initialise to
    /// have run, since tunnelData is read.
    /// </summary>
    public void OnDestroy()
    {
        for (int i = 0; i < tunnelData.Length; ++i)
        {
            tunnelData[i].entranceAssetPool.targetInstanceCount = 0;
            tunnelData[i].entranceAssetPool.UpdateInstanceCountImmediately();
        }
        tunnelData = null;
    }

    public void PushState(float pTransitionLength, EndlessThemeDescriptor pStartTheme, System.Action<EndlessThemeDescriptor> pOnThemeSelected, Mode pForceMode = Mode.None)
    {
        transitionLength = pTransitionLength;
        startTheme = pStartTheme;
        // Shuffles in place, so tunnel ids 0 and 1 map to different random sub-themes on each
        // push.
        Random_Shuffle.Shuffle(tunnelData);
		forceMode = pForceMode;
        themeSelectedAction = pOnThemeSelected;

        stateStack.PushState(this);
    }

    public override void OnPush()
    {
        base.OnPush();

        state = eState.DequeueingTrack;
		mode = Mode.None;
        bossStartPending = false;

        // These static event subscriptions are removed in OnPop; each push must be matched by a
        // pop, or the handlers stay attached.
        ThemeSelectTrigger.OnThemeSelected += OnTunnelEntered;
        ThemeSelectTrigger.OnBossSelected += OnBossSelected;

        ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc += GetTunnelEntranceModel;
    }

    public override void OnPop()
    {
        base.OnPop();

        ThemeSelectTrigger.OnThemeSelected -= OnTunnelEntered;
        ThemeSelectTrigger.OnBossSelected -= OnBossSelected;

        ThemeTunnelPlaceholder.GetTunnelEntranceModelFunc -= GetTunnelEntranceModel;

        // Cleared so a stale callback cannot fire after the state has left the stack.
        themeSelectedAction = null;
    }
    
    protected override bool EnqueueTracks()
    {
        if (state == eState.DequeueingTrack)
        {
            // Add this before the tunnel if the track queue is empty
            if( target.trackQueue.count == 0 && GetTrackShortageAhead() > 0 )
            {
                AddTransitionEntryTracks();
                return false;
            }
        }

        return true;
    }

    // If the player completes a sag on the way, they'll have to
    // re-collect the letters to unlock the path again. 
    public static void ResetLetterPickups()
    {
        // Delete nextDailyWord
        for (int i = 0; i < kBossUnlockKeys.Length; i++)
        {
            // Uses the User settings store when it exists, otherwise deletes the keys straight
            // from PlayerPrefs.
            if (SingletonMonoBehaviour<User>.Instance != null)
            {
                SingletonMonoBehaviour<User>.Instance.DeleteKey(kBossUnlockKeys[i]);
            }
            else
            {
                PlayerPrefs.DeleteKey(kBossUnlockKeys[i]);
            }
        }
    }

    /// <summary>
    /// Checks what the current mode will be without having to create an entirely new state.
    /// This is so that the start theme can show you dem letters.
    /// </summary>
    public static Mode GetPendingMode()
    {
        // Boss modes need the boss unlocked and no boss played yet this run.
        if (Scylla.Instance.IsUnlocked() &&
            GameController.Instance.BossPlayCounterThisRun == 0)                  // Only unlock boss once per session
        {
            // Check if we have shown the unlocked boss for the current day
            int lastShownDay;
            // A missing setting counts as -1, so it never matches a real day.
            if (!GetUserSetting(kKey_LastBossUnlockedDay, out lastShownDay))
            {
                lastShownDay = -1;
            }

            // A saved day of 120 with a word day of 120 gives BossNormal; a word day of 121 gives
            // BossUnlocked.
            if (lastShownDay == LetterPickupManager.Instance.WordDayOfYear)
            {
                return Mode.BossNormal;
            }
            else
            {
                return Mode.BossUnlocked;
            }
        }
        return Mode.ThemeTransition;
    }

    private void AddTransitionEntryTracks()
    {
		// A forced mode from PushState overrides the pending-mode check.
		if (forceMode == Mode.None)
		{
			mode = GetPendingMode();
		}
		else
		{
			mode = forceMode;
		}

        // Enqueue the entrance and instance tracks
        EndlessTrackCriteriaData track;
        switch (mode)
        {
            case Mode.BossNormal:
                track = data.entryTrackBoss;
                break;
            case Mode.BossUnlocked:
                track = data.entryTrackBossUnlocked;
                break;
            case Mode.ThemeTransition:
            // None falls through here, so it gets the transition-only entry track.
            default:
                track = data.entryTrackTransitionOnly;
                break;
        }

        int pTrackCount = 0;
        // The entry track is tagged with the start theme and the package's transition effect.
        target.EnqueueTrack(
            ref pTrackCount,
            new EndlessTrackNodeData() { themeDescriptor = startTheme, renderTransitionEffectName = target.themePackage.transitionEffectsName },
            track);
        state = eState.TunnelSelect;
    }
    // Threshold: when the tunnel starts to move up out of the track.
    public void OnThemeSelect(Collider lCollider)
    {
        // Collider names ending in "1" pick tunnel 1; every other name picks tunnel 0.
        if (lCollider.name.EndsWith("0"))
        {
            OnTunnelEntered(0);
        }
        else if (lCollider.name.EndsWith("1"))
        {
            OnTunnelEntered(1);
        }
        else 
        {
            OnTunnelEntered(0);
        }
    }

    /// <summary>
    /// Save that we shown this boss round already
    /// </summary>
    private void SaveShownBossDay()
    {
        // Only save if not triggered by pre-game trigger
        if (forceMode == Mode.None &&
            mode == Mode.BossUnlocked)
        {
            SetUserSetting(kKey_LastBossUnlockedDay, LetterPickupManager.Instance.WordDayOfYear);
        }
        
    }

	public void OnTunnelEntered(int pTunnelId)
    {
        SaveShownBossDay();

        // This local shadows the data field, so the state data is reached through this.data below.
        var data = tunnelData[pTunnelId];
        
        if(transitionLength == -1)
        {
            Debug.LogError("[Track] transitionLength has not been set. It should be set when pushed.", this.gameObject);
        }

        var bend = CameraController.Instance.trackCurveAnimator;
        // Tunnel 0 bends the yz plane by -maxBendYZ and tunnel 1 by +maxBendYZ.
        bend.EnqueueBend(TrackCurveAnimator.BendPlane.yz, ((pTunnelId == 0) ? -1 : 1) * maxBendYZ);
        // Reads the current xz bend, then queues a swing to -this.data.maxBendXZ followed by a
        // return to that value.
        float pDir = bend.GetBendState(TrackCurveAnimator.BendPlane.xz).bend;
        bend.EnqueueBend(TrackCurveAnimator.BendPlane.xz, -this.data.maxBendXZ);
        bend.EnqueueBend(TrackCurveAnimator.BendPlane.xz, pDir);

        // Save the theme 
        EndlessState.SaveTheme(data.themeDescriptor);

        if(themeSelectedAction != null)
        {
            themeSelectedAction(data.themeDescriptor);
        }

        // This state is popped before the load state is pushed, so the load state goes onto the
        // stack after this one leaves it.
        stateStack.PopState();


        // Tunnel 0 means the left tunnel track, and the tunnel's entry offset becomes the load
        // state's initial track offset.
        target.themeLoadState.PushState(transitionLength, (pTunnelId == 0), startTheme, data.themeDescriptor, this.data.entryTrackOutputOffsets[pTunnelId]);
	}

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();

        // The boss start is deferred from the trigger event to the next foreground update, where
        // the day is saved, the boss started, the xz bend queued and the state popped.
        if(bossStartPending)
        {
            SaveShownBossDay();
            GameController.Instance.StartBoss();

            var bend = CameraController.Instance.trackCurveAnimator;
            bend.EnqueueBend(TrackCurveAnimator.BendPlane.xz, -maxBendXZ);

            stateStack.PopState();
            bossStartPending = false;

        }
    }
    public void OnBossSelected()
    {
        // Only raises the flag; the work happens in UpdateStateForeground.
        bossStartPending = true;
    }

    private AssetToken GetTunnelEntranceModel(int pTunnelId)
    {
        // Indexes the shuffled tunnelData, so the entrance model shown for an id matches the theme
        // OnTunnelEntered picks for that id.
        return tunnelData[pTunnelId].entranceAssetPool.Take();
    }
}
