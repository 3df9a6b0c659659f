using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Picks track pieces for the queue: every lane item layer of the context's matrix that meets the
/// layer criteria, on every piece it may be laid on that meets the track criteria, is a candidate;
/// candidates are drawn at random until the target length or count is queued. Each item gets a
/// base mesh and decoration layer meeting their criteria for its piece, when there are any.
/// </summary>
public class QueueConstructor
{
	[Flags]
	public enum ErrorReport
	{
		NoTracksAvailable = 1 << 0,
		NoLaneItemsAvailable = 1 << 1,
		Any = NoTracksAvailable | NoLaneItemsAvailable,
	}

	[Flags]
	public enum LayerType
	{
		LaneItems = 1 << 0,
		BaseMeshes = 1 << 1,
		Decorations = 1 << 2,
	}

	private List<TrackLayerMatrix.LayerTrackCache> m_Candidates;
	private List<string> m_LayerScratch;

	public QueueConstructor(int pScratchSize)
	{
		m_Candidates = new List<TrackLayerMatrix.LayerTrackCache>(pScratchSize);
		m_LayerScratch = new List<string>(pScratchSize);
	}

	public float EnqueueTracks(ref CyclicQueue<TrackQueueItem> pQueue, ref int pTracksAdded, System.Random pRand, TrackBuilder pBuilder, Context pThemeContext,
	                           EndlessTrackCriteriaData pCriteria, float pTargetLength, int pTargetCount, EndlessTrackNodeData pUserData)
	{
		return EnqueueTracks(ref pQueue, ref pTracksAdded, pRand, pBuilder, pThemeContext, pTargetLength, pTargetCount,
		                     pCriteria.trackCatsRequire, pCriteria.trackCatsExclude, pCriteria.layersRequired,
		                     pCriteria.laneItemsRequire, pCriteria.laneItemsExclude, pCriteria.baseMeshesRequire, pCriteria.baseMeshesExclude,
		                     pCriteria.decorationsRequire, pCriteria.decorationsExclude, pCriteria.boostLayerRequire, pCriteria.boostLayerExclude,
		                     pCriteria.trackPathContains, pCriteria.laneItemPathContains, pCriteria.baseMeshPathContains, pUserData, pCriteria.errorReporting);
	}

