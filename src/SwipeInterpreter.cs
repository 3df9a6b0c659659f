using UnityEngine;

/// <summary>
/// Reads the player's gestures once a frame through its InputController while SwipeActive; while
/// inactive no gestures are reported.
/// </summary>
public class SwipeInterpreter : SingletonMonoBehaviour<SwipeInterpreter>
{
	public InputController InputController = new InputController();

	private bool m_SwipeActive;

	public bool SwipeActive
	{
		set
		{
			m_SwipeActive = value;
			if (!value)
			{
				InputController.Reset();
			}
		}
	}

	public void Reset()
	{
		InputController.Reset();
	}

	void Update()
	{
		if (m_SwipeActive)
		{
			InputController.Update();
		}
	}
}
