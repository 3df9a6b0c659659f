using UnityEngine;

/// <summary>
/// How an indestructable boss walker moves, walking or rolling; Random picks one of the two. The
/// walker's animation of that name is played.
/// </summary>
public class ElCrocoSplineWalker : MonoBehaviour
{
	public eWalker Mode
	{
		set
		{
			eWalker lMode = value != eWalker.Random ? value : (Random.value < 0.5f ? eWalker.Walk : eWalker.Roll);
			Animation animation = GetComponentInChildren<Animation>();
			if (animation != null)
			{
				animation.Play(lMode.ToString());
			}
		}
	}
}
