using System;
using UnityEngine;

/// <summary>
/// Rates the device by the frame rate it keeps over a short measuring time after
/// calculatePerformanceLevel is called. Until then the level is UNKNOWN.
/// </summary>
public class PerformanceDetector : SingletonMonoBehaviour<PerformanceDetector>
{
	//In ascending order: a feature needing a level is on when performanceLevel is at least that.
	public enum PerformanceLevel
	{
		UNKNOWN,
		LOW,
		MEDIUM,
		HIGH,
	}

	private const float kMeasureTime = 1f;		//Seconds of frames measured.
	private const float kHighFrameRate = 50f;	//Frame rate for HIGH, at least.
	private const float kMediumFrameRate = 25f;	//Frame rate for MEDIUM, at least; below is LOW.

	public PerformanceLevel performanceLevel { get; private set; }
	public bool isComplete { get; private set; }
	public event Action onDetectionComplete;

	private bool m_Measuring = false;
	private float m_MeasuredTime = 0f;
	private int m_MeasuredFrames = 0;

	public void calculatePerformanceLevel()
	{
		m_Measuring = true;
		isComplete = false;
		m_MeasuredTime = 0f;
		m_MeasuredFrames = 0;
	}

	void Update()
	{
		if (!m_Measuring)
			return;

		m_MeasuredTime += Time.unscaledDeltaTime;
		m_MeasuredFrames++;
		if (m_MeasuredTime < kMeasureTime)
			return;

		float lFrameRate = m_MeasuredFrames / m_MeasuredTime;
		if (lFrameRate >= kHighFrameRate)
			performanceLevel = PerformanceLevel.HIGH;
		else if (lFrameRate >= kMediumFrameRate)
			performanceLevel = PerformanceLevel.MEDIUM;
		else
			performanceLevel = PerformanceLevel.LOW;

		m_Measuring = false;
		isComplete = true;
		MoonBug.Log("[Performance] " + lFrameRate + " fps: " + performanceLevel, false);
		if (onDetectionComplete != null)
			onDetectionComplete();
	}

	//The Android API level; 0 when not running on Android.
	public int androidApiVersion()
	{
		return 0;
	}
}
