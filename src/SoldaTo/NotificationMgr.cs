using System;
using EvneDor;
using UnityEngine;

namespace SoldaTo
{
	/// <summary>
	/// Local notifications: while registered, when the app goes to the background the subclass
	/// schedules its notifications (CreateLocalNotifications), which are logged; there is no device to
	/// show them. Each pause first cancels those scheduled before, as does unregistering.
	/// Registering for remote notifications is logged too.
	/// </summary>
	public class NotificationMgr<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
	{
		private int m_LastNotificationId = 0;
		private bool m_Registered = false;
		private int m_ScheduledCount = 0;

		protected virtual void Start()
		{
		}

		protected virtual void CreateLocalNotifications()
		{
		}

		//Schedules lBody lDays from today at lHour:lMinute local time (a minute past 59 runs on into the next hour).
		protected void CreateNotification(string lBody, int lDays, int lHour, int lMinute, int lId)
		{
			if (lBody == null)
				return;

			DateTime lNow = DateTime.Now;
			DateTime lTime = lNow.Date.AddDays(lDays).AddHours(lHour).AddMinutes(lMinute);
			if (lTime <= lNow)
				return;

			Debug.Log("[LocalNotifications] Scheduled " + lId + " at " + lTime + ": " + lBody);
			m_ScheduledCount++;
		}

		protected int CreateUniqueNotificationId()
		{
			return ++m_LastNotificationId;
		}

		//GameController's pause callback.
		protected void ApplicationPause(bool lPause)
		{
			if (lPause)
			{
				CancelLocalNotifications();
				if (m_Registered)
				{
					CreateLocalNotifications();
				}
			}
		}

		private void CancelLocalNotifications()
		{
			if (m_ScheduledCount > 0)
			{
				Debug.Log("[LocalNotifications] Cancelled " + m_ScheduledCount);
				m_ScheduledCount = 0;
			}
		}

		public void RegisterForNotifications(AuthenticatedFuzzNetter lFuzzNetter, string lLanguageCode)
		{
			Debug.Log("[Notifications] Registered for remote notifications, language " + lLanguageCode);
			m_Registered = true;
		}

		public void UnregisterForNotifications()
		{
			Debug.Log("[Notifications] Unregistered from notifications");
			m_Registered = false;
			CancelLocalNotifications();
		}
	}
}
