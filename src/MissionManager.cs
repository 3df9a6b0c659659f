using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.StaticDataAPI.Core;
using EvneDor.StaticDataAPI.FuzzNetStaticDataCache;

/// <summary>
/// The missions: a few groups, each a queue of missions taken one at a time. Gameplay bumps the
/// objective counters; the active mission of a group whose objective is bumped gains progress, and
/// when complete it goes to the completed-this-run list and the group moves on to its next mission
/// (after the last it starts again). At the end of a run the completed missions' points fill the
/// mission level, which is the player's score multiplier, and their gem bonus is paid.
/// The missions are the "Missions" static data document: the server's copy once GetFromServer has
/// fetched it, else the last fetched one, else the default set shipped in Resources/PreCache.
/// </summary>
public class MissionManager : SingletonMonoBehaviour<MissionManager>
{
	public const string DOCUMENT_NAME = "Missions";

	/// <summary>
	/// A mission was completed; the second mission is the one now active in its group.
	/// </summary>
	public event Action<Mission, Mission> OnMissionComplete;

	private FuzzNetStaticDataCache m_Cache;
	private List<List<Mission>> m_Groups;
	private int[] m_PointsPerLevel;
	private List<Mission> m_CompletedLastRun = new List<Mission>();
	private Dictionary<Mission.EObjectiveType, float> m_Timers = new Dictionary<Mission.EObjectiveType, float>();
	private bool m_NoGoldFailed = false;

	private FuzzNetStaticDataCache Cache
	{
		get
		{
			if (m_Cache == null)
				m_Cache = new FuzzNetStaticDataCache(FuzzNetterManager.Instance.GetFuzzNetter(), DOCUMENT_NAME);
			return m_Cache;
		}
	}

	private List<List<Mission>> Groups
	{
		get
		{
			EnsureLoaded();
			return m_Groups;
		}
	}

	private void EnsureLoaded()
	{
		if (m_Groups == null)
			LoadMissions(Cache.GetCachedStaticData().Data);
	}

	#region Level

	/// <summary>
	/// The mission level is the score multiplier the player has earned.
	/// </summary>
	public int CurrentLevel
	{
		get { return FFEndlessRunnerBase<HugoController>.Instance.CurrentScoreMultiplierRaw; }
	}

	/// <summary>
	/// Points gained towards the next level.
	/// </summary>
	public int CurrentScore
	{
		get
		{
			int lScore;
			SingletonMonoBehaviour<User>.Instance.GetSetting("MissionScore", out lScore);
			return lScore;
		}
	}

	public int PointsForCurrentLevel
	{
		get
		{
			EnsureLoaded();
			return m_PointsPerLevel[Mathf.Clamp(CurrentLevel - 1, 0, m_PointsPerLevel.Length - 1)];
		}
	}

	/// <summary>
	/// Adds points; a full level moves up the score multiplier (which stops at its cap) and the
	/// points go on into the next level.
	/// </summary>
	public void IncreaseMissionScore(int lPoints)
	{
		int lScore = CurrentScore + lPoints;
		while (lScore >= PointsForCurrentLevel)
		{
			lScore -= PointsForCurrentLevel;
			FFEndlessRunnerBase<HugoController>.Instance.CurrentScoreMultiplierRaw = CurrentLevel + 1;
		}
		SingletonMonoBehaviour<User>.Instance.SetSetting("MissionScore", lScore);
	}

	/// <summary>
	/// Pays the mission's gem bonus.
	/// </summary>
	public void AwardBonus(Mission lMission)
	{
		if (lMission.m_Gems > 0)
			SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", lMission.m_Gems);
	}

	#endregion

	#region Missions

	private void LoadMissions(Dictionary<string, object> lData)
	{
		if (lData == null)
			return;

		List<object> lLevels = (List<object>)lData["pointsPerLevel"];
		m_PointsPerLevel = new int[lLevels.Count];
		for (int i = 0; i < lLevels.Count; ++i)
			m_PointsPerLevel[i] = Convert.ToInt32(lLevels[i]);

		m_Groups = new List<List<Mission>>();
		foreach (object lGroupData in (List<object>)lData["groups"])
		{
			List<Mission> lGroup = new List<Mission>();
			foreach (object lMissionData in (List<object>)lGroupData)
				lGroup.Add(Mission.FromData((Dictionary<string, object>)lMissionData));
			m_Groups.Add(lGroup);
		}

		for (int g = 0; g < m_Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			if (!lMission.m_SingleRun)
				SingletonMonoBehaviour<User>.Instance.GetSetting(ProgressKey(lMission), out lMission.m_Progress);
		}
	}

	/// <summary>
	/// Fetches the server's missions; kept missions and progress stay until it answers.
	/// </summary>
	public void GetFromServer()
	{
		Cache.GetLatestStaticData((FuzzNetError lError, GetStaticDataResponse lData) =>
		{
			if (lError != null)
			{
				Debug.LogWarning("[MissionManager] Could not update the missions: " + lError.message);
				return;
			}
			LoadMissions(lData.Data);
		});
	}

	private static string IndexKey(int lGroup)
	{
		return "Mission_Group" + lGroup;
	}

	private static string ProgressKey(Mission lMission)
	{
		return "Mission_" + lMission.m_Name;
	}

	private int GetActiveIndex(int lGroup)
	{
		int lIndex;
		SingletonMonoBehaviour<User>.Instance.GetSetting(IndexKey(lGroup), out lIndex);
		return lIndex % Groups[lGroup].Count;
	}

	private Mission GetActiveMission(int lGroup)
	{
		return Groups[lGroup][GetActiveIndex(lGroup)];
	}

