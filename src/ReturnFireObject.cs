using System;
using UnityEngine;

/// <summary>
/// A boss walker that can be tapped and fired back: it stops walking and flies in an arc to the
/// target over the given time, then calls the hit and finished callbacks.
/// </summary>
public class ReturnFireObject : MonoBehaviour
{
	public Renderer m_Mesh;
	public Transform m_Root;

	public bool started { get; private set; }
	public BossWalkerController SplineWalkerController { get { return GetComponent<BossWalkerController>(); } }

	private AnimationCurve m_Arc;
	private float m_Duration;
	private float m_Time;
	private Vector3 m_Start;
	private Transform m_Target;
	private Action<ReturnFireObject> m_OnHit;
	private Action<ReturnFireObject> m_OnFinished;

	void OnEnable()
	{
		started = false;
		SplineWalkerController.enabled = true;
	}

	/// <summary>
	/// pArc gives the height above the straight line at each fraction of the flight.
	/// </summary>
	public void StartReturnFire(AnimationCurve pArc, float pDuration, Transform pTarget, Action<ReturnFireObject> pOnHit, Action<ReturnFireObject> pOnFinished)
	{
		started = true;
		SplineWalkerController.enabled = false;
		m_Arc = pArc;
		m_Duration = pDuration;
		m_Time = 0;
		m_Start = transform.position;
		m_Target = pTarget;
		m_OnHit = pOnHit;
		m_OnFinished = pOnFinished;
	}

	void Update()
	{
		if (!started || m_Target == null)
		{
			return;
		}

		m_Time += Time.deltaTime;
		float t = Mathf.Clamp01(m_Time / m_Duration);
		transform.position = Vector3.Lerp(m_Start, m_Target.position, t) + new Vector3(0, m_Arc.Evaluate(t), 0);

		if (t >= 1)
		{
			m_Target = null;
			m_OnHit(this);
			m_OnFinished(this);
		}
	}
}
