using System.Collections;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Hands out pooled instances of themed assets. Each theme context has a pool group; a pool is
/// keyed by the theme the asset resolves to, so contexts sharing an asset share its pool.
/// </summary>
public class PooledAssetProvider : MonoBehaviour, IThemedAssetProvider
{
	private Dictionary<Context, TrackAssetPoolGroup> m_Groups = new Dictionary<Context, TrackAssetPoolGroup>();
	private Dictionary<string, AssetPool> m_Pools = new Dictionary<string, AssetPool>();

	public ICollection<AssetPool> allPools { get { return m_Pools.Values; } }

	public void CreatePoolGroupsForContext(Context pThemeContext)
	{
		if (!m_Groups.ContainsKey(pThemeContext))
		{
			m_Groups.Add(pThemeContext, new TrackAssetPoolGroup());
		}
	}

	/// <summary>
	/// Finds or creates the pool for the asset in the context's group (the group must exist). No
	/// instances are made here; set targetInstanceCount and update the counts.
	/// </summary>
	public AssetPool AddAssetPoolImmediately(Context pThemeContext, string pAssetPath)
	{
		TrackAssetPoolGroup group = m_Groups[pThemeContext];
		AssetPool pool;
		if (!group.pools.TryGetValue(pAssetPath, out pool))
		{
			string theme = ResMan.Instance.FindTheme(pThemeContext, pAssetPath);
			string key = theme + "/" + pAssetPath;
			if (!m_Pools.TryGetValue(key, out pool))
			{
				GameObject prefab = ResMan.Instance.LoadObjectWithContext<GameObject>(pThemeContext, pAssetPath);
				if (prefab == null)
				{
					return null;
				}
				pool = new AssetPool(prefab, 0, transform);
				m_Pools.Add(key, pool);
			}
			group.pools.Add(pAssetPath, pool);
		}
		return pool;
	}

	public bool TakeAsset(string pAssetPath, Context pThemeContext, out AssetToken pToken)
	{
		CreatePoolGroupsForContext(pThemeContext);
		AssetPool pool = AddAssetPoolImmediately(pThemeContext, pAssetPath);
		pToken = pool != null ? pool.Take() : null;
		return pToken != null;
	}

	public IEnumerator UpdatePoolInstanceCounts(TrackAssetPoolGroup.UpdateType pUpdateType, YieldTimer pTimer, System.Action<float> pOnProgress)
	{
		return TrackAssetPoolGroup.UpdateInstanceCounts(m_Pools.Values, pUpdateType, pTimer, pOnProgress);
	}
}
