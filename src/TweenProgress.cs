using UnityEngine;

/// <summary>
/// Tweens the value of the ClippedProgressBar on the same object from 'from' to 'to'.
/// </summary>
public class TweenProgress : UITweener
{
	public float from = 0f;
	public float to = 1f;

	private ClippedProgressBar m_Bar;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (m_Bar == null)
			m_Bar = GetComponent<ClippedProgressBar>();
		m_Bar.value = Mathf.Lerp(from, to, factor);
	}
}
