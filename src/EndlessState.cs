/*
 * Builds the endless-run track queue zone by zone and switches the theme at set distances. Each
 * EnqueueTracks call does one of three things: it waits while tracks are still queued, it runs a
 * theme transition, or it fills one zone whose length comes from the next ZoneDimensions entry.
 * The zone index advances and then holds at the last entry. The transition-dimension index also
 * holds at its last entry, while the transition order wraps around. When a zone would cross
 * nextThemeTransitionDistance, the zone is cut short and pendingThemeLoadState is set, so the next
 * call with an empty queue pushes the theme-select state. Starting tracks are added by
 * AddStartingTracks or its debug variant, and both end in TryDequeueTracks.
 */
using UnityEngine;

public class EndlessState : EndlessStateBase
{
	/// <summary>
	/// Fraction of a zone's approximate length below which the stretch left before a transition is
	/// dropped. For a 200 m zone the cut-off is 20 m.
	/// </summary>
	public const float kZoneMinimumPercent = 0.1f;

	// We return true/false depending on whether a layer was shortly enqueued.
	// Instead of internally calling TryDequeueTracks as up-stream calls, we call it in the parent.
	protected override bool EnqueueTracks()
	{
		// Enqueue Normally
		if (target.trackQueueCount > 0)
		{
			// Nothing is added while tracks remain queued. Returning false lets TryDequeueTracks
			// do this one dequeue and then stop looping.
			return false;
		}
		else if (forceThemeTransition != ThemeSelectState.Mode.None || pendingThemeLoadState)
		{
			// An intro track is queued only for a pending transition reached by distance. A forced
			// transition skips the intro track.
			if (forceThemeTransition == ThemeSelectState.Mode.None)
			{
				EnqueueTransitionIntroTrack(PeekTransitionDimensions());
			}

			// The queue's end distance is where the transition starts, so the pickup is blocked in
			// the stretch leading up to it.
			DisableTrollCopterForTransition(target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance));
			// The chosen theme goes to SetTheme, so tracks enqueued after the selection carry the
			// new descriptor in cachedNodeData.
			target.themeSelectState.PushState(PeekTransitionDimensions().transitionLength, currentTheme, (EndlessThemeDescriptor pChosenTheme) =>
              {
                  SetTheme(pChosenTheme);
              }, forceThemeTransition);
			
			// This still reads the current transition dimensions, because DequeueTransition has
			// not advanced yet. For example, a queue ending at 1200 with an exitZoneLength of 300
			// gives a next transition at 1500.
			float nextDistance = target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance) + PeekTransitionDimensions().exitZoneLength;
			DequeueTransition(nextDistance);
			pendingThemeLoadState = false;
			// In test mode the forced mode is kept, so every later call with an empty queue runs
			// another transition.
			if(!testThemeTransitions)
			{
				forceThemeTransition = ThemeSelectState.Mode.None;
			}
			return false;
		}

		int layersEnqueued = 0;
		// Returns the entry at the old index and then advances the index.
		ZoneDimensions zoneDimension = DequeueZoneDimension();

		float curDistance = target.FindDistanceAtEndOfQueue(eDistanceType.DifficultyDistance);
		float endDistance = curDistance + zoneDimension.approxZoneLength;

		// Midpoint between the previous and next transition. With 0 and 1000 the midpoint is 500,
		// so a zone running from 400 to 600 triggers the midway track.
		float midDistance = Mathf.Lerp(lastThemeTransitionDistance, nextThemeTransitionDistance, 0.5f);
		bool triggerMidwayTrack = PeekTransitionDimensions().useMidwayTrack && curDistance < midDistance && midDistance < endDistance;

		// Has a theme transition Happened?
		if (endDistance > nextThemeTransitionDistance)
		{
			var transitionDim = PeekTransitionDimensions();
			if (DebugUtil.enabled)
			{
				ResourceMan.Context themeContext = target.trackQueue.count > 0 ? target.trackQueue.PeekBack().themeContext : target.builder.activeTracks[target.builder.activeTracks.Count - 1].themeContext;
			}

			// Get distance travelled into current theme
			float lengthIntoCurrentTheme = nextThemeTransitionDistance - curDistance;
			// The zone already starts past the transition, so there is no stretch left in the
			// current theme.
			if (lengthIntoCurrentTheme < 0)
			{
				lengthIntoCurrentTheme = 0;
			}
			bool doExitZone = true;
			// The value is the stretch left before the transition, not the distance already
			// travelled. For a 200 m zone, 15 m left falls under the 20 m cut-off: it becomes 0
			// and the midway track is disabled through !doExitZone.
			if(lengthIntoCurrentTheme <= zoneDimension.approxZoneLength * kZoneMinimumPercent)
			{
				lengthIntoCurrentTheme = 0;
				doExitZone = false;
			}
			// At 90% or more of the zone, the full zone length is used. For a 200 m zone, anything
			// from 180 m up becomes 200.
			if(lengthIntoCurrentTheme >= zoneDimension.approxZoneLength * 0.9f)
			{
				lengthIntoCurrentTheme = zoneDimension.approxZoneLength;
			}
			float amountLayered = 0;
			float targetLength = lengthIntoCurrentTheme;
			amountLayered = EnqueueZoneTracks(ref layersEnqueued, zoneDimension, PeekTransitionDimensions(), targetLength, !doExitZone);
			// The transition branch above runs on a later call, once the queue has drained to
			// zero.
			pendingThemeLoadState = true;
		}
		else
		{
			// The argument is the disable flag, so the midway track is allowed only in the zone
			// that spans the midpoint.
			bool allowExitTrack = !triggerMidwayTrack;
			EnqueueZoneTracks(ref layersEnqueued, zoneDimension, PeekTransitionDimensions(), -1, allowExitTrack);
		}

		// True tells TryDequeueTracks it may keep looping.
		return true;
	}

	public void ResetDistanceInTheme()
	{
		// AddStartingTracks compares distanceInTheme against the initial maximum, so this reset
		// means no transitions get skipped on the next start.
		SingletonMonoBehaviour<GameController>.Instance.stats.distanceInTheme = data.intialTransitionDistanceMax;
	}

	public EndlessThemeDescriptor currentTheme { get { return _currentTheme; } private set { _currentTheme = value; } }

	// ZONE DIMENSIONS
	public int zoneDimIdx { get { return _zoneDimIdx; } }

	// TRANSITION DIMENSIONS
	public int transitionDimIdx { get { return _transitionDimIdx; } }
	public int transitionOrderIdx { get { return _transitionOrderIdx; } }

	/// <summary>
	/// When not None, the next EnqueueTracks call with an empty queue runs a transition in this
	/// mode and skips the intro track.
	/// </summary>
	public ThemeSelectState.Mode forceThemeTransition = ThemeSelectState.Mode.None;

	[SerializeField]
	bool debugIgnoreRepeatingZoneLayers = false;
	[SerializeField] EndlessThemeDescriptor _currentTheme = null;

	/// <summary>
	/// Rebuilt by SetTheme. It is handed to every enqueue call as the track user data carrying the
	/// theme descriptor.
	/// </summary>
	EndlessTrackNodeData cachedNodeData;

	/// <summary>
	/// _zoneDimIdx is the entry the next DequeueZoneDimension returns, and _zoneDimIdxPrev is the
	/// one it last returned. Both stay -1 until ResetZonesAndTransitions runs.
	/// </summary>
	[HeaderAttribute("Zones")]
	[SerializeField]
	private int _zoneDimIdx = -1;
	[SerializeField]
	private int _zoneDimIdxPrev = -1;

	// is uninitialized -1 before the first transition.
	[SerializeField]
	int transitionCount = -1;

	[SerializeField]
	int _transitionDimIdx = -1;
	[SerializeField]
	int _transitionOrderIdx = -1;

	/// <summary>
	/// Difficulty distances that bracket the current theme. The next value is where the theme ends,
	/// and the last value is only used for the midpoint.
	/// </summary>
	[HeaderAttribute("Transitions")]
	[SerializeField]
	float nextThemeTransitionDistance = 0;
	[SerializeField]
	float lastThemeTransitionDistance = 0;

	int _bossRunCount = 0;

	[SerializeField]
	bool testThemeTransitions;
	
	[SerializeField]
	protected EndlessStateData data;

	/// <summary>
	/// Set by the word-complete event and consumed on the next UpdateStateForeground.
	/// </summary>
	bool pendingDailyWordCheck = false;
	
	public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, EndlessStateData pData)
	{
		base.Initialise(pTarget, pStateStack);
		data = pData;
	}

	/// <summary>
	/// The theme is set before the push so that SetupTheme, called from OnPush, reads the chosen
	/// descriptor.
	/// </summary>
	public void PushState(EndlessThemeDescriptor pThemeInfo)
	{
		SetTheme(pThemeInfo);
		stateStack.PushState(this);
	}

	public void PushStateDebug()
	{
    }
	/// <summary>
	/// Replaces both the theme and the node data object passed to later enqueues.
	/// </summary>
	public void SetTheme(EndlessThemeDescriptor pDescriptor)
	{
		currentTheme = pDescriptor;
		cachedNodeData = new EndlessTrackNodeData() { themeDescriptor = pDescriptor };
	}

	/// <summary>
	/// Manual and tutorial layers are always excluded. So are layers needing the bend direction the
	/// curve is not in: a negative yz bend excludes RequiresBendRight, and zero or positive
	/// excludes RequiresBendLeft.
	/// </summary>
	public LayerCategory GetBendExcludeCategories()
	{
		LayerCategory result = LayerCategory.ManuallyAdded | LayerCategory.Tutorial;
		if (SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.GetBendState(TrackCurveAnimator.BendPlane.yz).bend < 0)
		{
			result |= LayerCategory.RequiresBendRight;
		}
		else
		{
			result |= LayerCategory.RequiresBendLeft;
		}
		return result;
	}

	public TrackCategory GetEndlessTrackCatsExclude()
	{
		// We want to exclude TrackCats that aren't added through LayerItem, which is... everything at the moment.
		return TrackCategory.ManuallyAdded;
	}

	public override void OnPush()
	{
		base.OnPush();
		
		// Indices return to their first entries before the transition distances are zeroed and the
		// theme effects run.
		ResetZonesAndTransitions();
		SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.SetBend(TrackCurveAnimator.BendPlane.yz, -data.maxTrackBendYZ);
		SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.SetBend(TrackCurveAnimator.BendPlane.xz, -data.maxTrackBendXZ);
		
		lastThemeTransitionDistance = 0;
		nextThemeTransitionDistance = 0;

		SetupTheme();

		// Paired with the unsubscribe in OnPop, so the handler is only attached while the state is
		// on the stack.
		SingletonMonoBehaviour<LetterPickupManager>.Instance.OnWordComplete += OnDailyWordComplete;
	}

	public override void OnPop()
	{
		base.OnPop();
		ResetDistanceInTheme();

		SingletonMonoBehaviour<LetterPickupManager>.Instance.OnWordComplete -= OnDailyWordComplete;

		// Clears a check that would otherwise fire after the state is pushed again.
		pendingDailyWordCheck = false;
	}

	/// <summary>
	/// Only records the event. The transition is forced later in UpdateStateForeground.
	/// </summary>
	public void OnDailyWordComplete()
	{
		if (ThemeSelectState.GetPendingMode() == ThemeSelectState.Mode.BossUnlocked)
		{
			pendingDailyWordCheck = true;
		}
	}

	bool pendingThemeLoadState = false;

	public override void UpdateStateForeground()
	{
		base.UpdateStateForeground();
		if (pendingDailyWordCheck)
		{
			pendingDailyWordCheck = false;
			// The pending mode is checked again because it may have changed between the event and
			// this update.
			if (ThemeSelectState.GetPendingMode() == ThemeSelectState.Mode.BossUnlocked)
			{
				ForceThemeTransitionASAP();
			}
		}
	}

	public void ForceThemeTransitionASAP()
	{
		if (target.trackQueueCount > 0)
		{
            MoonBug.Log("[Track] Forcing Boss. Clearing " + target.trackQueueCount + " tracks from the queue", Application.isEditor);
			if(DebugUtil.enabled)
			{
				float distanceFromHugo = target.FindLengthFromHugoToEndOfActiveTracks(eDistanceType.DifficultyDistance);
				System.Text.StringBuilder logMessage = new System.Text.StringBuilder("[Track] Forcing Transition after letter pickup in " + distanceFromHugo + " meters from Hugo. Replacing " + target.trackQueueCount + " Queued tracks:\n");
				for (int i = 0; i < target.trackQueueCount; ++i)
				{
					logMessage.AppendLine(" " + ResourceMan.ResMan.PrettyAssetName(target.trackQueue[i].laneitem));
				}
			}
		}
		// With the queue emptied, the next EnqueueTracks goes straight to the transition branch,
		// including the intro track.
		target.ClearQueue();
		pendingThemeLoadState = true;
	}

	public static void SaveTheme(EndlessThemeDescriptor pDescriptor)
	{
		// Transition themes are never saved, so a restart resumes a regular theme.
		if( !pDescriptor.isTransition )
        {
			SingletonMonoBehaviour<User>.Instance.SetSetting("Endless.EndlessState.currentTheme.v2", pDescriptor.ToJson());
		}
	}

	public static bool TryGetSavedTheme(out EndlessThemeDescriptor pDescriptor)
	{
		// The out value is never null; when no non-empty setting exists it stays a freshly
		// constructed descriptor and false is returned.
		pDescriptor = new EndlessThemeDescriptor();
		string lJson;
		if (SingletonMonoBehaviour<User>.Instance.GetSetting("Endless.EndlessState.currentTheme.v2", out lJson)
			&& !string.IsNullOrEmpty(lJson))
		{
			pDescriptor.FromJson(lJson);
			return true;
		}

		return false;
	}

	/// <summary>
	/// With three entries and a fresh reset, this returns entries 0, 1, 2, 2, 2…, because the index
	/// is clamped at the last entry.
	/// </summary>
	ZoneDimensions DequeueZoneDimension()
	{
		_zoneDimIdxPrev = _zoneDimIdx;
		_zoneDimIdx = Mathf.Min(_zoneDimIdx + 1, data.zoneDimensions.Count - 1);
		if (_zoneDimIdxPrev < data.zoneDimensions.Count)
			return data.zoneDimensions[_zoneDimIdxPrev];
		return null;
	}

	/// <summary>
	/// Returns the entry the next DequeueZoneDimension will return.
	/// </summary>
	public ZoneDimensions PeekZoneDimension()
	{
		return data.zoneDimensions[_zoneDimIdx];
	}

	public ZoneDimensions PeekPreviousZoneDimension()
	{
		// -1 means nothing has been dequeued since the last reset.
		if(_zoneDimIdxPrev == -1)
		{
			return null;
		}
		return data.zoneDimensions[_zoneDimIdxPrev];
	}


	public EndlessStateData.TransitionData PeekTransitionOrder()
	{
		return data.transitionOrder[_transitionOrderIdx];
	}

	TransitionDimensions PeekTransitionDimensions()
	{
		return data.transitionDimensions[_transitionDimIdx];
	}

	/// <summary>
	/// The order index wraps and the dimension index clamps. With three orders the order index runs
	/// 0, 1, 2, 0, while the dimension index stops at the last entry.
	/// </summary>
	void DequeueTransition(float pNextThemeTransitionDistance)
	{
		SetNextTransitionDistance(pNextThemeTransitionDistance);
		transitionCount++;
		_transitionOrderIdx++;

		if(_transitionOrderIdx >= data.transitionOrder.Length)
		{
			_transitionOrderIdx = 0;
		}
		_transitionDimIdx = Mathf.Min(_transitionDimIdx + 1, data.transitionDimensions.Length - 1);
	}

	/// <summary>
	/// The old next distance becomes the last distance before the new one is stored. This is how
	/// the midpoint in EnqueueTracks is kept.
	/// </summary>
	void SetNextTransitionDistance(float pTransitionDistance)
	{
		if (testThemeTransitions)
		{
			// In test mode the argument is ignored, and transitions are spaced a fixed 700 after
			// the previous one.
			pTransitionDistance = lastThemeTransitionDistance + 300 + 400;
		}

		lastThemeTransitionDistance = nextThemeTransitionDistance;
		nextThemeTransitionDistance = pTransitionDistance;
	}

	/// <summary>
	/// The distance flown is the upgraded duration times the speed at the transition. For example,
	/// 10 s at 20 m/s is 200 m, so a transition at 1000 passes 800 and 300 (200 plus 100 slack).
	/// </summary>
	void DisableTrollCopterForTransition(float pTransitionDistance)
	{
		float trollCopterDuration = SingletonMonoBehaviour<PickupManager>.Instance.GetUpgradedDuration(ePickups.Trollcopter);
		float speedAtRampDistance = target.EvaluateSpeedAtDistance(pTransitionDistance);
		float trollCopterDistance = trollCopterDuration * speedAtRampDistance;
		// Note: currently using some safety slack of 100m
		SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.AddDisabledDistanceRangeForPickup(ePickups.Trollcopter, pTransitionDistance - trollCopterDistance, trollCopterDistance + 100);
	}

	#region DEBUG_START

	[System.Serializable]
	public class DebugStartData
	{
		[ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems/", ".prefab")]
		public string testLaneitem;
		public TrackSectionListData testTrackList;
		public EndlessTransitionCriteria themeChangeTransition;
		public EndlessTrackCriteriaData testCriteria;
	}

	public enum DebugStartMode
	{
		Default,
		Transition,
		BossNormal,
		BossUnlocked,
		TestLaneItem,
		TestThemeTransitions,
		TestCriteria,
		TestTrackList
	}

	/// <summary>
	/// Queues one start track without dequeuing any transition, then either forces a transition
	/// mode and returns, or queues the chosen test content.
	/// </summary>
	public void AddStartingTracksDebug(DebugStartData pStartData, DebugStartMode pDebugMode)
	{
		SetNextTransitionDistance(data.intialTransitionDistanceMax);
		int tracksEnqueued = 0;
		EnqueueStartTrack(ref tracksEnqueued, data.startTrackCriteria, data.intialTransitionDistanceMin);
		
		forceThemeTransition = ThemeSelectState.Mode.None;
		string laneitem = null;
		EndlessTransitionCriteria transition = null;
		TrackSectionListData tracklist = null;
		EndlessTrackCriteriaData criteria = null;
		switch (pDebugMode)
		{
			case DebugStartMode.Transition:
                forceThemeTransition = ThemeSelectState.Mode.ThemeTransition;
                TryDequeueTracks();
                return;
			case DebugStartMode.BossNormal:
				forceThemeTransition = ThemeSelectState.Mode.BossNormal;
				TryDequeueTracks();
				return;
			case DebugStartMode.BossUnlocked:
				forceThemeTransition = ThemeSelectState.Mode.BossUnlocked;
				TryDequeueTracks();
				return;
			case DebugStartMode.TestThemeTransitions:
				forceThemeTransition = ThemeSelectState.Mode.BossNormal;
				// Keeps the forced mode after each transition and switches to the fixed 700
				// spacing in SetNextTransitionDistance.
				testThemeTransitions = true;
				TryDequeueTracks();
				return;
			case DebugStartMode.TestLaneItem:
				laneitem = pStartData.testLaneitem;
				break;
			case DebugStartMode.TestTrackList:
				tracklist = pStartData.testTrackList;
				break;
			case DebugStartMode.TestCriteria:
				criteria = pStartData.testCriteria;
				break;
		}

		if (laneitem != null)
		{
			target.EnqueueTrack(
				ref tracksEnqueued,
				cachedNodeData,
				pQueueTargetLength: -1,
				pQueueTargetCount: 32,
				pLaneItemsRequire: 0,
				pLaneItemsExclude: 0,
				pLaneItemPathContains: laneitem);
		}
		else if (transition != null)
		{
			target.EnqueueTransition(ref tracksEnqueued, transition, 500);
		}
		else if (tracklist != null)
		{
			target.EnqueueTestTracks(
				ref tracksEnqueued,
				cachedNodeData,
				tracklist
			);
		}
		else if (criteria != null)
		{
			target.EnqueueTrack(
				ref tracksEnqueued,
				cachedNodeData,
				criteria,
				-1,
				60);
		}
		else
		{
			Debug.LogError("No debug data provided for debugmode: " + pDebugMode, data.gameObject);
		}
		// Moves queued tracks into the builder, running EnqueueTracks as the shortage requires.
		TryDequeueTracks();
	}
	#endregion

	#region START
	public enum StartMode
	{
		NewGame,
		Tutorial
	}
	
	// Called when EndlessTrackController is first enabled.
	public void AddStartingTracks(StartMode pStartMode)
	{
		// Skips the skippable transitions that the saved distanceInTheme already lies past. For
		// example, with a maximum of 500, a saved 1400 and two skippable transitions of 200+300
		// each, the total grows to 1000 and then 1500, and two are skipped.
		float tmpIterationDist = data.intialTransitionDistanceMax;
		TransitionDimensions[] transitions = data.transitionDimensions;
		int transitionIndicesToDequeue = 0;
		while (SingletonMonoBehaviour<GameController>.Instance.stats.distanceInTheme > tmpIterationDist && transitions[transitionIndicesToDequeue].isSkippable)
		{
			tmpIterationDist += transitions[transitionIndicesToDequeue].transitionLength;
			tmpIterationDist += transitions[transitionIndicesToDequeue].exitZoneLength;
			transitionIndicesToDequeue++;
		}

		int trackCountBeforeTransition = 0;
		SetNextTransitionDistance(data.intialTransitionDistanceMax);
		// In that example the first transition lands max(min, 1500 − 1400 = 100) past the start,
		// after the two transitions are dequeued.
		float distanceToTransition = EnqueueStartTrack(ref trackCountBeforeTransition, data.startTrackCriteria, Mathf.Max(data.intialTransitionDistanceMin, tmpIterationDist - SingletonMonoBehaviour<GameController>.Instance.stats.distanceInTheme), transitionIndicesToDequeue);
		if (pStartMode == StartMode.Tutorial)
		{
			target.EnqueueTestTracks(ref trackCountBeforeTransition, cachedNodeData, data.tutorialTracks);
		}
		TryDequeueTracks();
	}

	void SetupTheme()
	{
		// Applies the sub-theme's texture replacements and effect for the controller's theme
		// package.
		var subTheme = currentTheme.GetSubTheme(target.themePackage);
		subTheme.ApplyTextureReplacementsImmediately();		
		SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect(subTheme.effectsName, null, false, 0, 0);
	}

	float EnqueueStartTrack(ref int pTracksAdded, EndlessTrackCriteriaData pCriteria, float pFirstThemeTransitionDistance, int pFirstTransitionIndex = 0)
	{
		// Dequeue until we reach the first transition for this round of track enqueuing
		for (int i = pFirstTransitionIndex; i-- > 0;)
		{
			DequeueTransition(pFirstThemeTransitionDistance);
		}

		// The queue count is recorded first so only tracks added here get alternate themes.
		int startTracksEnqueued = target.trackQueueCount;

		float amountLayered = 0;
		amountLayered += target.EnqueueTrack(
			ref pTracksAdded,
			cachedNodeData,
			pCriteria,
			-1,
			1);
		IntersperseAltThemes(startTracksEnqueued);

		return amountLayered;
	}

	/// <summary>
	/// Parity uses the absolute queue index, not the offset from queueStartId. Starting at 3, items
	/// 4, 6 and so on get the alt-flagged descriptor and the alt theme context.
	/// </summary>
	void IntersperseAltThemes(int queueStartId)
	{
		for (int i = queueStartId; i < target.trackQueue.count; i++)
		{
			if ((i & 0x1) == 0)
			{
				var trackData = (EndlessTrackNodeData)target.trackQueue[i].userData;
				trackData.themeDescriptor = EndlessThemeDescriptor.CreateTheme(trackData.themeDescriptor.themeIndex, trackData.themeDescriptor.subThemeIndex, true);
				target.trackQueue[i].themeContext = trackData.themeDescriptor.GetSubTheme(target.themePackage).themeContextAlt;
			}
		}
	}
	#endregion

	#region ENQUEUE

	/// <summary>
	/// Works in up to three passes: an optional single midway track, thin tracks filling the
	/// remaining length (set pieces and spacers excluded), and up to one spacer per track added so
	/// far. The spacers are then woven between those tracks, and the midway track is moved toward
	/// the middle.
	/// </summary>
	float EnqueueZoneTracks(
		ref int pTracksAdded,
		ZoneDimensions pZoneDim,
		TransitionDimensions pTransitionDim,
		float pTargetLengthOverride = -1,
		bool pDisableMidwayTrack = false)
	{
		float amountLayered = 0;
		var queueCountStart = target.trackQueueCount;
		// -1 means the full zone length. The transition branch can pass 0, which leaves the thin
		// tracks no target length.
		float targetLength = pTargetLengthOverride == -1 ? pZoneDim.approxZoneLength : pTargetLengthOverride;
		float targetLengthRemaining = targetLength;
		TrackQueueItem refactorTrack = null;

		// Transition Midway Track for Junctions
		if (pTransitionDim.useMidwayTrack && !pDisableMidwayTrack)
		{
			int layersAdded = 0;
			float amountInCurrentTheme = target.queueConstructor.EnqueueTracks(
				ref target.trackQueue,
				ref layersAdded,
				target.rand,
				target.builder,
				cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage),
				-1,
				1,
				TrackCategory.Random, // Set Pieces tolerate a large number of CATS, including a lot that we don't want
				 GetEndlessTrackCatsExclude(),
				QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
				 pTransitionDim.midwayLaneItemRequirements, 
				 pTransitionDim.midwayLaneItemExclusions | GetBendExcludeCategories() | LayerCategory.TrackSpacer,
				0,
				GetBendExcludeCategories(),
				0,
				GetBendExcludeCategories(),
				0,
				GetBendExcludeCategories(),
				null,
				null,
				null,
				cachedNodeData,
				QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable
			);
			if (layersAdded == 0)
			{
				MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension", false);
			}
			else
			{
				targetLengthRemaining -= amountInCurrentTheme;
				amountLayered += amountInCurrentTheme;
				// The midway track is kept by reference so it can be found again after the moves
				// below.
				refactorTrack = target.trackQueue.PeekBack();
			}
		}
		
		// Thin Tracks Section
		float thinTrackTargetLength = targetLengthRemaining;
		int thinTrackLayersAdded = 0;
		var thinTrackErrorReport = (QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable);
		float thinTrackAmountLayered = target.queueConstructor.EnqueueTracks(
			ref target.trackQueue,
			ref thinTrackLayersAdded,
			target.rand,
			target.builder,
			cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage),
			thinTrackTargetLength,
			-1,
			TrackCategory.Random, // Set Pieces tolerate a large number of CATS, including a lot that we don't want
			GetEndlessTrackCatsExclude(),
			QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
			pZoneDim.laneItemsRequire,
			pZoneDim.laneItemsExclude | GetBendExcludeCategories() | LayerCategory.TrackSpacer | LayerCategory.SetPiece,
			0,
			GetBendExcludeCategories(),
			0,
			GetBendExcludeCategories(),
			0,
			GetBendExcludeCategories(),
			null,
			null,
			null,
			cachedNodeData,
			thinTrackErrorReport
		);
		targetLengthRemaining -= thinTrackAmountLayered;
		amountLayered += thinTrackAmountLayered;

		// Interspersion Tracks Section
		int interspersionTrackAddedcount = 0;
		int queueCountInterspersionStart = target.trackQueueCount;
		// Counts the midway track plus the thin tracks. That many spacers are requested so each
		// track can be followed by one.
		int queueCountAfterThinTitle = target.trackQueue.count - queueCountStart;
		if (!data.disableSpacers && queueCountAfterThinTitle > 0)
		{
			amountLayered += target.queueConstructor.EnqueueTracks(
				ref target.trackQueue,
				ref interspersionTrackAddedcount,
				target.rand,
				target.builder,
				cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage),
				-1,
				queueCountAfterThinTitle,
				0,
				GetEndlessTrackCatsExclude(),
				QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
				LayerCategory.TrackSpacer,
				pZoneDim.laneItemsExclude | GetBendExcludeCategories() | LayerCategory.SetPiece,
				0,
				GetBendExcludeCategories(),
				0,
				GetBendExcludeCategories(),
				0,
				GetBendExcludeCategories(),
				null,
				null,
				null,
				cachedNodeData
			);
		}

		// Reaccounting - Remove tracks, if Total Approx Length is over Target Length
		float totalApproxLength = 0;
		int skipTracks = -1;
		// Each pass moves the newest spacer from the end to queueCountStart+1+2i. With tracks A B
		// C and spacers S1 S2 S3, the queue becomes A S3 B C S1 S2, then A S3 B S2 C S1.
		for (int i = 0; i < interspersionTrackAddedcount; i++)
		{
			// Cache these every loop, as enqueuing to the end pushes stuff,
			var trackCount = target.trackQueue.count - 1;
			var layerIntersperseStart = queueCountStart + 1;
			target.trackQueue.Move(trackCount, layerIntersperseStart + (i * 2));

			// Account approx lengths
			totalApproxLength += target.trackQueue[layerIntersperseStart + (i * 2)].approxLength + target.trackQueue[trackCount].approxLength;

			// Set Skip level
			if (totalApproxLength > thinTrackTargetLength)
			{
				// Stops weaving once the running total passes the thin-track target, leaving any
				// remaining spacers at the end.
				skipTracks = trackCount + 1;
				break;
			}
		}
		if (skipTracks != -1)
		{
			// Trim overflow tracks
			int trackCount = target.trackQueue.count;
			for (int i = skipTracks; i < trackCount; i++)
			{
				target.trackQueue.PopBack();
			}
		}

		// Move mid-way track to secondary position, post thin tracks... and interspersed tracks if exist.
		if (refactorTrack != null)
		{
			int layer = target.trackQueue.IndexOf(refactorTrack);
			int queueCount = target.trackQueue.count;
			// Aims at one past half of the tracks added. Five new tracks from a start of 0 give
			// index 3.
			int index = 1 + ((queueCount - queueCountStart) / 2);

			// Fudge it for skipped tracks
			if (queueCount == 2 && index >= queueCount)
			{
				index = queueCount - 1;
			}
			target.trackQueue.Move(layer, index);
			if(interspersionTrackAddedcount > 0)
			{
				target.trackQueue.Move(layer, index);
			}
		}


		int tracksNowAdded = target.trackQueue.count - queueCountStart;

		// Set ThemeContexts
		IntersperseAltThemes(queueCountStart);

		// Adds the queue's net growth, including the midway track and spacers.
		pTracksAdded += tracksNowAdded;

		// Return amountLayered!
		return amountLayered;
	}

	/// <summary>
	/// Queues at most one track built from the transition's end requirements. It returns the length
	/// it added, or 0 when the transition has no end track.
	/// </summary>
	float EnqueueTransitionIntroTrack(TransitionDimensions pTransitionDim)
	{
		float layersAddedLength = 0;

		// Transition Intro Track for Setting things up like equipping items
		if (pTransitionDim.useTransitionEndTrack)
		{
			int layersAdded = 0;
			layersAddedLength = target.queueConstructor.EnqueueTracks(
			ref target.trackQueue,
			ref layersAdded,
			target.rand,
			target.builder,
			cachedNodeData.themeDescriptor.GetThemeContext(target.themePackage),
			-1,
			1,
			TrackCategory.Random, // Set Pieces tolerate a large number of CATS, including a lot that we don't want
			GetEndlessTrackCatsExclude(),
			QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
			 pTransitionDim.endLaneItemRequirements,
			 pTransitionDim.endLaneItemExclusions | GetBendExcludeCategories() | LayerCategory.TrackSpacer,
			0,
			GetBendExcludeCategories(),
			0,
			GetBendExcludeCategories(),
			0,
			GetBendExcludeCategories(),
			null,
			null,
			null,
			cachedNodeData,
			QueueConstructor.ErrorReport.NoLaneItemsAvailable | QueueConstructor.ErrorReport.NoTracksAvailable
		);
			if (layersAdded == 0)
			{
				MoonBug.Log("[TrackBuilder] No SetPieces found at current ZoneDimension", false);
			}
		}

		return layersAddedLength;
	}


	/// <summary>
	/// Replaces the -1 start values with the first entries. transitionCount also restarts at 0.
	/// </summary>
	void ResetZonesAndTransitions()
	{
		// Zones, fill a queue.
		_zoneDimIdx = 0;
		_zoneDimIdxPrev = -1;
		// Transitions, keep one in queue.
		_transitionOrderIdx = 0;
		_transitionDimIdx = 0;
		transitionCount = 0;
	}

	#endregion
}
