using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The settings screen (sound, music, notifications, sign-in buttons, tutorial reset, restore
/// purchases, language), the back key and quitting, the ad placements with no ad to show, rating
/// the app and the version check.
/// </summary>
public sealed class SettingsTests : IDisposable
{
	private readonly Session m_Session = new Session();

	public void Dispose()
	{
		m_Session.Dispose();
	}

	private static bool MusicPlaying()
	{
		foreach (AudioSource source in MusicBehaviour.Instance.GetComponents<AudioSource>()) if (source.isPlaying) return true;
		return false;
	}

	[Fact]
	public void SoundAndMusicTurnOffAndStayOffAtTheNextStart()
	{
		m_Session.Run("frames 300");
		Assert.True(MusicPlaying());
		m_Session.Run("click Settings", "frames 5", "click Sound", "click Music", "frames 2");
		Assert.Contains("label name: Sound\nlabel buttonText: Turn on\nlabel name: Music\nlabel buttonText: Turn on\n", m_Session.Run("show"));
		Assert.False(MusicPlaying());
		m_Session.Restart();
		m_Session.Run("frames 300");
		Assert.False(AudioController.Instance.sfxEnabled);
		Assert.False(MusicPlaying());
		m_Session.NoExceptions();
	}

	[Fact]
	public void NotificationsTurnOffAndAreSaved()
	{
		m_Session.Run("frames 300", "click Settings", "frames 5", "click Notifications", "frames 2");
		Assert.Contains("label name: Notifications\nlabel buttonText: Turn on\n", m_Session.Run("show"));
		bool enabled;
		Assert.True(User.Instance.GetSetting("UserNotifications", out enabled));
		Assert.False(enabled);
		m_Session.NoExceptions();
	}

	[Fact]
	public void SignInButtonsReachFacebookAndTheGamesService()
	{
		m_Session.Run("frames 300", "click Settings", "frames 5", "click Facebook", "frames 30");
		Assert.StartsWith("screen: Message\nlabel m_Title: Error\nlabel m_Body: Facebook login failed.\n", m_Session.Run("show"));
		m_Session.Run("click OK", "frames 5", "click Log in", "frames 2");
		// No games service: the sign-in does not start, so its toggle is not left greyed out.
		Assert.Contains("label name: Log in\nlabel buttonText: Log in\n", m_Session.Run("show"));
		Assert.Equal("", m_Session.Run("click Log in"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TutorialResetPlaysTheTutorialAgain()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		m_Session.Run("frames 300", "click Settings", "frames 5", "click Tutorial", "frames 2");
		Assert.StartsWith("screen: Message\nlabel m_Title: Tutorial\nlabel m_Body: The tutorial plays on your next run.\n", m_Session.Run("show"));
		Assert.False(GameController.Instance.tutorialComplete);
		Assert.Equal(0, Session.Setting("TutorialComplete"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void RestorePurchasesReportsTheRestore()
	{
		m_Session.Run("frames 300", "click Settings", "frames 5", "click Restore purchases", "frames 2");
		Assert.StartsWith("screen: Message\nlabel m_Title: Restore purchases\nlabel m_Body: Purchases restored.\n", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheChosenLanguageIsSavedAndTheLabelsFollowItAtTheNextStart()
	{
		m_Session.Run("frames 300", "click Settings", "frames 5", "click Language", "frames 5", "click Français", "frames 2");
		Assert.StartsWith("screen: Message\nlabel m_Title: Language\nlabel m_Body: The new language is used the next time the game starts.\n", m_Session.Run("show"));
		Assert.Equal("fr", PlayerPrefs.GetString("GameLanguage"));
		m_Session.Restart();
		m_Session.Run("frames 300", "click Settings", "frames 5");
		Assert.Contains("label name: Son\nlabel buttonText: Désactiver\nlabel name: Musique\n", m_Session.Run("show"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void BackClosesTheTopScreenAndOnTheMainMenuAsksToQuit()
	{
		m_Session.Run("frames 300", "click Settings", "frames 5", "back");
		Assert.StartsWith("screen: MainMenu\n", m_Session.Run("show"));
		m_Session.Run("back");
		Assert.StartsWith("screen: Message\nlabel m_Title: Quit\nlabel m_Body: Quit the game?\n", m_Session.Run("show"));
		m_Session.Run("click No", "frames 2");
		Assert.StartsWith("screen: MainMenu\n", m_Session.Run("show"));
		Assert.False(EngineHost.QuitRequested);
		m_Session.Run("back", "click Yes");
		Assert.True(EngineHost.QuitRequested);
		m_Session.NoExceptions();
	}

	/// <summary>The menu, save-me and double-coins placements ask the providers, which have no ad: no video is offered and the coins stay single.</summary>
	[Fact]
	public void NoPlacementOffersAVideoWhenTheProvidersHaveNoAd()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("Currency_Gems", 0);
		Assert.DoesNotContain("Video", m_Session.Run("frames 300", "show"));
		m_Session.Run("click Play");
		string shown = m_Session.Until("SaveMeGame");
		Assert.Contains("buttons: SaveMeGems, Skip\n", shown);
		int coins = UISingletonScreen<HUDEndlessPage>.Instance.Coins;
		Assert.True(coins > 0);
		m_Session.Run("click Skip");
		shown = m_Session.Until("ScoreEndFlowInner");
		Assert.StartsWith("screen: ScoreEndFlowInner\n", shown);
		Assert.DoesNotContain("DoubleNow", shown);
		m_Session.Run("click Continue", "frames 100");
		Assert.Equal(coins, Session.Setting("Currency_Coins"));
		m_Session.NoExceptions();
	}

	[Fact]
	public void TheFifthMenuAfterTenRunsAsksForARatingAndRatingOpensTheStorePage()
	{
		// A player who has finished the tutorial, played nine runs and come to the main menu three times.
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("NumberOfRuns", 9);
		User.Instance.SetSetting(RateThisApp.kCountSetting, 3);
		m_Session.Run("frames 300", "click Play", "frames 150", "click Pause", "frames 5", "click Exit", "click Yes", "frames 200");
		// The starter pack offer comes first (one message a showing of the menu); the menu's next showing brings the next.
		m_Session.Run("click CloseStarterPack", "frames 30", "click Settings", "frames 5", "click CloseSettings", "frames 30");
		Assert.Matches("^screen: RateMe\nlabel m_Title: .+\nlabel m_Enjoying: .+\nlabel m_Message: .+\n", m_Session.Run("show"));
		m_Session.Run("click RateNow", "frames 2");
		Assert.Equal("https://store.example/apps/details?id=com.game.app", EngineHost.LastOpenedURL);
		Assert.True(RateThisApp.IsDone);
		m_Session.NoExceptions();
	}

	[Fact]
	public void AServerRequiringANewerClientLeavesTheLastVersionUnrecorded()
	{
		m_Session.ServerStandIn.RequiredClientVersion = "1.2.0.0";
		m_Session.Run("frames 300");
		m_Session.Settle();
		m_Session.Run("click Settings", "frames 5", "back");
		string version;
		Assert.False(User.Instance.GetSetting("LastAppVersion", out version));
		m_Session.NoExceptions();

		// A required version with a part more than this client's counts the missing part as 0.
		m_Session.ServerStandIn.RequiredClientVersion = "1.1.0.8.1";
		m_Session.Restart();
		m_Session.Run("frames 300");
		m_Session.Settle();
		m_Session.Run("click Settings", "frames 5", "back");
		Assert.False(User.Instance.GetSetting("LastAppVersion", out version));
		m_Session.NoExceptions();
	}

	/// <summary>The save-me screen and the pause menu hold the music; the menu they lead back to plays it again.</summary>
	[Fact]
	public void TheMenuMusicPlaysAgainAfterARunEndsBySaveMeSkipOrByPauseExit()
	{
		User.Instance.SetSetting("TutorialComplete", true);
		User.Instance.SetSetting("Currency_Gems", 0);
		m_Session.Run("frames 300", "click Play");
		m_Session.Until("SaveMeGame");
		m_Session.Run("click Skip");
		m_Session.Until("ScoreEndFlowInner");
		m_Session.Run("click Continue", "frames 100", "click CloseStarterPack", "frames 30");
		Assert.StartsWith("screen: MainMenu\n", m_Session.Run("show"));
		Assert.True(MusicPlaying());
		m_Session.Run("click Play", "frames 150", "click Pause", "frames 5", "click Exit", "click Yes", "frames 200");
		Assert.StartsWith("screen: MainMenu\n", m_Session.Run("show"));
		Assert.True(MusicPlaying());
		m_Session.NoExceptions();
	}
}
