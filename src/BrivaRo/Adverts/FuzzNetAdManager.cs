using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// Creates the advert providers named in the settings, hands each its init dictionary, and serves a
	/// sector from the first of its providers that has an ad ready (the waterfall).
	/// </summary>
	public static class FuzzNetAdManager
	{
		private static Dictionary<string, IAdProvider> m_Providers = new Dictionary<string, IAdProvider>();

		/// <summary>
		/// lProviderSettings maps a provider name to its init dictionary (ids and spaces); providers not
		/// named there are not created.
		/// </summary>
		public static void Initialise(Transform lParent, Dictionary<string, object> lProviderSettings)
		{
			foreach (KeyValuePair<string, object> lEntry in lProviderSettings)
			{
				IAdProvider lProvider = CreateProvider(lEntry.Key, lParent);
				if (lProvider == null)
				{
					Debug.LogWarning("[FuzzNetAdManager] Unknown ad provider: " + lEntry.Key);
					continue;
				}
				DebugLog("Init " + lEntry.Key);
				lProvider.init(lEntry.Value as Dictionary<string, object>);
				m_Providers[lEntry.Key] = lProvider;
			}
		}

		private static IAdProvider CreateProvider(string lName, Transform lParent)
		{
			switch (lName)
			{
				case "AdMob":				return FFAdMob.GetOrCreateGameObject(lParent);
				case "Chartboost":			return FFChartBoostSuperSonic.GetOrCreateGameObject(lParent);
				case "FacebookAudience":	return FFFacebookAudience.GetOrCreateGameObject(lParent);
				case "Flurry":				return FFFlurryAds.GetOrCreateGameObject(lParent);
				case "SuperSonic":			return FFSuperSonic.GetOrCreateGameObject(lParent);
			}
			return null;
		}

		private static IAdProvider FindReadyProvider(FFAdSector lSector)
		{
			for (int i = 0; i < lSector.Providers.Count; ++i)
			{
				IAdProvider lProvider;
				if (m_Providers.TryGetValue(lSector.Providers[i], out lProvider) && lProvider.isAvailable(lSector.Type))
				{
					return lProvider;
				}
			}
			return null;
		}

		public static bool IsAvailable(FFAdSector lSector)
		{
			return FindReadyProvider(lSector) != null;
		}

		/// <summary>
		/// With no provider ready the callback gets NotReady at once.
		/// </summary>
		public static void ShowAd(FFAdSector lSector, Action<AdvertDisplayResult> lCallback)
		{
			IAdProvider lProvider = FindReadyProvider(lSector);
			if (lProvider == null)
			{
				DebugLog("No ad ready for " + lSector.Name);
				lCallback(AdvertDisplayResult.NotReady);
				return;
			}
			DebugLog("Showing " + lSector.Name + " from " + lProvider.getName());
			lProvider.showAd(lSector.Type, lCallback);
		}

		[Conditional("FUZZNET_AD_LOG")]
		public static void DebugLog(string lLog)
		{
			Debug.Log(string.Format("[FuzzNetAdManager]{0}", lLog));
		}
	}
}
