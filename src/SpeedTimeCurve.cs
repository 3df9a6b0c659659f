using UnityEngine;

/// <summary>
/// The runner's target speed over running time. CreateSpeedDistanceCurve turns it into speed over
/// distance run, which is how the track reads it.
/// </summary>
[System.Serializable]
public class SpeedTimeCurve
{
	public AnimationCurve speedOverTime = new AnimationCurve();

	/// <summary>
	/// Integrates the speed over the curve's time span in pSamples steps; each key is the distance
	/// run so far and the speed there.
	/// </summary>
	public AnimationCurve CreateSpeedDistanceCurve(int pSamples)
	{
		Keyframe[] timeKeys = speedOverTime.keys;
		float endTime = timeKeys[timeKeys.Length - 1].time;
		float step = endTime / pSamples;

		Keyframe[] keys = new Keyframe[pSamples + 1];
		float distance = 0;
		keys[0] = new Keyframe(0, speedOverTime.Evaluate(0));
		for (int i = 1; i <= pSamples; i++)
		{
			distance += (speedOverTime.Evaluate((i - 1) * step) + speedOverTime.Evaluate(i * step)) * 0.5f * step;
			keys[i] = new Keyframe(distance, speedOverTime.Evaluate(i * step));
		}
		return new AnimationCurve(keys);
	}
}
