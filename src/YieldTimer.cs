using UnityEngine;

/// <summary>
/// Frame budget for loading coroutines: a job steps until more than maxProcessTime (seconds of real
/// time) has passed since it last resumed, then yields and calls ResumedFromYield on its next frame.
/// </summary>
public class YieldTimer
{
	/// <summary>
	/// A timer that never asks to yield, for running a whole job in one call.
	/// </summary>
	public static readonly YieldTimer NeverYield = new YieldTimer(float.MaxValue);

	public float maxProcessTime;

	private float m_ResumeTime;

	public YieldTimer(float pMaxProcessTime)
	{
		maxProcessTime = pMaxProcessTime;
		m_ResumeTime = Time.realtimeSinceStartup;
	}

	public bool ShouldYield()
	{
		return Time.realtimeSinceStartup - m_ResumeTime > maxProcessTime;
	}

	public void ResumedFromYield()
	{
		m_ResumeTime = Time.realtimeSinceStartup;
	}
}
