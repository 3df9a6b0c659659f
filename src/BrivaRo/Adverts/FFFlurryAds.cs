/*
 * Adapts Flurry ads to the ad provider interface: availability and display go to FFFlurry, and
 * this component supplies the coroutines it needs. init passes the app key and the interstitial
 * and video space names to FFFlurry. DelayedRecache refetches a space after five seconds and once
 * recaching is allowed, with at most one pending refetch per space name.
 * StartAdDismissedDelayedResponse waits three end-of-frame yields before notifying FFFlurry, and
 * runs only one such wait at a time. The logging and age methods have empty bodies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace BrivaRo.Adverts
{
	public class FFFlurryAds : MonoBehaviour, IAdProvider
	{
		public static FFFlurryAds Instance { get; private set; }
		#region member vars
		private const float RECACHE_DELAY = 5f;
		private bool _isEnabled = true;
		private bool _allowedToRecache = true;

        /// <summary>
        /// Names of the spaces with a pending refetch. The list is created on the first
        /// DelayedRecache and stays null until then.
        /// </summary>
        List<string> m_ActiveDelayedCaches;
        bool m_DismissDelayActive = false;
		#endregion
		public static FFFlurryAds GetOrCreateGameObject( Transform parent )
		{
			if(Instance == null)
			{
				FuzzNetAdManager.DebugLog("GetOrCreate FFFlurryAds");
				GameObject gameObj = new GameObject( "FFFlurryAds" );
				Instance = gameObj.AddComponent<FFFlurryAds>();
				gameObj.transform.parent = parent;
				FuzzNetAdManager.DebugLog("GetOrCreate FFFlurryAds Complete");
			}
			return Instance;
		}
		#region Utilities
		public void init( Dictionary<string, object> lInitData )
		{
			// All three keys must be present; a missing one throws KeyNotFoundException before
			// FFFlurry is initialised.
			string appKey = lInitData["id"] as string;
			string interstitialSpace = lInitData["interstitialSpace"] as string;
			string videoSpace = lInitData["videoSpace"] as string;

			FFFlurry.initialise(appKey);
			FFFlurry.setAdSpaces(interstitialSpace, videoSpace);

			FuzzNetAdManager.DebugLog("FFFlurryAds Init Complete");
		}
		#endregion
		#region Interface Functions
		public string getName()
		{
			return "Flurry";
		}

		public bool isAvailable( FFAdSector.AdType type )
		{
			if(!_isEnabled)
				return false;
			return FFFlurry.isAvailable(type);
		}

		public void showAd( FFAdSector.AdType type, Action<AdvertDisplayResult> callback )
		{
			// The callback is passed on unchanged, and this class never invokes it itself.
			FFFlurry.showAd(type, callback);
		}
		#endregion
		#region util
		public static void LogEventWithParameters(string lEvent, Dictionary<string, string> lParams, bool lIsTimed)
		{
		}
		public static void LogEvent(string lLogEvent, bool lIsTimed)
		{
		}
		public static void EndTimedEvent(string lEventName)
		{
		}
		public static void EndTimedEvent(string lEventName, Dictionary<string, string> lParams)
		{
		}
		public static void SetAge( int lAge )
		{
		}
		#endregion

		#region enable/disable
		public bool isEnabled()
		{
			return _isEnabled;
		}
		public void setEnabled( bool lEnabled )
		{
			_isEnabled = lEnabled;
		}
		#endregion
		public void DelayedRecache(string lSpace)
		{
            if(m_ActiveDelayedCaches == null)
                m_ActiveDelayedCaches = new List<string>();
            // Example: two failures for one space within five seconds start one coroutine, while a
            // request for another space starts its own.
            if(!m_ActiveDelayedCaches.Contains(lSpace))
            {
                m_ActiveDelayedCaches.Add(lSpace);

                StartCoroutine( _DelayedRecache(lSpace) );
            }
		}
		private IEnumerator _DelayedRecache(string lSpace)
		{
			yield return new WaitForSeconds( RECACHE_DELAY );
			
			while(!_allowedToRecache)
				yield return null;
			
			// Every space is refetched with FlurryAdSize.Bottom.
			FlurryAndroid.fetchAdsForSpace(lSpace, FlurryAdSize.Bottom);

			// Removing the name after the fetch lets the next DelayedRecache for the same space
			// start a new coroutine.
			m_ActiveDelayedCaches.Remove( lSpace );
		}

		public void SetAllowedToRecache(bool lCanRecache)
		{
			_allowedToRecache = lCanRecache;
		}

        public void StartAdDismissedDelayedResponse()
        {
            // StartCoroutine runs the coroutine up to its first yield at once, so the flag is
            // already true if this is called again in the same frame.
            if(!m_DismissDelayActive)
                StartCoroutine(_DelayedDismissalResponse());
        }
        private IEnumerator _DelayedDismissalResponse()
        {
            m_DismissDelayActive = true;
            // Three end-of-frame waits let three frames render before FFFlurry is told the delay
            // is over.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            m_DismissDelayActive = false;
            FFFlurry.OnDelayedDismissResponseComplete();
        }
	}
}
