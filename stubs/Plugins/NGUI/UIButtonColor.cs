// Stand-in for NGUI's UIButtonColor: the base of UIButton, tracking the button's visual state.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Disabled,
	}

	protected State mState = State.Normal;

	/// <summary>
	/// Changes the state; the stand-in draws nothing, so instant and animated changes are the same.
	/// </summary>
	public virtual void SetState(State state, bool instant)
	{
		mState = state;
	}
}
