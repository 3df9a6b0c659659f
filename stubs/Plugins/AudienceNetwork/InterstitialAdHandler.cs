// Stand-in for Facebook Audience Network's ad handler component: runs SDK callbacks on the frame after they arrive.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AudienceNetwork
{
	public class InterstitialAdHandler : MonoBehaviour
	{
		readonly List<Action> m_Pending = new List<Action>();

		public void ExecuteOnNextFrame(Action action)
		{
			m_Pending.Add(action);
		}

		protected void Update()
		{
			if (m_Pending.Count == 0)
			{
				return;
			}
			Action[] lActions = m_Pending.ToArray();
			m_Pending.Clear();
			for (int i = 0; i < lActions.Length; ++i)
			{
				lActions[i]();
			}
		}
	}
}