	/// <summary>
	/// Queues pieces until pTargetLength is reached and pTargetCount are queued (a negative target
	/// is no limit; with neither, one piece is queued) or the queue is full. Returns the length
	/// queued. Boost layers are not laid by the queue, so their criteria don't filter.
	/// </summary>
	public float EnqueueTracks(ref CyclicQueue<TrackQueueItem> pQueue, ref int pTracksAdded, System.Random pRand, TrackBuilder pBuilder, Context pThemeContext,
	                           float pTargetLength, int pTargetCount, TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude, LayerType pLayersRequired,
	                           LayerCategory pLaneItemsRequire, LayerCategory pLaneItemsExclude, LayerCategory pBaseMeshesRequire, LayerCategory pBaseMeshesExclude,
	                           LayerCategory pDecorationsRequire, LayerCategory pDecorationsExclude, LayerCategory pBoostLayerRequire, LayerCategory pBoostLayerExclude,
	                           string pTrackPathContains, string pLaneItemPathContains, string pBaseMeshPathContains, EndlessTrackNodeData pUserData, ErrorReport pErrorReporting = ErrorReport.Any)
	{
		if (pTargetLength < 0 && pTargetCount < 0)
		{
			pTargetCount = 1;
		}

		ThemedLayerMatrices matrices = pBuilder.themedLayerMatrices;
		TrackLayerMatrix laneItems = matrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.Laneitems);
		TrackLayerMatrix baseMeshes = matrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.BaseMeshes);
		TrackLayerMatrix decorations = matrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.Decorations);

		bool anyLaneItems = false;
		m_Candidates.Clear();
		if (laneItems != null)
		{
			for (int i = 0; i < laneItems.layers.Count; i++)
			{
				TrackLayerMatrix.LayerMeta layer = laneItems.layers[i];
				if (!Matches(layer, pLaneItemsRequire, pLaneItemsExclude, pLaneItemPathContains))
				{
					continue;
				}
				anyLaneItems = true;

				for (int t = 0; t < layer.tracks.Count; t++)
				{
					TrackNodePool.TrackPrefabInfo track = layer.tracks[t].trackPool.trackPrefabInfo;
					if ((track.prefab.categories & pTrackCatsRequire) == pTrackCatsRequire && (track.prefab.categories & pTrackCatsExclude) == 0 && Contains(track.trackPrefabPath, pTrackPathContains)
					    && ((pLayersRequired & LayerType.BaseMeshes) == 0 || PickLayer(baseMeshes, track.trackPrefabPath, pBaseMeshesRequire, pBaseMeshesExclude, pBaseMeshPathContains, null) != null)
					    && ((pLayersRequired & LayerType.Decorations) == 0 || PickLayer(decorations, track.trackPrefabPath, pDecorationsRequire, pDecorationsExclude, null, null) != null))
					{
						m_Candidates.Add(layer.tracks[t]);
					}
				}
			}
		}

		if (m_Candidates.Count == 0)
		{
			if (!anyLaneItems && (pErrorReporting & ErrorReport.NoLaneItemsAvailable) != 0)
			{
				Debug.LogWarning(string.Format("[TrackBuilder] No lane items in {0} meet require:{1} exclude:{2} path:{3}", pThemeContext, pLaneItemsRequire, pLaneItemsExclude, pLaneItemPathContains));
			}
			else if (anyLaneItems && (pErrorReporting & ErrorReport.NoTracksAvailable) != 0)
			{
				Debug.LogWarning(string.Format("[TrackBuilder] No tracks in {0} meet require:{1} exclude:{2} path:{3} for lane items path:{4}", pThemeContext, pTrackCatsRequire, pTrackCatsExclude, pTrackPathContains, pLaneItemPathContains));
			}
			return 0;
		}

		float length = 0;
		int count = 0;
		while ((pTargetLength < 0 || length < pTargetLength) && (pTargetCount < 0 || count < pTargetCount) && pQueue.count < pQueue.capacity)
		{
			TrackLayerMatrix.LayerTrackCache candidate = m_Candidates[pRand.Next(m_Candidates.Count)];
			TrackNodePool.TrackPrefabInfo track = candidate.trackPool.trackPrefabInfo;

			TrackQueueItem item = new TrackQueueItem();
			item.trackPrefabPath = track.trackPrefabPath;
			item.laneitem = candidate.sourceLayerPath;
			item.baseMesh = PickLayer(baseMeshes, track.trackPrefabPath, pBaseMeshesRequire, pBaseMeshesExclude, pBaseMeshPathContains, pRand);
			item.decoration = PickLayer(decorations, track.trackPrefabPath, pDecorationsRequire, pDecorationsExclude, null, pRand);
			item.themeContext = pThemeContext;
			item.approxLength = track.prefab.length;
			// Each item gets its own copy, since the theme of a queued item may be changed later.
			item.userData = pUserData == null ? null : new EndlessTrackNodeData() { themeDescriptor = pUserData.themeDescriptor, renderTransitionEffectName = pUserData.renderTransitionEffectName };
			pQueue.PushBack(item);

			length += item.approxLength;
			count++;
		}

		pTracksAdded += count;
		return length;
	}

	private static bool Matches(TrackLayerMatrix.LayerMeta pLayer, LayerCategory pRequire, LayerCategory pExclude, string pPathContains)
	{
		LayerCategory categories = pLayer.layerPrefab.categoryFlags;
		return (categories & pRequire) == pRequire && (categories & pExclude) == 0 && Contains(pLayer.layerPath, pPathContains);
	}

	private static bool Contains(string pPath, string pPart)
	{
		return string.IsNullOrEmpty(pPart) || pPath.IndexOf(pPart, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// A layer of the matrix meeting the criteria that may be laid on the piece: the first one, or
	/// with pRand a random one. Null when there is none.
	/// </summary>
	private string PickLayer(TrackLayerMatrix pMatrix, string pTrackPrefabPath, LayerCategory pRequire, LayerCategory pExclude, string pPathContains, System.Random pRand)
	{
		m_LayerScratch.Clear();
		if (pMatrix != null)
		{
			for (int i = 0; i < pMatrix.layers.Count; i++)
			{
				if (Matches(pMatrix.layers[i], pRequire, pExclude, pPathContains) && pMatrix.FindLayerTrackCache(pMatrix.layers[i].layerPath, pTrackPrefabPath) != null)
				{
					m_LayerScratch.Add(pMatrix.layers[i].layerPath);
				}
			}
		}
		if (m_LayerScratch.Count == 0)
		{
			return null;
		}
		return m_LayerScratch[pRand != null ? pRand.Next(m_LayerScratch.Count) : 0];
	}
}
