using UnityEngine;

public class PickupBob : MonoBehaviour {

	public AnimationCurve m_YAxisCurve;

	public AnimationCurve m_YRotCurve;

	/// <summary>
	/// Only y is ever written, so x and z of the local position stay at zero.
	/// </summary>
	Vector3 _scratchPos;
	float _animTime;

	public void OnEnable () {
		_animTime = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		_animTime += Time.deltaTime;
		_scratchPos.y = this.m_YAxisCurve.Evaluate(_animTime);
		transform.localPosition = _scratchPos;
		
		// check for optional anim curve..
		if (this.m_YRotCurve != null)
		{
			// The curve value is in whole turns, so 0.5 gives 180 degrees.
			transform.localRotation = Quaternion.Euler(0.0f, this.m_YRotCurve.Evaluate(_animTime) * 360.0f, 0.0f);
		}
	}
}
