using System.Collections.Generic;

/// <summary>
/// Stack of track-building states. Only the top state gets foreground updates and focus; the states
/// under it get background updates.
/// </summary>
[System.Serializable]
public class EndlessStateStack
{
	private List<EndlessStateBase> m_States = new List<EndlessStateBase>();

	public void PushState(EndlessStateBase pState)
	{
		if (m_States.Count > 0)
		{
			Peek().OnLoseFocus();
		}
		m_States.Add(pState);
		pState.OnPush();
		pState.OnGainFocus();
	}

	public void PopState()
	{
		EndlessStateBase state = Peek();
		state.OnLoseFocus();
		state.OnPop();
		m_States.Remove(state);
		if (m_States.Count > 0)
		{
			Peek().OnGainFocus();
		}
	}

	public EndlessStateBase Peek()
	{
		return m_States.Count > 0 ? m_States[m_States.Count - 1] : null;
	}

	public bool Contains(EndlessStateBase pState)
	{
		return m_States.Contains(pState);
	}

	public void ClearStates()
	{
		while (m_States.Count > 0)
		{
			PopState();
		}
	}

	/// <summary>
	/// The states are read before updating, since a foreground update may push or pop states.
	/// </summary>
	public void UpdateStates()
	{
		EndlessStateBase[] states = m_States.ToArray();
		for (int i = 0; i < states.Length - 1; i++)
		{
			states[i].UpdateStateBackground();
		}
		if (states.Length > 0)
		{
			states[states.Length - 1].UpdateStateForeground();
		}
	}
}
