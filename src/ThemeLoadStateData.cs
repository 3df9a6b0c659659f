/*
 * Inspector configuration for theme loading: lead-in criteria and repeat/exit track pairs for the
 * left and right tunnels, plus a per-frame loading time budget.
 */
using UnityEngine;

/// <summary>
/// Holds configuration data for: ThemeLoadState.cs
/// </summary>
public class ThemeLoadStateData : MonoBehaviour
{
    public EndlessTrackCriteriaData leadinLeftTunnel;
    public EndlessTrackCriteriaData leadinRightTunnel;

    public Tunnel tunnelTrackLeft;
    public Tunnel tunnelTrackRight;

    [System.Serializable]
    public class Tunnel
    {
        public EndlessTrackCriteriaData repeatTrack;
        public EndlessTrackCriteriaData exitTrack;
    }

    [Tooltip("How much time in seconds should the game spend loading in resources each frame. ")]
    public float yieldTime = 0.016f;
}
