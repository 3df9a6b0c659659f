/*
 * Describes a run of pickups spread over zoneLength at a fixed spacing. It pools one set for the
 * zone, clamped to the viewable distance. GetPickupSplineOffset builds each pickup's offset from
 * the base offset plus two curves keyed by zone distance. It then adds the sky or global pickup
 * height and optionally bends the result through the pipe.
 */
using UnityEngine;
using System.Collections.Generic;

public class PickupPathData : TrackObjectData
{
	public const float			MinSpacing		= 0.1f;

	public bool					skyPickup;
	[HideInInspector]
	public AnimationCurve		splineOffsetCurveX						= new AnimationCurve();
	[HideInInspector]
	public AnimationCurve		splineOffsetCurveY						= new AnimationCurve();
	public bool					useGlobalPickupHeight					= true;
	public float				zoneLength								= 10f;
	public float				spacing									= 4f;
	
	public int				GetPickupCount(float pZoneLength)
	{
		// Includes a pickup at distance zero. For example, a zone of 10 with spacing 4 gives 1 + 2
		// = 3.
		return 1 + (int)(pZoneLength / spacing);
	}

	public override float 		poolingRangeMin
	{
		get
		{
			return 0;
		}
		set
		{

		}
	}

	public override float 		poolingRangeMax
	{
		get
		{
			return zoneLength;
		}
		set
		{

		}
	}

	public override bool		visibleDuringBoost
	{
		get
		{
			return skyPickup;
		}
	}

	public override bool		destroyOnBoostEnd
	{
		get
		{
			return false;
		}
	}

	public override eTrackObjectSkyMode	skyMode
	{
		get
		{
			return skyPickup ? eTrackObjectSkyMode.SkyOnly : eTrackObjectSkyMode.Both;
		}
	}

	public override void		AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		// Only the part of the zone within the viewable distance needs pooled instances.
		int			requirement		= GetPickupCount(Mathf.Min(pMaxViewableDistance, zoneLength));
		// Unlike collisionPrefabPath, the model path is used as a key without a check, so it must
		// not be null here.
		if(pAssetCounts.ContainsKey(modelPrefabPath))
		{
			pAssetCounts[modelPrefabPath]	+= requirement;
		}
		else
		{
			pAssetCounts.Add(modelPrefabPath, requirement);
		}
		if(!string.IsNullOrEmpty(collisionPrefabPath))
		{
			if(pAssetCounts.ContainsKey(collisionPrefabPath))
			{
				pAssetCounts[collisionPrefabPath]	+= requirement;
			}
			else
			{
				pAssetCounts.Add(collisionPrefabPath, requirement);
			}
		}
	}

	public virtual void			GetPickupSplineOffset(float zoneDistance, out Vector3 posOffset, out Quaternion rotOffset)
	{
		Vector2				_posOffset			= splineOffsetPos;
		if(splineOffsetCurveX != null)
		{
			_posOffset.x += splineOffsetCurveX.Evaluate(zoneDistance);
		}
		if(splineOffsetCurveY != null)
		{
			_posOffset.y += splineOffsetCurveY.Evaluate(zoneDistance);
		}
		
		// The sky height takes precedence, and useGlobalPickupHeight is consulted only for ground
		// pickups.
		if(skyPickup)
		{
			_posOffset.y	+= StaticTrackServiceProvider.Get().hugoController.m_SkyCoins_Height;
		}
		else if(useGlobalPickupHeight)
		{
			_posOffset.y	+= StaticTrackServiceProvider.Get().pickupManager.m_PickupYOffset;
		}

		if(usePipeBend)
		{
			// With the pipe bend, x chooses the position on the pipe and y is applied along the
			// bent frame's up axis.
			GetPipeOffset(_posOffset.x, out posOffset, out rotOffset);
			posOffset		+= rotOffset * new Vector3(0, _posOffset.y, 0);
			rotOffset		*= Quaternion.Euler(splineOffsetRot);
		}
		else
		{
			posOffset		= _posOffset;
			rotOffset		= Quaternion.Euler(splineOffsetRot);
		}
	}

	#region implemented abstract members of TrackObjectData
	public override void GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
	{
		// The zone itself sits at zero offset; per-pickup offsets come from GetPickupSplineOffset.
		posOffset	= Vector3.zero;
		rotOffset	= Quaternion.identity;
	}

	public override void MirrorAboutSpline()
	{
		base.MirrorAboutSpline();

		splineOffsetCurveX = splineOffsetCurveX.MirrorY();
	}
	#endregion
}
