// Stand-in for NGUI's SpringPanel: springs a scroll view's local position to a target, then reports it finished.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>
	/// Starts (or retargets) the spring on the object.
	/// </summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel lSpring = go.GetComponent<SpringPanel>();
		if (lSpring == null)
		{
			lSpring = go.AddComponent<SpringPanel>();
		}
		lSpring.target = pos;
		lSpring.strength = strength;
		lSpring.onFinished = null;
		lSpring.enabled = true;
		return lSpring;
	}

	protected void Update()
	{
		Transform lTransform = transform;
		float lStep = 1f - Mathf.Exp(-strength * Time.deltaTime);
		Vector3 lPosition = Vector3.Lerp(lTransform.localPosition, target, lStep);
		if ((lPosition - target).sqrMagnitude < 0.0001f)
		{
			lPosition = target;
			enabled = false;
		}
		lTransform.localPosition = lPosition;
		if (!enabled && onFinished != null)
		{
			onFinished();
		}
	}
}
