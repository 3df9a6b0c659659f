using UnityEngine;


/// <summary>
/// This screen is responsible for when "Friends" is pressed
/// </summary>
public class FriendsLeaderboard : UISingletonScreen<FriendsLeaderboard>
{
    protected override string m_ScreenName {
        get {
            return "FriendsLeaderboard";
        }
    }
    
    public override void ShowMenu()
    {
        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }
    
    /// <summary>
    /// Opens the OS leaderboards
    /// </summary>
    public void OSLeaderboards()
    {
        // Hands off to the achievement manager singleton's leaderboard display; this screen shows
        // nothing of its own here.
        SingletonMonoBehaviour<FFAchievementManager>.Instance.ShowLeaderboards();
    }
}
