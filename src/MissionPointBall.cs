using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point (or gem) that flies from its card to m_Target, the level bar, then hides and calls back.
/// </summary>
public class MissionPointBall : MonoBehaviour
{
	public Transform m_Target;
	public float m_Duration = 0.3f;

	private List<EventDelegate> m_OnFinished = new List<EventDelegate>();
	private Vector3 m_Start;
	private float m_Time = -1f;

	public void TweenPoint(EventDelegate lOnFinished)
	{
		m_OnFinished.Clear();
		m_OnFinished.Add(lOnFinished);
		m_Start = transform.position;
		m_Time = 0f;
	}

	void Update()
	{
		if (m_Time < 0f)
			return;

		m_Time += Time.unscaledDeltaTime;
		float lFactor = Mathf.Clamp01(m_Time / m_Duration);
		if (m_Target != null)
			transform.position = Vector3.Lerp(m_Start, m_Target.position, lFactor);
		if (lFactor >= 1f)
		{
			m_Time = -1f;
			gameObject.SetActive(false);
			EventDelegate.Execute(m_OnFinished);
		}
	}
}
