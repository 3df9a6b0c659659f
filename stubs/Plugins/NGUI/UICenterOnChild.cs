// Stand-in for NGUI's UICenterOnChild: springs the parent scroll view so that a chosen child sits at its centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;
	public OnCenterCallback onCenter;

	GameObject mCenteredObject;

	public void CenterOn(Transform target)
	{
		UIScrollView lScrollView = GetComponentInParent<UIScrollView>();
		if (lScrollView == null || target == null)
		{
			return;
		}
		Transform lPanel = lScrollView.transform;
		Vector3 lOffset = lPanel.InverseTransformPoint(target.position);
		lOffset.z = 0f;
		if (lScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			lOffset.y = 0f;
		}
		else if (lScrollView.movement == UIScrollView.Movement.Vertical)
		{
			lOffset.x = 0f;
		}
		mCenteredObject = target.gameObject;
		// The finish callback is read when the spring stops, so handlers added after CenterOn still run.
		SpringPanel.Begin(lScrollView.gameObject, lPanel.localPosition - lOffset, springStrength).onFinished = SpringFinished;
		if (onCenter != null)
		{
			onCenter(mCenteredObject);
		}
	}

	void SpringFinished()
	{
		if (onFinished != null)
		{
			onFinished();
		}
	}
}
