/*
 * Describes a placeholder that reserves one pooled instance of each valid pickup model and of the
 * fallback model. When mirrored, it swaps every listed path for its mirrored counterpart.
 */
using System.Collections.Generic;
using ResourceMan;

public class PlaceholderPickupData : TrackObjectData
{
	[ResManAsset("Prefabs/Models/Pickups/", ".prefab")]
	public string				fallbackPickupModel;
	[ResManAsset("Prefabs/Models/Pickups/", ".prefab")]
	public List<string>			validPickupModels		= new List<string>();
	public float				pickupSelectionRange	= 60f;

	public override bool		visibleDuringBoost
	{
		get
		{
			return false;
		}
	}

	public override bool		destroyOnBoostEnd
	{
		get
		{
			return false;
		}
	}

	public override void AddAssetPoolRequirements(ref Dictionary<string, int> pAssetCounts, float pMaxViewableDistance)
	{
		// A model listed twice is reserved twice.
		for(int i = 0, max = validPickupModels.Count; i < max; i++)
		{
			if(pAssetCounts.ContainsKey(validPickupModels[i]))
			{
				pAssetCounts[validPickupModels[i]]++;
			}
			else
			{
				pAssetCounts.Add(validPickupModels[i], 1);
			}
		}

		// The fallback is used as a dictionary key without a check, so it must not be null.
		if(pAssetCounts.ContainsKey(fallbackPickupModel))
		{
			pAssetCounts[fallbackPickupModel]++;
		}
		else
		{
			pAssetCounts.Add(fallbackPickupModel, 1);
		}
	}

	public override void MirrorAboutSpline()
	{
		base.MirrorAboutSpline();

		for(int i = 0, max = validPickupModels.Count; i < max; i++)
		{
			string	found;
			// The out value replaces the entry whether or not the call reports success.
			TrackSystemHelper.TryMirrorAssetPath(validPickupModels[i], out found);
			validPickupModels[i]	= found;
		}

		TrackSystemHelper.TryMirrorAssetPath(fallbackPickupModel, out fallbackPickupModel);
	}
}
