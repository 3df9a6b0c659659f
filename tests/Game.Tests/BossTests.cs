using System;
using Xunit;

/// <summary>
/// The boss: today's word complete, the run's next tunnel is the boss entry; the boulders rolling
/// down the centre lane are tapped back at the boss until she is beaten; the run goes on, and the
/// boss unlock page shows on the score flow.
/// </summary>
public sealed class BossTests : IDisposable
{
	private readonly Session m_Session = new Session();

	public void Dispose()
	{
		m_Session.Dispose();
	}

	[Fact]
	public void TheCompletedWordLeadsToTheBossWhoseBouldersAreTappedBackThenTheRunGoesOn()
	{
		// A save of today: the tutorial done, the word "Troll" complete, gems for the save-me.
		DateTime now = DateTime.UtcNow;
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("Currency_Gems", 1000);
		User.Instance.SetSetting("DailyWord.Current.Word", "Troll");
		User.Instance.SetSetting("DailyWord.Current.DayOfYear", now.DayOfYear);
		User.Instance.SetSetting("DailyWord.Current.ExpiryDateUTC", new DateTimeOffset(now.AddHours(12)).ToUnixTimeMilliseconds());
		User.Instance.SetSetting("LetterPickupProgress", 5);

		// The runner keeps to the centre lane, saved with gems when an obstacle stops him, up to the boss tunnel.
		m_Session.Run("frames 300", "click Play");
		for (int i = 0; i < 300 && GameController.Instance.state != GameController.State.Boss; i++)
		{
			if (m_Session.Run("frames 10", "show").StartsWith("screen: SaveMeGame\n")) m_Session.Run("click SaveMeGems");
		}
		Assert.Equal(GameController.State.Boss, GameController.Instance.state);
		Assert.Equal(now.ToLocalTime().DayOfYear, Session.Setting("LastBossDay"));

		// Centre taps send the boulders back until the boss has no life left.
		Assert.StartsWith("screen: HUDInternal\n", m_Session.Until("HUDInternal"));
		for (int i = 0; i < 200 && Scylla.Instance.m_ScyllaLife > 0; i++) m_Session.Run("tap", "frames 7");
		Assert.Equal(0, Scylla.Instance.m_ScyllaLife);

		// The outro, then the exit tunnel back to the endless run.
		for (int i = 0; i < 100 && GameController.Instance.state == GameController.State.Boss; i++) m_Session.Run("frames 10");
		Assert.Equal(GameController.State.Endless, GameController.Instance.state);
		Assert.Equal(1, Session.Setting("TutorialBoss"));
		Assert.Equal(1, Session.Setting("Boss_Count"));

		// The next stop ends the run; the score flow shows the boss unlock page.
		Assert.StartsWith("screen: SaveMeGame\n", m_Session.Until("SaveMeGame"));
		m_Session.Run("click Skip");
		Assert.StartsWith("screen: BossUnlockEndFlowInner\n", m_Session.Until("BossUnlockEndFlowInner"));
		m_Session.NoExceptions();
	}
}
