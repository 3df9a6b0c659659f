// Stand-in for the game's server ("FuzzNet"), its social services: Facebook linking
// (ConnectFacebook/DisconnectFacebook), leaderboards (SubmitScore, GetLeaderboard, GetFriendLeaderboard,
// GetRankedLeaderboard, GetRanksList), friends (GetFriendRaceCounts, CollectFriendRaceCount, PokeFriend,
// GetFriendChaseStream), challenges (EventChallengeRequest, SubmitChallengeLeaderboardEntry,
// GetChallengeLeaderboard, GetFriendChallenges, CompleteFriendChallenge), bulletins (GetBulletins) and
// the daily word (DailyChallengeRequest).
//
// There is no Facebook friend graph here: a player's friends are the other players who have linked a
// Facebook account, once they have linked one themselves (AddFacebookPlayer adds one); the account's
// name is the one the sign-in stand-in's token carries, its picture the blank one at PictureUrl.
// Scores submitted are what the leaderboards and the friend chase read back; each BestScore submitted
// counts as one run for the friends' race counts, which are collected once they reach 50. Players,
// event challenges, bulletins and gifts are whatever has been stored with the Add/Send methods below
// or LoadContent: empty lists until then. No friend challenge is stored, and there is no daily word
// (an error, so the client uses its own fallback words).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class FuzzNetServer
	{
		private const string RESPONSE_CLASS = "EvneDor.FuzzNetResponse";
		private const string RUN_LEADERBOARD = "BestScore";
		/// <summary>
		/// The runs a friend's count must reach to be collected, the target the game shows.
		/// </summary>
		private const int RACE_TARGET = 50;

		/// <summary>
		/// The rank thresholds of every leaderboard, lowest first; a score above a threshold is in its rank.
		/// </summary>
		private static readonly int[] RANK_THRESHOLDS = { 0, 1000, 5000, 10000, 25000, 50000, 100000, 250000 };

		internal class Score
		{
			public int Best;
			public int WeekBest;
			public DateTime Week;
		}

		internal class Poke
		{
			public string From;
			public long Timestamp;
		}

		public partial class Player
		{
			internal string FacebookUserId;
			internal string FacebookName;
			internal string FacebookAccessToken;
			internal readonly Dictionary<string, Score> m_Scores = new Dictionary<string, Score>();
			internal int RunCount;
			/// <summary>
			/// Each friend's RunCount when this player last collected from them.
			/// </summary>
			internal readonly Dictionary<string, int> m_CollectedRuns = new Dictionary<string, int>();
			internal readonly List<Poke> m_Pokes = new List<Poke>();
			internal readonly List<JsonObject> m_FriendChallenges = new List<JsonObject>();
			internal readonly List<JsonObject> m_Gifts = new List<JsonObject>();
		}

		private readonly Dictionary<string, Player> m_FacebookLinks = new Dictionary<string, Player>();
		private readonly List<JsonObject> m_EventChallenges = new List<JsonObject>();
		private readonly Dictionary<long, Dictionary<string, int>> m_ChallengeScores = new Dictionary<long, Dictionary<string, int>>();
		private readonly List<JsonObject> m_Bulletins = new List<JsonObject>();

		#region Storing

		/// <summary>
		/// Stores the content of a file as stubs/GameServer/ServerContent.json holds it: its Players
		/// (AddFacebookPlayer), EventChallenges (AddEventChallenge) and Bulletins (AddBulletin).
		/// </summary>
		public void LoadContent(string path)
		{
			JsonNode content = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
			foreach (JsonNode player in content["Players"].AsArray())
			{
				AddFacebookPlayer((string)player["Identifier"], (string)player["FacebookUserId"], (string)player["Name"], (int)player["BestScore"], (int?)player["Runs"] ?? 1);
			}
			foreach (JsonNode challenge in content["EventChallenges"].AsArray())
			{
				AddEventChallenge(challenge.DeepClone().AsObject());
			}
			foreach (JsonNode bulletin in content["Bulletins"].AsArray())
			{
				AddBulletin(bulletin.DeepClone().AsObject());
			}
		}

		/// <summary>
		/// Offers an event challenge: its FuzznetEventChallenge members (m_ChallengeID, m_GoalType...).
		/// </summary>
		public void AddEventChallenge(JsonObject challenge)
		{
			lock (m_Lock)
			{
				challenge["$classname"] = "EvneDor.HugoTrollRace2.Challenge.FuzznetEventChallenge";
				m_EventChallenges.Add(challenge);
			}
		}

		/// <summary>
		/// Publishes a bulletin to every player: a SalesBulletin or OutfitSaleBulletin object, with its "$classname".
		/// </summary>
		public void AddBulletin(JsonObject bulletin)
		{
			lock (m_Lock)
			{
				m_Bulletins.Add(bulletin);
			}
		}

		/// <summary>
		/// A player who has linked the Facebook account facebookUserId (named name), with a best score of
		/// bestScore over runs runs: a friend of every player who links an account.
		/// </summary>
		public void AddFacebookPlayer(string identifier, string facebookUserId, string name, int bestScore, int runs = 1)
		{
			lock (m_Lock)
			{
				Player player = new Player { Identifier = identifier, FacebookUserId = facebookUserId, FacebookName = name, RunCount = runs };
				player.m_Scores[RUN_LEADERBOARD] = new Score { Best = bestScore, WeekBest = bestScore, Week = WeekStart() };
				m_Players[identifier] = player;
				m_FacebookLinks[facebookUserId] = player;
			}
		}

		public void SendGift(string senderIdentifier, string recipientIdentifier)
		{
			lock (m_Lock)
			{
				m_Players[recipientIdentifier].m_Gifts.Add(new JsonObject
				{
					["$classname"] = "EvneDor.HugoTrollRace2.Gifting.GiftBulletin",
					["Sender"] = UserInformation(m_Players[senderIdentifier]),
				});
			}
		}

		#endregion

		#region Facebook

		/// <summary>
		/// Links the Facebook account to the player, or, if another player has it already, answers with
		/// that player's identifier for the client to sign in with.
		/// </summary>
		private JsonObject ConnectFacebook(Call call)
		{
			string facebookUserId = call.GetString("UserId");
			Player linked;
			if (!m_FacebookLinks.TryGetValue(facebookUserId ?? string.Empty, out linked))
			{
				linked = call.Player;
				m_FacebookLinks[facebookUserId] = linked;
			}
			linked.FacebookUserId = facebookUserId;
			// The sign-in stand-in's token, "local|<id>|<name>", carries the account's name.
			string[] token = (call.GetString("AccessToken") ?? string.Empty).Split('|');
			linked.FacebookName = token.Length > 2 && token[2] != string.Empty ? token[2] : facebookUserId;
			linked.FacebookAccessToken = Guid.NewGuid().ToString("N");

			return call.Respond("EvneDor.Facebook.SignIn.ConnectFacebookResponse", new JsonObject
			{
				["DisplayName"] = linked.FacebookName,
				["ExistingIdentifier"] = linked.Identifier,
				["NewAccessToken"] = linked.FacebookAccessToken,
			});
		}

		/// <summary>
		/// Ends the Facebook session; the account stays linked to the player, so connecting it again
		/// returns to them.
		/// </summary>
		private JsonObject DisconnectFacebook(Call call)
		{
			if (call.Player.FacebookAccessToken == null)
			{
				return call.Error("EvneDor.Facebook.SignIn.FacebookRequiresLogin", "No Facebook session.");
			}

			call.Player.FacebookAccessToken = null;
			return call.Respond(RESPONSE_CLASS);
		}

		private List<Player> Friends(Player player)
		{
			if (player.FacebookUserId == null)
			{
				return new List<Player>();
			}
			return m_Players.Values.Where(p => p != player && p.FacebookUserId != null).ToList();
		}

		private JsonObject UserInformation(Player player)
		{
			return new JsonObject
			{
				["$classname"] = "EvneDor.UserAccount.Common.BasicSocialUserInformation",
				["Identifier"] = player.Identifier,
				["DisplayName"] = player.FacebookName,
				["ImageUrl"] = PictureUrl(player),
			};
		}

		private string PictureUrl(Player player)
		{
			return "http://" + Address + PICTURE_PATH + player.Identifier;
		}

		#endregion

		#region Leaderboards

		/// <summary>
		/// Keeps the player's best, all-time and this week's; a BestScore counts one run.
		/// </summary>
		private JsonObject SubmitScore(Call call)
		{
			string key = call.GetString("LeaderboardKey") ?? string.Empty;
			int value = (int)call.GetLong("Score");
			DateTime week = WeekStart();

			Score score;
			if (!call.Player.m_Scores.TryGetValue(key, out score))
			{
				call.Player.m_Scores[key] = score = new Score { Week = week };
			}
			score.Best = Math.Max(score.Best, value);
			score.WeekBest = score.Week == week ? Math.Max(score.WeekBest, value) : value;
			score.Week = week;

			if (key == RUN_LEADERBOARD)
			{
				call.Player.RunCount++;
			}
			return call.Respond(RESPONSE_CLASS);
		}

		private JsonObject GetLeaderboard(Call call)
		{
			return LeaderboardResponse(call, m_Players.Values, false);
		}

		private JsonObject GetFriendLeaderboard(Call call)
		{
			List<Player> players = Friends(call.Player);
			players.Add(call.Player);
			return LeaderboardResponse(call, players, false);
		}

		private JsonObject LeaderboardResponse(Call call, IEnumerable<Player> players, bool thisWeek)
		{
			string key = call.GetString("LeaderboardKey") ?? string.Empty;
			List<KeyValuePair<Player, int>> scores = new List<KeyValuePair<Player, int>>();
			foreach (Player player in players)
			{
				Score score;
				if (player.m_Scores.TryGetValue(key, out score) && (!thisWeek || score.Week == WeekStart()))
				{
					scores.Add(new KeyValuePair<Player, int>(player, thisWeek ? score.WeekBest : score.Best));
				}
			}

			JsonArray entries = Entries(call, scores);
			if (!thisWeek)
			{
				return call.Respond("EvneDor.Leaderboards.Standard.GetLeaderboardResponse", new JsonObject { ["Entries"] = entries });
			}

			JsonArray ranks = new JsonArray();
			foreach (IGrouping<int, JsonNode> rank in entries.GroupBy(e => RankIndex((int)e["Score"])))
			{
				ranks.Add(new JsonObject
				{
					["$classname"] = "EvneDor.Leaderboards.Ranked.LeaderboardRank",
					["RankIndex"] = rank.Key,
					["Entries"] = new JsonArray(rank.Select(e => e.DeepClone()).ToArray()),
				});
			}
			return call.Respond("EvneDor.Leaderboards.Ranked.WeeklyRankedLeaderboardResponse", new JsonObject { ["Ranks"] = ranks });
		}

		/// <summary>
		/// The entries best first (or lowest first if Ascending), UserBuffer on each side of the
		/// player's own, or from the top if the player has none.
		/// </summary>
		private JsonArray Entries(Call call, List<KeyValuePair<Player, int>> scores)
		{
			scores = call.GetBool("Ascending") ? scores.OrderBy(s => s.Value).ToList() : scores.OrderByDescending(s => s.Value).ToList();
			int buffer = (int)call.GetLong("UserBuffer");
			int own = Math.Max(0, scores.FindIndex(s => s.Key == call.Player));
			int first = Math.Max(0, own - buffer);
			int last = Math.Min(scores.Count - 1, own + buffer);

			JsonArray entries = new JsonArray();
			for (int i = first; i <= last; i++)
			{
				entries.Add(new JsonObject
				{
					["$classname"] = "EvneDor.Leaderboards.Standard.LeaderboardEntry",
					["User"] = UserInformation(scores[i].Key),
					["Score"] = scores[i].Value,
					["IsMe"] = scores[i].Key == call.Player,
				});
			}
			return entries;
		}

		private JsonObject GetRankedLeaderboard(Call call)
		{
			return LeaderboardResponse(call, m_Players.Values, true);
		}

		private JsonObject GetRanksList(Call call)
		{
			Score score;
			call.Player.m_Scores.TryGetValue(call.GetString("LeaderboardKey") ?? string.Empty, out score);
			return call.Respond("EvneDor.Leaderboards.Ranked.GetRanksListResponse", new JsonObject
			{
				["Ranks"] = new JsonArray(RANK_THRESHOLDS.Select(t => (JsonNode)t).ToArray()),
				["OwnScore"] = score == null ? 0 : score.Best,
			});
		}

		private static int RankIndex(int score)
		{
			for (int i = RANK_THRESHOLDS.Length - 1; i >= 0; i--)
			{
				if (score > RANK_THRESHOLDS[i])
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The start (Monday, UTC) of the current week.
		/// </summary>
		private static DateTime WeekStart()
		{
			DateTime today = DateTime.UtcNow.Date;
			return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
		}

		#endregion

		#region Friends

		private JsonObject GetFriendRaceCounts(Call call)
		{
			JsonArray counters = new JsonArray();
			foreach (Player friend in Friends(call.Player))
			{
				counters.Add(new JsonObject
				{
					["$classname"] = "EvneDor.HugoTrollRace2.LeaderboardOverride.FriendRunCounter",
					["User"] = UserInformation(friend),
					["Count"] = RaceCount(call.Player, friend),
				});
			}
			return call.Respond("EvneDor.HugoTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse", new JsonObject { ["FriendCounters"] = counters });
		}

		/// <summary>
		/// Collects each named friend's count, starting it again; refuses all if one has not reached RACE_TARGET.
		/// </summary>
		private JsonObject CollectFriendRaceCount(Call call)
		{
			List<Player> friends = new List<Player>();
			foreach (JsonNode identifier in call.Request["Identifiers"] as JsonArray ?? new JsonArray())
			{
				Player friend;
				if (!m_Players.TryGetValue((string)identifier ?? string.Empty, out friend) || RaceCount(call.Player, friend) < RACE_TARGET)
				{
					return call.Error(ERROR_CLASS, "No count of " + RACE_TARGET + " runs to collect from " + identifier);
				}
				friends.Add(friend);
			}
			foreach (Player friend in friends)
			{
				call.Player.m_CollectedRuns[friend.Identifier] = friend.RunCount;
			}
			return call.Respond(RESPONSE_CLASS);
		}

		/// <summary>
		/// The friend's runs since the player last collected from them.
		/// </summary>
		private static int RaceCount(Player player, Player friend)
		{
			int collected;
			player.m_CollectedRuns.TryGetValue(friend.Identifier, out collected);
			return friend.RunCount - collected;
		}

		private JsonObject PokeFriend(Call call)
		{
			Player friend;
			if (!m_Players.TryGetValue(call.GetString("Identifier") ?? string.Empty, out friend))
			{
				return call.Error(ERROR_CLASS, "No player " + call.GetString("Identifier"));
			}
			friend.m_Pokes.Add(new Poke { From = call.Player.Identifier, Timestamp = NextTimestamp() });
			return call.Respond(RESPONSE_CLASS);
		}

		/// <summary>
		/// The Count friends' best scores nearest above Score, the farthest first.
		/// </summary>
		private JsonObject GetFriendChaseStream(Call call)
		{
			int above = (int)call.GetLong("Score");
			JsonArray chase = new JsonArray();
			List<Player> friends = Friends(call.Player)
				.Where(f => f.m_Scores.ContainsKey(RUN_LEADERBOARD) && f.m_Scores[RUN_LEADERBOARD].Best > above)
				.OrderBy(f => f.m_Scores[RUN_LEADERBOARD].Best)
				.Take((int)call.GetLong("Count"))
				.Reverse()
				.ToList();
			foreach (Player friend in friends)
			{
				chase.Add(new JsonObject
				{
					["$classname"] = "EvneDor.HugoTrollRace2.FriendChase.FriendChaseScore",
					["DisplayName"] = friend.FacebookName,
					["ImageUrl"] = PictureUrl(friend),
					["Score"] = friend.m_Scores[RUN_LEADERBOARD].Best,
				});
			}
			return call.Respond("EvneDor.HugoTrollRace2.FriendChase.GetFriendChaseStreamResponse", new JsonObject { ["FriendChaseScores"] = chase });
		}

		#endregion

		#region Challenges

		private JsonObject EventChallengeRequest(Call call)
		{
			return call.Respond("EvneDor.HugoTrollRace2.Challenge.ChallengeResponse", new JsonObject
			{
				["m_Challenges"] = new JsonArray(m_EventChallenges.Select(c => c.DeepClone()).ToArray()),
			});
		}

		private JsonObject SubmitChallengeLeaderboardEntry(Call call)
		{
			Dictionary<string, int> scores;
			long challengeId = call.GetLong("ChallengeId");
			if (!m_ChallengeScores.TryGetValue(challengeId, out scores))
			{
				m_ChallengeScores[challengeId] = scores = new Dictionary<string, int>();
			}
			int best;
			scores.TryGetValue(call.Player.Identifier, out best);
			scores[call.Player.Identifier] = Math.Max(best, (int)call.GetLong("Score"));
			return call.Respond(RESPONSE_CLASS);
		}

		private JsonObject GetChallengeLeaderboard(Call call)
		{
			Dictionary<string, int> scores;
			m_ChallengeScores.TryGetValue(call.GetLong("ChallengeId"), out scores);
			List<KeyValuePair<Player, int>> entries = (scores ?? new Dictionary<string, int>())
				.Select(s => new KeyValuePair<Player, int>(m_Players[s.Key], s.Value))
				.ToList();
			return call.Respond("EvneDor.HugoTrollRace2.EventChallengeLeaderboards+GetChallengeLeaderboardResponse", new JsonObject
			{
				["Entries"] = Entries(call, entries),
			});
		}

		private JsonObject GetFriendChallenges(Call call)
		{
			return call.Respond("EvneDor.HugoTrollRace2.Challenge.GetFriendChallengesResponse", new JsonObject
			{
				["FriendChallenges"] = new JsonArray(call.Player.m_FriendChallenges.Select(c => c.DeepClone()).ToArray()),
			});
		}

		/// <summary>
		/// Marks the challenge attempted and keeps the player's result with it.
		/// </summary>
		private JsonObject CompleteFriendChallenge(Call call)
		{
			JsonObject challenge = call.Player.m_FriendChallenges.Find(c => (int)c["ChallengeId"] == (int)call.GetLong("ChallengeId"));
			if (challenge == null)
			{
				return call.Error(ERROR_CLASS, "No friend challenge " + call.GetLong("ChallengeId"));
			}
			challenge["State"] = "Attempted";
			challenge["AttemptResult"] = call.GetLong("Result");
			return call.Respond(RESPONSE_CLASS);
		}

		#endregion

		private JsonObject GetBulletins(Call call)
		{
			return call.Respond("EvneDor.HugoTrollRace2.GameBulletins.GetBulletinsResponse", new JsonObject
			{
				["Bulletins"] = new JsonArray(m_Bulletins.Concat(call.Player.m_Gifts).Select(b => b.DeepClone()).ToArray()),
			});
		}

		/// <summary>
		/// The daily word: this server holds none, so the game takes the next of its fallback words.
		/// </summary>
		private JsonObject DailyChallengeRequest(Call call)
		{
			return call.Error(ERROR_CLASS, "No daily word.");
		}
	}
}
