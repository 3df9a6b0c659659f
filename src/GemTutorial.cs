/*
 * Shows the gem tutorial only while the "Currency_Gems" setting is missing, and pauses the game
 * while it is open. Hiding grants five gems, which creates that setting so the tutorial does not
 * show again, and then restores the time scale.
 */
using UnityEngine;

public class GemTutorial : UISingletonScreen<GemTutorial>
{
    protected override string m_ScreenName { get { return "GetmTutorialPopup"; } }

    public override void ShowMenu()
    {
        int lInt = 0;
        if (User.Instance.GetSetting("Currency_Gems", out lInt) == false)
        {
            // A time scale of zero freezes gameplay behind the popup until HideMenu sets it back
            // to 1.
            Time.timeScale = 0f;
            base.ShowMenu();
        }
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();
    }

    public override void HideMenu()
    {
        base.HideMenu();

        User.Instance.IncrementSettingCloud("Currency_Gems", 5);
        Time.timeScale = 1f;
        SaveMeScreen.Instance.ResumeTimer();
    }
}
