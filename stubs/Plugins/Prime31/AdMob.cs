// Stand-in for Prime31's AdMob plugin (its method names keep Prime31's spelling): no ad network is
// reachable here, so every interstitial request fails and none is ever ready.
using System;
using UnityEngine;

namespace Prime31
{
	public static class AdMob
	{
		public static event Action interstitialReceivedAdEvent;
		public static event Action<string> interstitialFailedToReceiveAdEvent;

		public static void requestInterstital(string androidAdUnitId, string iOSAdUnitId)
		{
			if (interstitialFailedToReceiveAdEvent != null)
			{
				interstitialFailedToReceiveAdEvent("No ad available");
			}
		}

		public static bool isInterstitalReady()
		{
			return false;
		}

		public static void displayInterstital()
		{
			Debug.Log("AdMob: no interstitial is ready to display.");
		}
	}
}
