using UnityEngine;
using System;

/// <summary>
/// This pushes an entry track with a transition theme, a repeatable track with a transition theme,
/// and a exit track with the last 'boss' theme.
/// 
/// The track is non-interactable, repeatable track:
/// It will cull all active tracks when it's pushed on the stack, and then enqueue a new 
/// track.  Once it's entered the field, it will replay the same track 
/// </summary>
public class BossExitState : EndlessStateBase
{
    protected BossExitStateData data;
    private EndlessThemeDescriptor startTheme;
    private Vector3 startPos;

    private TrackNode startNode;
    private float maxBendY;

    public event Action OnBossTrackOffscreen;

    /// <summary>
    /// The bend value given here is applied in the yz plane when the state is pushed.
    /// </summary>
    public void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack, BossExitStateData pData, float pMaxBendY)
    {
        base.Initialise(pTarget, pStateStack);
        data = pData;
        maxBendY = pMaxBendY;
    }

    /// <summary>
    /// The start position and theme must be set before pushing, because OnPush reads them straight
    /// away.
    /// </summary>
    public void PushState(Vector3 pStartPos, EndlessThemeDescriptor pTheme)
    {
        startPos = pStartPos;
        startTheme = pTheme;
        this.stateStack.PushState(this);
    }

    /// <summary>
    /// Returning false stops the base class from adding tracks on top of the sequence that OnPush
    /// builds.
    /// </summary>
    protected override bool EnqueueTracks()
    {
        // Override to do nothing, we enqueue the tracks ourselves in this state
        return false;
    }

    public override void OnPush()
    {
        base.OnPush();

        // First thing we do is cull ALL active tracks, and clear the queue of any tracks that haven't been enqueued
        target.CullAllActiveTracks();
        target.ClearQueue();

        // Prepare some theme descriptors for the boss exit track
        EndlessThemeDescriptor bossTransDesc = EndlessThemeDescriptor.CreateTransition();
        EndlessTrackNodeData bossTransitionData = new EndlessTrackNodeData()
        {
            themeDescriptor = bossTransDesc,
            renderTransitionEffectName = target.themePackage.transitionEffectsName,
        };
        EndlessTrackNodeData bossthemeData = new EndlessTrackNodeData()
        {
            themeDescriptor = startTheme,
            renderTransitionEffectName = startTheme.GetSubTheme(target.themePackage).effectsName,
        };

        // Enqueue the boss exit track, that last boss theme track
        int bossExitTrackCriteriaId = 0;
        
        // Enqueue entry track
        target.EnqueueTrack(ref bossExitTrackCriteriaId, bossTransitionData, data.entryTrack);
        
        // The entry track has to be built before its position can be set, so it is dequeued at
        // this point.
        TryDequeueTracks();

        // Set the starting point of the entry track here to create a nice transition between states
        target.builder.activeTracks[0].transform.position = startPos;

        // With a length of zero or less, no tunnel track is added and the entry leads straight
        // into the exit track.
        if(data.repeatTrackLength > 0)
        {
            // Repeats the tunnel track for repeatTrackLength. The exit track uses the boss theme,
            // while the entry and tunnel tracks use the transition theme.
            target.EnqueueTrack(ref bossExitTrackCriteriaId, bossTransitionData, data.tunnelTrack, data.repeatTrackLength, -1);
        }

        // Enqueue exit and closing tracks
        target.EnqueueTrack(ref bossExitTrackCriteriaId, bossthemeData, data.exitTrack);

        TryDequeueTracks();

        CameraController.Instance.trackCurveAnimator.EnqueueBend(TrackCurveAnimator.BendPlane.yz, maxBendY);

        // Save the current node as the start node, when this is passed
        // we know to pop this state.
        startNode = target.builder.current;
    }

    public override void UpdateStateForeground()
    {
        base.UpdateStateForeground();

        TrackNode node;
        float time;

        var hugoCollisionFront = HugoController.Instance.GetHugoCollisionFront().z;


        target.builder.FindClosestNodeFast(hugoCollisionFront, out node, out time);
        // Pops once the player's front is past 90% of the start node. The state pops itself, so
        // the event fires only once.
        if (node == startNode && time > 0.9f)
        {
            if (OnBossTrackOffscreen != null)
            {
                OnBossTrackOffscreen();
            }

            this.stateStack.PopState();
            return;
        }
    }

    [Obsolete]
    public void OnHugoEnteredTunnel()
    { }
}
