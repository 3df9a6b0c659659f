using System;

/// <summary>
/// Counts the times the app comes to the main menu and asks for a rating every few of them, until
/// the player has rated the app or said never (RateMeScreen records that).
/// </summary>
public static class RateThisApp
{
	public const string kDoneSetting = "RateThisApp.Done";
	public const string kCountSetting = "RateThisApp.Count";
	private const int kOpensBetweenPrompts = 5;

	public static bool IsDone
	{
		get
		{
			bool lDone;
			SingletonMonoBehaviour<User>.Instance.GetSetting(kDoneSetting, out lDone);
			return lDone;
		}
	}

	public static void OpenOrResume(Action lPrompt)
	{
		if (IsDone)
			return;

		if (SingletonMonoBehaviour<User>.Instance.IncrementSetting(kCountSetting, 1) % kOpensBetweenPrompts == 0)
			lPrompt();
	}
}
