using System;
using ResourceMan;
using UnityEngine;

// Typical Definition of Criteria is pretty large, so it's split off into its own class.
[System.Serializable]
public class EndlessTrackCriteriaData
{
	/// <summary>
	/// Require and exclude flags filter candidate tracks by their TrackBase categories.
	/// </summary>
	[Header("~ Track Criteria ~")]
	[EnumFlags(typeof(TrackCategory))]
	public TrackCategory trackCatsRequire;				// Required	TrackCategories from TrackBase.
	[EnumFlags(typeof(TrackCategory))]					// Exclude	^
	public TrackCategory trackCatsExclude;
	/// <summary>
	/// The path filters are substring matches that ignore case; an unset path is optional and adds
	/// no filter.
	/// </summary>
	[ResManAsset( "Prefabs/Track Prefabs", ".prefab" )]	// optional case insensitive check against
	public string trackPathContains;					// TrackBase's AssetPath
	
	
	[Header("~ Lane Item Layer Criteria ~")]
	[ResManAsset( "Prefabs/Track Layers/LaneItems", ".prefab" )]	// optional case insensitive check against
	public string laneItemPathContains;								// Layer's AssetPath
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory laneItemsRequire;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory laneItemsExclude;
	[Header("~ Basemesh Layer Criteria ~")]
	[ResManAsset( "Prefabs/Track Layers/Base Meshes", ".prefab" )]	// optional case insensitive check against
	public string baseMeshPathContains;								// Layer's AssetPath
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory baseMeshesRequire;
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory baseMeshesExclude;
	[EnumFlags(typeof(LayerCategory))]
	[Header("~ Decoration Layer Criteria ~")]
	public LayerCategory decorationsRequire;			// Decorative
	[EnumFlags(typeof(LayerCategory))]					// Layers
	public LayerCategory decorationsExclude;
	[Header("~ Boost Layer Criteria ~")]
	[EnumFlags(typeof(LayerCategory))]
	public LayerCategory boostLayerRequire;				// Zone Boost Layer
	[EnumFlags(typeof(LayerCategory))]					// ^
	public LayerCategory boostLayerExclude;

	/// <summary>
	/// By default a track is accepted only if it has both lane item and base mesh layers.
	/// </summary>
	[EnumFlags(typeof(QueueConstructor.LayerType))]				// Check for
	public QueueConstructor.LayerType layersRequired =			// Requires
		QueueConstructor.LayerType.LaneItems |					// TrackBase to include
		QueueConstructor.LayerType.BaseMeshes;					// these layer types.
		
	/// <summary>
	/// Picks which kinds of rejection are logged; Any logs all of them.
	/// </summary>
	[EnumFlags(typeof(QueueConstructor.ErrorReport))]			// Whether to log results from criteria that cause Track rejection by type
	public QueueConstructor.ErrorReport errorReporting = QueueConstructor.ErrorReport.Any;	// ^

}
