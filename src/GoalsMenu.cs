/*
 * Goals screen named GoalsInner; show and hide only defer to the base screen, and OSAchievements
 * opens FFAchievementManager's achievements display.
 */
using UnityEngine;

public class GoalsMenu : UISingletonScreen<GoalsMenu> {

    protected override string m_ScreenName {
        get { return "GoalsInner"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }

    public void OSAchievements() {
        FFAchievementManager.Instance.ShowAchievements();
    }
}
