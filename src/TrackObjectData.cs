using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// An object placed on a track layer: its model and collision prefabs, shown layerSplineDist along
/// the piece's centre spline, offset sideways and up by splineOffsetPos and turned by
/// splineOffsetRot (in pipe bend mode the sideways offset goes round a pipe of pipeRadius).
/// </summary>
public class TrackObjectData : MonoBehaviour, ValidationUtility.IValidatable
{
	[ResManAsset(null, ".prefab")]
	public string modelPrefabPath;
	[ResManAsset(null, ".prefab")]
	public string collisionPrefabPath;
	public float layerSplineDist;
	public Vector2 splineOffsetPos;
	public Vector3 splineOffsetRot;
	public bool usePipeBend;
	public float pipeRadius = 8f;

	/// <summary>
	/// The span along the spline, relative to layerSplineDist, the object's views cover.
	/// </summary>
	public virtual float poolingRangeMin { get; set; }
	public virtual float poolingRangeMax { get; set; }

	public virtual bool visibleDuringBoost { get { return false; } }
	public virtual bool destroyOnBoostEnd { get { return true; } }
	public virtual eTrackObjectSkyMode skyMode { get { return eTrackObjectSkyMode.Floor; } }

	public virtual void RunValidation()
	{
	}

	/// <summary>
	/// Moves the object to the other side of the spline, with the mirrored prefabs where they exist.
	/// </summary>
	public virtual void MirrorAboutSpline()
	{
		splineOffsetPos.x = -splineOffsetPos.x;
		splineOffsetRot = new Vector3(splineOffsetRot.x, -splineOffsetRot.y, -splineOffsetRot.z);
		TrackSystemHelper.TryMirrorAssetPath(modelPrefabPath, out modelPrefabPath);
		TrackSystemHelper.TryMirrorAssetPath(collisionPrefabPath, out collisionPrefabPath);
	}

	/// <summary>
	/// Counts the pooled instances one view of the object needs, by asset path.
	/// </summary>
	public virtual void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		AddRequirement(ref pAssetCounts, modelPrefabPath, 1);
		AddRequirement(ref pAssetCounts, collisionPrefabPath, 1);
	}

	public virtual void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
	{
		if (usePipeBend)
		{
			GetPipeOffset(splineOffsetPos.x, out posOffset, out rotOffset);
			posOffset += rotOffset * new Vector3(0, splineOffsetPos.y, 0);
			rotOffset *= Quaternion.Euler(splineOffsetRot);
			return;
		}
		posOffset = splineOffsetPos;
		rotOffset = Quaternion.Euler(splineOffsetRot);
	}

	protected void AddRequirement(ref Dictionary<string, int> pAssetCounts, string pAssetPath, int pCount)
	{
		if (string.IsNullOrEmpty(pAssetPath))
		{
			return;
		}
		int count;
		pAssetCounts.TryGetValue(pAssetPath, out count);
		pAssetCounts[pAssetPath] = count + pCount;
	}

	/// <summary>
	/// The point pSideways along the inside of a pipe whose bottom runs along the spline, and the
	/// rotation standing up from the pipe wall there.
	/// </summary>
	protected void GetPipeOffset(float pSideways, out Vector3 posOffset, out Quaternion rotOffset)
	{
		float angle = pSideways / pipeRadius;
		posOffset = new Vector3(Mathf.Sin(angle) * pipeRadius, (1f - Mathf.Cos(angle)) * pipeRadius, 0);
		rotOffset = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
	}
}
