using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns one finger's touches (or the left mouse button) into gestures. A touch that moves more
/// than m_SwipeDistance (a share of the screen height) is a swipe in its main direction, reported
/// once as soon as it is that far; one released sooner than m_TapTime without moving that far is a
/// tap at m_TapPosition, and a second tap within m_DoubleTapTime of the first is also a double tap.
/// A gesture is reported by WasActivated from the update it happened in until the next update.
/// </summary>
[System.Serializable]
public class InputController
{
	public enum State
	{
		Tapped,
		DoubleTapped,
		SwipeLeft,
		SwipeRight,
		SwipeUp,
		SwipeDown,
	}

	public float m_SwipeDistance = 0.05f;
	public float m_TapTime = 0.3f;
	public float m_DoubleTapTime = 0.3f;

	[System.NonSerialized] public Vector3 m_TapPosition;

	private HashSet<State> m_Activated = new HashSet<State>();
	private bool m_Touching;
	private bool m_Swiped;
	private Vector3 m_StartPosition;
	private float m_StartTime;
	private float m_LastTapTime = float.MinValue;

	public bool WasActivated(State pState)
	{
		return m_Activated.Contains(pState);
	}

	public void Reset()
	{
		m_Activated.Clear();
		m_Touching = false;
		m_LastTapTime = float.MinValue;
	}

	public void Update()
	{
		m_Activated.Clear();

		bool began, ended;
		Vector3 position;
		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			began = touch.phase == TouchPhase.Began;
			ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			position = touch.position;
		}
		else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
		{
			began = Input.GetMouseButtonDown(0);
			ended = Input.GetMouseButtonUp(0);
			position = Input.mousePosition;
		}
		else
		{
			m_Touching = false;
			return;
		}

		if (began)
		{
			m_Touching = true;
			m_Swiped = false;
			m_StartPosition = position;
			m_StartTime = Time.unscaledTime;
		}
		if (!m_Touching)
		{
			return;
		}

		Vector3 delta = position - m_StartPosition;
		if (!m_Swiped && delta.magnitude > m_SwipeDistance * Screen.height)
		{
			m_Swiped = true;
			if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
			{
				m_Activated.Add(delta.x < 0 ? State.SwipeLeft : State.SwipeRight);
			}
			else
			{
				m_Activated.Add(delta.y < 0 ? State.SwipeDown : State.SwipeUp);
			}
		}

		if (ended)
		{
			m_Touching = false;
			if (!m_Swiped && Time.unscaledTime - m_StartTime <= m_TapTime)
			{
				m_Activated.Add(State.Tapped);
				m_TapPosition = position;
				if (Time.unscaledTime - m_LastTapTime <= m_DoubleTapTime)
				{
					m_Activated.Add(State.DoubleTapped);
					m_LastTapTime = float.MinValue;
				}
				else
				{
					m_LastTapTime = Time.unscaledTime;
				}
			}
		}
	}
}
