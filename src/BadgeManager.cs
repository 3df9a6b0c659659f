using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Notification badges on buttons. A badge path leads from a main menu button through each screen's
/// button to the thing that is new; every button on the path shows a badge until the last one is
/// clicked (BadgeComponent.OnClick), which removes the path.
/// </summary>
public class BadgeManager : SingletonMonoBehaviour<BadgeManager>
{
	public enum EBadgeType
	{
		BasicBadge,
	}

	/// <summary>
	/// The badge graphic put on a button, one per EBadgeType.
	/// </summary>
	public GameObject[] m_BadgePrefabs;

	/// <summary>
	/// One step of a path: a button on a screen's panel, with an optional test of whether its badge
	/// shows right now.
	/// </summary>
	public class ScreenButtonReferenceWithCallback
	{
		public delegate bool IsBadgeVisible(ScreenButtonReferenceWithCallback lReference);

		public string m_Screen;
		public string m_Button;
		public IsBadgeVisible m_IsVisible;

		public bool Visible
		{
			get { return m_IsVisible == null || m_IsVisible(this); }
		}
	}

	public class BadgePath
	{
		public EBadgeType m_Type;
		public List<ScreenButtonReferenceWithCallback> m_Steps = new List<ScreenButtonReferenceWithCallback>();

		public BadgePath AddPath(string lScreen, string lButton, ScreenButtonReferenceWithCallback.IsBadgeVisible lIsVisible = null)
		{
			m_Steps.Add(new ScreenButtonReferenceWithCallback { m_Screen = lScreen, m_Button = lButton, m_IsVisible = lIsVisible });
			return this;
		}

		/// <summary>
		/// The path is complete: from now on its badges show.
		/// </summary>
		public void FinalizePath()
		{
			SingletonMonoBehaviour<BadgeManager>.Instance.m_Paths.Add(this);
		}
	}

	private List<BadgePath> m_Paths = new List<BadgePath>();

	public BadgePath AddPath(string lScreen, string lButton, EBadgeType lType, ScreenButtonReferenceWithCallback.IsBadgeVisible lIsVisible = null)
	{
		return new BadgePath { m_Type = lType }.AddPath(lScreen, lButton, lIsVisible);
	}

	public void RemoveBadgePath(BadgePath lPath)
	{
		m_Paths.Remove(lPath);
	}

	/// <summary>
	/// Shows a badge on each button of the panel that a path goes through, and hides the others.
	/// </summary>
	public void RefreshBadgesForScreen(UIPanel lPanel)
	{
		BadgeComponent[] lBadges = lPanel.GetComponentsInChildren<BadgeComponent>(true);
		for (int i = 0; i < lBadges.Length; ++i)
		{
			lBadges[i].SetBadge(null);
		}

		for (int p = 0; p < m_Paths.Count; ++p)
		{
			BadgePath lPath = m_Paths[p];
			for (int s = 0; s < lPath.m_Steps.Count; ++s)
			{
				ScreenButtonReferenceWithCallback lStep = lPath.m_Steps[s];
				if (lStep.m_Screen != lPanel.name || !lStep.Visible)
					continue;

				Transform lButton = lPanel.transform.FindInChildren(lStep.m_Button);
				if (lButton == null)
					continue;

				BadgeComponent lBadge = lButton.GetComponent<BadgeComponent>();
				if (lBadge == null)
					lBadge = lButton.gameObject.AddComponent<BadgeComponent>();
				lBadge.SetBadge(m_BadgePrefabs[(int)lPath.m_Type]);
			}
		}
	}

	/// <summary>
	/// The button that ends a path was clicked: that path is done.
	/// </summary>
	public void BadgeClicked(string lIdentifier)
	{
		m_Paths.RemoveAll(lPath => lPath.m_Steps[lPath.m_Steps.Count - 1].m_Button == lIdentifier);
	}
}
