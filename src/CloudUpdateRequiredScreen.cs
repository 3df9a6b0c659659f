/*
 * Prompts the player to update the app for cloud features and limits how often the prompt appears.
 * HideMenu saves the time the screen was dismissed, and HasShownRecently compares that time with
 * the serialized interval in minutes.
 */
using EvneDor;
using UnityEngine;

public class CloudUpdateRequiredScreen : UISingletonScreen<CloudUpdateRequiredScreen>
{
    [SerializeField]
    protected float m_MinutesFrequencyToShow;

    public event System.Action OnScreenDismissed;

    protected override string m_ScreenName
    {
        get
        {
            return "CloudUpdateRequired";
        }
    }

    public void Update_Callback()
    {
        RateMeScreen.Instance.OpenAppStoreURL();
        HideMenu();
    }

    public bool HasShownRecently()
    {
        long lastLong;
        User.Instance.GetSetting("CloudUpdate.LastShown", out lastLong);
        // The difference is made absolute so a stored time in the future still counts. For
        // example, with an interval of 60, a prompt shown 20 minutes ago gives 20 < 60, so the
        // method returns true.
        var minutesSinceShown = Mathf.Abs((float)(FuzzNetTime.UtcNow - FuzzNetTime.EpochToDateTime(lastLong, true)).TotalMinutes);
        return minutesSinceShown < m_MinutesFrequencyToShow;
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // The time is saved after every hide, including through Update_Callback, and this restarts
        // the interval.
        User.Instance.SetSetting("CloudUpdate.LastShown", FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow, false));

        if (OnScreenDismissed != null)
        {
            OnScreenDismissed();
        }
    }
}
