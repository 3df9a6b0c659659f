/*
 * Inspector configuration for the theme selection state: three entry track criteria, output
 * offsets for the entry track, the entrance model asset path and a bend limit.
 */
using UnityEngine;
using ResourceMan;

/// <summary>
/// Holds configuration data for: ThemeSelectState.cs
/// </summary>
public class ThemeSelectStateData : MonoBehaviour
{
    [Header("Entry Track")]
    public EndlessTrackCriteriaData entryTrackTransitionOnly;
    public EndlessTrackCriteriaData entryTrackBoss;
    public EndlessTrackCriteriaData entryTrackBossUnlocked;
    public Vector2[] entryTrackOutputOffsets;
    
    [ResourceMan.ResManAsset(null, ".model.prefab", null, null, null)]
    public string entranceModelPath;

    [Tooltip("Bend up and down while in the tunnel")]
    public float maxBendXZ = 3f;

}
