using System;
using UnityEngine;

/// <summary>
/// Moves a boss lane walker along its lane (world z) at speed; negative speed walks back. Once it
/// has gone the distance it was given, the finished callback is called once.
/// </summary>
public class BossWalkerController : MonoBehaviour
{
	public float speed;

	private float m_MaxDistance;
	private float m_Travelled;
	private Action<BossWalkerController> m_OnFinished;

	public void Initialise(float pMaxDistance, Action<BossWalkerController> pOnFinished)
	{
		m_MaxDistance = pMaxDistance;
		m_Travelled = 0;
		m_OnFinished = pOnFinished;
	}

	void Update()
	{
		float step = speed * Time.deltaTime;
		transform.position += new Vector3(0, 0, step);
		m_Travelled += Mathf.Abs(step);

		if (m_Travelled >= m_MaxDistance && m_OnFinished != null)
		{
			Action<BossWalkerController> onFinished = m_OnFinished;
			m_OnFinished = null;
			onFinished(this);
		}
	}
}
