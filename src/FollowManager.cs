using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps followers (the boss while she chases) a set distance ahead of the character along its
/// lane, easing into place as the distance changes; a follower is placed in the frames its
/// distance is given. ResetMovement snaps them into place, as after the character is moved.
/// </summary>
public class FollowManager : SingletonMonoBehaviour<FollowManager>
{
	public float m_Smoothing = 5f;	//How fast a follower closes on its place, per second.

	private Dictionary<Transform, float> m_Followers = new Dictionary<Transform, float>();
	private bool m_Snap = true;

	public void UpdateDistance(float lDistance, Transform lFollower)
	{
		m_Followers[lFollower] = lDistance;
	}

	public void ResetMovement()
	{
		m_Snap = true;
	}

	void LateUpdate()
	{
		HugoController lHugo = FFEndlessRunnerBase<HugoController>.Instance;
		if (lHugo == null || m_Followers.Count == 0)
			return;

		float lStep = m_Snap ? 1f : 1f - Mathf.Exp(-m_Smoothing * Time.deltaTime);
		m_Snap = false;

		foreach (KeyValuePair<Transform, float> lFollower in m_Followers)
		{
			if (lFollower.Key == null)
				continue;
			Vector3 lTarget = lHugo.InterpolatedLanePosition + lHugo.InterpolatedLaneOrientation * (Vector3.forward * lFollower.Value);
			lFollower.Key.localPosition = Vector3.Lerp(lFollower.Key.localPosition, lTarget, lStep);
		}
		m_Followers.Clear();
	}
}
