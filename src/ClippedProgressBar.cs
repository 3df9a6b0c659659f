using UnityEngine;

/// <summary>
/// A progress bar whose fill sprite is clipped to the value (0 to 1). SetValue can move the fill to
/// its new value over a time, on unscaled time so it still moves while the game is paused.
/// </summary>
public class ClippedProgressBar : MonoBehaviour
{
	public UIBasicSprite m_Fill;

	private float m_Value = 0f;
	private float m_TargetValue = 0f;
	private float m_Speed = 0f;	//Value per second while animating.

	public float value
	{
		get { return m_Value; }
		set
		{
			m_Value = m_TargetValue = value;
			m_Fill.fillAmount = m_Value;
		}
	}

	public void SetValue(float lValue, float lTime)
	{
		if (lTime <= 0f)
		{
			value = lValue;
			return;
		}
		m_TargetValue = lValue;
		m_Speed = Mathf.Abs(m_TargetValue - m_Value) / lTime;
	}

	public void ForceAnimationEnd()
	{
		value = m_TargetValue;
	}

	void Update()
	{
		if (m_Value != m_TargetValue)
		{
			m_Value = Mathf.MoveTowards(m_Value, m_TargetValue, m_Speed * Time.unscaledDeltaTime);
			m_Fill.fillAmount = m_Value;
		}
	}
}
