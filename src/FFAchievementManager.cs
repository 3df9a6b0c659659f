using System;
using UnityEngine;

/// <summary>
/// The platform achievements and leaderboards service. This build has no platform games service,
/// so no one signs in, no leaderboard exists and the system screens do not open; achievements are
/// still counted and unlocked locally in the user settings.
/// </summary>
public class FFAchievementManager : SingletonMonoBehaviour<FFAchievementManager>
{
	public const int kRankCount = 3;

	public bool LoggedIn
	{
		get { return false; }
	}

	/// <summary>
	/// Returns whether a sign-in was started (the callback then reports its result); with no games
	/// service none can start.
	/// </summary>
	public bool SignIn(Action<bool> lCallback)
	{
		MoonBug.Log("[FFAchievementManager] No games service to sign in to.");
		return false;
	}

	public void SignOut()
	{
	}

	public void ShowAchievements()
	{
		MoonBug.Log("[FFAchievementManager] No games service to show achievements.");
	}

	public void ShowLeaderboards()
	{
		MoonBug.Log("[FFAchievementManager] No games service to show leaderboards.");
	}

	/// <summary>
	/// The games service leaderboard for the type: none here.
	/// </summary>
	public string GetLeaderboardId(Leaderboard.LeaderboardType lType)
	{
		return null;
	}

	public void UpdateLeaderboard(string lLeaderboardName, int lScore)
	{
		MoonBug.Log(string.Format("[FFAchievementManager] No games service leaderboard for {0} ({1}).", lLeaderboardName, lScore));
	}

	/// <summary>
	/// Counts one more completion of the challenge; the first three unlock its ranks, named by
	/// lRankFormat ("Rank{0}_X").
	/// </summary>
	public void CompleteChallengeTriple(string lChallengeId, string lRankFormat)
	{
		CompleteChallengeTriple(SingletonMonoBehaviour<User>.Instance.IncrementSetting("Achievement_" + lChallengeId, 1), lRankFormat);
	}

	/// <summary>
	/// The challenge has been completed lCount times: every rank up to that count is unlocked.
	/// </summary>
	public void CompleteChallengeTriple(int lCount, string lRankFormat)
	{
		for (int lRank = 1; lRank <= Mathf.Min(lCount, kRankCount); ++lRank)
		{
			string lAchievement = "Achievement_" + string.Format(lRankFormat, lRank);
			bool lUnlocked;
			if (!SingletonMonoBehaviour<User>.Instance.GetSetting(lAchievement, out lUnlocked) || !lUnlocked)
			{
				SingletonMonoBehaviour<User>.Instance.SetSetting(lAchievement, true);
				MoonBug.Log("[FFAchievementManager] Unlocked " + lAchievement);
			}
		}
	}
}
