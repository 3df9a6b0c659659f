using System;

/// <summary>
/// A minimum device performance level for a feature, set in the inspector.
/// </summary>
[Serializable]
public class PerformanceThresholdData
{
	public PerformanceDetector.PerformanceLevel m_MinimumLevel = PerformanceDetector.PerformanceLevel.HIGH;

	public bool IsBelowThreshold()
	{
		return SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel < m_MinimumLevel;
	}
}
