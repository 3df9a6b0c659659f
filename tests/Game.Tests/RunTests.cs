using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// An endless run from the main menu: the start and its boost button, a lane switch and the track's
/// edges, coins and a magnet picked up, the pause menu, the tutorial's respawns, and death to the
/// score screen.
/// </summary>
public sealed class RunTests : IDisposable
{
	private readonly Session m_Session = new Session();

	public void Dispose()
	{
		m_Session.Dispose();
	}

	private static Vector3 Runner { get { return FFEndlessRunnerBase<HugoController>.Instance.m_HugoCollisionTransform.position; } }

	/// <summary>Where the runner has jumped a hurdle or ducked under a bar.</summary>
	private readonly HashSet<Vector3> m_Dodged = new HashSet<Vector3>();

	/// <summary>Play runs the intro into the run; the boost start button spends one boost.</summary>
	[Fact]
	public void PlayStartsTheRunAndTheBoostStartButtonSpendsABoost()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("Boost_BoostStart", 1);
		string shown = m_Session.Run("frames 300", "click Play", "frames 150", "show");
		Assert.StartsWith("screen: HUDInternal\n", shown);
		Assert.Contains("label ManagedLabel BoostStartCount: 1\n", shown);

		m_Session.Run("click BoostStart", "frames 2");
		Assert.Equal(0, Session.Setting("Boost_BoostStart"));
		Assert.Equal(HugoController.eBoostState.StartBoost, FFEndlessRunnerBase<HugoController>.Instance.BoostState);
		Assert.DoesNotContain("BoostStart", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void SwipesSwitchLanes()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		m_Session.Run("frames 300", "click Play", "frames 140", "swipe left", "frames 12");
		Assert.Equal(-2.5f, Runner.x, 2);
		m_Session.Run("swipe right", "frames 12");
		Assert.Equal(0f, Runner.x, 2);
		m_Session.NoExceptions();
	}

