using System;
using System.Collections;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Builds the track: takes pieces from the node pools and joins each to the output of the last one,
/// keeps the node the runner is on as current and culls the nodes left behind. BuildAll loads the
/// layer matrices of the theme contexts; UpdatePoolsForThemes and InitialisePoolObjects size and
/// fill the pools.
/// </summary>
public class TrackBuilder : MonoBehaviour
{
	public TrackBuilderData data;
	public float assetRangeAhead;
	public float assetRangeBehind;
	public float objectRangeAhead;
	public float objectRangeBehind;

	public List<TrackNode> activeTracks { get; private set; }
	public TrackNode current { get; private set; }
	public ThemedLayerMatrices themedLayerMatrices { get; private set; }
	public PooledAssetProvider assetProvider { get; private set; }

	private Dictionary<string, TrackNodePool> m_TrackPools = new Dictionary<string, TrackNodePool>();
	private Dictionary<string, TrackLayerMatrix.LayerTrackCache> m_UnlistedLayers = new Dictionary<string, TrackLayerMatrix.LayerTrackCache>();

	public void Initialise(TrackServiceProvider pServiceProvider)
	{
		StaticTrackServiceProvider.Set(pServiceProvider);

		activeTracks = new List<TrackNode>();
		themedLayerMatrices = new GameObject("Layer Matrices").AddComponent<ThemedLayerMatrices>();
		themedLayerMatrices.transform.parent = transform;
		assetProvider = new GameObject("Asset Pools").AddComponent<PooledAssetProvider>();
		assetProvider.transform.parent = transform;
	}

	/// <summary>
	/// Loads the layer matrices of the core context and the given ones.
	/// </summary>
	public IEnumerator BuildAll(Context pCoreThemeContext, IList<Context> pThemeContexts, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress)
	{
		List<Context> contexts = new List<Context>(pThemeContexts);
		if (!contexts.Contains(pCoreThemeContext))
		{
			contexts.Insert(0, pCoreThemeContext);
		}

		IEnumerator job = themedLayerMatrices.LoadAllLayerMatrices(contexts, m_TrackPools, pDecorationLevel, data.laneItemMatrixPath, data.boostLayerMatrixPath, data.baseMeshMatrixPath, data.decorationMatrixPath, pTimer, pOnProgress);
		while (job.MoveNext())
		{
			yield return job.Current;
		}
	}

