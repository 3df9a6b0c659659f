using System;
using UnityEngine;

/// <summary>
/// A full-screen widget that fades the screen to a colour (out) or back from it (in), after a delay
/// and over a duration of unscaled time, so it also runs while the game is paused; the callback
/// runs when the fade is done.
/// </summary>
public class ScreenFade : SingletonMonoBehaviour<ScreenFade>
{
	public UIWidget m_Overlay;
	public float m_FlashTime = 0.3f;

	private float m_From;
	private float m_To;
	private float m_Delay;
	private float m_Duration;
	private float m_Elapsed;
	private bool m_Fading = false;
	private Action m_OnComplete;

	public override void Awake()
	{
		base.Awake();
		ResetAll();
	}

	/// <summary>
	/// lFadeOut true fades to lColour; false fades from it to clear.
	/// </summary>
	public void FadeScreen(bool lFadeOut, Color lColour, Action lOnComplete, float lDelay = 0f, float lDuration = 0.5f)
	{
		float lFrom = lFadeOut ? m_Overlay.alpha : 1f;
		m_Overlay.color = lColour;
		Begin(lFrom, lFadeOut ? 1f : 0f, lDelay, lDuration, lOnComplete);
	}

	/// <summary>
	/// A white flash that fades straight away.
	/// </summary>
	public void Flash()
	{
		m_Overlay.color = Color.white;
		Begin(1f, 0f, 0f, m_FlashTime, null);
	}

	/// <summary>
	/// Clears the screen at once and drops any fade in progress with its callback.
	/// </summary>
	public void ResetAll()
	{
		m_Fading = false;
		m_OnComplete = null;
		m_Overlay.alpha = 0f;
		m_Overlay.gameObject.SetActive(false);
	}

	private void Begin(float lFrom, float lTo, float lDelay, float lDuration, Action lOnComplete)
	{
		m_From = lFrom;
		m_To = lTo;
		m_Delay = lDelay;
		m_Duration = lDuration;
		m_Elapsed = 0f;
		m_OnComplete = lOnComplete;
		m_Fading = true;
		m_Overlay.alpha = lFrom;
		m_Overlay.gameObject.SetActive(true);
	}

	void Update()
	{
		if (!m_Fading)
			return;

		m_Elapsed += Time.unscaledDeltaTime;
		float lFactor = m_Duration > 0f ? Mathf.Clamp01((m_Elapsed - m_Delay) / m_Duration) : (m_Elapsed >= m_Delay ? 1f : 0f);
		m_Overlay.alpha = Mathf.Lerp(m_From, m_To, lFactor);
		if (lFactor >= 1f)
		{
			m_Fading = false;
			m_Overlay.gameObject.SetActive(m_To > 0f);
			Action lOnComplete = m_OnComplete;
			m_OnComplete = null;
			if (lOnComplete != null)
				lOnComplete();
		}
	}
}
