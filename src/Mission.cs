using System;
using System.Collections.Generic;

/// <summary>
/// One goal: reach m_Target of an objective, either over any number of runs or within a single run.
/// Completing it gives m_Points towards the mission level, and m_Gems as its bonus.
/// </summary>
public class Mission
{
	/// <summary>
	/// The counters that gameplay bumps through MissionManager.IncrementMissionScore.
	/// </summary>
	public enum EObjectiveType
	{
		k_jump,
		k_highJump,
		k_roll,
		k_slam,
		k_laneChange,
		k_runInSameLane,
		k_jumpSmallObstacles,
		k_duckSmallObstacles,
		k_jumpBoulder,
		k_jumpCroco,
		k_findHiddenRoutes,
		k_noCoinsDistance,
		k_collectCoins,
		k_coinMagnet,
		k_collectPoints,
		k_collectPickups,
		k_collectStarBags,
		k_flyThroughRings,
		k_spendCoins,
		k_boostStart,
		k_triggerRevivals,
		k_completeDailyChallenge,
		k_visit,
		k_defeatScylla,
		k_bossHugo,
		k_bossHugolina,
	}

	public string m_Name;
	public EObjectiveType m_Objective;
	public int m_Target;
	public bool m_SingleRun;		//Progress goes back to zero at the start of each run.
	public string m_Pickup;			//For k_collectPickups: only this pickup (an ePickups name) counts.
	public string m_Description;	//Localisation id; {0} is the target.
	public int m_Points;
	public int m_Gems;
	public int m_Progress;

	public bool IsComplete
	{
		get { return m_Progress >= m_Target; }
	}

	public int GetPoints()
	{
		return m_Points;
	}

	public Mission Clone()
	{
		return (Mission)MemberwiseClone();
	}

	public string GetDescription()
	{
		return string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_Description), m_Target);
	}

	public static Mission FromData(Dictionary<string, object> lData)
	{
		Mission lMission = new Mission();
		lMission.m_Name = (string)lData["name"];
		lMission.m_Objective = (EObjectiveType)Enum.Parse(typeof(EObjectiveType), (string)lData["objective"]);
		lMission.m_Target = Convert.ToInt32(lData["target"]);
		lMission.m_SingleRun = lData.ContainsKey("singleRun") && (bool)lData["singleRun"];
		lMission.m_Pickup = lData.ContainsKey("pickup") ? (string)lData["pickup"] : null;
		lMission.m_Description = (string)lData["description"];
		lMission.m_Points = Convert.ToInt32(lData["points"]);
		lMission.m_Gems = lData.ContainsKey("gems") ? Convert.ToInt32(lData["gems"]) : 0;
		return lMission;
	}
}
