/*
 * Schedules the game's local push notifications: reminders for the daily challenge and reminders
 * after the player has been idle, each at a set time of day on a set number of days ahead. Start
 * builds two text pickers from lists of localisation ids, registers a debug toggle and subscribes
 * to the game's pause callback. CreateLocalNotifications, an override of the base class hook, adds
 * the challenge notifications first and the idle ones after. It draws each notification's text
 * from the matching picker, so notifications next to each other get different texts until a
 * picker's list runs out.
 */
using UnityEngine;
using SoldaTo;

public class HugoNotificationMgr : NotificationMgr<HugoNotificationMgr>
{
	[Header("~ Idle Notification ~")]
	[Tooltip("Days after idle to repeat the idle notification")]
	public int[] idleDays = new int[]{1, 2, 3, 7, 14, 21};
	[Tooltip("In 24 hour format")]
	public int idleHour = 8;
	public int idleMinute = 55;
	[UILocalisation]
	public string[] idleTextIds;
	private RandomTextSelector idleTextSelector;

	[Header("~ Daily Challenge Notification ~")]
	[Tooltip("Days after day 1 of being idel to repeat the daily challenge notification. NOTE it will always do it for day 0 and day 1")]
	public int[] challengeDays = new int[]{2, 3};
	[Tooltip("In 24 hour format")]
	public int challengeHour = 20;
	public int challengeMinute = 0;
	[UILocalisation]
	public string[] dailyChallengeTextIds;
	private RandomTextSelector challengeTextSelector;

	[Tooltip("When enabled, the app will create an extra local push notification on minimise that will fire in one minute for testing")]
	public bool debugNotification = false;

	protected override void Start()
	{
		base.Start();
		idleTextSelector = new RandomTextSelector(idleTextIds);
		challengeTextSelector = new RandomTextSelector(dailyChallengeTextIds);
		MoonBug.AddToggle(-1, "Debug Local Notifications", debugNotification, delegate(bool newState)
		{
			debugNotification = newState;
		});

		GameController.Instance.PauseCallback += ApplicationPause;
	}

	protected override void CreateLocalNotifications()
	{
		Debug.Log("[LocalNotifications] Adding notifications");

		if (debugNotification)
		{
			int debugId = CreateUniqueNotificationId();

			// One extra minute is added once more than 45 seconds of the current minute have
			// passed, so the test never fires within seconds. For example, at 10:30:50 the two
			// tests target minutes 32 and 33.
			CreateNotification("1 MINUTE TEST NOTIFICATION!", 0, System.DateTime.Now.Hour, System.DateTime.Now.Minute + 1 + ((System.DateTime.Now.Second > 45) ? 1 : 0), CreateUniqueNotificationId());
			CreateNotification("2 MINUTE TEST NOTIFICATION!", 0, System.DateTime.Now.Hour, System.DateTime.Now.Minute + 2 + ((System.DateTime.Now.Second > 45) ? 1 : 0), CreateUniqueNotificationId());
		}

		// Today's reminder is added only while today's challenge is incomplete, and it uses a
		// fixed 20:00 rather than challengeHour and challengeMinute.
		if (!LetterPickupManager.Instance.TodayComplete)
		{
			CreateNotification(challengeTextSelector.GetNextTextLocalised(), 0, 20, 0, CreateUniqueNotificationId());
		}

		// The day 1 reminder is added on every call, whatever the state of today's challenge.
		CreateNotification(challengeTextSelector.GetNextTextLocalised(), 1, challengeHour, challengeMinute, CreateUniqueNotificationId());

		for (int i = 0; i < challengeDays.Length; i++)
		{
			if (challengeDays[i] <= 1)
			{
				Debug.LogError("[LocalNotifications] The data in LocalNotificationMgr should not have day 0 or day 1 included for Challenge days, as these are included by default.");
				continue;
			}

			CreateNotification(challengeTextSelector.GetNextTextLocalised(), challengeDays[i], challengeHour, challengeMinute, CreateUniqueNotificationId());
		}

		for (int i = 0; i < idleDays.Length; i++)
		{
			CreateNotification(idleTextSelector.GetNextTextLocalised(), idleDays[i], idleHour, idleMinute, CreateUniqueNotificationId());
		}
		
	}

	/// <summary>
	/// Hands out ids from its own shuffled copy of the list, each id once per pass, and reshuffles
	/// when a pass is used up.
	/// </summary>
	public class RandomTextSelector
	{
		private string[] textIds;
		private int id;

		public RandomTextSelector(string[] pTextIds)
		{
			// The list is copied, so shuffling never reorders the array set in the inspector.
			textIds = new string[pTextIds.Length];
			System.Array.Copy(pTextIds, textIds, pTextIds.Length);

			Random_Shuffle.Shuffle(textIds);
			id = 0;
		}

		public string GetNextTextId()
		{
			if (textIds.Length == 0) return null;
			// With three ids, calls one to three return each id once and call four reshuffles and
			// starts over. The last id of one pass can come up again as the first id of the next
			// pass.
			if (id >= textIds.Length)
			{
				id = 0;
				Random_Shuffle.Shuffle(textIds);
			}
			return textIds[id++];
		}

		public string GetNextTextLocalised()
		{
			string textId = GetNextTextId();
			// An empty id list gives null here, and the null is passed on instead of being looked
			// up.
			if (textId == null) return null;
			return LocalisationManager.Instance.GetLocalisation(textId);
		}
	}
}
