// Stand-in for NGUI's UIEventTrigger: runs delegate lists on the messages its object receives.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onDoubleClick = new List<EventDelegate>();

	protected void OnDoubleClick()
	{
		if (current != null)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(onDoubleClick);
		}
		finally
		{
			current = null;
		}
	}
}
