using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The asset pools used by one theme context, by asset path. Pools of paths that resolve to the same
/// themed asset are shared between groups.
/// </summary>
public class TrackAssetPoolGroup
{
	public enum UpdateType
	{
		Add,			// only create instances up to the targets
		AddAndRemove,	// also destroy free instances over the targets
	}

	public Dictionary<string, AssetPool> pools { get; private set; }

	public TrackAssetPoolGroup()
	{
		pools = new Dictionary<string, AssetPool>();
	}

	public static IEnumerator UpdateInstanceCounts(ICollection<AssetPool> pPools, UpdateType pUpdateType, YieldTimer pTimer, System.Action<float> pOnProgress)
	{
		int done = 0;
		foreach (AssetPool pool in pPools)
		{
			IEnumerator job = pool.UpdateInstanceCount(true, pUpdateType == UpdateType.AddAndRemove, pTimer);
			while (job.MoveNext())
			{
				yield return job.Current;
			}

			done++;
			if (pOnProgress != null)
			{
				pOnProgress(done / (float)pPools.Count);
			}
		}
	}
}
