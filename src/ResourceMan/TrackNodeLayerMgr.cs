/*
 * Shows one layer of a track node as views and hands them all back as a group. SetLayer returns
 * the current views and stores the layer's cache. UpdateVisibility builds views when the node
 * comes into range, unless they are already shown, destroyed or there is no layer, and returns
 * them when the node leaves range. CreateViews walks the track objects of the layer prefab's
 * chosen configuration and places each one on the node's centre spline. It takes assets from the
 * node builder's asset provider, and every token, including the jump path and trigger objects
 * built here, goes into m_Views so that ReturnViews can hand them all back together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// One layer of a track node. While the node is in range the layer's track objects are shown as
	/// views: pooled instances of their prefabs placed along the piece's centre spline.
	/// </summary>
	public class TrackNodeLayerMgr
	{
		public enum DestroyType
		{
			UntilOutOfRange,	// destroyed views come back once the node has left range and re-entered it
		}

		public TrackNode node { get; private set; }
		public TrackLayerMatrix.LayerTrackCache layerTrackCache { get; private set; }
		/// <summary>
		/// layerMeta and layerConfigIdx read through the cache. Before SetLayer, or after
		/// SetLayer(null), they give null and 0.
		/// </summary>
		public TrackLayerMatrix.LayerMeta layerMeta { get { return layerTrackCache != null ? layerTrackCache.meta : null; } }
		public int layerConfigIdx { get { return layerTrackCache != null ? layerTrackCache.configuration : 0; } }

		/// <summary>
		/// Every object made by CreateViews is listed here, wrapped in a token. Trigger and jump
		/// path objects get a token with a null second argument.
		/// </summary>
		private List<AssetToken> m_Views = new List<AssetToken>();
		/// <summary>
		/// Set while views exist, so a repeated in-range update does not build a second set.
		/// </summary>
		private bool m_Shown;
		/// <summary>
		/// While this is set, UpdateVisibility builds no views. Leaving range or
		/// ReturnAllViewObjects clears it.
		/// </summary>
		private DestroyType? m_Destroyed;

		public TrackNodeLayerMgr(TrackNode pNode)
		{
			node = pNode;
		}

		public void SetLayer(TrackLayerMatrix.LayerTrackCache pLayerTrackCache)
		{
			// Going through ReturnAllViewObjects also clears any destroy mark, so the new layer is
			// built on the next in-range update.
			ReturnAllViewObjects();
			layerTrackCache = pLayerTrackCache;
		}

		public void UpdateVisibility(bool pInRange)
		{
			if (pInRange)
			{
				if (!m_Shown && m_Destroyed == null && layerTrackCache != null)
				{
					CreateViews();
				}
			}
			else
			{
				ReturnViews();
				// Clearing the mark here is what brings views destroyed with UntilOutOfRange back
				// once the node re-enters range.
				m_Destroyed = null;
			}
		}

		public void DestroyViews(DestroyType pDestroyType)
		{
			ReturnViews();
			m_Destroyed = pDestroyType;
		}

		/// <summary>
		/// Returns every view; they are made afresh on the next update in range.
		/// </summary>
		public void ReturnAllViewObjects()
		{
			ReturnViews();
			m_Destroyed = null;
		}

		private void ReturnViews()
		{
			for (int i = m_Views.Count - 1; i >= 0; i--)
			{
				m_Views[i].Return();
			}
			// The list is cleared after every token is returned, so a later call returns nothing
			// twice.
			m_Views.Clear();
			m_Shown = false;
		}

		private void CreateViews()
		{
			// This sets m_Shown first; a configuration with no track objects still counts as
			// shown.
			m_Shown = true;
			Transform configuration = layerMeta.layerPrefab.GetConfiguration(layerConfigIdx);
			// The true argument includes inactive children, so disabled track objects are built
			// too.
			TrackObjectData[] objects = configuration.GetComponentsInChildren<TrackObjectData>(true);
			for (int i = 0; i < objects.Length; i++)
			{
				CreateViews(objects[i]);
			}
		}

		private void CreateViews(TrackObjectData pData)
		{
			Vector3 position;
			Quaternion rotation;

			if (pData is JumpPathData)
			{
				CreateJumpPathViews((JumpPathData)pData);
			}
			else if (pData is PickupPathData)
			{
				PickupPathData path = (PickupPathData)pData;
				// Pickup i sits at layerSplineDist + i * spacing along the spline, with its offset
				// read at i * spacing along the path. With layerSplineDist 10, spacing 2 and a
				// count of 3, the pickups sit at 10, 12 and 14.
				int count = path.GetPickupCount(path.zoneLength);
				for (int i = 0; i < count; i++)
				{
					Vector3 offset;
					Quaternion rotationOffset;
					path.GetPickupSplineOffset(i * path.spacing, out offset, out rotationOffset);
					GetSplinePlacement(path.layerSplineDist + i * path.spacing, offset, rotationOffset, out position, out rotation);
					TakeView(path.modelPrefabPath, position, rotation, node.transform);
					TakeView(path.collisionPrefabPath, position, rotation, node.transform);
				}
			}
			else
			{
				Vector3 offset;
				Quaternion rotationOffset;
				pData.GetTotalSplineOffset(out offset, out rotationOffset);
				GetSplinePlacement(pData.layerSplineDist, offset, rotationOffset, out position, out rotation);

				if (pData is TriggerObjectData)
				{
					CreateTriggerView((TriggerObjectData)pData, position, rotation);
				}
				else if (pData is PlaceholderPickupData)
				{
					// The placeholder's model is chosen from its data and its world position.
					TakeView(PlaceholderPickupMgr.Instance.SelectPickupModel((PlaceholderPickupData)pData, position), position, rotation, node.transform);
				}
				else
				{
					TakeView(pData.modelPrefabPath, position, rotation, node.transform);
					TakeView(pData.collisionPrefabPath, position, rotation, node.transform);
				}
			}
		}

		/// <summary>
		/// The pickups of a jump arc sit under a JumpPathTrackView, which counts them.
		/// </summary>
		private void CreateJumpPathViews(JumpPathData pData)
		{
			List<Vector3> positions = new List<Vector3>();
			List<Quaternion> rotations = new List<Quaternion>();
			TrackRefSpline spline = node.trackInstance.centreSpline;
			// This samples the whole centre spline, from 0 to its length, at the node's speed.
			pData.CalcSplineJumpPositions(ref positions, ref rotations, node.speed, spline, 0, spline.Length, 1);

			JumpPathTrackView view = new GameObject(pData.name).AddComponent<JumpPathTrackView>();
			view.transform.parent = node.transform;
			view.pickupCount = positions.Count;
			m_Views.Add(new AssetToken(view.gameObject, null));

			PickupManager pickupManager = StaticTrackServiceProvider.Get().pickupManager;
			for (int i = 0; i < positions.Count; i++)
			{
				string pickupPath = pData.modelPrefabPath;
				if (pData.jumpType == JumpPathData.eJumpType.BoostJump)
				{
					// The coin pickup is chosen by how far along the arc it is. With 5 positions
					// the fractions are 0, 0.25, 0.5, 0.75 and 1. A single position uses 0, which
					// keeps the divisor from being zero.
					pickupPath = pickupManager.GetCoinJumpPickup(pickupManager.GetPickupUpgrade(ePickups.CoinJump), positions.Count > 1 ? i / (positions.Count - 1f) : 0);
				}
				// Pickups are parented under the jump path view, so returning it removes the group
				// from this node.
				TakeView(pickupPath, positions[i], rotations[i], view.transform);
			}
		}

		private void CreateTriggerView(TriggerObjectData pData, Vector3 pPosition, Quaternion pRotation)
		{
			// Triggers are built directly rather than pooled: a trigger BoxCollider sized from the
			// data, on the data's layer and tag.
			GameObject trigger = new GameObject(pData.name);
			trigger.layer = pData.layer;
			trigger.tag = pData.tag;
			trigger.transform.parent = node.transform;
			trigger.transform.position = pPosition;
			trigger.transform.rotation = pRotation;
			BoxCollider box = trigger.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = pData.triggerSize;
			if (pData is RespawnTriggerData)
			{
				trigger.AddComponent<RespawnTriggerTrackView>();
			}
			m_Views.Add(new AssetToken(trigger, null));
		}

		private void GetSplinePlacement(float pDistance, Vector3 pOffset, Quaternion pRotationOffset, out Vector3 pPosition, out Quaternion pRotation)
		{
			TrackRefSpline spline = node.trackInstance.centreSpline;
			// Distance is converted to the spline's parameter first. The offset and rotation
			// offset are then applied in the spline's local frame, so an offset of (1,0,0) follows
			// the curve's sideways axis.
			float tf = spline.DistanceToTF(pDistance);
			Quaternion splineRotation = spline.GetOrientationFast(tf);
			pPosition = spline.InterpolateFast(tf) + splineRotation * pOffset;
			pRotation = splineRotation * pRotationOffset;
		}

		private void TakeView(string pAssetPath, Vector3 pPosition, Quaternion pRotation, Transform pParent)
		{
			if (string.IsNullOrEmpty(pAssetPath))
			{
				return;
			}

			AssetToken token;
			// If the provider cannot supply the asset, the view is skipped and nothing is
			// recorded. Otherwise the token is parented, placed, activated and tracked.
			if (node.builder.assetProvider.TakeAsset(pAssetPath, node.themeContext, out token))
			{
				token.assetTransform.parent = pParent;
				token.assetTransform.position = pPosition;
				token.assetTransform.rotation = pRotation;
				token.assetGameObject.SetActive(true);
				m_Views.Add(token);
			}
		}
	}
}
