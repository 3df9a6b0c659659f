/*
 * Builds an arc of pickups along the track spline from a jump trajectory sampled by the hugo
 * controller. CalcLocalJumpPositions resamples that trajectory into an odd number of evenly spaced
 * items, keeps those between startTf and endTf, can shift them sideways with offsetCurveX and can
 * turn them to face along the arc. CalcSplineJumpPositions then maps the local points onto a baked
 * spline. The pooling range comes from kMaxJumpLengths, or from rocket boost speed for sky jumps.
 * Asset requirements come from the same trajectory sampled at maximum velocity, and boost jumps
 * reserve coin jump upgrade pickups instead of the object's own model.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using ResourceMan;

public class JumpPathData : TrackObjectData
{
	/// <summary>
	/// Indexed by (int)eJumpType, so the entries must stay in enum order: Standard 50, BoostJump
	/// 250, SkyJump 100.
	/// </summary>
	public static float[]		kMaxJumpLengths									= new float[3]	{ 50f, 250f, 100f };	//! hard jump lengths
	/// <summary>
	/// Used in CalcLocalJumpPositions as an upper clamp on endTf, and only for boost jumps.
	/// </summary>
	public const float			kBoostJumpMaxEndTf								= 0.95f;		// The maximum Tf valud (end of distance before end of layer) at which a boost jump will make contact with the ending pickup.
	public const float			kMaxAngleDegrees								= 80f;
	public const int			kPlaceholderEndReserve							= 2;
	public const int			kPlaceholderEndPos								= 0;
	public const float			kBoostJumpColliderLength						= 0f;
	public const float			kMaxBoostJumpLength								= 250f;
	public const float			kMaxStandardJumpLength							= 50f;
	public const float			kMaxSkyJumpLength								= 100f;

	/// <summary>
	/// The values are used as indices into kMaxJumpLengths, so reordering or adding members must be
	/// matched there.
	/// </summary>
	public enum eJumpType
	{
		Standard,
		BoostJump,
		[Obsolete("Unused in SuperStars")]
		SkyJump,
	}

	public AnimationCurve		offsetCurveX;
	public bool					orientatePickups;
	[SerializeField]
	private eJumpType			_jumpType;
	/// <summary>
	/// Fraction of the total trajectory distance before which items are skipped.
	/// </summary>
	[Range(0f, 1f)]
	public float				startTf;
	[ResManAsset("Prefabs/Models/Pickups/", ".prefab")]
	public string				fallbackPlaceholderPickup;
	/// <summary>
	/// Fraction of the jump length placed behind the object's own spline distance; 0.5 centres the
	/// arc on it.
	/// </summary>
	[Range(0f, 1f)]
	public float				origin											= 0.5f;
	public float				itemSpacing										= 2f;
	/// <summary>
	/// Fraction of the total trajectory distance after which items are skipped.
	/// </summary>
	[Range(0f, 1f)]
	public float				endTf											= 1f;
	[ResManAsset("Prefabs/Models/Pickups/", ".prefab")]
	public List<string>			placeholderPickups								= new List<string>();

	public eJumpType			jumpType
	{
		get
		{
			return _jumpType;
		}
	}

	public override void		MirrorAboutSpline()
	{
		base.MirrorAboutSpline();

		// CalcLocalJumpPositions adds this curve to x, so it has to be flipped along with the rest
		// of the object.
		offsetCurveX		= offsetCurveX.MirrorY();
	}

	public override eTrackObjectSkyMode	skyMode
	{
		get
		{
			// Sky jumps report the sky-only jump mode; the other types report Both.
			return jumpType == eJumpType.SkyJump ? eTrackObjectSkyMode.SkyJump : eTrackObjectSkyMode.Both;
		}
	}

	public override float		poolingRangeMin
	{
		get
		{
			if(jumpType == eJumpType.SkyJump)
			{
				// A sky jump covers rocket boost speed times sky coin jump duration, and origin
				// splits that span into the part behind and the part ahead.
				return -origin * StaticTrackServiceProvider.Get().hugoController.m_RocketBoostSpeed * StaticTrackServiceProvider.Get().hugoController.m_SkyCoinsJumpDuration;
			}
			// For example, a standard jump with origin 0.5 gives -25 here and +25 from
			// poolingRangeMax; a boost jump gives -125 and +125.
			return -origin * kMaxJumpLengths[(int)_jumpType];
		}
		// The range is always derived from origin and the jump type, so assigned values are
		// discarded.
		set
		{
			
		}
	}

	public override float		poolingRangeMax
	{
		get
		{
			if(jumpType == eJumpType.SkyJump)
			{
				return (1f - origin) * StaticTrackServiceProvider.Get().hugoController.m_RocketBoostSpeed * StaticTrackServiceProvider.Get().hugoController.m_SkyCoinsJumpDuration;
			}
			return (1f - origin) * kMaxJumpLengths[(int)_jumpType];
		}
		set
		{
			
		}
	}

	public override bool	visibleDuringBoost
	{
		get
		{
			return jumpType == eJumpType.SkyJump;
		}
	}

	public override bool	destroyOnBoostEnd
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Rounds length over itemSpacing and bumps even results up by one, so the count is always odd.
	/// For example, 48 / 2 gives 24 and becomes 25, and 50 / 2 gives 25, which stays.
	/// </summary>
	public int					CalcItemCount(float pJumpLength)
	{
		int			count			= Mathf.RoundToInt(pJumpLength / itemSpacing);
		if((count & 1) != 1)
		{
			count++;
		}
		return count;
	}

	public override void		AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		HugoController					controller		= StaticTrackServiceProvider.Get().hugoController;

		float							maximalJumpDistance;
		float							jumpDuration;
		// Item count is sized from the trajectory at m_MaxVelocity; the last sample's z is taken
		// as the jump length.
		List<Vector3>					aProjectedPositions		= controller.CalculateApproxLocalJumpPositions(controller.m_JumpCurveSampleTimestep, controller.m_MaxVelocity, jumpType, true, out jumpDuration);
		maximalJumpDistance							= aProjectedPositions[aProjectedPositions.Count - 1].z;
		
		int								itemCount		= CalcItemCount(maximalJumpDistance);
		
		// Boost jumps reserve itemCount of every distinct pickup path listed across all coin jump
		// upgrades, not the object's own model.
		if(jumpType == eJumpType.BoostJump)
		{
			PickupManager				pickupManager		= StaticTrackServiceProvider.Get().pickupManager;
			List<string>				pickupPaths			= new List<string>();
			for(int i = 0, max = pickupManager.m_CoinJumpUpgrades.Length; i < max; i++)
			{
				var			jumpUpgrade			= pickupManager.m_CoinJumpUpgrades[i];
				for(int j = 0, jMax = jumpUpgrade.m_Pickups.Length; j < jMax; j++)
				{
					// Skips paths already collected, so a pickup shared by several upgrades is
					// reserved only once.
					if(pickupPaths.Contains(jumpUpgrade.m_Pickups[j].m_PickupPath))
					{
						continue;
					}

					pickupPaths.Add(jumpUpgrade.m_Pickups[j].m_PickupPath);
				}
			}

			for(int i = 0, max	= pickupPaths.Count; i < max; i++)
			{
				AddRequirement(ref pAssetCounts, pickupPaths[i], itemCount);
			}
		}
		else 
		{
			AddRequirement(ref pAssetCounts, modelPrefabPath, itemCount);
			if(!string.IsNullOrEmpty(collisionPrefabPath))
			{
				AddRequirement(ref pAssetCounts, collisionPrefabPath, itemCount);
			}
		}

		// Placeholders are reserved one per listed path, plus one for the fallback when it is set.
		if(placeholderPickups != null)
		{
			for(int i = 0, max = placeholderPickups.Count; i < max; i++)
			{
				AddRequirement(ref pAssetCounts, placeholderPickups[i], 1);
			}
		}

		if(!string.IsNullOrEmpty(fallbackPlaceholderPickup))
		{
			AddRequirement(ref pAssetCounts, fallbackPlaceholderPickup, 1);
		}
	}

	/// <summary>
	/// Produces local jump points, then places each point whose spline distance falls in [0,
	/// pSplineMaxDist) onto the spline. Points outside that range keep their local values.
	/// </summary>
	public void			CalcSplineJumpPositions(ref List<Vector3> pOutPositions, ref List<Quaternion> pOutRotations, float pForwardsVelocity, ICurvyBaked pSpline, float pSplineOffsetDist, float pSplineMaxDist, float pSplineScale)
	{
		CalcLocalJumpPositions(ref pOutPositions, ref pOutRotations, pForwardsVelocity);

		for(int count = 0, max = pOutPositions.Count; count < max; count++)
		{
			// The local z becomes a distance along the spline. For example, offset 100, scale 1,
			// layerSplineDist 20 and z -25 give 95.
			float		dist		= pSplineOffsetDist + pSplineScale * (layerSplineDist + pOutPositions[count].z);

			if(dist >= 0 && dist < pSplineMaxDist)
			{
				float		tf			= pSpline.DistanceToTF(dist);
				Quaternion	splineRot	= pSpline.GetOrientationFast(tf);
				Vector3		splinePos	= pSpline.InterpolateFast(tf);

				// Only x and y are applied as a sideways and vertical offset in the spline frame,
				// because z is already consumed by dist.
				pOutPositions[count]	= splinePos + splineRot * new Vector3(splineOffsetPos.x + pOutPositions[count].x, splineOffsetPos.y + pOutPositions[count].y, 0);
				// Spline orientation, then the object's own rotation offset, then the item's local
				// orientation.
				pOutRotations[count]	= splineRot * Quaternion.Euler(splineOffsetRot) * pOutRotations[count];
			}
		}
	}

	public void			CalcLocalJumpPositions(ref List<Vector3> pOutPositions, ref List<Quaternion> pOutOrientations, float pForwardsVelocity)
	{
		// Both lists are emptied first, so an early return leaves them empty.
		pOutPositions.Clear();
		pOutOrientations.Clear();

		float					yOffset;
		HugoController			controller	= StaticTrackServiceProvider.Get().hugoController;
		// Sky jumps sit at the sky coin height; the other types use the global pickup Y offset.
		if(jumpType == eJumpType.SkyJump)
		{
			yOffset				= controller.m_SkyCoins_Height;
		}
		else
		{
			yOffset				= StaticTrackServiceProvider.Get().pickupManager.m_PickupYOffset;
		}

		float		maximalJumpDistance;
		float		jumpDuration;
		List<Vector3>					aProjectedPositions		= controller.CalculateApproxLocalJumpPositions(controller.m_JumpCurveSampleTimestep, pForwardsVelocity, jumpType, true, out jumpDuration);
		maximalJumpDistance				= aProjectedPositions[aProjectedPositions.Count - 1].z;

		// Shifts the arc so the origin fraction of its length lies before zero. For example, a 40
		// unit jump with origin 0.5 shifts every z by -20.
		float		startOffset		= -maximalJumpDistance * origin;
		
		float			totalDistance	= 0f;
		List<float>		aDistances		= new List<float>(aProjectedPositions.Count - 1);
		for(int i = 0, max = aProjectedPositions.Count; i < max; i++)
		{
			// x is zeroed here, so any sideways offset comes only from offsetCurveX later.
			aProjectedPositions[i]		= new Vector3(0
				, aProjectedPositions[i].y + yOffset
				, aProjectedPositions[i].z + startOffset);

			// aDistances holds the z gap of each consecutive pair of samples. totalDistance is
			// their sum, measured along z rather than along the arc.
			if(i < aProjectedPositions.Count - 1)
			{
				aDistances.Add(aProjectedPositions[i + 1].z - aProjectedPositions[i].z);
				totalDistance	+= aDistances[i];
			}
		}
		
		int			itemCount		= CalcItemCount(maximalJumpDistance);
		// A count of 1, for example a jump shorter than one and a half spacings, would make the
		// divisor below zero, so nothing is produced.
		if(itemCount < 2)
		{
			return;
		}
		pOutPositions.Capacity		= Mathf.Max(itemCount, pOutPositions.Capacity);
		pOutOrientations.Capacity	= Mathf.Max(itemCount, pOutOrientations.Capacity);
		
		// Even step along z between items. For example, a total of 48 with 25 items gives 2.
		float			distance		= totalDistance / (itemCount - 1);
		float			checkDist		= 0f;
		float			curDistance		= 0f;
		float			calcedEndTf		= jumpType == eJumpType.BoostJump ? (endTf > kBoostJumpMaxEndTf ? kBoostJumpMaxEndTf : endTf) : endTf;
		for(int i = 0, max = aDistances.Count; i < max; i++)
		{
			// checkDist walks in fixed steps across all segments. Each segment emits the items
			// whose distance falls within it, with a 0.001 tolerance so the final endpoint
			// survives float drift.
			while(checkDist - curDistance < aDistances[i] + 0.001f)
			{
				// Position of the item within segment i, from 0 at its start to about 1 at its
				// end.
				float		t		= (checkDist - curDistance) / aDistances[i];
				// Items outside the startTf to calcedEndTf window are still stepped over, which
				// keeps the spacing of the remaining items unchanged.
				bool		add		= checkDist >= totalDistance * startTf
					&& checkDist <= totalDistance * (calcedEndTf) + 0.001f;
				if(add)
				{
					Vector3 direction		= aProjectedPositions[i+1] - aProjectedPositions[i];
					Vector3 p				= aProjectedPositions[i] + direction * t;
					
					if(offsetCurveX != null)
					{
						// The curve is sampled by segment index over the segment count, not by
						// distance, so every item in one segment gets the same x shift.
						p.x					+= offsetCurveX.Evaluate((float)i / (aDistances.Count - 1));
					}

					if(orientatePickups)
					{
						// A point 0.1 further in t gives the local heading used for the facing
						// direction.
						Vector3 nextP			= aProjectedPositions[i] + direction * (t + 0.1f);
						if(offsetCurveX != null)
						{
							nextP.x				+= offsetCurveX.Evaluate((i + 0.1f) / (aDistances.Count - 1));
						}

						direction				= nextP - p;
						// A near-zero heading cannot feed LookRotation, so identity is used
						// instead.
						if(direction.sqrMagnitude < 0.001f)
						{
							pOutOrientations.Add(Quaternion.identity);
						}
						else
						{
							Quaternion		q		= Quaternion.LookRotation(direction);

							if(pOutPositions.Count > 0)
							{
								// w of the relative rotation is the cosine of half the turn angle.
								// |w| below 0.7777778 means a turn of more than about 78 degrees,
								// so the previous orientation is kept.
								Quaternion		blendShift	= Quaternion.Inverse(pOutOrientations[pOutOrientations.Count - 1]) * q;
								float			bendAmount	= 0.7777778f;
								if(blendShift.w > -bendAmount && blendShift.w < bendAmount)
								{
									q					= pOutOrientations[pOutOrientations.Count - 1];
								}
							}
							
							pOutOrientations.Add(q);
						}
					}
					else
					{
						pOutOrientations.Add(Quaternion.identity);
					}

					// An orientation is added on every path above, so the position and orientation
					// lists stay the same length and index-aligned.
					pOutPositions.Add(p);
				}
				
				checkDist	+= distance;
			}
			
			curDistance		+= aDistances[i];
		}
	}

	#region implemented abstract members of TrackObjectData
	public override void		RunValidation()
	{
		base.RunValidation();

		// Boost jumps draw their models from pickup upgrades, so only the other types need
		// modelPrefabPath.
		if(jumpType == eJumpType.Standard || jumpType == eJumpType.SkyJump)
		{
			if (string.IsNullOrEmpty(modelPrefabPath))
			{
				throw new ValidationException("Jump Path model prefab path has not been set!", gameObject);
			}
		}
	}
	#endregion
}
