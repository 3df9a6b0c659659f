using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the challenge rewards a run has earned, a tile each, and pays them out when the player
/// collects them.
/// </summary>
public class ChallengeRewardScreen : UISingletonScreen<ChallengeRewardScreen>
{
	[SerializeField]
	ChallengeRewardTile m_TileTemplate;
	[SerializeField]
	UIGrid m_Grid;

	List<ChallengeRewardTile.DataPack> m_Rewards = new List<ChallengeRewardTile.DataPack>();

	protected override string m_ScreenName
	{
		get { return "ChallengeRewards"; }
	}

	public static void DisplayRewards(List<ChallengeRewardTile.DataPack> lRewards)
	{
		Instance.m_Rewards = lRewards;
		Instance.ShowMenu();
	}

	public override void ShowMenu()
	{
		base.ShowMenu();

		Generic.DestroyChildren(m_Grid.transform);
		for (int i = 0; i < m_Rewards.Count; i++)
		{
			ChallengeRewardTile lTile = Instantiate(m_TileTemplate);
			lTile.name = "ChallengeReward_" + i;
			Generic.ObjectAttach(lTile.transform, m_Grid.transform);
			lTile.Init(m_Rewards[i]);
		}
		m_Grid.Reposition();
	}

	/// <summary>
	/// The collect button: pays out every reward shown and closes the screen.
	/// </summary>
	public void CollectPressed()
	{
		for (int i = 0; i < m_Rewards.Count; i++)
		{
			SingletonMonoBehaviour<ChallengeManager>.Instance.CollectReward(m_Rewards[i].m_Reward);
		}
		m_Rewards.Clear();

		HideMenu();
	}
}
