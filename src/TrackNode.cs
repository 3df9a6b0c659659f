using System;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/// <summary>
/// One built track piece: the pooled piece instance, its links to the pieces before and after it,
/// and a layer manager per layer (lane items, base meshes, decorations) that shows the layer's
/// objects while the piece is in range of the runner.
/// </summary>
public class TrackNode : MonoBehaviour
{
	public enum LayerMgrId
	{
		Decoration = 0,
		BaseMesh = 1,
		LaneItem = 2,
	}

	[Flags]
	public enum LayerMgrFlags
	{
		Decoration = 1,		// 1 << LayerMgrId.Decoration
		BaseMesh = 2,
		LaneItem = 4,
		All = Decoration | BaseMesh | LaneItem,
	}

	public TrackNodePool parentPool { get; private set; }
	public TrackBase trackInstance { get; private set; }
	public TrackBuilder builder { get; private set; }
	public TrackNode parentNode { get; set; }
	public List<TrackNode> childNodes { get; private set; }

	public float speed { get; private set; }
	public Context themeContext { get; private set; }
	public object userData { get; private set; }

	public AssetToken token { get; private set; }

	private TrackNodeLayerMgr[] m_LayerMgrs;

	public void Initialise(TrackNodePool pPool, AssetToken pToken)
	{
		parentPool = pPool;
		token = pToken;
		trackInstance = GetComponent<TrackBase>();
		childNodes = new List<TrackNode>();
		m_LayerMgrs = new TrackNodeLayerMgr[3];
		for (int i = 0; i < m_LayerMgrs.Length; i++)
		{
			m_LayerMgrs[i] = new TrackNodeLayerMgr(this);
		}
	}

	public void Setup(TrackBuilder pBuilder, TrackQueueItem pItem)
	{
		builder = pBuilder;
		speed = pItem.speed;
		themeContext = pItem.themeContext;
		userData = pItem.userData;
		parentNode = null;
		childNodes.Clear();
		for (int i = 0; i < trackInstance.outputConnections.Length; i++)
		{
			childNodes.Add(null);
		}

		string trackPath = parentPool.trackPrefabInfo.trackPrefabPath;
		m_LayerMgrs[(int)LayerMgrId.LaneItem].SetLayer(pBuilder.GetLayerTrackCache(pItem.laneitem, themeContext, trackPath, ThemedLayerMatrices.MatrixLayer.Laneitems));
		m_LayerMgrs[(int)LayerMgrId.BaseMesh].SetLayer(pBuilder.GetLayerTrackCache(pItem.baseMesh, themeContext, trackPath, ThemedLayerMatrices.MatrixLayer.BaseMeshes));
		m_LayerMgrs[(int)LayerMgrId.Decoration].SetLayer(pBuilder.GetLayerTrackCache(pItem.decoration, themeContext, trackPath, ThemedLayerMatrices.MatrixLayer.Decorations));
	}

	/// <summary>
	/// Hides the layers and unlinks the node, before it goes back to its pool.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < m_LayerMgrs.Length; i++)
		{
			m_LayerMgrs[i].SetLayer(null);
		}
		for (int i = 0; i < childNodes.Count; i++)
		{
			if (childNodes[i] != null && childNodes[i].parentNode == this)
			{
				childNodes[i].parentNode = null;
			}
		}
		if (parentNode != null)
		{
			int index = parentNode.childNodes.IndexOf(this);
			if (index >= 0)
			{
				parentNode.childNodes[index] = null;
			}
		}
		parentNode = null;
		childNodes.Clear();
	}

	public TrackNodeLayerMgr GetLayerMgr(LayerMgrId pId)
	{
		return m_LayerMgrs[(int)pId];
	}

	public TrackNode GetAnyChildNode()
	{
		for (int i = 0; i < childNodes.Count; i++)
		{
			if (childNodes[i] != null)
			{
				return childNodes[i];
			}
		}
		return null;
	}

	public float GetApproxLength()
	{
		return trackInstance.length;
	}

	/// <summary>
	/// How far through the piece a position is, from 0 at its start to 1 at its end.
	/// </summary>
	public float GetApproximateTravelInTrack(Vector3 pPosition)
	{
		return Mathf.Clamp01(transform.InverseTransformPoint(pPosition).z / GetApproxLength());
	}

	public float GetApproximateLengthFromTravelInTrack(float pTravel)
	{
		return pTravel * GetApproxLength();
	}

	/// <summary>
	/// Shows the layers of every linked node within range of a position pLengthInNode into this
	/// node and hides the rest: lane items within the object range, base meshes and decorations
	/// within the asset range. Layers left out of pEnabled are hidden.
	/// </summary>
	public void UpdateNodeTree(float pLengthInNode, float pObjectRangeAhead, float pObjectRangeBehind, float pAssetRangeAhead, float pAssetRangeBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pEnabled)
	{
		float position;
		TrackNode node = FindTreeRoot(pLengthInNode, out position);
		for (float start = 0; node != null; start += node.GetApproxLength(), node = node.GetAnyChildNode())
		{
			float end = start + node.GetApproxLength();
			for (int i = 0; i < node.m_LayerMgrs.Length; i++)
			{
				bool laneItem = i == (int)LayerMgrId.LaneItem;
				bool inRange = IsInRange(start, end, position, laneItem ? pObjectRangeAhead : pAssetRangeAhead, laneItem ? pObjectRangeBehind : pAssetRangeBehind);
				node.m_LayerMgrs[i].UpdateVisibility(inRange && (pEnabled & (LayerMgrFlags)(1 << i)) != 0);
			}
		}
	}

	/// <summary>
	/// Removes the shown objects of the chosen layers of every linked node within range of a
	/// position pLengthInNode into this node.
	/// </summary>
	public void DestroyViewsInRangeFromTreeRoot(float pLengthInNode, float pRangeAhead, float pRangeBehind, TrackLayer.RangeType pRangeType, LayerMgrFlags pLayers, TrackNodeLayerMgr.DestroyType pDestroyType)
	{
		float position;
		TrackNode node = FindTreeRoot(pLengthInNode, out position);
		for (float start = 0; node != null; start += node.GetApproxLength(), node = node.GetAnyChildNode())
		{
			if (IsInRange(start, start + node.GetApproxLength(), position, pRangeAhead, pRangeBehind))
			{
				for (int i = 0; i < node.m_LayerMgrs.Length; i++)
				{
					if ((pLayers & (LayerMgrFlags)(1 << i)) != 0)
					{
						node.m_LayerMgrs[i].DestroyViews(pDestroyType);
					}
				}
			}
		}
	}

	/// <summary>
	/// The first node linked before this one, and the position converted to a length from its start.
	/// </summary>
	private TrackNode FindTreeRoot(float pLengthInNode, out float pPositionFromRoot)
	{
		TrackNode root = this;
		pPositionFromRoot = pLengthInNode;
		while (root.parentNode != null)
		{
			root = root.parentNode;
			pPositionFromRoot += root.GetApproxLength();
		}
		return root;
	}

	private static bool IsInRange(float pStart, float pEnd, float pPosition, float pAhead, float pBehind)
	{
		return pEnd >= pPosition - pBehind && pStart <= pPosition + pAhead;
	}
}
