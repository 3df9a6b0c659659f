using UnityEngine;

/// <summary>
/// Sits in a panel: DoReset puts the panel's legacy animations and tweens back to their start, so the
/// panel plays its intro afresh the next time it shows.
/// </summary>
public class ResetAnimations : MonoBehaviour
{
	public void DoReset()
	{
		Animation[] lAnimations = GetComponentsInChildren<Animation>(true);
		for (int i = 0; i < lAnimations.Length; ++i)
		{
			lAnimations[i].Stop();
		}
		UITweener[] lTweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < lTweens.Length; ++i)
		{
			lTweens[i].ResetToBeginning();
		}
	}
}
