/*
 * Describes an object that travels along the spline from a start point with a speed set relative
 * to the player by speedFactor. The sign of speedFactor chooses its direction. The activator
 * offset, found from speedFactor and startDistance, sets the pooling range and maxDistance.
 * Sideways and vertical offsets come from two curves keyed by distance travelled, optionally
 * through the pipe bend, and an editor gizmo traces the resulting path on a spline.
 */
using System.Collections.Generic;
using UnityEngine;


public class LaneWalkerData : TrackObjectData
{
	/// <summary>
	/// Each lane walker reserves this many model and collision instances, whatever the viewable
	/// distance.
	/// </summary>
	public const int			kLaneWalkerAssetMultiplier	= 3;

	public static Vector3		kDefaultActivatorSize		= TriggerObjectData.kDefaultTriggerSize;

	public float				overrun;
	public float				speedFactor					= -0.8f;
	public float				startDistance				= 50f;
	public bool					hideWhenFinished			= true;
	public bool					hideBeforeStart				= true;
	
	[HideInInspector]
	public AnimationCurve		splineOffsetCurveX			= new AnimationCurve();
	[HideInInspector]
	public AnimationCurve		splineOffsetCurveY			= new AnimationCurve();
	
	public float				speedDirection
	{
		get
		{
			// Zero counts as forwards.
			return (speedFactor < 0) ? -1 : 1;
		}
	}
	
	public float				startOffset
	{
		get
		{
			// Opposite sign to the direction of travel. For example, startDistance 50 with
			// speedFactor -0.8 gives +50.
			return startDistance * speedDirection * -1;
		}
	}
	
	public float				maxDistance
	{
		get
		{
			if(speedFactor < 0)
			{
				// For speedFactor -0.8 and startDistance 50 the activator offset is -112.5, so
				// this gives 162.5 plus overrun.
				return (-CalculateActivatorOffsetFromStart() + startDistance + overrun);
			}
			return startDistance + overrun;
		}
	}
	
	public float				CalculateScaleZRelativeToHugo()
	{
		// For example, speedFactor -0.8 gives 1 / 1.8, about 0.556.
		return 1f / (1f - speedFactor);
	}

	public override float 		poolingRangeMin
	{
		get
		{
			// For speedFactor -0.8 and startDistance 50 the range is -112.5 minus overrun up to
			// 50.
			if(speedFactor < 0f)
			{
				return CalculateActivatorOffsetFromStart() - overrun;
			}
			// For speedFactor 0.5 and startDistance 50 the activator offset is -50.
			if(speedFactor < 1f)
			{
				return CalculateActivatorOffsetFromStart();
			}
			// Reached only when speedFactor is 1 or more.
			return -startDistance;
		}
		set
		{

		}
	}

	public override float 		poolingRangeMax
	{
		get
		{
			if(speedFactor < 0f)
			{
				return startDistance;
			}
			return overrun;
		}
		set
		{

		}
	}

	public override bool		visibleDuringBoost
	{
		get
		{
			return true;
		}
	}

	public override bool		destroyOnBoostEnd
	{
		get
		{
			return false;
		}
	}
	
	public void				GetLaneWalkerTotalSplineOffset(float distanceTravelled, out Vector3 posOffset, out Quaternion rotOffset)
	{
		if(usePipeBend)
		{
			// Curves are keyed by distance relative to startDistance. The X curve feeds the pipe
			// bend, and the Y offset is applied in the bent frame.
			GetPipeOffset(splineOffsetPos.x + splineOffsetCurveX.Evaluate(distanceTravelled - startDistance), out posOffset, out rotOffset);
			posOffset		+= rotOffset * new Vector3(0, splineOffsetPos.y + splineOffsetCurveY.Evaluate(distanceTravelled - startDistance), 0);
			rotOffset		*= Quaternion.Euler(splineOffsetRot);
			return;
		}
		
		Vector2		posOffsetResult;
		Quaternion	localRotationOffset;
		// The non-pipe path hands both curves to TrackSplineWalker, with maxDistance and a
		// forwards flag.
		TrackSplineWalker.GetCurvePosRot(splineOffsetCurveX, splineOffsetCurveY, distanceTravelled - startDistance, maxDistance, speedFactor > 0, out posOffsetResult, out localRotationOffset);
		posOffset		= splineOffsetPos + posOffsetResult;
		
		rotOffset		= Quaternion.Euler(splineOffsetRot) * localRotationOffset;
	}

