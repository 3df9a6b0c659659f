using System;
using ResourceMan;
using UnityEngine;

// Track class. Info on what to do when we enter this node.
[System.Serializable]
public class EndlessTrackNodeData
{
	/// <summary>
	/// Needed by the difficulty-scaled length helpers, which read its distance scale.
	/// </summary>
	public EndlessThemeDescriptor themeDescriptor;				// - Which theme and zone are we entering?
	public string renderTransitionEffectName;					// Optional material transition effect on entry.
}
/**
*	@brief	Allows Endless data to be read from a TrackQueueItem.
*/
public static class EndlessTrackQueueItemExtensions {
	public static EndlessTrackNodeData GetEndlessUserData( this TrackQueueItem item ) {
		// The "as" cast yields null when userData is missing or of another type.
		return item.userData as EndlessTrackNodeData;
	}
}
/**
*	@brief	Allows Endless logic to be applied to TrackNode - for example distance using a power driven curve shape.
*/
public static class EndlessNodeExtensions {
	public static EndlessTrackNodeData GetEndlessUserData( this TrackNode node ) {
		return node.userData as EndlessTrackNodeData;
	}
	/// <summary>
	/// Difficulty length is raw length times the theme scale, e.g. 40 with scale 1.5 gives 60. It
	/// needs EndlessTrackNodeData with a theme descriptor.
	/// </summary>
	public static float GetApproxLengthDifficultyScaled( this TrackNode node ) {
		return node.GetApproxLength() * node.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
	}
	public static float GetApproxLength( this TrackNode pNode, eDistanceType pDistanceType ) {
		// Only DifficultyDistance is scaled; any other distance type returns the raw length.
		if( pDistanceType == eDistanceType.DifficultyDistance ) {
			return pNode.GetApproxLength() * pNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
		}
		else {
			return pNode.GetApproxLength();
		}
	}
	/// <summary>
	/// Same rule as for nodes, using the queued item's precomputed approxLength.
	/// </summary>
	public static float GetApproxLength( this TrackQueueItem pItem, eDistanceType pDistanceType ) {
		if( pDistanceType == eDistanceType.DifficultyDistance ) {
			return pItem.approxLength * pItem.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
		}
		else {
			return pItem.approxLength;
		}
	}
}
