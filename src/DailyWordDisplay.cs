using System;
using UnityEngine;

/// <summary>
/// Shows the daily word on a label: the collected letters light up one after another, lDelay seconds
/// apart (unscaled, so it runs in the pause menu), while the letters still to find stay faded.
/// </summary>
public class DailyWordDisplay : MonoBehaviour
{
	public UILabel m_Label;
	public string m_FadedColour = "[ffffff40]";	//NGUI colour tag for the letters not yet found.

	private string m_Word = string.Empty;
	private int m_Progress;
	private int m_Shown;
	private float m_Delay;
	private float m_Timer;
	private Action m_OnComplete;

	public void SetWord(string lWord, int lProgress, float lDelay, Action lOnComplete = null)
	{
		m_Word = lWord;
		m_Progress = Mathf.Clamp(lProgress, 0, lWord.Length);
		m_Delay = lDelay;
		m_Timer = lDelay;
		m_Shown = 0;
		m_OnComplete = lOnComplete;
		Refresh();
	}

	void Update()
	{
		if (m_Shown >= m_Progress)
			return;

		m_Timer -= Time.unscaledDeltaTime;
		if (m_Timer <= 0f)
		{
			m_Timer = m_Delay;
			++m_Shown;
			Refresh();
			if (m_Shown == m_Progress && m_OnComplete != null)
				m_OnComplete();
		}
	}

	private void Refresh()
	{
		m_Label.text = m_Word.Substring(0, m_Shown) + m_FadedColour + m_Word.Substring(m_Shown);
	}
}
