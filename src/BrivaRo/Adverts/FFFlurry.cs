using System;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// The game's wrapper over the Flurry ad spaces: one space for interstitials and one for videos.
	/// </summary>
	public static class FFFlurry
	{
		private static string m_InterstitialSpace;
		private static string m_VideoSpace;

		public static void initialise(string lAppKey)
		{
			FuzzNetAdManager.DebugLog("FFFlurry initialise " + lAppKey);
		}

		public static void setAdSpaces(string lInterstitialSpace, string lVideoSpace)
		{
			m_InterstitialSpace = lInterstitialSpace;
			m_VideoSpace = lVideoSpace;
			FlurryAndroid.fetchAdsForSpace(m_InterstitialSpace, FlurryAdSize.Bottom);
			FlurryAndroid.fetchAdsForSpace(m_VideoSpace, FlurryAdSize.Bottom);
		}

		/// <summary>
		/// A space is ready once Flurry reports a fetch for it filled; the Flurry plugin gives no such
		/// report, so no space is ready and callers get NotReady.
		/// </summary>
		public static bool isAvailable(FFAdSector.AdType lType)
		{
			return false;
		}

		public static void showAd(FFAdSector.AdType lType, Action<AdvertDisplayResult> lCallback)
		{
			if (lCallback != null)
				lCallback(AdvertDisplayResult.NotReady);
			// Ask for a fresh ad for the space that came up empty.
			FFFlurryAds.Instance.DelayedRecache(lType == FFAdSector.AdType.Interstitial ? m_InterstitialSpace : m_VideoSpace);
		}

		public static void OnDelayedDismissResponseComplete()
		{
		}
	}
}