	/// <summary>A swipe past an outer lane is refused: the runner stays in that lane, on the track.</summary>
	[Fact]
	public void ASwipePastAnOuterLaneIsRefused()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		m_Session.Run("frames 300", "click Play", "frames 140", "swipe left", "frames 12", "swipe left", "frames 12");
		Assert.Equal(-2.5f, Runner.x, 2);
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Run("swipe right", "frames 12", "show"));
		Assert.Equal(0f, Runner.x, 2);
		m_Session.NoExceptions();
	}

	/// <summary>
	/// With magnets the only pickups the track's placeholders show, the runner takes the first one in
	/// its lane: its bar shows on the HUD and counts down while coins are still collected, then goes,
	/// and the run goes on.
	/// </summary>
	[Fact]
	public void AMagnetPickedUpCountsDownItsBarWhileCoinsAreCollected()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		m_Session.Run("frames 300");
		for (ePickups type = ePickups.Hugo; type < ePickups._END; type++)
		{
			if (type != ePickups.Magnet) PlaceholderPickupMgr.Instance.OverrideMaxPickups(type, 0);
		}
		m_Session.Run("click Play", "frames 140");
		PickupBar bar = null;
		for (int i = 0; i < 9000 && bar == null; i++)
		{
			PickupBase magnet = Array.Find(Object.FindObjectsOfType<PickupBase>(), p => p.tag == "Pickup_Magnet" && p.transform.position.z > Runner.z && p.transform.position.z < Runner.z + 12f);
			Drive(magnet != null ? magnet.transform.position.x : 0f);
			bar = Object.FindObjectOfType<PickupBar>();
		}
		Assert.NotNull(bar);
		int coins = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
		for (int i = 0; i < 60; i++) Drive(0f);
		Assert.InRange(bar.progress, 0.5f, 0.95f);
		for (int i = 0; i < 400 && bar.gameObject.activeInHierarchy; i++) Drive(0f);
		Assert.False(bar.gameObject.activeInHierarchy);
		Assert.True(UISingletonScreen<HUDEndlessPage>.Instance.Coins > coins);
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	/// <summary>One step of play: a jump over the hurdle or a duck under the bar just ahead, else a swipe toward the lane at x, else a frame.</summary>
	private void Drive(float x)
	{
		Vector3 runner = Runner;
		foreach (Collider c in Object.FindObjectsOfType<Collider>())
		{
			float ahead = c.bounds.min.z - runner.z;
			if (c.gameObject.layer == 8 && ahead > 0f && ahead < 5f && m_Dodged.Add(c.bounds.center))
			{
				m_Session.Run(c.name.StartsWith("Hurdle") ? "swipe up" : "swipe down");
				return;
			}
		}
		HugoController hugo = FFEndlessRunnerBase<HugoController>.Instance;
		float lane = hugo.CurrentLane;
		m_Session.Run(hugo.LaneSwitchingProgress < 1f || Mathf.Abs(x - lane) < 1f ? "frames 1" : x < lane ? "swipe left" : "swipe right");
	}

	/// <summary>The start track's coins, in the runner's lane, are picked up during the intro and counted on the HUD.</summary>
	[Fact]
	public void CoinsArePickedUpAndCounted()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		Assert.Matches("label ManagedLabel HUDCoins: [1-9][0-9]*\n", m_Session.Run("frames 300", "click Play", "frames 150", "show"));
		m_Session.NoExceptions();
	}

	/// <summary>The HUD's pause button stops time; resume, or back after declining to quit, counts down, then the run goes on.</summary>
	[Fact]
	public void PauseStopsTheRunAndResumeGoesOn()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		m_Session.Run("frames 300", "click Play", "frames 140", "click Pause", "frames 2");
		float z = Runner.z;
		Assert.StartsWith("screen: PauseInternal\n", m_Session.Run("frames 30", "show"));
		Assert.Equal(z, Runner.z);

		Assert.Contains("label Resume: 3\n", m_Session.Run("click Resume", "frames 1", "show"));
		Assert.Equal(z, Runner.z);
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Run("frames 95", "show"));
		Assert.True(Runner.z > z);

		// No on the quit prompt leaves the back key resuming, as on the pause menu itself.
		m_Session.Run("click Pause", "frames 5", "click Exit", "click No", "frames 2");
		Assert.Contains("label Resume: 3\n", m_Session.Run("back", "frames 1", "show"));
		m_Session.NoExceptions();
	}

	/// <summary>
	/// On the first run an obstacle sends the runner back instead of ending the run; following the
	/// prompts finishes the tutorial, which is saved.
	/// </summary>
	[Fact]
	public void TheTutorialRespawnsTheRunnerAndIsSavedWhenFinished()
	{
		m_Session.Run("frames 300", "click Play", "frames 200");
		float z = Runner.z;
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Run("frames 60", "show"));
		Assert.True(Runner.z < z);

		m_Session.Run("swipe left", "frames 68", "swipe right", "frames 148", "swipe up", "frames 121", "swipe down", "frames 150");
		Assert.Equal(1, Session.Setting("TutorialComplete"));
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	/// <summary>
	/// An obstacle ends the run: the save-me countdown runs out, the end pages follow, and the score
	/// screen shows the score and coins, which are saved; continue goes back to the menu.
	/// </summary>
	[Fact]
	public void DeathLeadsToTheScoreScreenAndSavesTheCoins()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("Currency_Gems", 0);
		m_Session.Run("frames 300", "click Play");
		Assert.StartsWith("screen: SaveMeGame\n", m_Session.Until("SaveMeGame"));
		int coins = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
		int score = UISingletonScreen<HUDEndlessPage>.Instance.Score;

		Assert.StartsWith("screen: DeathCutscene\n", m_Session.Until("DeathCutscene"));
		string shown = m_Session.Until("ScoreEndFlowInner");
		Assert.Contains("label Coins: " + coins + "\n", shown);
		Assert.Contains("label Score: " + score + "\n", m_Session.Run("frames 100", "show"));
		Assert.Equal(coins, Session.Setting("Currency_Coins"));
		Assert.Equal(score, Session.Setting("BestScore"));
		Assert.Equal(coins, Session.Setting("GameStat_Hugo_TotalCoins"));

		// Back on the menu, under the starter pack offer that comes up after a first run.
		Assert.StartsWith("screen: MainMenu\n", m_Session.Run("click Continue", "frames 100", "click CloseStarterPack", "frames 2", "show"));
		m_Session.NoExceptions();
	}
}
