/*
 * Serializable configuration for the endless track system. It covers per-transition and per-zone
 * dimensions, theme resource contexts, and the controller prefab data that links builder settings,
 * one data component per state, pool multipliers and visible ranges. The nested classes are plain
 * serialized data; the only behaviour is ThemeStyle.HasAltTheme and
 * EndlessStateData.RunValidation.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using ResourceMan;

/// <summary>
/// Marked Serializable so Unity can store each entry inline inside
/// EndlessStateData.transitionDimensions and edit it in the inspector.
/// </summary>
[Serializable]
public class TransitionDimensions
{
    public string name;

	public float transitionLength;
	public float exitZoneLength;
	public bool isSkippable;
	
	[Header("Midway transition")]
	[Tooltip("A 'setpiece' track that appears halfway along a transition")]
	public bool useMidwayTrack;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory midwayLaneItemRequirements;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory midwayLaneItemExclusions;
	
	[Header("End of transition")]
	public bool useTransitionEndTrack;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory endLaneItemRequirements;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory endLaneItemExclusions;
}

/// <summary>
/// Serializable for the same reason; entries live in the EndlessStateData.zoneDimensions list.
/// </summary>
[Serializable]
public class ZoneDimensions
{
    [Header("~~ Zone ~~")]
    public float approxZoneLength; // should be at least 750 more than the sum of ALL transition dimensions
    public float approxZoneTransitionLength;
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory laneItemsRequire;
    [EnumFlags(typeof(LayerCategory))]
    public LayerCategory laneItemsExclude;
}

[Serializable]
public class ThemeStyle
{
    public bool isDebugTheme;
    public ResourceMan.Context themeContext;
    public bool enableAltTheme;
    public ResourceMan.Context altThemeContext;
    public float altThemeContextIntervalDistance;
    public float altThemeContextLength;

    /// <summary>
    /// Both conditions must hold: with enableAltTheme set but an alt context whose count is 0, this
    /// still returns false.
    /// </summary>
    public bool HasAltTheme()
    {
        return enableAltTheme && altThemeContext.count > 0;
    }
}

/// <summary>
/// We'll usually place this on the prefab that will be instantiate to create a new endless track system.
/// 
/// Holds controller configuration values that will be set when they are instantiated.
/// </summary>
public class EndlessTrackControllerData : MonoBehaviour
{
    public TrackBuilderData builderData;
    public SpeedTimeCurve timeSpeedCurve;

    /// <summary>
    /// Each reference points to a separate MonoBehaviour that holds the settings for one state.
    /// </summary>
    [Header("State Data")]
    public EndlessStateData endlessStateData;
    public ThemeSelectStateData themeTransitionStateData;
    public ThemeLoadStateData themeLoadStateData;
    public BossExitStateData bossExitStateData;

    [Header("Controllers")]
    public CoinStreamController coinStreamPrefab;
    
    [Header("Pool Multipliers")]
    [Tooltip("Values that tweak the calculated asset requirements of the track layers.\n These should be as low as you can go without getting errors about exhausting the pools")]
    public float assetPoolMultiplier = 1f;
    public float objectPoolMultiplier = 1f;

	[Header("Asset/Object Visible Ranges")]
	public float objectRangeAhead = 180;
	public float objectRangeBehind = 30;
    public float assetRangeAhead = 120;
    public float assetRangeBehind = 10;
}

#region State Data

/// <summary>
/// Reserved for endless controller setting EndlessStateData
/// </summary>
public class EndlessStateData : MonoBehaviour, ValidationUtility.IValidatable
{
	[Header("- Starting tracks -")]
	public EndlessTrackCriteriaData startTrackCriteria;

	[Header("- Track Lists -")]
    public TrackSectionListData tutorialTracks;
	
    public EndlessTransitionCriteria themeChangeTransition;
	
	[Header("- Endless Track Descriptions -")]
	public bool disableSpacers;
    public List<ZoneDimensions> zoneDimensions;
    public TransitionDimensions[] transitionDimensions;

    /// <summary>
    /// Nested serializable type that holds only a name; transitionOrder below is an array of these.
    /// </summary>
    [Serializable]
    public class TransitionData
    {
        public string name;
    }
    public TransitionData[] transitionOrder;

    [Header("- Transition -")]
    // What's the minimum amount of units in z that must pass before we exit e theme and loading into next themes etc.
    [FormerlySerializedAs("transitionMinDistance")]
    [FormerlySerializedAs("intialTransitionDistance")]
    public float intialTransitionDistanceMin = 600;

    /// <summary>
    /// Upper bound paired with intialTransitionDistanceMin; the defaults give a range of 600 to
    /// 1000.
    /// </summary>
    public float intialTransitionDistanceMax = 1000;

    [Tooltip("Max bend in XZ plane (bend up & down)")]
    public float maxTrackBendXZ = 1.65f;
    [Tooltip("Max bend in YZ plane (bend left and right)")]
    public float maxTrackBendYZ = 2.15f;

    /// <summary>
    /// Only the sign of the two bend limits is checked, and zero passes. Either value below zero
    /// throws a ValidationException that carries this gameObject.
    /// </summary>
    public void RunValidation()
    {
        if(maxTrackBendXZ < 0 || maxTrackBendYZ < 0)
        {
            throw new ValidationException("Expected maxTrackBend values to be positive!", gameObject);
        }
    }
}
#endregion
