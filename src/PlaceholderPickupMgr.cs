/*
 * Initialise must run before SelectPickupModel: it stores the tuning data and pickup list and
 * hooks ResetRun to the game's run reset. Each call to SelectPickupModel turns a placeholder's
 * position into a run distance, keeps the pickups that pass IsAvailable, and rolls against
 * pickupChance. A successful pick updates the per-type counts and the last pickup distance that
 * later calls test against.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the pickup shown at each placeholder on the track. A placeholder shows a random pickup
/// of those it allows, at most maxPickups of each type per run and none within a type's disabled
/// distance ranges, spaced at least minPickupDistance apart; otherwise it shows its fallback model.
/// Distances are difficulty distances along the run.
/// </summary>
public class PlaceholderPickupMgr : SingletonMonoBehaviour<PlaceholderPickupMgr>
{
	[System.Serializable]
	public class Data
	{
		[Range(0f, 1f)]
		public float pickupChance = 0.5f;
		public float minPickupDistance = 100f;
	}

	[System.Serializable]
	public class PickupData
	{
		public ePickups type;
		[ResourceMan.ResManAsset("Prefabs/Models/Pickups", ".prefab")]
		public string modelPath;
		public int maxPickups = -1;	// per run; -1 is no limit
	}

	private struct DisabledRange
	{
		public ePickups type;
		public float start;
		public float end;
	}

	private Data m_Data;
	private List<PickupData> m_Pickups;
	private Dictionary<ePickups, int> m_MaxOverrides = new Dictionary<ePickups, int>();
	private Dictionary<ePickups, int> m_Shown = new Dictionary<ePickups, int>();
	private List<DisabledRange> m_DisabledRanges = new List<DisabledRange>();
	/// <summary>
	/// Starting at float.MinValue makes the first spacing test pass in each run.
	/// </summary>
	private float m_LastPickupDistance = float.MinValue;

	public void Initialise(Data pData, List<PickupData> pPickups)
	{
		m_Data = pData;
		m_Pickups = pPickups;
		SingletonMonoBehaviour<GameController>.Instance.OnRunWillReset += ResetRun;
	}

	public void OverrideMaxPickups(ePickups pType, int pMaxPickups)
	{
		m_MaxOverrides[pType] = pMaxPickups;
	}

	public void AddDisabledDistanceRangeForPickup(ePickups pType, float pStart, float pLength)
	{
		m_DisabledRanges.Add(new DisabledRange() { type = pType, start = pStart, end = pStart + pLength });
	}

	public string SelectPickupModel(PlaceholderPickupData pPlaceholder, Vector3 pPosition)
	{
		// For example, a difficulty distance of 500, a placeholder at z 40 and the character's
		// front at z 10 give 530.
		float distance = SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.HugoDifficultyDistance
			+ pPosition.z - FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront().z;

		List<PickupData> candidates = new List<PickupData>();
		// If the last pickup was closer than minPickupDistance, the list stays empty and the
		// fallback is returned.
		if (distance - m_LastPickupDistance >= m_Data.minPickupDistance)
		{
			for (int i = 0; i < m_Pickups.Count; i++)
			{
				if (pPlaceholder.validPickupModels.Contains(m_Pickups[i].modelPath) && IsAvailable(m_Pickups[i], distance))
				{
					candidates.Add(m_Pickups[i]);
				}
			}
		}

		// The chance roll is made even when candidates exist, so a failed roll also shows the
		// fallback and leaves counts and spacing unchanged.
		if (candidates.Count == 0 || Random.value > m_Data.pickupChance)
		{
			return pPlaceholder.fallbackPickupModel;
		}

		PickupData chosen = candidates[Random.Range(0, candidates.Count)];
		int shown;
		m_Shown.TryGetValue(chosen.type, out shown);
		m_Shown[chosen.type] = shown + 1;
		m_LastPickupDistance = distance;
		return chosen.modelPath;
	}

	private bool IsAvailable(PickupData pPickup, float pDistance)
	{
		int max;
		if (!m_MaxOverrides.TryGetValue(pPickup.type, out max))
		{
			max = pPickup.maxPickups;
		}
		int shown;
		m_Shown.TryGetValue(pPickup.type, out shown);
		// An override replaces the pickup's own limit; a negative limit means no cap.
		if (max >= 0 && shown >= max)
		{
			return false;
		}

		for (int i = 0; i < m_DisabledRanges.Count; i++)
		{
			// Both ends of a range are inclusive.
			if (m_DisabledRanges[i].type == pPickup.type && pDistance >= m_DisabledRanges[i].start && pDistance <= m_DisabledRanges[i].end)
			{
				return false;
			}
		}
		return true;
	}

	private void ResetRun()
	{
		// Max overrides are kept across runs; counts, disabled ranges and spacing start fresh.
		m_Shown.Clear();
		m_DisabledRanges.Clear();
		m_LastPickupDistance = float.MinValue;
	}
}
