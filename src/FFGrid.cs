using UnityEngine;

/// <summary>
/// Sits on a grid or table inside a scroll view: scrolls the view back to where it started and
/// centres it on a named child.
/// </summary>
public class FFGrid : MonoBehaviour
{
	private UIScrollView m_ScrollView;
	private Vector3 m_StartPosition;

	void Awake()
	{
		m_ScrollView = GetComponentInParent<UIScrollView>();
		if (m_ScrollView != null)
			m_StartPosition = m_ScrollView.transform.localPosition;
	}

	/// <summary>
	/// Scrolls the view back to its start; a grid outside a scroll view stays put.
	/// </summary>
	public void ResetPosition()
	{
		if (m_ScrollView == null)
			return;
		SpringPanel lSpring = m_ScrollView.GetComponent<SpringPanel>();
		if (lSpring != null)
			lSpring.enabled = false;
		m_ScrollView.transform.localPosition = m_StartPosition;
	}

	/// <summary>
	/// The children were replaced: lay them out again on the next update.
	/// </summary>
	public void NewList()
	{
		UITable lTable = GetComponent<UITable>();
		if (lTable != null)
			lTable.repositionNow = true;
		UIGrid lGrid = GetComponent<UIGrid>();
		if (lGrid != null)
			lGrid.repositionNow = true;
	}

	public void CenterOnChild(string lName)
	{
		Transform lChild = transform.Find(lName);
		if (lChild == null)
			return;
		UICenterOnChild lCenter = GetComponent<UICenterOnChild>();
		if (lCenter == null)
			lCenter = gameObject.AddComponent<UICenterOnChild>();
		lCenter.CenterOn(lChild);
	}
}
