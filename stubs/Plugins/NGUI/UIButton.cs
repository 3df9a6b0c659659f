// Stand-in for NGUI's UIButton: runs its onClick delegates when it receives the "OnClick" message
// (sent by NGUI's UICamera on a tap; here by the host's click command), with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>
	/// The button whose onClick handlers are running; null otherwise.
	/// </summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>
	/// A button is enabled when the component and its collider (if it has one) are enabled.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider lCollider = GetComponent<Collider>();
			if (lCollider != null)
			{
				return lCollider.enabled;
			}
			Collider2D lCollider2D = GetComponent<Collider2D>();
			return lCollider2D == null || lCollider2D.enabled;
		}
		set
		{
			if (isEnabled == value)
			{
				return;
			}
			Collider lCollider = GetComponent<Collider>();
			Collider2D lCollider2D = GetComponent<Collider2D>();
			if (lCollider != null)
			{
				lCollider.enabled = value;
			}
			else if (lCollider2D != null)
			{
				lCollider2D.enabled = value;
			}
			else
			{
				enabled = value;
			}
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}
