/*
 * Measures how long the player was away between sessions and reports it as an analytics event. On
 * start and on resume, a coroutine waits for the user and metrics singletons, compares a stored
 * tick count with now, logs a bucketed gap when it exceeds the minimum interval, and stores the
 * new time. While one check runs, m_LogActive stops another from starting.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Handles logging "Days Since Last Played".
/// </summary>
public class LastPlayedHelper : SingletonMonoBehaviour<LastPlayedHelper> {

	private const string PREFS_KEY = "LastPlayHelperTick";

	private bool m_LogActive;

	private int m_MinimumIntervalMinutes = 5;

	private void Start () {
		if(!m_LogActive) {
			StartCoroutine(_RunCheck());
		}
	}

	private void OnApplicationPause(bool lPaused) {
		if(SingletonMonoBehaviour<User>.Instance != null &&
		   !lPaused && !m_LogActive) {
			StartCoroutine(_RunCheck());
		}
	}

	private IEnumerator _RunCheck() {
		m_LogActive = true;

		// Both singletons may not exist yet at startup, so the check polls once per frame until
		// they do.
		while(SingletonMonoBehaviour<User>.Instance == null ||
			SingletonMonoBehaviour<MetricsManager>.Instance == null) {
			yield return null;
		}

		long lPrefTick = 0;
		if(SingletonMonoBehaviour<User>.Instance.GetSetting(PREFS_KEY, out lPrefTick)) {
			var lDiff = DateTime.Now.Ticks - lPrefTick;

			// 600000000 ticks is one minute (10,000,000 ticks per second), so the default 5
			// minutes is 3,000,000,000 ticks.
			if(lDiff > (m_MinimumIntervalMinutes * 600000000L)) { // Minutes converted to a Tick value.
				MetricsManager.LogGoogleEvent("TimeBetweenSessions", _GetBucketForInterval(Mathf.FloorToInt(lDiff/600000000L)), 1);
				// The stored time only moves forward when an event is logged, so a short pause
				// does not restart the gap.
				SingletonMonoBehaviour<User>.Instance.SetSetting(PREFS_KEY, DateTime.Now.Ticks);
			} else {
				DebugLog("Time between sessions is under the threshold to be considerd a new session.");
			}
		} else {
			DebugLog("First launch detected, will caluclate session interval on next launch/resume.");
			SingletonMonoBehaviour<User>.Instance.SetSetting(PREFS_KEY, DateTime.Now.Ticks);
		}

		m_LogActive = false;
	}

	private string _GetBucketForInterval(int lMinutes) {
		var lHours = (float)lMinutes / 60f;
		var lDays = lHours / 24f;
		if(lHours <= 12f) {
			return "Within 12 Hours";
		} else if(lDays < 8f) {
			// Example: 1800 minutes is 30 hours or 1.25 days, which returns "Within 2 Days"; days
			// between 7 and 8 pass the loop and fall through to the week bucket.
			for(int i = 1; i <= 7; i++) {
				if(lDays < i) {
					return string.Format("Within {0} Days", i);
				}
			}
		}
		return "Greater than 1 Week";
	}

	private void DebugLog(string lMessage) {
	}
}
