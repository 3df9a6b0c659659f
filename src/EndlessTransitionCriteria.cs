using UnityEngine;
using ResourceMan;

/**
*	@brief	Keeps logic for transitioning tracks.
*/
public class EndlessTransitionCriteria : MonoBehaviour
{
	// Track Data is all we'd typically decide on per transition, and possibly effect name later on.
	[System.Serializable]
	public class TrackData
	{
		[SerializeField]								// Used for debugging only (i.e. Cannot read the track)
		private string debugName;						// ^
		public EndlessTrackNodeData trackNodeData;		// Data read by endless controller command handler
		
		public EndlessTrackCriteriaData trackCriteria;	// Track Criteria spec.
	};

	[Header("~ Intro ~")]															// starter track
	public TrackData[] intro;
	[Header("~ Zone/Repeating ~")]													// continuously repeats
	public bool useZoneTracks;
	public TrackData zone;
	[Header("~ Outro ~")]															// reacts to lowest lives and ends run with Death - starts Boss
	public TrackData[] outro;
}
