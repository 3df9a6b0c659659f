using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wheel of cells, itemSize apart along the scroll view's axis, that wraps round: a cell that
/// scrolls more than half the wheel away from the view's centre moves to the other end.
/// </summary>
public class FFGridWrap : MonoBehaviour
{
	public int itemSize = 100;

	private UIScrollView m_ScrollView;
	private Vector3 m_StartPosition;
	private List<Transform> m_Children = new List<Transform>();
	private Transform m_CenterTarget;

	public UIScrollView ScrollView
	{
		get
		{
			if (m_ScrollView == null)
			{
				m_ScrollView = GetComponentInParent<UIScrollView>();
				m_StartPosition = m_ScrollView.transform.localPosition;
			}
			return m_ScrollView;
		}
	}

	private UICenterOnChild CenterOn
	{
		get
		{
			UICenterOnChild lCenter = GetComponent<UICenterOnChild>();
			if (lCenter == null)
				lCenter = gameObject.AddComponent<UICenterOnChild>();
			return lCenter;
		}
	}

	/// <summary>
	/// Takes the current children as the wheel; call it after the cells are added.
	/// </summary>
	public void Init()
	{
		m_Children.Clear();
		for (int i = 0; i < transform.childCount; ++i)
		{
			m_Children.Add(transform.GetChild(i));
		}
	}

	public void ResetPosition()
	{
		SpringPanel lSpring = ScrollView.GetComponent<SpringPanel>();
		if (lSpring != null)
			lSpring.enabled = false;
		ScrollView.transform.localPosition = m_StartPosition;
	}

	/// <summary>
	/// Centres on the child at the next LateUpdate, so the callbacks the caller sets after this
	/// (CenterOnChildCallback) hear of it.
	/// </summary>
	public void CenterOnChild(Transform lChild)
	{
		m_CenterTarget = lChild;
	}

	public void CenterOnChildCallback(SpringPanel.OnFinished lOnFinished, UICenterOnChild.OnCenterCallback lOnCenter)
	{
		UICenterOnChild lCenter = CenterOn;
		lCenter.onFinished = lOnFinished;
		lCenter.onCenter = lOnCenter;
	}

	void LateUpdate()
	{
		if (m_CenterTarget != null)
		{
			CenterOn.CenterOn(m_CenterTarget);
			m_CenterTarget = null;
		}
		if (m_Children.Count == 0)
			return;

		bool lVertical = ScrollView.movement == UIScrollView.Movement.Vertical;
		float lExtent = itemSize * m_Children.Count;
		// The view's centre is where the scroll view started; the view moves, the cells stay put.
		Transform lViewParent = ScrollView.transform.parent;
		Vector3 lCentre = transform.InverseTransformPoint(lViewParent != null ? lViewParent.TransformPoint(m_StartPosition) : m_StartPosition);
		for (int i = 0; i < m_Children.Count; ++i)
		{
			Transform lChild = m_Children[i];
			if (lChild == null)
				continue;
			Vector3 lPos = lChild.localPosition;
			float lDistance = lVertical ? lPos.y - lCentre.y : lPos.x - lCentre.x;
			if (Mathf.Abs(lDistance) > lExtent * 0.5f)
			{
				float lShift = lDistance > 0f ? -lExtent : lExtent;
				if (lVertical)
					lPos.y += lShift;
				else
					lPos.x += lShift;
				lChild.localPosition = lPos;
			}
		}
	}
}
