using UnityEngine;

/// <summary>
/// Points to state resources.
/// </summary>
public class BossExitStateData : MonoBehaviour
{
    public EndlessTrackCriteriaData entryTrack;
    public EndlessTrackCriteriaData tunnelTrack;
    public EndlessTrackCriteriaData exitTrack;

    /// <summary>
    /// The distance over which tunnelTrack repeats. A value of zero or less leaves out the tunnel
    /// track.
    /// </summary>
    public float repeatTrackLength;
}