	/// <summary>
	/// Sizes the pools for the theme contexts: each track piece gets enough instances for every
	/// node kept, each object asset its largest use in one layer times the nodes kept and the
	/// multiplier (lane items use the object multiplier, the other layers the asset one). With
	/// pUnloadUnusedAssets the pools the contexts don't use are emptied; with pInstantiate the
	/// instances are made now, otherwise by InitialisePoolObjects or as they are taken.
	/// </summary>
	public IEnumerator UpdatePoolsForThemes(IList<Context> pThemeContexts, bool pUnloadUnusedAssets, bool pInstantiate, float pAssetPoolMultiplier, float pObjectPoolMultiplier, YieldTimer pTimer, Action<float> pOnProgress)
	{
		int nodesKept = data.trackNodesAhead + data.trackNodesBehind + 2;
		Dictionary<TrackNodePool, int> trackTargets = new Dictionary<TrackNodePool, int>();
		Dictionary<AssetPool, int> assetTargets = new Dictionary<AssetPool, int>();

		for (int c = 0; c < pThemeContexts.Count; c++)
		{
			Context context = pThemeContexts[c];
			assetProvider.CreatePoolGroupsForContext(context);

			for (int l = 0; l < 4; l++)
			{
				ThemedLayerMatrices.MatrixLayer layer = (ThemedLayerMatrices.MatrixLayer)l;
				TrackLayerMatrix matrix = themedLayerMatrices.GetMatrixWithContext(context, layer);
				if (matrix == null)
				{
					continue;
				}

				bool laneItems = layer == ThemedLayerMatrices.MatrixLayer.Laneitems;
				float viewableDistance = laneItems ? objectRangeAhead + objectRangeBehind : assetRangeAhead + assetRangeBehind;
				float multiplier = laneItems ? pObjectPoolMultiplier : pAssetPoolMultiplier;

				for (int i = 0; i < matrix.layers.Count; i++)
				{
					TrackLayerMatrix.LayerMeta meta = matrix.layers[i];
					for (int t = 0; t < meta.tracks.Count; t++)
					{
						trackTargets[meta.tracks[t].trackPool] = nodesKept;

						Dictionary<string, int> counts = new Dictionary<string, int>();
						TrackObjectData[] objects = meta.layerPrefab.GetConfiguration(meta.tracks[t].configuration).GetComponentsInChildren<TrackObjectData>(true);
						for (int o = 0; o < objects.Length; o++)
						{
							objects[o].AddAssetPoolRequirements(ref counts, viewableDistance);
						}

						foreach (KeyValuePair<string, int> count in counts)
						{
							AssetPool pool = assetProvider.AddAssetPoolImmediately(context, count.Key);
							if (pool != null)
							{
								int target;
								assetTargets.TryGetValue(pool, out target);
								assetTargets[pool] = Mathf.Max(target, Mathf.CeilToInt(count.Value * nodesKept * multiplier));
							}
						}
					}
				}

				if (pTimer.ShouldYield())
				{
					yield return null;
					pTimer.ResumedFromYield();
				}
			}

			if (pOnProgress != null)
			{
				pOnProgress((c + 1f) / pThemeContexts.Count * (pInstantiate ? 0.5f : 1f));
			}
		}

		foreach (TrackNodePool pool in m_TrackPools.Values)
		{
			int target;
			if (trackTargets.TryGetValue(pool, out target) || pUnloadUnusedAssets)
			{
				pool.targetInstanceCount = target;
			}
		}
		foreach (AssetPool pool in assetProvider.allPools)
		{
			int target;
			if (assetTargets.TryGetValue(pool, out target) || pUnloadUnusedAssets)
			{
				pool.targetInstanceCount = target;
			}
		}

		if (pUnloadUnusedAssets || pInstantiate)
		{
			IEnumerator job = UpdateInstanceCounts(pInstantiate, pUnloadUnusedAssets, pTimer, delegate(float pProgress)
			{
				if (pOnProgress != null && pInstantiate)
				{
					pOnProgress(0.5f + 0.5f * pProgress);
				}
			});
			while (job.MoveNext())
			{
				yield return job.Current;
			}
		}

		if (pUnloadUnusedAssets)
		{
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Makes the pooled instances up to the pool sizes, kept at pPosition out of sight. With
	/// pRemoveExcess free instances over the sizes are destroyed as well.
	/// </summary>
	public IEnumerator InitialisePoolObjects(Vector3 pPosition, bool pRemoveExcess, YieldTimer pTimer, Action<float> pOnProgress)
	{
		themedLayerMatrices.transform.position = pPosition;
		assetProvider.transform.position = pPosition;
		return UpdateInstanceCounts(true, pRemoveExcess, pTimer, pOnProgress);
	}

	private IEnumerator UpdateInstanceCounts(bool pAdd, bool pRemove, YieldTimer pTimer, Action<float> pOnProgress)
	{
		List<IEnumerator> jobs = new List<IEnumerator>();
		foreach (TrackNodePool pool in m_TrackPools.Values)
		{
			jobs.Add(pool.UpdateInstanceCount(pAdd, pRemove, pTimer));
		}
		foreach (AssetPool pool in assetProvider.allPools)
		{
			jobs.Add(pool.UpdateInstanceCount(pAdd, pRemove, pTimer));
		}

		for (int i = 0; i < jobs.Count; i++)
		{
			while (jobs[i].MoveNext())
			{
				yield return jobs[i].Current;
			}
			if (pOnProgress != null)
			{
				pOnProgress((i + 1f) / jobs.Count);
			}
		}
	}

	/// <summary>
	/// Builds the queued piece after the last node, at its output pOutput (moved by the item's
	/// offset). The first node built becomes current.
	/// </summary>
	public void AddTrack(TrackQueueItem pItem, int pOutput = 0)
	{
		TrackNode node = GetTrackPool(pItem.trackPrefabPath, pItem.themeContext).Take();
		TrackNode last = activeTracks.Count > 0 ? activeTracks[activeTracks.Count - 1] : null;

		node.transform.parent = transform;
		if (last != null)
		{
			Transform output = last.trackInstance.outputConnections[pOutput];
			node.transform.position = output.position + pItem.trackOffset;
			node.transform.rotation = output.rotation;
		}
		else
		{
			node.transform.position = transform.position + pItem.trackOffset;
			node.transform.rotation = transform.rotation;
		}

		node.Setup(this, pItem);
		if (last != null)
		{
			node.parentNode = last;
			last.childNodes[pOutput] = node;
		}
		node.gameObject.SetActive(true);
		activeTracks.Add(node);

		if (current == null)
		{
			current = node;
		}
	}

	/// <summary>
	/// Makes the node current and culls the oldest nodes until at most pNodesBehind are left
	/// behind it. A node entered with a transition effect (a tunnel, a new theme) starts that effect.
	/// </summary>
	public void SetCurrentNode(TrackNode pNode, int pNodesBehind)
	{
		current = pNode;
		EndlessTrackNodeData lNodeData = pNode.userData as EndlessTrackNodeData;
		if (lNodeData != null && !string.IsNullOrEmpty(lNodeData.renderTransitionEffectName))
		{
			SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect(lNodeData.renderTransitionEffectName);
		}
		while (activeTracks.IndexOf(current) > pNodesBehind)
		{
			CullNode(activeTracks[0]);
		}
	}

	public void CullBefore(TrackNode pNode)
	{
		while (activeTracks.Count > 0 && activeTracks[0] != pNode)
		{
			CullNode(activeTracks[0]);
		}
	}

	public void CullActiveTracks()
	{
		while (activeTracks.Count > 0)
		{
			CullNode(activeTracks[activeTracks.Count - 1]);
		}
		current = null;
	}

	public void DestroyAll()
	{
		CullActiveTracks();
		m_TrackPools.Clear();
		m_UnlistedLayers.Clear();
	}

	/// <summary>
	/// The node whose span along z holds pZ and how far through it pZ is; before the first node
	/// that is the first node at 0, past the last the last node at 1.
	/// </summary>
	public void FindClosestNodeFast(float pZ, out TrackNode pNode, out float pTravel)
	{
		pNode = null;
		pTravel = 0;
		for (int i = 0; i < activeTracks.Count; i++)
		{
			pNode = activeTracks[i];
			pTravel = pNode.GetApproximateTravelInTrack(new Vector3(pNode.transform.position.x, pNode.transform.position.y, pZ));
			if (pTravel < 1)
			{
				return;
			}
		}
	}

	/// <summary>
	/// The current node and the nodes linked after it.
	/// </summary>
	public int FindLayersAhead()
	{
		int count = 0;
		for (TrackNode node = current; node != null; node = node.GetAnyChildNode())
		{
			count++;
		}
		return count;
	}

	public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
	{
		for (int i = 0; i < activeTracks.Count; i++)
		{
			if (activeTracks[i].trackInstance == pTrackInstance)
			{
				return activeTracks[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The layer on the piece as listed in the theme's matrix; a layer the matrix doesn't list with
	/// that piece (e.g. a boss track set by hand) is loaded on its own, with its first configuration.
	/// </summary>
	public TrackLayerMatrix.LayerTrackCache GetLayerTrackCache(string pLayerPath, Context pThemeContext, string pTrackPrefabPath, ThemedLayerMatrices.MatrixLayer pLayer)
	{
		if (string.IsNullOrEmpty(pLayerPath))
		{
			return null;
		}

		TrackLayerMatrix matrix = themedLayerMatrices.GetMatrixWithContext(pThemeContext, pLayer);
		TrackLayerMatrix.LayerTrackCache cache = matrix != null ? matrix.FindLayerTrackCache(pLayerPath, pTrackPrefabPath) : null;
		if (cache == null)
		{
			string key = pThemeContext + "|" + pLayerPath + "|" + pTrackPrefabPath;
			if (!m_UnlistedLayers.TryGetValue(key, out cache))
			{
				TrackLayer layerPrefab = ResMan.Instance.LoadObjectWithContext<TrackLayer>(pThemeContext, pLayerPath);
				if (layerPrefab != null)
				{
					TrackLayerMatrix.LayerMeta meta = new TrackLayerMatrix.LayerMeta() { layerPath = pLayerPath, layerPrefab = layerPrefab };
					cache = new TrackLayerMatrix.LayerTrackCache() { meta = meta, trackPool = GetTrackPool(pTrackPrefabPath, pThemeContext), configuration = 0 };
					meta.tracks.Add(cache);
				}
				m_UnlistedLayers.Add(key, cache);
			}
		}
		return cache;
	}

	private TrackNodePool GetTrackPool(string pTrackPrefabPath, Context pThemeContext)
	{
		return TrackNodePool.FindOrCreate(m_TrackPools, pThemeContext, pTrackPrefabPath, themedLayerMatrices.transform);
	}

	private void CullNode(TrackNode pNode)
	{
		activeTracks.Remove(pNode);
		if (current == pNode)
		{
			current = null;
		}
		pNode.Release();
		pNode.parentPool.Return(pNode);
	}
}
