using System;
using System.Collections.Generic;
using EvneDor;
using UnityEngine;

namespace SoldaTo
{
	/// <summary>
	/// Local notifications: when the app goes to the background the subclass schedules its
	/// notifications (CreateLocalNotifications); they are kept in a list until the app comes back,
	/// which cancels them. Remote notifications are registered with the game's server client.
	/// </summary>
	public class NotificationMgr<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
	{
		protected List<NotificationData> m_ScheduledNotifications = new List<NotificationData>();

		private int m_LastNotificationId = 0;
		private AuthenticatedFuzzNetter m_FuzzNetter = null;
		private string m_LanguageCode = null;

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

			m_ScheduledNotifications.Add(new NotificationData(lId, (int)(lTime - lNow).TotalMinutes, lBody, string.Empty, string.Empty));
			Debug.Log("[LocalNotifications] Scheduled " + lId + " at " + lTime + ": " + lBody);
		}

		protected int CreateUniqueNotificationId()
		{
			return ++m_LastNotificationId;
		}

		//GameController's pause callback.
		protected void ApplicationPause(bool lPause)
		{
			m_ScheduledNotifications.Clear();
			if (lPause)
			{
				CreateLocalNotifications();
			}
		}

		public void RegisterForNotifications(AuthenticatedFuzzNetter lFuzzNetter, string lLanguageCode)
		{
			m_FuzzNetter = lFuzzNetter;
			m_LanguageCode = lLanguageCode;
			Debug.Log("[Notifications] Registered for remote notifications, language " + lLanguageCode);
		}

		public void UnregisterForNotifications()
		{
			m_FuzzNetter = null;
			m_LanguageCode = null;
			m_ScheduledNotifications.Clear();
			Debug.Log("[Notifications] Unregistered from notifications");
		}
	}
}
