/*
 * A message-queue screen that asks the player to turn on push notifications, and it is ready to
 * show only while they are off. Both buttons hide the screen and log a "Notification Upsell" event
 * whose value is the view counter after it is incremented.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationsUpsellPopup : UISingletonScreen<NotificationsUpsellPopup>, MessageScreens.IMessage
{

    protected override string m_ScreenName
    {
        get { return "NotificationsUpsell"; }
    }

    private GameController.backButtonDelegate m_prevBackCallback;

    public static void CreateMessage()
    {
        if( MessageScreens.MessageManager.Instance != null )
        {
            MessageScreens.MessageManager.Instance.CreateMessage( "NotificationsUpsell" );
        }
    }

    public void NotifyYesCallback()
    {
        // The registration coroutine runs on GameController, so it keeps going after this screen
        // is hidden.
        GameController.Instance.UserNotificationsEnabled = true;
        GameController.Instance.StartCoroutine( GameController.Instance.UpdatePushNotificaitonRegistration() );

        HideMenu();

        string lMetricEventName = "Notification Upsell";
        Dictionary<string, string> lMetricEventParameters = new Dictionary<string, string>();
        lMetricEventParameters.Add( "Yes", IncrementViewsCounter().ToString() );
        MetricsManager.LogEventWithParameters( lMetricEventName, lMetricEventParameters );
    }

    /// <summary>
    /// Returns the new value of the persistent "NotificationsUpsell.Views" setting, so the counter
    /// grows by one on every button press.
    /// </summary>
    public int IncrementViewsCounter()
    {
        return User.Instance.IncrementSetting( "NotificationsUpsell.Views", 1 );

    }

    public void NotifyLaterCallback()
    {
        HideMenu();

        string lMetricEventName = "Notification Upsell";
        Dictionary<string, string> lMetricEventParameters = new Dictionary<string, string>();
        lMetricEventParameters.Add( "Later", IncrementViewsCounter().ToString() );
        MetricsManager.LogEventWithParameters( lMetricEventName, lMetricEventParameters );
    }


    public void MessageSetup( MessageScreens.MessageManager.MessageData pMsg ) {}

    public bool ReadyToDisplayMessage()
    {
        return !GameController.Instance.UserNotificationsEnabled;
    }

    public void OnMessageManagerWillShow() { }

    public void OnTestMessage( out object pMessageData )
    {
        pMessageData = null;
    }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }
}
