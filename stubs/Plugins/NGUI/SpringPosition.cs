// Stand-in for NGUI's SpringPosition: springs an object's local position to a target.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	protected void Update()
	{
		Transform lTransform = transform;
		Vector3 lPosition = Vector3.Lerp(lTransform.localPosition, target, 1f - Mathf.Exp(-strength * Time.deltaTime));
		if ((lPosition - target).sqrMagnitude < 0.0001f)
		{
			lPosition = target;
			enabled = false;
		}
		lTransform.localPosition = lPosition;
	}
}
