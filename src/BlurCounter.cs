using System;
using UnityEngine;

/// <summary>
/// A number label that counts up from one value to another over a time, showing its blur effect
/// while the digits roll, then calls back when the count is done.
/// </summary>
public class BlurCounter : MonoBehaviour
{
	public UILabel m_Label;
	public GameObject m_Blur;	//Optional, shown only while counting.

	private int m_From;
	private int m_To;
	private float m_Time;
	private float m_Elapsed;
	private int m_Step = 1;
	private bool m_Counting = false;
	private Action m_OnComplete;

	public void ShowValue(int lValue)
	{
		m_Counting = false;
		SetBlur(false);
		m_Label.text = lValue.ToString();
	}

	/// <summary>
	/// While counting the shown number moves in multiples of lStep.
	/// </summary>
	public void CountUp(int lFrom, int lTo, float lTime, Action lOnComplete = null, int lStep = 1)
	{
		m_From = lFrom;
		m_To = lTo;
		m_Time = lTime;
		m_Elapsed = 0f;
		m_Step = Mathf.Max(1, lStep);
		m_OnComplete = lOnComplete;
		m_Counting = true;
		SetBlur(true);
		m_Label.text = lFrom.ToString();
	}

	/// <summary>
	/// Jumps to the final value. The completion callback only runs when asked for.
	/// </summary>
	public void CompleteCountInstant(bool lCallback = false)
	{
		Action lOnComplete = m_OnComplete;
		m_OnComplete = null;
		ShowValue(m_To);
		if (lCallback && lOnComplete != null)
			lOnComplete();
	}

	void Update()
	{
		if (!m_Counting)
			return;

		m_Elapsed += Time.unscaledDeltaTime;
		if (m_Elapsed >= m_Time)
		{
			CompleteCountInstant(true);
			return;
		}
		int lValue = m_From + (int)((m_To - m_From) * (m_Elapsed / m_Time));
		m_Label.text = (lValue - (lValue - m_From) % m_Step).ToString();
	}

	private void SetBlur(bool lShow)
	{
		if (m_Blur != null)
			m_Blur.SetActive(lShow);
	}
}