	public override void		GetTotalSplineOffset(out Vector3 posOffset, out Quaternion rotOffset)
	{
		// The static placement is the offset at zero distance travelled.
		GetLaneWalkerTotalSplineOffset(0, out posOffset, out rotOffset);
	}

	public float				CalculateActivatorOffsetFromStart()
	{
		return CalculateActivatorOffsetFromStart(speedFactor, startDistance);
	}

	/// <summary>
	/// Equivalent to distanceSigned * (speedFactor - 1) / speedFactor. For example, -0.8 and 50
	/// give -50 * -1.8 / -0.8 = -112.5.
	/// </summary>
	public static float			CalculateActivatorOffsetFromStart(float pSpeedFactor, float pStartDistance)
	{
		float		distanceSigned		= pSpeedFactor < 0 ? -pStartDistance : pStartDistance;
		return 1f / (1f / ((pSpeedFactor - 1f) * distanceSigned)
			+ 1f / (distanceSigned));
	}

	public static float			CalculateIntersectionOffsetFromStart(float pActivatorDistFromStart, float pSpeedFactor)
	{
		// Adds the activator distance scaled by 1 / (speedFactor - 1) to the activator distance
		// itself.
		float		result	= pActivatorDistFromStart / (pSpeedFactor - 1f);
		return result + pActivatorDistFromStart;
	}

	public void				DrawGizmoSplineOffsetCurve(ICurvyBaked spline, Matrix4x4 transform)
	{
			// Draws segments about 0.3 units long over maxDistance, or a single segment when both
			// curves have no keys.
			int		step					= (int)(maxDistance / 0.3f);
		if(splineOffsetCurveX.keys.Length == 0 && splineOffsetCurveY.keys.Length == 0)
		{
			step	= 1;
		}

			for(int count = 1; count <= step; count++)
			{
				float		distTravelled1		= maxDistance * ((float)(count - 1) / step);
				float		distTravelled2		= maxDistance * ((float)(count) / step);
				float		directionDistance	= speedFactor > 0 ? 1 : -1;
				// Each sample's spline distance is the layer distance plus the signed distance
				// travelled, shifted by startOffset.
				float		splineDist1			= layerSplineDist + directionDistance * distTravelled1 + startOffset;
				float		splineDist2			= layerSplineDist + directionDistance * distTravelled2 + startOffset;
				float		tfA						= spline.DistanceToTF(splineDist1);
				float		tfB						= spline.DistanceToTF(splineDist2);
				{
					Vector3			posOffset1, posOffset2;
					Quaternion		rotOffset1, rotOffset2;
					
					GetLaneWalkerTotalSplineOffset(distTravelled1, out posOffset1, out rotOffset1);
					GetLaneWalkerTotalSplineOffset(distTravelled2, out posOffset2, out rotOffset2);
					
					Quaternion		splineRot1				= spline.GetOrientationFast(tfA);
					Quaternion		splineRot2				= spline.GetOrientationFast(tfB);
					Vector3			splinePos1				= spline.InterpolateFast(tfA);
					Vector3			splinePos2				= spline.InterpolateFast(tfB);
					
					Vector3			globalPos1				= splinePos1 + splineRot1 * posOffset1;
					Vector3			globalPos2				= splinePos2 + splineRot2 * posOffset2;
					
					Gizmos.DrawLine(transform.MultiplyPoint(globalPos1), transform.MultiplyPoint(globalPos2));
				}
			}
	}

	public override void		MirrorAboutSpline()
	{
		base.MirrorAboutSpline();

		// Only the sideways curve is flipped; splineOffsetCurveY is left as is.
		splineOffsetCurveX		= splineOffsetCurveX.MirrorY();
	}

	public override void		AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		if(!string.IsNullOrEmpty(modelPrefabPath))
		{
			if(pAssetCounts.ContainsKey(modelPrefabPath))
			{
				pAssetCounts[modelPrefabPath] += kLaneWalkerAssetMultiplier;
			}
			else
			{
				pAssetCounts.Add(modelPrefabPath, kLaneWalkerAssetMultiplier);
			}
		}
		if(!string.IsNullOrEmpty(collisionPrefabPath))
		{
			if(pAssetCounts.ContainsKey(collisionPrefabPath))
			{
				pAssetCounts[collisionPrefabPath] += kLaneWalkerAssetMultiplier;
			}
			else
			{
				pAssetCounts.Add(collisionPrefabPath, kLaneWalkerAssetMultiplier);
			}
		}
	}
}
