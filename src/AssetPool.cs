using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances of one prefab, kept inactive under a parent until taken. targetInstanceCount is how
/// many the pool should hold; the Update methods create or remove free instances to match it.
/// Taking from an empty pool creates one more, with a warning once the target is exceeded.
/// </summary>
public class AssetPool
{
	public int targetInstanceCount;

	public GameObject prefab { get; private set; }
	public int instanceCount { get { return m_Free.Count + m_TakenCount; } }

	private Transform m_Parent;
	private List<AssetToken> m_Free = new List<AssetToken>();
	private int m_TakenCount;

	public AssetPool(GameObject pPrefab, int pTargetInstanceCount, Transform pParent)
	{
		prefab = pPrefab;
		targetInstanceCount = pTargetInstanceCount;
		m_Parent = pParent;
	}

	public AssetToken Take()
	{
		if (m_Free.Count == 0)
		{
			if (instanceCount >= targetInstanceCount)
			{
				Debug.LogWarning("[AssetPool] Pool exhausted for " + prefab.name + ", creating another instance");
			}
			CreateInstance();
		}
		AssetToken token = m_Free[m_Free.Count - 1];
		m_Free.RemoveAt(m_Free.Count - 1);
		m_TakenCount++;
		return token;
	}

	public void Return(AssetToken pToken)
	{
		pToken.assetGameObject.SetActive(false);
		pToken.assetTransform.parent = m_Parent;
		m_Free.Add(pToken);
		m_TakenCount--;
	}

	public void UpdateInstanceCountImmediately()
	{
		IEnumerator job = UpdateInstanceCount(true, true, YieldTimer.NeverYield);
		while (job.MoveNext())
		{
		}
	}

	/// <summary>
	/// With pAdd, creates instances up to the target, one per step; with pRemove, destroys free
	/// instances over the target.
	/// </summary>
	public IEnumerator UpdateInstanceCount(bool pAdd, bool pRemove, YieldTimer pTimer)
	{
		while (pAdd && instanceCount < targetInstanceCount)
		{
			CreateInstance();
			if (pTimer.ShouldYield())
			{
				yield return null;
				pTimer.ResumedFromYield();
			}
		}
		while (pRemove && instanceCount > targetInstanceCount && m_Free.Count > 0)
		{
			Object.Destroy(m_Free[m_Free.Count - 1].assetGameObject);
			m_Free.RemoveAt(m_Free.Count - 1);
		}
	}

	private void CreateInstance()
	{
		GameObject instance = (GameObject)Object.Instantiate(prefab);
		instance.name = prefab.name;
		instance.SetActive(false);
		instance.transform.parent = m_Parent;
		m_Free.Add(new AssetToken(instance, this));
	}
}
