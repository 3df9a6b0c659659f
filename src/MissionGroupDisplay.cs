using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of mission cards, the top card in front and the rest m_CardOffset behind each other, up
/// to the visible limit. Popping the top card slides it away over m_SlideTime, moves the others up
/// and then raises OnCardSlideComplete.
/// </summary>
public class MissionGroupDisplay : MonoBehaviour
{
	public GameObject m_CardPrefab;
	public Vector3 m_CardOffset = new Vector3(0f, -20f, 0f);
	public Vector3 m_SlideOffset = new Vector3(600f, 0f, 0f);
	public float m_SlideTime = 0.3f;
	public int m_VisibleLimit = 3;

	public event Action OnCardSlideComplete;

	private List<MissionCard> m_Cards = new List<MissionCard>();
	private List<Mission> m_Queued = new List<Mission>();	//Missions waiting for room in the stack.
	private bool m_AllowSkip;
	private MissionCard m_Sliding;
	private float m_SlideTimer;

	public MissionCard TopCard
	{
		get { return m_Cards.Count > 0 ? m_Cards[0] : null; }
	}

	public Mission GetTopMission()
	{
		return TopCard != null ? TopCard.MissionData : null;
	}

	public void SetVisibleLimit(int lLimit)
	{
		m_VisibleLimit = lLimit;
	}

	/// <summary>
	/// Replaces the stack with cards for the missions, placed at once (lInstant: no slide in).
	/// </summary>
	public void Init(Mission[] lMissions, bool lAllowSkip, bool lInstant)
	{
		Generic.DestroyChildren(transform);
		m_Cards.Clear();
		m_Queued.Clear();
		m_Sliding = null;
		m_AllowSkip = lAllowSkip;
		for (int i = 0; i < lMissions.Length; ++i)
		{
			PushNew(lMissions[i]);
		}
	}

	public void PushNew(Mission lMission)
	{
		if (lMission == null)
			return;
		if (m_Cards.Count >= m_VisibleLimit)
		{
			m_Queued.Add(lMission);
			return;
		}
		MissionCard lCard = NGUITools.AddChild(gameObject, m_CardPrefab).GetComponent<MissionCard>();
		lCard.Setup(lMission, m_AllowSkip);
		m_Cards.Add(lCard);
		Layout();
	}

	public void PopTop()
	{
		if (TopCard == null)
			return;
		if (m_Sliding != null)
			Destroy(m_Sliding.gameObject);
		m_Sliding = TopCard;
		m_Cards.RemoveAt(0);
		m_SlideTimer = 0f;
		if (m_Queued.Count > 0)
		{
			Mission lNext = m_Queued[0];
			m_Queued.RemoveAt(0);
			PushNew(lNext);
		}
	}

	private void Layout()
	{
		for (int i = 0; i < m_Cards.Count; ++i)
		{
			m_Cards[i].transform.localPosition = m_CardOffset * i;
		}
	}

	void Update()
	{
		if (m_Sliding == null)
			return;

		m_SlideTimer += Time.unscaledDeltaTime;
		float lFactor = Mathf.Clamp01(m_SlideTimer / m_SlideTime);
		m_Sliding.transform.localPosition = Vector3.Lerp(Vector3.zero, m_SlideOffset, lFactor);
		if (lFactor >= 1f)
		{
			Destroy(m_Sliding.gameObject);
			m_Sliding = null;
			Layout();
			if (OnCardSlideComplete != null)
				OnCardSlideComplete();
		}
	}
}
