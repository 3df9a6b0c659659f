using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A very simple state that loads a theme that already exists in the story.
/// It places a transition track before this and waits for the train to be far enough away from its location to actually take effect.
/// </summary>
public class ThemeLoadState : EndlessStateBase
{

    [SerializeField]
    [Tooltip("When enabled, after every build step intialising the pools it will pause unity. Useful to check that not too many objects are being instantiated at once")]
    private bool debugBreakOnLoadFrames = false;
	private ThemeLoadStateData data;

	private float transitionLength = 0;
	private bool useLeftTunnelTrack = true;
    private EndlessThemeDescriptor unloadTheme = default(EndlessThemeDescriptor);
	private EndlessThemeDescriptor loadTheme = default(EndlessThemeDescriptor);
    private Vector2 initialTrackOffset;

	private float repeatTrackLengthAdded = 0;

	private enum State
	{
		None = -1,
		WaitForPrevThemeFinish = 0,
		Load,
		AddTunnelTracks,
	}
	private State state = State.None;
	private State nextState = State.None;

    private IEnumerator        loadJob         = null;

    private const float kCullPrevThemeDistance = 20f;
	
    /// <summary>
    /// Must run before PushState; PushState reads data for the lead-in and tunnel tracks and resets
    /// the state machine to None.
    /// </summary>
    public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, ThemeLoadStateData pData)
	{
        base.Initialise(pTarget, pStateStack);

		data = pData;
		state = State.None;
		nextState = State.None;
	}

    /// <summary>
    /// Stores the transition parameters and pushes this state; OnPush then schedules
    /// WaitForPrevThemeFinish, so the lead-in track is enqueued on the first ChangeState.
    /// </summary>
    public void PushState(float pTransitionLength, bool pUseLeftTunnelTrack, EndlessThemeDescriptor pUnloadTheme, EndlessThemeDescriptor pLoadTheme, Vector2 pInitialTrackOffset)
	{
		transitionLength = pTransitionLength;
		useLeftTunnelTrack = pUseLeftTunnelTrack;
		unloadTheme = pUnloadTheme;
		loadTheme = pLoadTheme;
        initialTrackOffset = pInitialTrackOffset;
		repeatTrackLengthAdded = 0;
		nextState = state = State.None;
        loadJob = null;

        stateStack.PushState(this);
	}

	public override void OnPush()
	{
		base.OnPush();
		SetNextState(State.WaitForPrevThemeFinish);
	}

	public override void OnPop()
	{
		base.OnPop();

        // if we are popped before we have finished everything up, then force the rest of the processing to happen synchronously.
        ForceFinishSynchronous();
	}

    /// <summary>
    /// Runs whatever is left of the load in one frame: skips the wait, starts the load job and
    /// drains it completely. AddTunnelTracks is never reached from here, so no exit track is
    /// enqueued on an early pop.
    /// </summary>
    private void ForceFinishSynchronous()
    {
        if (state == State.WaitForPrevThemeFinish)
        {
            SetNextState(State.Load);
            ChangeState();
        }

        if (state == State.Load && loadJob != null)
        {
            while (loadJob.MoveNext());
        }
    }

	private void SetNextState(State pNewState)
	{
		nextState = pNewState;
	}

	/// <summary>
	/// Enqueues track or creates the load job for a state that has just become current; called only
	/// from ChangeState.
	/// </summary>
	private void BeginState(State pNewState)
	{
		switch (pNewState)
		{
			case State.WaitForPrevThemeFinish:
				{
					int pCount = 0;
					target.EnqueueTrack(ref pCount, new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() }, useLeftTunnelTrack ? data.leadinLeftTunnel : data.leadinRightTunnel, -1f, 1);
					// The lead-in track is the last one queued, so it is placed at the offset of
					// the tunnel the player chose.
					target.trackQueue[target.trackQueueCount - 1].trackOffset = new Vector3(initialTrackOffset.x, initialTrackOffset.y);
				}
				break;

			case State.Load:
                loadJob = LoadJob(unloadTheme, loadTheme, target.themePackage, target, new YieldTimer(data.yieldTime));
				break;

			case State.AddTunnelTracks:
				{
					// Any track space left over needs filling 
					int pCount = 0;
					{
						// Tops the tunnel up to transitionLength with repeat track. For example,
						// 100 requested with 60 already added during Load gives 40 more; nothing
						// is added when the load already filled it.
						float remainingLength = transitionLength - repeatTrackLengthAdded;
						if (remainingLength > 0)
						{
							target.EnqueueTrack(ref pCount, new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() }, useLeftTunnelTrack ? data.tunnelTrackLeft.repeatTrack : data.tunnelTrackRight.repeatTrack, remainingLength, -1);
						}
					}

					target.EnqueueTrack(
						ref pCount,
						new EndlessTrackNodeData() { themeDescriptor = loadTheme, renderTransitionEffectName = loadTheme.GetSubTheme(target.themePackage).effectsName },
						useLeftTunnelTrack ? data.tunnelTrackLeft.exitTrack : data.tunnelTrackRight.exitTrack, -1f, 1);
				}
				break;
		}
	}

	private void EndState(State pState)
	{
		switch (pState)
		{
			case State.Load:
				loadJob = null;
				break;
		}
	}

    [System.Diagnostics.Conditional("FIND_BUG_ARN_983")]
    private static void LogBug983(string pMsg)
    {
        MoonBug.Log("BUG 983" + pMsg);
    }

	/// <summary>
	/// Unloads the old sub-theme's textures, applies the new one's, then rebuilds the pools only
	/// when the theme index changes. Switching sub-theme inside the same theme keeps the pools.
	/// </summary>
	private static IEnumerator LoadJob(
		EndlessThemeDescriptor pUnloadTheme,
		EndlessThemeDescriptor pLoadTheme,
		EndlessThemePackage pThemePackage,
		EndlessTrackController pController,
		YieldTimer pYieldTimer)
	{
        if (pUnloadTheme.themeIndex != pLoadTheme.themeIndex || pUnloadTheme.subThemeIndex != pLoadTheme.subThemeIndex)
        {
            var unloadJob = pUnloadTheme.GetSubTheme(pThemePackage).UnloadTextureReplacements(pYieldTimer);
            while (unloadJob.MoveNext())
            {
                // The unload loop yields on every step, regardless of the timer, to spread the
                // unload over frames.
                yield return new WaitForSeconds(0f);
                pYieldTimer.ResumedFromYield();
            }
        }
        {
            var loadJob = pLoadTheme.GetSubTheme(pThemePackage).ApplyTextureReplacements(pYieldTimer);
            while (loadJob.MoveNext())
            {
                if (pYieldTimer.ShouldYield())
                {
                    yield return loadJob.Current;
                    pYieldTimer.ResumedFromYield();
                }
            }
        }
		if (pUnloadTheme.themeIndex != pLoadTheme.themeIndex)
		{
            var updatePoolsJob = pController.UpdatePoolsForTheme(pLoadTheme.themeIndex, false, pYieldTimer, null);
			while (updatePoolsJob.MoveNext())
			{
				if (pYieldTimer.ShouldYield())
				{
					yield return updatePoolsJob.Current;
					pYieldTimer.ResumedFromYield();
				}
			}
		}
	}

	private static void DebugLog(string pMsg, Object pContext = null)
	{
        MoonBug.Log(pMsg);
	}

	private static void DebugLogError(string pMsg, Object pContext = null)
	{
        MoonBug.LogError(pMsg);
	}

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();

        switch (state)
        {
            case State.WaitForPrevThemeFinish:
                // Count the amount of track that is ahead of the train
                // once it reaches a certain level, force cull previous track and move onto loading up the track.
                var previousNode = target.builder.current;
                // Waits until the train is inside the transition track before culling the previous
                // theme, so track still in use is not culled.
                if (previousNode.GetEndlessUserData().themeDescriptor.isTransition)
                {
                    float distanceTravelled = previousNode.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
                    float distanceLeft = previousNode.GetApproximateLengthFromTravelInTrack(distanceTravelled);
                    // Only moves on when more than kCullPrevThemeDistance (20 units) of transition
                    // track is still ahead of the train, leaving room to load.
                    if (distanceLeft > kCullPrevThemeDistance)
                    {
                        target.builder.CullBefore(previousNode);
                        SetNextState(State.Load);
                    }
                }
                break;
            case State.Load:
                if(Time.timeScale > 0 &&        // Only run this if we are running. Stopping in middle of a load leads to corrupted assets.
                   loadJob != null &&
                   loadJob.MoveNext() == false)
                {
                    loadJob = null;
                    SetNextState(State.AddTunnelTracks);
                }

                if (debugBreakOnLoadFrames)
                {
                    Debug.Break();
                }
                break;
        }
		ChangeState();
    }

	/// <summary>
	/// Applies a pending transition once per update, so a state requested during the frame's switch
	/// starts at the end of that frame rather than partway through it.
	/// </summary>
	private void ChangeState()
	{
		if (nextState != State.None)
		{
			EndState(state);
			State pNewState = nextState;
			state = nextState;
			nextState = State.None;
			BeginState(pNewState);
		}
	}

	protected override bool EnqueueTracks()
	{
		switch (state)
		{
			case State.WaitForPrevThemeFinish:
				break;

			case State.Load:
				{
					// If there's not enough track ahead, do not wait and queue some now.
					if (target.builder.FindLayersAhead() <= 1)
					{
						int pCount = 0;
						repeatTrackLengthAdded += target.EnqueueTrack(
							ref pCount,
							new EndlessTrackNodeData() { themeDescriptor = EndlessThemeDescriptor.CreateTransition() },
							useLeftTunnelTrack ? data.tunnelTrackLeft.repeatTrack : data.tunnelTrackRight.repeatTrack,
							transitionLength,
							-1);
					}
				}
				break;

			case State.AddTunnelTracks:
				// Trigger the pop state immediately here. We must do this before the enqueue tracks state, otherwise the pop action
				// is invoked after the RepeatableTrackBase  have run dequeue state which means that there is a frame where the track
				// instances have not been enqueued yet.
				stateStack.PopState();
				return false;
		}

		return true;
	}

	private void Enqueue(EndlessTrackCriteriaData pTrackData)
	{
		int pCount = 0;
		target.EnqueueTrack(ref pCount, null, pTrackData, -1, 1);
	}

	public override void DrawMiniOverview()
	{
		base.DrawMiniOverview();
		GUILayout.Label("ThemeLoadState: " + state);
	}
}
