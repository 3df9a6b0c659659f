/*
 * Finds the active track node covering the position's z and records in the metrics dictionary the
 * piece's prefab name, how far through it the position is, its theme and its lane item layer.
 */
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Adds where on the track an event happened to its metrics parameters.
/// </summary>
public static class TrackMetrics
{
	public static void AddTrackData(Dictionary<string, string> pMetrics, Vector3 pPosition, float pVelocity, TrackBuilder pBuilder)
	{
		TrackNode node;
		float travel;
		pBuilder.FindClosestNodeFast(pPosition.z, out node, out travel);
		// FindClosestNodeFast leaves node null only when the builder has no active nodes; the
		// metrics are then left unchanged.
		if (node == null)
		{
			return;
		}

		pMetrics["Track"] = ResMan.PrettyAssetName(node.parentPool.trackPrefabInfo.trackPrefabPath);
		// Travel is clamped to 0..1 and written with two decimals, e.g. halfway gives "0.50".
		pMetrics["TrackTravel"] = travel.ToString("f2");
		pMetrics["Theme"] = node.themeContext.ToString();
		TrackNodeLayerMgr laneItems = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
		if (laneItems.layerMeta != null)
		{
			pMetrics["LaneItem"] = ResMan.PrettyAssetName(laneItems.layerMeta.layerPath);
		}
	}
}
