// The start: what the online screens hold in the scene: the friends' leaderboard row prefab (its
// collect button carries a badge), listed by the score screen and by the friends page on the
// leaderboards screen's panel; the challenge rewards' tile prefab; the HUD's friend chase prefab (its
// panel slides on a child "Transform").
using UnityEngine;

public static partial class Scene
{
	private static void Social()
	{
		GameObject row = Child(s_Prefabs, "LeaderboardRow");
		RunCountLeaderboardTile tile = row.AddComponent<RunCountLeaderboardTile>();
		UIButton collect = Child(row.transform, "m_CollectButton").AddComponent<UIButton>();
		collect.gameObject.AddComponent<BadgeComponent>();
		Set(tile, "m_CollectButton", collect);
		ToFill(tile, row.transform);
		Set(s_Placed[typeof(ScoreEndFlow)], "m_ScoreTileTemplate", tile);
		FriendsPage friends = UIRoot.Find("FriendsLeaderboard").GetChild(0).gameObject.AddComponent<FriendsPage>();
		Set(friends, "m_ListTemplate", row);
		ToFill(friends, friends.transform);

		GameObject reward = Child(s_Prefabs, "ChallengeReward");
		Set(s_Placed[typeof(ChallengeRewardScreen)], "m_TileTemplate", ToFill(reward.AddComponent<ChallengeRewardTile>(), reward.transform));

		GameObject chase = Child(s_Prefabs, "FriendChase");
		ToFill(chase.AddComponent<FriendChaserController>(), chase.transform);
		Child(chase.transform, "Transform").AddComponent<TweenPosition>();
		((HUDEndlessPage)s_Placed[typeof(HUDEndlessPage)]).m_friendChasePrefab = chase;
	}
}
