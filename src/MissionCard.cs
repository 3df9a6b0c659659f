using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission's card: its description and progress, a point ball for each of its points, a gem when
/// it pays a bonus, and a skip button when skipping is allowed.
/// </summary>
public class MissionCard : MonoBehaviour
{
	public UILabel m_Description;
	public UILabel m_Progress;
	public GameObject m_SkipButton;
	public GameObject m_PointBallPrefab;
	public Transform m_PointBallRoot;
	public GameObject m_Gem;

	private Mission m_Mission;
	private List<GameObject> m_PointBalls = new List<GameObject>();
	private bool m_GemTaken;

	public Mission MissionData
	{
		get { return m_Mission; }
	}

	public void Setup(Mission lMission, bool lAllowSkip)
	{
		m_Mission = lMission;
		name = lMission.m_Name;
		m_Description.text = lMission.GetDescription();
		m_Progress.text = string.Format("{0}/{1}", Mathf.Min(lMission.m_Progress, lMission.m_Target), lMission.m_Target);
		m_SkipButton.SetActive(lAllowSkip);
		m_Gem.SetActive(lMission.m_Gems > 0);
		m_GemTaken = false;

		for (int i = 0; i < lMission.GetPoints(); ++i)
		{
			m_PointBalls.Add(NGUITools.AddChild(m_PointBallRoot.gameObject, m_PointBallPrefab));
		}
	}

	/// <summary>
	/// The next point ball still on the card, or null once all have gone.
	/// </summary>
	public GameObject GetPointBall()
	{
		if (m_PointBalls.Count == 0)
			return null;
		GameObject lBall = m_PointBalls[0];
		m_PointBalls.RemoveAt(0);
		return lBall;
	}

	/// <summary>
	/// The bonus gem, once; null when the mission has none.
	/// </summary>
	public GameObject GetGem()
	{
		if (m_GemTaken || m_Mission.m_Gems <= 0)
			return null;
		m_GemTaken = true;
		return m_Gem;
	}
}