	/// <summary>
	/// Each group with its active mission; the ones after it come up as it is completed.
	/// </summary>
	public MissionGroup[] GetActiveMissions()
	{
		MissionGroup[] lResult = new MissionGroup[Groups.Count];
		for (int g = 0; g < Groups.Count; ++g)
		{
			lResult[g] = new MissionGroup { Missions = new Mission[] { GetActiveMission(g) } };
		}
		return lResult;
	}

	public void IncrementMissionScore(Mission.EObjectiveType lObjective, int lAmount)
	{
		for (int g = 0; g < Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			if (lMission.m_Objective == lObjective && lMission.m_Pickup == null)
				AddProgress(g, lMission, lAmount);
		}
	}

	/// <summary>
	/// A pickup was collected: counts for the missions that ask for that pickup.
	/// </summary>
	public void UsedPickup(ePickups lPickup)
	{
		for (int g = 0; g < Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			if (lMission.m_Objective == Mission.EObjectiveType.k_collectPickups && lMission.m_Pickup == lPickup.ToString())
				AddProgress(g, lMission, 1);
		}
	}

	/// <summary>
	/// Coins were collected: the no-coins distance missions lose this run's progress.
	/// </summary>
	public void FailNoGoldRun()
	{
		m_NoGoldFailed = true;
		SetProgress(Mission.EObjectiveType.k_noCoinsDistance, 0);
	}

	private void AddProgress(int lGroup, Mission lMission, int lAmount)
	{
		if (lMission.IsComplete || (m_NoGoldFailed && lMission.m_Objective == Mission.EObjectiveType.k_noCoinsDistance))
			return;

		lMission.m_Progress += lAmount;
		if (!lMission.m_SingleRun)
			SingletonMonoBehaviour<User>.Instance.SetSetting(ProgressKey(lMission), lMission.m_Progress);

		if (lMission.IsComplete)
			CompleteMission(lGroup, lMission);
	}

	private void SetProgress(Mission.EObjectiveType lObjective, int lProgress)
	{
		for (int g = 0; g < Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			if (lMission.m_Objective == lObjective && !lMission.IsComplete)
				lMission.m_Progress = lProgress;
		}
	}

	private void CompleteMission(int lGroup, Mission lMission)
	{
		// A copy, as the end-of-run screen renames the missions it shows.
		m_CompletedLastRun.Add(lMission.Clone());
		SingletonMonoBehaviour<User>.Instance.SetSetting(ProgressKey(lMission), 0);
		SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateMessage(
			string.Format("{0}: {1}", SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Missions_Complete), lMission.GetDescription())));

		SingletonMonoBehaviour<User>.Instance.IncrementSetting(IndexKey(lGroup), 1);
		Mission lNext = GetActiveMission(lGroup);
		lNext.m_Progress = 0;
		if (!lNext.m_SingleRun)
			SingletonMonoBehaviour<User>.Instance.GetSetting(ProgressKey(lNext), out lNext.m_Progress);

		if (OnMissionComplete != null)
			OnMissionComplete(lMission, lNext);
	}

	public List<Mission> GetCompletedLastRun()
	{
		return new List<Mission>(m_CompletedLastRun);
	}

	/// <summary>
	/// The end-of-run screen has given the mission's points.
	/// </summary>
	public void PostGameComplete(Mission lMission)
	{
		m_CompletedLastRun.Remove(lMission);
	}

	public void ClearSessionList()
	{
		m_CompletedLastRun.Clear();
	}

	/// <summary>
	/// Gives the points and bonuses of the missions completed this run without the end-of-run screen.
	/// </summary>
	public void QuietlyProcessCompletedMissions()
	{
		for (int i = 0; i < m_CompletedLastRun.Count; ++i)
		{
			IncreaseMissionScore(m_CompletedLastRun[i].GetPoints());
			AwardBonus(m_CompletedLastRun[i]);
		}
		ClearSessionList();
	}

	/// <summary>
	/// A new run: single-run missions start again from zero.
	/// </summary>
	public void ResetSessionProgress()
	{
		m_NoGoldFailed = false;
		m_Timers.Clear();
		for (int g = 0; g < Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			if (lMission.m_SingleRun)
				lMission.m_Progress = 0;
		}
	}

	/// <summary>
	/// Toasts the progress of each active mission.
	/// </summary>
	public void ToastCurrentProgress()
	{
		for (int g = 0; g < Groups.Count; ++g)
		{
			Mission lMission = GetActiveMission(g);
			SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateMessage(
				string.Format("{0} {1}/{2}", lMission.GetDescription(), lMission.m_Progress, lMission.m_Target)));
		}
	}

	#endregion

	#region Timed missions

	/// <summary>
	/// Timed objectives count whole seconds since the timer (re)started.
	/// </summary>
	public void StartTimedMission(Mission.EObjectiveType lObjective)
	{
		m_Timers[lObjective] = 0f;
	}

	public void ResetTimedMission(Mission.EObjectiveType lObjective)
	{
		if (m_Timers.ContainsKey(lObjective))
		{
			m_Timers[lObjective] = 0f;
			SetProgress(lObjective, 0);
		}
	}

	public void StopTimedMission(Mission.EObjectiveType lObjective)
	{
		m_Timers.Remove(lObjective);
	}

	void Update()
	{
		if (m_Timers.Count == 0)
			return;

		foreach (Mission.EObjectiveType lObjective in new List<Mission.EObjectiveType>(m_Timers.Keys))
		{
			m_Timers[lObjective] += Time.deltaTime;
			int lSeconds = (int)m_Timers[lObjective];
			for (int g = 0; g < Groups.Count; ++g)
			{
				Mission lMission = GetActiveMission(g);
				if (lMission.m_Objective == lObjective && lSeconds > lMission.m_Progress)
					AddProgress(g, lMission, lSeconds - lMission.m_Progress);
			}
		}
	}

	#endregion
}
