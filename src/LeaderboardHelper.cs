/*
 * Static helpers that send leaderboard requests to the game's FuzzNet server and to Unity's Social
 * API, each giving its result back later through a callback. AggregateLeaderboardsForType merges a
 * server list with a social-platform list. It keeps two waiting flags so that its consumer runs
 * only after both sources have reported, whether they succeeded or failed. RequestServerRanksList
 * stores the rank score thresholds and the player's last server score in static fields, which
 * IsNewRank and GetScoreToNextRank read. Until that request succeeds, those two return false and
 * -1. The two bubble sorts reorder the array passed in and return that same array.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EvneDor;
using EvneDor.HugoTrollRace2;
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using EvneDor.HugoTrollRace2.LeaderboardOverride;

public class LeaderboardHelper
{
	public delegate void ChallengeLeaderboardDelegate(EventChallengeLeaderboards.GetChallengeLeaderboardResponse lResults, FuzzNetError lError = null);
	public delegate void LeaderboardContentGenerationDelegate(LeaderboardEntry[] Entries, Leaderboard.LeaderboardType lLeaderboardType);

	public enum LeaderboardScope
	{
		Friends,
		Global,
		Regional,
	}

	public const int MaxRunCount = 50;

	/// <summary>
	/// Score thresholds, one per rank, and _GetRankIndex treats them as ascending. This stays null
	/// until RequestServerRanksList succeeds.
	/// </summary>
	static int[] m_RankBracketsAscending;
	/// <summary>
	/// The player's score as last reported by the server, or -1 before any ranks list arrives.
	/// </summary>
	static int m_PrevServerScore = -1;

	/// <summary>
	/// The callback runs on both success and failure. On failure it gets the error, and the
	/// response it gets may be null.
	/// </summary>
	public static void GetLeaderboardForChallenge(int lChallengeID, LeaderboardHelper.ChallengeLeaderboardDelegate lCallback, int lBufferSize)
	{
		EventChallengeLeaderboards.GetChallengeLeaderboard getChallengeLeaderboardReq = new EventChallengeLeaderboards.GetChallengeLeaderboard()
		{
			ChallengeId = lChallengeID,
			UserBuffer = lBufferSize,
		};

		getChallengeLeaderboardReq.fuzznetRequestCompleteCallback = lReq =>
		{
			if (lReq.fuzznetError != null)
			{
				UnityEngine.Debug.Log("[Leaderboards]Error getting Challenge leaderboards: " + lReq.fuzznetError.message);
			}

			lCallback.Invoke(lReq.fuzznetResponse as EventChallengeLeaderboards.GetChallengeLeaderboardResponse, lReq.fuzznetError);
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(getChallengeLeaderboardReq);
	}

	/// <summary>
	/// Friends scope uses the friend request with friendBufferSize. Global and Regional both use
	/// the standard request with a fixed buffer of 5. On the social side, only Global asks for a
	/// global scope; Friends and Regional both ask for friends only.
	/// </summary>
	public static void AggregateLeaderboardsForType(LeaderboardScope lLeaderboardScope, Leaderboard.LeaderboardType lLeaderboardType, LeaderboardHelper.LeaderboardContentGenerationDelegate lGenerateLeaderboardContent, int friendBufferSize)
	{
		bool lWaitingForFuzzNetLeaderboard = true;
		bool lWaitingForSocialLeaderboard = true;

		List<LeaderboardEntry> lLeaderboardEntries = new List<LeaderboardEntry>();

		// Each source clears its own flag and then calls this. Only the call made after both flags
		// are clear passes the merged entries on, and it does so even when there are none.
		Action lOnAllLeaderboardSourcesReady = () =>
		{
			MoonBug.Log("[Leaderboards]OnAllLeaderboardSourcesReady");

			if (!lWaitingForFuzzNetLeaderboard && !lWaitingForSocialLeaderboard)
			{
				MoonBug.Log("[Leaderboards]Leaderboard sources are all ready!");

				if (lLeaderboardEntries.Count == 0)
				{
					MoonBug.Log("[Leaderboards]No entries in leaderboards...");

					lGenerateLeaderboardContent.Invoke(lLeaderboardEntries.ToArray(), lLeaderboardType);
				}
				else
				{
					lGenerateLeaderboardContent.Invoke(lLeaderboardEntries.ToArray(), lLeaderboardType);
				}
			}
		};

		string lLeaderboardName = lLeaderboardType.ToString();
		if (lLeaderboardScope == LeaderboardScope.Friends)
		{
			GetFriendLeaderboard getFriendLeaderboardRequest = new GetFriendLeaderboard();
			getFriendLeaderboardRequest.LeaderboardKey = lLeaderboardName;
			getFriendLeaderboardRequest.UserBuffer = friendBufferSize;
			getFriendLeaderboardRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) =>
			{
				lWaitingForFuzzNetLeaderboard = false;
				if (req.fuzznetError != null)
				{
					MoonBug.Log("[Leaderboards]Error getting FRIEND FuzzNet leaderboards: " + req.fuzznetError.message);
				}
				else
				{
					GetLeaderboardResponse resp = (GetLeaderboardResponse)req.fuzznetResponse;
					lLeaderboardEntries.AddRange(resp.Entries);
				}

				lWaitingForFuzzNetLeaderboard = false;
				lOnAllLeaderboardSourcesReady.Invoke();
			};
			MoonBug.Log("[Leaderboards]Fetching Fuzznet FRIEND Leaderboards...");
			SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(getFriendLeaderboardRequest, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true});
		}
		else
		{
			EvneDor.Leaderboards.Standard.GetLeaderboard getLeaderboardReq = new EvneDor.Leaderboards.Standard.GetLeaderboard();
			getLeaderboardReq.UserBuffer = 5;
			getLeaderboardReq.LeaderboardKey = lLeaderboardName;
			getLeaderboardReq.fuzznetRequestCompleteCallback = lReq =>
			{
				lWaitingForFuzzNetLeaderboard = false;
				if (lReq.fuzznetError != null)
				{
					MoonBug.Log("[Leaderboards]Error getting FuzzNet GLOBAL leaderboards: " + lReq.fuzznetError.message);
				}
				else
				{
					EvneDor.Leaderboards.Standard.GetLeaderboardResponse resp = (EvneDor.Leaderboards.Standard.GetLeaderboardResponse)lReq.fuzznetResponse;
					lLeaderboardEntries.AddRange(resp.Entries);
				}

				lWaitingForFuzzNetLeaderboard = false;
				lOnAllLeaderboardSourcesReady.Invoke();
			};

			MoonBug.Log("[Leaderboards]Fetching Fuzznet GLOBAL Leaderboards...");
			SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(getLeaderboardReq);
		}

		// The social leaderboard id comes from FFAchievementManager's mapping for this type, while
		// the server uses the enum name as its key.
		var lLeaderboard = UnityEngine.Social.Active.CreateLeaderboard();
		lLeaderboard.id = FFAchievementManager.Instance.GetLeaderboardId(lLeaderboardType);
		lLeaderboard.userScope = (lLeaderboardScope == LeaderboardScope.Global) ? UnityEngine.SocialPlatforms.UserScope.Global : UnityEngine.SocialPlatforms.UserScope.FriendsOnly;

		MoonBug.Log("[Leaderboards]Fetching Social Plugin Leaderboards...");

		Action<bool> lScoreLoadCompletionEvent = lSuccess =>
		{
			if (lSuccess)
			{
				var lSocialScores = lLeaderboard.scores;
				if (lSocialScores.Length > 0)
				{
					MoonBug.Log("[Leaderboards]Received Social Plugin Leaderboards - " + lSocialScores.Length + " entries");

					// Duplicate user ids are dropped so that LoadUsers is asked for each user only
					// once.
					List<string> userIDs = new List<string>();
					for (int i = 0; i < lSocialScores.Length; i++)
					{
						if (userIDs.Contains(lSocialScores[i].userID) == false)
						{
							userIDs.Add(lSocialScores[i].userID);
						}
					}
					Action<UnityEngine.SocialPlatforms.IUserProfile[]> lUserProfileLoadCompletionEvent = lUserProfiles =>
					{
						MoonBug.Log("[Leaderboards]Received user info from Social Plugin - " + lUserProfiles.Length + " users");

						List<LeaderboardEntry> lMergedEntries = new List<LeaderboardEntry>();
						LeaderboardEntry lLeaderboardEntry = null;

						// Each score is matched to a loaded profile by user id. A score whose user
						// has no profile is dropped, and the long value is cast to int.
						for (int i = 0; i < lSocialScores.Length; i++)
						{
							lLeaderboardEntry = null;
							for (int j = 0; j < lUserProfiles.Length; j++)
							{
								if (lUserProfiles[j].id == lSocialScores[i].userID)
								{
									lLeaderboardEntry = new LeaderboardEntry();
									lLeaderboardEntry.Image = lUserProfiles[j].image;
									lLeaderboardEntry.User.DisplayName = lUserProfiles[j].userName;
									break;
								}
							}
							if (lLeaderboardEntry != null)
							{
								lLeaderboardEntry.IsMe = false;
								lLeaderboardEntry.Score = (int)lSocialScores[i].value;
								lMergedEntries.Add(lLeaderboardEntry);
							}
						}

						MoonBug.Log("[Leaderboards]Social Plugin is submitting " + lMergedEntries.Count + " entries for display");

						lLeaderboardEntries.AddRange(lMergedEntries);

						lWaitingForSocialLeaderboard = false;
						lOnAllLeaderboardSourcesReady.Invoke();

					};
					UnityEngine.Social.Active.LoadUsers(userIDs.ToArray(), lUserProfileLoadCompletionEvent);
				}
				else
				{
					MoonBug.Log("[Leaderboards]ILeaderboard.LoadScores returned success, but zero score entries.");

					lWaitingForSocialLeaderboard = false;
					lOnAllLeaderboardSourcesReady.Invoke();
				}
			}
			else
			{
				MoonBug.Log("[Leaderboards]ILeaderboard.LoadScores returned failure.");

				lWaitingForSocialLeaderboard = false;
				lOnAllLeaderboardSourcesReady.Invoke();
			}
		};

		// An unauthenticated user is treated as a failed load, so the social flag still clears and
		// the consumer gets the server entries alone.
		if (UnityEngine.Social.localUser.authenticated)
		{
			lLeaderboard.LoadScores(lScoreLoadCompletionEvent);
		}
		else
		{
			lScoreLoadCompletionEvent.Invoke(false);
		}
	}

	/// <summary>
	/// The request always asks for non-ascending order. lDescending only decides whether the
	/// entries are sorted again by Score on this side. The callback gets null on an error or on a
	/// response of another type.
	/// </summary>
	public static void GetFriendsLeaderboard(bool lDescending, Action<LeaderboardEntry[]> lCallback)
	{
		GetFriendLeaderboard lGetFriendsLeaderboardRequest = new GetFriendLeaderboard()
		{
			Ascending = false,
			LeaderboardKey = "BestScore",
			UserBuffer = 10000,
			fuzznetRequestCompleteCallback = lReq =>
			{
				if (lReq.fuzznetError != null)
				{
					MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);

					if (lCallback != null)
					{
						lCallback.Invoke(null);
					}
					return;
				}

				if (lCallback != null)
				{
					GetLeaderboardResponse resp = lReq.fuzznetResponse as GetLeaderboardResponse;
					if (resp == null)
					{
						lCallback.Invoke(null);
					}
					else if (lDescending)
					{
						lCallback.Invoke(LeaderboardHelper.DescendingBubbleSortByResultValue(resp.Entries));
					}
					else
					{
						lCallback.Invoke(resp.Entries);
					}
				}
			},
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lGetFriendsLeaderboardRequest, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
	}

	/// <summary>
	/// When lDescending is set, the ranks are put in order of rising RankIndex and the entries
	/// inside each rank by falling Score. The callback gets null on an error or on a response of
	/// another type.
	/// </summary>
	public static void GetRankedLeaderboard(bool lDescending, Action<WeeklyRankedLeaderboardResponse> lCallback)
	{
		GetRankedLeaderboard lGetRankedLeaderboardRequest = new GetRankedLeaderboard()
		{
			Ascending = false,
			LeaderboardKey = "BestScore",
			UserBuffer = 5,
			fuzznetRequestCompleteCallback = lReq =>
			{
				if (lReq.fuzznetError != null)
				{
					MoonBug.LogWarning("[Leaderboards]Error getting top run leaderboards: " + lReq.fuzznetError.message);

					if (lCallback != null)
					{
						lCallback.Invoke(null);
					}
					return;
				}

				if (lCallback != null)
				{
					WeeklyRankedLeaderboardResponse resp = lReq.fuzznetResponse as WeeklyRankedLeaderboardResponse;
					if (resp == null)
					{
						if (lCallback != null)
						{
							lCallback.Invoke(null);
						}
					}
					else if (lDescending)
					{
						resp.Ranks = DescendingBubbleSortByRankID(resp.Ranks);
	
						for (int i = 0; i < resp.Ranks.Length; i++)
						{
							resp.Ranks[i].Entries = DescendingBubbleSortByResultValue(resp.Ranks[i].Entries);
						}
						lCallback.Invoke(resp);
					}
					else
					{
						lCallback.Invoke(resp);
					}
				}
			},
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lGetRankedLeaderboardRequest, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
	}

	/// <summary>
	/// The callback gets the friend counters, or null on an error or on a response of another type.
	/// </summary>
	public static void GetFriendsRunCounts(Action<FriendRunCounter[]> lCallback)
	{
		GetFriendRaceCounts lGetFriendRaceCountRequest = new GetFriendRaceCounts()
		{
			fuzznetRequestCompleteCallback = lReq =>
			{
				if (lReq.fuzznetError != null)
				{
					MoonBug.LogWarning("[Leaderboards]Error getting friend leaderboards: " + lReq.fuzznetError.message);

					if (lCallback != null)
					{
						lCallback.Invoke(null);
					}
					return;
				}

				if (lCallback != null)
				{
					GetFriendRaceCountsResponse resp = lReq.fuzznetResponse as GetFriendRaceCountsResponse;
					if (resp == null)
					{
						lCallback.Invoke(null);
					}
					else
					{
						lCallback.Invoke(resp.FriendCounters);
					}
				}
			},
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lGetFriendRaceCountRequest, new BasicFuzzNetter.Options { networkErrorAsFuzzNetError = true });
	}

	/// <summary>
	/// On an error the message is logged and both cached fields keep their old values.
	/// </summary>
	public static void RequestServerRanksList()
	{
		GetRanksList lGetRanksListRequest = new GetRanksList();
		lGetRanksListRequest.LeaderboardKey = "BestScore";
		lGetRanksListRequest.fuzznetRequestCompleteCallback = lReq =>
		{
			if (lReq.fuzznetError != null)
			{
				Debug.LogError(lReq.fuzznetError.message);
			}
			else
			{
				GetRanksListResponse lRanksList = lReq.fuzznetResponse as GetRanksListResponse;
				if (lRanksList != null)
				{
					m_RankBracketsAscending = lRanksList.Ranks;
					m_PrevServerScore = lRanksList.OwnScore;
				}
			}
		};

		SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lGetRanksListRequest);
	}

	/// <summary>
	/// Returns false when there are no brackets, or when the score is below the last server score;
	/// otherwise it compares bracket indices. For example, with brackets {0,100,500} and a previous
	/// score of 80 (index 0), a score of 120 (index 1) gives true. A score of exactly 100 gives
	/// false, because reaching a bracket needs a score strictly above its threshold.
	/// </summary>
	public static bool IsNewRank(int lScore)
	{
		if (m_RankBracketsAscending != null && m_RankBracketsAscending.Length > 0)
		{
			if (lScore < m_PrevServerScore)
			{
				return false;
			}
			else
			{
				return _GetRankIndex(lScore) > _GetRankIndex(m_PrevServerScore);
			}

		}
		return false;
	}

	/// <summary>
	/// The score is first raised to the last server score. With brackets {0,100,500}, a score of
	/// 120 has index 1 and gives 500-120=380. A score of 600 has index 2, the top bracket, and
	/// gives -1. A score with index -1 gives brackets[0] minus the score.
	/// </summary>
	public static int GetScoreToNextRank(int lScore)
	{
		if (m_RankBracketsAscending != null && m_RankBracketsAscending.Length > 0)
		{
			lScore = Mathf.Max(lScore, m_PrevServerScore);
			int lRankIndex = _GetRankIndex(lScore);
			if (lRankIndex < m_RankBracketsAscending.Length - 1)
			{
				return m_RankBracketsAscending[lRankIndex + 1] - lScore;
			}
			else
			{
				return -1;
			}
		}

		return -1;
	}

	/// <summary>
	/// Scans from the top and returns the highest index whose threshold is strictly below the
	/// score. It returns -1 when no threshold is below the score or when no brackets are loaded.
	/// </summary>
	static int _GetRankIndex(int lScore)
	{
		if (m_RankBracketsAscending != null && m_RankBracketsAscending.Length > 0)
		{
			for (int i = m_RankBracketsAscending.Length - 1; i >= 0; i--)
			{
				if (lScore > m_RankBracketsAscending[i])
				{
					return i;
				}
			}
		}

		return -1;
	}

	public static string GetRankName(int lScore)
	{
		return string.Empty;
	}

	/// <summary>
	/// Passes repeat until one makes no swap, which leaves the highest Score first. Equal scores
	/// keep their relative order.
	/// </summary>
	public static LeaderboardEntry[] DescendingBubbleSortByResultValue(LeaderboardEntry[] entries)
	{
		bool swapped = true;
		while (swapped)
		{
			swapped = false;
			for (int i = 0; i < entries.Length - 1; i++)
			{
				if (entries[i].Score < entries[i + 1].Score)
				{
					swapped = true;
					LeaderboardEntry tempValue = entries[i];
					entries[i] = entries[i + 1];
					entries[i + 1] = tempValue;
				}
			}
		}
		return entries;
	}

	/// <summary>
	/// Swaps whenever the left RankIndex is larger, so the result runs from the smallest RankIndex
	/// to the largest.
	/// </summary>
	public static LeaderboardRank[] DescendingBubbleSortByRankID(LeaderboardRank[] data)
	{
		bool swapped = true;
		while (swapped)
		{
			swapped = false;
			for (int i = 0; i < data.Length - 1; i++)
			{
				if (data[i].RankIndex > data[i + 1].RankIndex)
				{
					swapped = true;
					LeaderboardRank tempValue = data[i];
					data[i] = data[i + 1];
					data[i + 1] = tempValue;
				}
			}
		}
		return data;
	}
}
