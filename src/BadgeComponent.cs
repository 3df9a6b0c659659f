using UnityEngine;

/// <summary>
/// Sits on a button that can carry a badge. BadgeIdentifier is the button name that badge paths
/// use; clicking the button tells BadgeManager it has been seen.
/// </summary>
public class BadgeComponent : MonoBehaviour
{
	private string m_BadgeIdentifier;
	private GameObject m_Badge;
	private GameObject m_BadgePrefab;

	public string BadgeIdentifier
	{
		get { return string.IsNullOrEmpty(m_BadgeIdentifier) ? name : m_BadgeIdentifier; }
		set { m_BadgeIdentifier = value; }
	}

	/// <summary>
	/// Shows the given badge graphic on the button; null hides it.
	/// </summary>
	public void SetBadge(GameObject lPrefab)
	{
		if (m_Badge != null && lPrefab != m_BadgePrefab)
		{
			Destroy(m_Badge);
			m_Badge = null;
		}
		m_BadgePrefab = lPrefab;
		if (lPrefab != null && m_Badge == null)
		{
			m_Badge = NGUITools.AddChild(gameObject, lPrefab);
		}
	}

	public void OnClick()
	{
		SetBadge(null);
		SingletonMonoBehaviour<BadgeManager>.Instance.BadgeClicked(BadgeIdentifier);
	}
}
