/*
 * Tests that drive a game session through text commands and check the screen dumps, saved settings
 * and captured log lines that result. Each test gets a fresh instance: the constructor sets the
 * Facebook environment variables, builds the Session, hooks Unity's log, marks the tutorial done
 * and runs the start to the main menu; Dispose undoes this. Tests shape what ServerStandIn returns
 * (static data, players, gifts, challenges, stopped or started) and call Restart when the game
 * must read that at startup. Run, ToTheEnd and LogIn are the shared drivers, and dumps read as
 * "screen: Name" followed by "label field: value" lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that reach the server stand-in and the Facebook sign-in stand-in: Facebook login,
/// leaderboards and friends, challenges, missions, bulletins and notifications, and what each does
/// with the server stopped. The player has finished the tutorial and names the Facebook user 1001 (Alice).
/// </summary>
public sealed class OnlineTests : IDisposable
{
	private readonly Session m_Session;
	/// <summary>
	/// Holds every log message since construction; tests search it whole or take the slice after a
	/// recorded count.
	/// </summary>
	private readonly List<string> m_Log = new List<string>();

	public OnlineTests()
	{
		// Set before the Session is built; the tests later expect 1001 as the saved FacebookUserId
		// and Alice as the player's name on the boards.
		Environment.SetEnvironmentVariable("FB_USER_ID", "1001");
		Environment.SetEnvironmentVariable("FB_USER_NAME", "Alice");
		m_Session = new Session();
		// Hooked before the startup frames, so their messages are captured; the notifications test
		// relies on the registration line logged here.
		Application.logMessageReceived += OnLog;
		// Set before any frames run, so the start skips the tutorial.
		User.Instance.SetSetting("TutorialComplete", true);
		Run("frames 300");
		m_Session.Settle();
	}

	public void Dispose()
	{
		// The event is static, so the handler must come off or it would keep writing into this
		// disposed instance's list.
		Application.logMessageReceived -= OnLog;
		m_Session.Dispose();
		// Environment variables are process-wide, so they are cleared for whatever runs next.
		Environment.SetEnvironmentVariable("FB_USER_ID", null);
		Environment.SetEnvironmentVariable("FB_USER_NAME", null);
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		// Only the message text is kept; stack trace and log type are dropped.
		m_Log.Add(condition);
	}

	/// <summary>Runs the commands, each followed by the frames the server takes to answer, and returns what they printed.</summary>
	private string Run(params string[] commands)
	{
		StringBuilder s = new StringBuilder();
		foreach (string c in commands)
		{
			s.Append(m_Session.Commands.Execute(c));
			// Only clicks wait for server answers; "frames", "show", "pause" and "swipe" return at
			// once, which is why tests add their own frames after them.
			if (c.StartsWith("click")) m_Session.Settle();
		}
		// Output is concatenated, so Run("click Goals", "show") returns whatever the click printed
		// followed by the dump.
		return s.ToString();
	}

	/// <summary>Runs on to the death, past the gem tutorial and the save-me offer; returns the first end-of-run screen.</summary>
	private string ToTheEnd()
	{
		// Bounded at 300 rounds of 30 frames, so a run that never ends cannot hang the test.
		for (int i = 0; i < 300; i++)
		{
			string shown = Run("frames 30", "show");
			// Popups that interrupt the run are dismissed; the HUD and the death cutscene keep the
			// loop going, and any other screen is taken as the end of the run.
			if (shown.StartsWith("screen: GetmTutorialPopup\n")) Run("click TakeGems");
			else if (shown.StartsWith("screen: SaveMeGame\n")) Run("click Skip");
			else if (!shown.StartsWith("screen: HUDInternal\n") && !shown.StartsWith("screen: DeathCutscene\n")) break;
		}
		// Settles so the end screen's server requests are answered before it is dumped.
		m_Session.Settle();
		return Run("show");
	}

	/// <summary>Logs in from the leaderboards screen and claims the first-connect reward.</summary>
	private void LogIn()
	{
		// OK confirms the connect prompt and Claim takes the reward; the player is left on the
		// leaderboards screen, hence the CloseLeaderboards that tests click next.
		Run("click Leaderboards", "click Connect", "click OK", "click Claim");
	}

	[Fact]
	public void FacebookLoginSavesTheIdGrantsTheRewardOnceIsRestoredAndLogsOut()
	{
		// The server's config adds 2 boards to the sign-in reward.
		JsonObject config = JsonNode.Parse(Resources.Load<TextAsset>("PreCache/StaticDataPreCache_GlobalConfig_Default").text)["Data"].AsObject();
		// The reward screen then lists the default 1000 coins and 5 gems plus these 2 boards,
		// which are stored as Boost_Skateboard = 2.
		config["FacebookRewards"].AsArray().Add(new JsonObject { ["rewardType"] = "kRewardBoards", ["quantity"] = 2 });
		m_Session.ServerStandIn.SetStaticData("GlobalConfig", config);
		// Static data is read at start, so the game is restarted to pick up the changed config.
		m_Session.Restart();
		Run("frames 300");
		m_Session.Settle();

		Run("click Leaderboards", "click Connect", "click OK");
		Assert.StartsWith("screen: FacebookReward\nlabel Description: 1000 coins\nlabel Description: 5 gems\nlabel Description: 2 boards\n", Run("show"));
		Run("click Claim");
		Assert.Equal("1001", PlayerPrefs.GetString("FacebookUserId"));
		Assert.Equal(1000, Session.Setting("Currency_Coins"));
		Assert.Equal(2, Session.Setting("Boost_Skateboard"));

		// The next start restores the session when the connection comes up, with no second reward.
		m_Session.Restart();
		Run("frames 300");
		m_Session.Settle();
		Assert.True(FacebookLoginManager.Singleton.IsLoggedIn());
		Assert.StartsWith("screen: MainMenu\n", Run("show"));
		// Still 1000 after the restart: the restored session grants no second reward.
		Assert.Equal(1000, Session.Setting("Currency_Coins"));

		// Five frames let the settings screen open before its button is clicked.
		Run("click Settings", "frames 5", "click Facebook");
		Assert.StartsWith("screen: Message\nlabel m_Title: Facebook\nlabel m_Body: Logged out\n", Run("show"));
		Assert.Equal("none", PlayerPrefs.GetString("FacebookUserId"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheFriendsLeaderboardListsFriendsAndCollectsTheirRunsOnceTheyReach50()
	{
		m_Session.ServerStandIn.AddFacebookPlayer("bob", "2002", "Bob", 5000);
		// Bob gets the default run count and shows 1/50; Carol is given 50 runs and shows 50/50,
		// and Alice, with no runs, ranks third at 0.
		m_Session.ServerStandIn.AddFacebookPlayer("carol", "2003", "Carol", 800, 50);
		LogIn();
		string shown = Run("show");
		Assert.Contains("label m_RunCountLabel: 1/50\nlabel m_PlayerName: Bob\nlabel m_PlayerPos: 1. \nlabel m_ResultLabel: 5000\n", shown);
		Assert.Contains("label m_RunCountLabel: 50/50\nlabel m_PlayerName: Carol\nlabel m_PlayerPos: 2. \nlabel m_ResultLabel: 800\n", shown);
		Assert.Contains("label m_PlayerName: Alice\nlabel m_PlayerPos: 3. \nlabel m_ResultLabel: 0\n", shown);
		Run("click Collect_bob");
		// Still only the login reward: Bob's 1 of 50 runs is not collectable.
		Assert.Equal(1000, Session.Setting("Currency_Coins"));
		Run("click Collect_carol");
		// Carol's 50 runs pay 250 coins, and afterwards only her collect button is gone.
		Assert.Equal(1000 + 250, Session.Setting("Currency_Coins"));
		shown = Run("show");
		Assert.Contains("Collect_bob", shown);
		Assert.DoesNotContain("Collect_carol", shown);
		m_Session.NoExceptions();
	}

	[Fact]
	public void AGiftBulletinBadgesTheLeaderboardsButton()
	{
		m_Session.ServerStandIn.AddFacebookPlayer("bob", "2002", "Bob", 5000);
		// The gift is addressed to the game's anonymous identifier, which the bulletins fetched
		// after login match.
		m_Session.ServerStandIn.SendGift("bob", EvneDor.AnonymousIdentifierManager.AnonymousIdentifier);
		LogIn();
		Run("click CloseLeaderboards");
		Assert.Equal("Bob", Assert.Single(BulletinManager.Instance.giftList).Sender.DisplayName);
		// The badge is the one child object under the Leaderboards button.
		Assert.Equal(1, GameObject.Find("Leaderboards").transform.childCount);
		m_Session.NoExceptions();
	}

	[Fact]
	public void EventChallengesAreFetchedAndKeptForTheNextStart()
	{
		// Times are Unix milliseconds; the challenge runs from now to now + 86400000, one day.
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		m_Session.ServerStandIn.AddEventChallenge(new JsonObject
		{
			["m_ChallengeID"] = 7, ["m_ChallengeName"] = "Sprint", ["m_GoalType"] = "Distance", ["m_StartTime"] = now, ["m_EndTime"] = now + 86400000,
		});
		m_Session.Restart();
		Run("frames 300");
		m_Session.Settle();
		string cache;
		User.Instance.GetSetting(ChallengeManager.CACHED_EVENT_CHALLENGES_KEY, out cache);
		Assert.Contains("\"m_ChallengeName\": \"Sprint\"", cache);

		// With the server stopped and no Settle, the challenge after restart can only come from
		// the cached JSON checked above.
		m_Session.ServerStandIn.Stop();
		m_Session.Restart();
		Run("frames 300");
		Assert.Equal("Sprint", ((EvneDor.HugoTrollRace2.Challenge.FuzznetEventChallenge)Assert.Single(ChallengeManager.Instance.EventChallenges)).m_ChallengeName);
		m_Session.NoExceptions();
	}

	[Fact]
	public void PausingSchedulesTheDailyWordAndIdleReminders()
	{
		Assert.Contains("[Notifications] Registered for remote notifications, language en", m_Log);
		Run("pause");
		// Two idle reminders and two word-of-the-day messages, each matched by the end of its
		// scheduled log line.
		foreach (string text in new[] { "Hugo misses you! Come back for a run.", "The trolls are racing without you.", "A new word of the day is ready.", "Today's word is waiting: collect its letters!" })
		{
			Assert.Contains(m_Log, l => l.StartsWith("[LocalNotifications] Scheduled") && l.EndsWith(text));
		}
		m_Session.NoExceptions();
	}

	[Fact]
	public void WithNotificationsOffAPauseSchedulesNothing()
	{
		// Clicking Notifications turns them off, as the previous test shows they are on by
		// default.
		Run("click Settings", "frames 5", "click Notifications", "pause");
		Assert.DoesNotContain(m_Log, l => l.StartsWith("[LocalNotifications] Scheduled"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void WithTheServerStoppedTheLoginFailsUntilItIsBackAndTheLeaderboardShowsItsError()
	{
		m_Session.ServerStandIn.Stop();
		Run("click Leaderboards", "click Connect");
		Assert.StartsWith("screen: Message\nlabel m_Title: Error\nlabel m_Body: Facebook login failed.\n", Run("show"));
		Run("click OK");

		// Back on line, the next poll (every 30 s) brings the connection up, which restores the
		// session the sign-in stand-in holds.
		int logged = m_Log.Count;
		m_Session.ServerStandIn.Start();
		// Run long enough to pass a 30 s poll, so the connection comes up and the held session is
		// restored.
		Run("frames 900");
		m_Session.Settle();
		Assert.StartsWith("screen: FacebookReward\n", Run("show"));
		// Only this restore answers: the start's, which the failed login answered, does not answer again.
		Assert.Single(m_Log.GetRange(logged, m_Log.Count - logged), l => l == "[Facebook] RestoreFacebookSession callback was called.");
		Run("click Claim", "click CloseLeaderboards");

		// Stopped again after login, so the leaderboard refresh fails and shows its error label.
		m_Session.ServerStandIn.Stop();
		Run("click Leaderboards");
		Assert.Contains("label m_ErrorLabel: The leaderboard could not be refreshed.\n", Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheScoreIsSubmittedAndShownOnTheLeaderboardsAfterAChaseOfAFriend()
	{
		m_Session.ServerStandIn.AddFacebookPlayer("bob", "2002", "Bob", 5000);
		LogIn();
		Run("click CloseLeaderboards", "click Play", "frames 150");
		// The HUD chases Bob: the points still needed to beat him.
		Assert.Matches("label m_Score: [0-9]+\n", Run("show"));

		string shown = ToTheEnd();
		// The score is read from the HUD, so the expected strings do not depend on how far the run
		// went.
		int score = UISingletonScreen<HUDEndlessPage>.Instance.Score;
		Assert.StartsWith("screen: ScoreEndFlowInner\nlabel Score: " + score + "\n", shown);
		Assert.Contains("label m_PlayerName: Bob\nlabel m_PlayerPos: 1. \nlabel m_ResultLabel: 5000\n", shown);
		Assert.Contains("label m_PlayerName: Alice\nlabel m_PlayerPos: 2. \nlabel m_ResultLabel: " + score + "\n", shown);

		// The friends page reads the submitted best back from the server.
		Run("click Continue", "frames 60", "click CloseStarterPack", "click Leaderboards");
		Assert.Contains("label m_PlayerName: Alice\nlabel m_PlayerPos: 2. \nlabel m_ResultLabel: " + score + "\n", Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AfterLogoutARunChasesNoFriend()
	{
		m_Session.ServerStandIn.AddFacebookPlayer("bob", "2002", "Bob", 5000);
		LogIn();
		// Logs out through Settings, confirms with OK, then starts a run; no m_Score label means
		// the HUD is chasing no one.
		Run("click CloseLeaderboards", "click Settings", "frames 5", "click Facebook", "click OK", "click CloseSettings", "click Play", "frames 150");
		Assert.DoesNotContain("label m_Score: ", Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AMissionFromTheServerIsCompletedInARunAndItsPointsRaiseTheLevel()
	{
		// One group: Jump1 needs 1 jump and gives 1 point and 1 gem, Jump3 comes next;
		// pointsPerLevel sets 1 point for the first step and 2 for the next.
		m_Session.ServerStandIn.SetStaticData("Missions", JsonNode.Parse("""
			{ "pointsPerLevel": [ 1, 2 ], "groups": [ [
				{ "name": "Jump1", "objective": "k_jump", "target": 1, "description": "Missions_Jump", "points": 1, "gems": 1 },
				{ "name": "Jump3", "objective": "k_jump", "target": 3, "description": "Missions_Jump", "points": 1, "gems": 0 } ] ] }
			""").AsObject());
		m_Session.Restart();
		Run("frames 300");
		m_Session.Settle();
		Assert.Contains("label m_Description: Jump 1 times\nlabel m_Progress: 0/1\n", Run("click Goals", "show"));
		// "swipe up" makes the jump that completes Jump1 during the run.
		Run("click CloseGoals", "click Play", "frames 150", "swipe up", "frames 5");
		Assert.Contains("label Toast: Mission complete: Jump 1 times\n", Run("show"));

		string shown = ToTheEnd();
		Assert.StartsWith("screen: GoalsEndFlowInner\nlabel Level: x2\n", shown);
		Assert.Contains("label m_Description: Jump 1 times\nlabel m_Progress: 1/1\n", shown);
		int gems = Session.Setting("Currency_Gems");
		Run("click GoalsNext", "frames 60");
		// GoalsNext applies Jump1's point: 1 of the 1 needed, so the level goes from x2 to x3 and
		// its gem is added.
		Assert.StartsWith("screen: GoalsEndFlowInner\nlabel Level: x3\n", Run("show"));
		Assert.Equal(gems + 1, Session.Setting("Currency_Gems"));
		Run("click GoalsNext", "click Continue", "frames 60", "click CloseStarterPack", "click Goals");
		// The next step needs 2 points, shown as 0/2, and Jump3 has replaced Jump1.
		Assert.Contains("label Level: x3\nlabel m_Label: 0/2\nlabel m_Description: Jump 3 times\nlabel m_Progress: 0/3\n", Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void AnEventChallengeIsCompletedInARunAndItsRewardCollected()
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		// The $$ raw string keeps single braces as JSON and takes {{now}} as interpolation; bronze
		// needs 1, silver and gold 100000, so a run earns only the 100-coin bronze reward.
		m_Session.ServerStandIn.AddEventChallenge(JsonNode.Parse($$"""
			{ "m_ChallengeID": 7, "m_ChallengeName": "Sprint", "m_GoalType": "Distance", "m_StartTime": {{now}}, "m_EndTime": {{now + 86400000}},
				"m_TargetValueBronze": 1, "m_TargetValueSilver": 100000, "m_TargetValue": 100000,
				"m_BronzeReward": { "$classname": "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeReward", "m_RewardType": "Coins", "m_RewardValue": 100 },
				"m_SilverReward": { "$classname": "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeReward", "m_RewardType": "Gems", "m_RewardValue": 5 },
				"m_GoldReward": { "$classname": "EvneDor.HugoTrollRace2.Challenge.FuzznetChallengeReward", "m_RewardType": "Gems", "m_RewardValue": 10 } }
			""").AsObject());
		m_Session.Restart();
		Run("frames 300");
		m_Session.Settle();

		Run("click Play", "frames 150");
		Assert.StartsWith("screen: ChallengeRewards\nlabel m_NameLabel: Sprint\n", ToTheEnd());
		int coins = Session.Setting("Currency_Coins");
		Run("click CollectRewards");
		Assert.Equal(coins + 100, Session.Setting("Currency_Coins"));
		// After the reward is collected the flow continues to the usual score screen.
		Assert.StartsWith("screen: ScoreEndFlowInner\n", Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void WithTheServerStoppedARunCountsItsMissionAndEndsOnTheScoreScreenWithTheLeaderboardError()
	{
		LogIn();
		Run("click CloseLeaderboards");
		m_Session.ServerStandIn.Stop();
		Run("click Play", "frames 150", "swipe up");
		Assert.StartsWith("screen: ScoreEndFlowInner\n", ToTheEnd());
		Assert.NotNull(GameObject.Find("m_ErrorGroup"));
		// The jump is counted locally even though the server is unreachable.
		Assert.Equal(1, Session.Setting("Mission_Jump10"));
		m_Session.NoExceptions();
	}
}
