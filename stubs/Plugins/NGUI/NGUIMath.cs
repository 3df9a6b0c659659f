// Stand-in for NGUI's NGUIMath: placing a UI element over a point of the 3D world, and widget bounds for layout.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>
	/// Moves the UI transform so that, seen through the camera drawing its layer, it covers worldPos as seen by worldCam.
	/// </summary>
	public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam)
	{
		Camera lUICam = NGUITools.FindCameraForLayer(trans.gameObject.layer);
		if (worldCam == null || lUICam == null)
		{
			return;
		}
		Vector3 lViewport = worldCam.WorldToViewportPoint(worldPos);
		Vector3 lPosition = lUICam.ViewportToWorldPoint(lViewport);
		trans.position = lPosition;
		Vector3 lLocal = trans.localPosition;
		lLocal.x = Mathf.Round(lLocal.x);
		lLocal.y = Mathf.Round(lLocal.y);
		lLocal.z = 0f;
		trans.localPosition = lLocal;
	}

	/// <summary>
	/// The box, in the space of root, that covers the widgets under child (each a width x height rectangle centred on its position).
	/// </summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
	{
		UIWidget[] lWidgets = child.GetComponentsInChildren<UIWidget>();
		if (lWidgets.Length == 0)
		{
			return new Bounds(root.InverseTransformPoint(child.position), Vector3.zero);
		}
		Bounds lBounds = new Bounds();
		for (int i = 0; i < lWidgets.Length; ++i)
		{
			Vector3 lCentre = root.InverseTransformPoint(lWidgets[i].transform.position);
			Bounds lWidgetBounds = new Bounds(lCentre, new Vector3(lWidgets[i].width, lWidgets[i].height, 0f));
			if (i == 0)
			{
				lBounds = lWidgetBounds;
			}
			else
			{
				lBounds.Encapsulate(lWidgetBounds);
			}
		}
		return lBounds;
	}
}
