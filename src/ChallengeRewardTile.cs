using UnityEngine;
using EvneDor.HugoTrollRace2.Challenge;

/// <summary>
/// One earned challenge reward on the ChallengeRewardScreen: the challenge, what was done and
/// what it pays.
/// </summary>
public class ChallengeRewardTile : MonoBehaviour
{
	public class DataPack
	{
		public string m_ChallengeName;
		public string m_ChallengeSummary;
		public FuzznetChallengeReward m_Reward;
		public bool m_WasFriendChallengeReward;
	}

	[SerializeField]
	UILabel m_NameLabel;
	[SerializeField]
	UILabel m_SummaryLabel;
	[SerializeField]
	UILabel m_RewardLabel;

	public void Init(DataPack lData)
	{
		m_NameLabel.text = lData.m_ChallengeName;
		m_SummaryLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lData.m_ChallengeSummary);
		m_RewardLabel.text = lData.m_Reward.m_RewardValue + " " + SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lData.m_Reward.m_RewardType);
		gameObject.SetActive(true);
	}
}
