using UnityEngine;

/// <summary>
/// A copy of a curve with its values negated, e.g. a sideways offset moved to the other side.
/// </summary>
public static class AnimationCurve_MirrorY
{
	public static AnimationCurve MirrorY(this AnimationCurve pCurve)
	{
		Keyframe[] keys = pCurve.keys;
		for (int i = 0; i < keys.Length; i++)
		{
			keys[i] = new Keyframe(keys[i].time, -keys[i].value, -keys[i].inTangent, -keys[i].outTangent);
		}
		return new AnimationCurve(keys);
	}
}
