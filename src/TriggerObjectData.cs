using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger placed on a track layer: shown as a box trigger of triggerSize on the given physics
/// layer, with this object's name and tag.
/// </summary>
public class TriggerObjectData : TrackObjectData
{
	public static Vector3 kDefaultTriggerSize = new Vector3(12f, 6f, 1f);

	public int layer = 14;
	public Vector3 triggerSize = kDefaultTriggerSize;

	public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
	}
}
