/*
 * Offers a Facebook login alongside a grid of rewards, in full-screen and popup variants that
 * share this generic base. ShowMenu fills the grid from the configured rewards and hides again at
 * once if the player is already logged in, while HideMenu destroys the grid's children. A
 * successful Login callback only sets m_PendingClose, and Update then closes the screen on a later
 * frame while it is the top screen. As a message, it is ready to display only when no Facebook
 * account is linked.
 */
using UnityEngine;
using MessageScreens;

public abstract class FacebookUpsellBase<T> : UISingletonScreen<T>, MessageScreens.IMessage where T : class
{
    public GameObject m_Grid;

    /// <summary>
    /// Set from the login callback and acted on in Update, so the close runs in the frame loop
    /// rather than inside the network callback.
    /// </summary>
    private bool m_PendingClose;

    public override void ShowMenu()
    {
        // Cleared on each show so a close left over from an earlier login doesn't hide the fresh
        // screen.
        m_PendingClose = false;

        FacebookReward.Instance.PopulateGrid(m_Grid, HTR2GlobalConfig.Instance.FacebookRewards());

        base.ShowMenu();

        if (GameController.Instance.hasFBLoggedInEver)
        {
            Debug.LogError("[FacebookUpsell] Showing upsell popup but the player has already logged in before!");
        }

        if (FacebookLoginManager.Singleton.IsLoggedIn())
        {
            Debug.LogError("[FacebookUpsell] Immediately hiding facebook upsell as we're already logged in.");
            HideMenu();
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();
        Generic.DestroyChildren(m_Grid);
    }

    public void Update()
    {
        if (UIScreen.TopScreen != this)
        {
            return;
        }

        if(m_PendingClose)
        {
            HideMenu();
        }
    }

	public void Login()
	{
		UiInstance.MainMenuFacebookCallback(
			lConnectFacebookRequest=>
			{
				if(lConnectFacebookRequest.fuzznetError == null)
				{
					m_PendingClose = true;
				}
			});
	}

	public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
	{
	}

    public void OnTestMessage(out object pMessageData)
    {
        if (FacebookLoginManager.Singleton.HasFacebookAccount())
        {
            Debug.LogWarning("FacebookUpsell won't show as they already have a facebook account associated");
        }

        pMessageData = null; //sends default message data
    }

    public bool ReadyToDisplayMessage()
    {
        return !FacebookLoginManager.Singleton.HasFacebookAccount();
    }

    public void OnMessageManagerWillShow()
    {
    }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }
}

public class FacebookUpsellFullScreen : FacebookUpsellBase<FacebookUpsellFullScreen>
{
    protected override string m_ScreenName { get { return "FacebookUpsellFullScreen"; } }
}

public class FacebookUpsellPopup : FacebookUpsellBase<FacebookUpsellPopup>
{
    protected override string m_ScreenName { get { return "FacebookUpsellPopup"; }}
}
