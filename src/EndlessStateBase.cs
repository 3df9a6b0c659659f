/*
 * Base for states held on an EndlessStateStack, all driving one EndlessTrackController. Initialise
 * stores the controller and stack. TryDequeueTracks tops up the builder: once per missing node it
 * calls the subclass's EnqueueTracks and then moves one queued item into the builder.
 * UpdateStateForeground tracks the node closest to the player, tops up the tracks, and refreshes
 * object and asset ranges.
 */
using UnityEngine;

public abstract class EndlessStateBase : MonoBehaviour
{
	protected EndlessTrackController target;
	protected EndlessStateStack stateStack;

	protected virtual void Initialise(EndlessTrackController pTarget, EndlessStateStack pStateStack)
	{
		target = pTarget;
		stateStack = pStateStack;
	}

	public virtual void OnPush()
	{
	}

	public virtual void OnPop()
	{
	}

	public virtual void OnGainFocus()
	{
	}

	public virtual void OnLoseFocus()
	{
	}

	protected int GetTrackShortageAhead()
	{
		// The current layer is not counted. With 6 nodes wanted and FindLayersAhead at 4, the
		// shortage is 6 − 3 = 3.
		return target.builderData.trackNodesAhead - (target.builder.FindLayersAhead() - 1);
	}

	protected virtual void TryDequeueTracks()
	{
		int neededTrackShortAge = GetTrackShortageAhead();
		bool dequeueSuccessful = true;
		// Each pass dequeues at most one item. The loop stops on a false from EnqueueTracks or an
		// empty queue.
		while (neededTrackShortAge-- > 0 && dequeueSuccessful)
		{
			// Enqueue Tracks!!!
			dequeueSuccessful = EnqueueTracks();

			if(target.trackQueue.count == 0)
			{
				break;
			}

			// Dequeue Tracks!!!
			TrackNode currentTrack = target.builder.current;

            float difficultyDistance = target.HugoDifficultyDistance;

            if (currentTrack)
			{
				float amountPlayerTravelled = currentTrack.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
				// Adds the unplayed part of the current node and then each chained child, each
				// scaled by its theme. For a 100 m node that is 40% travelled at scale 1, this
				// adds 60.
				difficultyDistance += currentTrack.GetApproxLength() * (1 - amountPlayerTravelled) * currentTrack.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
				for (var childNode = currentTrack.GetAnyChildNode() ; childNode != null; childNode = childNode.GetAnyChildNode())
				{
					difficultyDistance += childNode.GetApproxLength() * childNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
				}
			}

			// We can still dequeue even if enqueuing wasn't successful i.e. the queue wasn't expanded
			TrackQueueItem latestTrack = target.DequeueTrackQueueItem(difficultyDistance);
			target.builder.AddTrack(latestTrack, 0);
		}
	}

	public virtual void UpdateStateForeground()
	{
		if (target.builder.activeTracks.Count == 0)
		{
			return;
		}

		TrackNode closestTrack;
		float closestU;

		target.builder.FindClosestNodeFast(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront().z, out closestTrack, out closestU);
		if (closestTrack != target.builder.current)
		{
			// The new current node keeps trackNodesBehind nodes behind it.
			target.builder.SetCurrentNode(closestTrack, target.builderData.trackNodesBehind);
		}

		TryDequeueTracks();
		// Converts the closest position into a length along the node for the range update.
		float approximateLike = target.builder.current.GetApproximateLengthFromTravelInTrack(closestU);
		target.builder.current.UpdateNodeTree(approximateLike, target.data.objectRangeAhead, target.data.objectRangeBehind, target.data.assetRangeAhead, target.data.assetRangeBehind, TrackLayer.RangeType.Partial, target.layersEnabled);
	}

	public virtual void UpdateStateBackground()
	{
	}

	protected abstract bool EnqueueTracks();

	public virtual void DrawMiniOverview()
	{

	}
}
