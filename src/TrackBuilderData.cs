using ResourceMan;
using UnityEngine;

/// <summary>
/// Settings of a track builder: how many nodes are kept ahead of and behind the current one, and
/// where the layer matrices are found in each theme.
/// </summary>
public class TrackBuilderData : MonoBehaviour
{
	public int trackNodesAhead = 4;
	public int trackNodesBehind = 2;

	[ResManAsset("Prefabs/Track Layers", ".asset")] public string laneItemMatrixPath = "Prefabs/Track Layers/LaneItemMatrix.asset";
	[ResManAsset("Prefabs/Track Layers", ".asset")] public string boostLayerMatrixPath = "Prefabs/Track Layers/BoostMatrix.asset";
	[ResManAsset("Prefabs/Track Layers", ".asset")] public string baseMeshMatrixPath = "Prefabs/Track Layers/BaseMeshMatrix.asset";
	[ResManAsset("Prefabs/Track Layers", ".asset")] public string decorationMatrixPath = "Prefabs/Track Layers/DecorationMatrix.asset";
}
