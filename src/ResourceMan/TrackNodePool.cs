/*
 * Pools of one track piece prefab are shared through the caller's dictionary, keyed by the theme
 * the path resolves to plus the path. The first lookup loads the themed prefab and builds an
 * AssetPool that starts with a target of zero instances. Take adds and initialises a TrackNode the
 * first time an instance is handed out; Return goes back through that node's token.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Pooled instances of one track piece prefab, each carrying a TrackNode. Pools are keyed by the
	/// theme the prefab resolves to and its path, so contexts sharing a piece share its pool.
	/// </summary>
	public class TrackNodePool
	{
		public class TrackPrefabInfo
		{
			public string trackPrefabPath;
			public TrackBase prefab;
		}

		public TrackPrefabInfo trackPrefabInfo { get; private set; }

		public int targetInstanceCount
		{
			// Write-only; the value passes straight to the AssetPool, and UpdateInstanceCount
			// later acts on it.
			set { m_Pool.targetInstanceCount = value; }
		}

		private AssetPool m_Pool;

		public static TrackNodePool FindOrCreate(Dictionary<string, TrackNodePool> pPools, Context pThemeContext, string pTrackPrefabPath, Transform pParent)
		{
			string theme = ResMan.Instance.FindTheme(pThemeContext, pTrackPrefabPath);
			// When the path resolves to no theme, the error is logged and null is returned, so
			// callers must handle null.
			if (theme == null)
			{
				Debug.LogError(string.Format("[TrackBuilder] Track {0} not found in context {1}", pTrackPrefabPath, pThemeContext));
				return null;
			}

			// For example, theme "Forest" with path "Pieces/A" gives the key "Forest/Pieces/A".
			string key = theme + "/" + pTrackPrefabPath;
			TrackNodePool pool;
			if (!pPools.TryGetValue(key, out pool))
			{
				pool = new TrackNodePool();
				pool.trackPrefabInfo = new TrackPrefabInfo() { trackPrefabPath = pTrackPrefabPath, prefab = ResMan.Instance.LoadObjectWithTheme<TrackBase>(theme, pTrackPrefabPath) };
				pool.m_Pool = new AssetPool(pool.trackPrefabInfo.prefab.gameObject, 0, pParent);
				pPools.Add(key, pool);
			}
			return pool;
		}

		public TrackNode Take()
		{
			AssetToken token = m_Pool.Take();
			TrackNode node = token.assetGameObject.GetComponent<TrackNode>();
			// Only an instance taken for the first time lacks the component; later takes reuse its
			// node.
			if (node == null)
			{
				node = token.assetGameObject.AddComponent<TrackNode>();
				node.Initialise(this, token);
			}
			return node;
		}

		public void Return(TrackNode pNode)
		{
			pNode.token.Return();
		}

		public IEnumerator UpdateInstanceCount(bool pAdd, bool pRemove, YieldTimer pTimer)
		{
			// The returned enumerator does nothing until the caller drives it.
			return m_Pool.UpdateInstanceCount(pAdd, pRemove, pTimer);
		}
	}
}
