/*
 * Exposes a Chartboost interstitial as an ad provider through static calls on an Android Java
 * plugin class. init builds the plugin class, initialises it with the app ID and signature, and
 * caches the single "interstitial" location. Availability and display are then JNI calls against
 * that location. showAd keeps the caller's callback instead of reporting a result when the ad is
 * available.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
	public class FFChartBoostSuperSonic : MonoBehaviour, IAdProvider
	{
		public static FFChartBoostSuperSonic Instance { get; private set; }
		#region member vars
		private const string INTERSTITIAL_NAME = "interstitial";
		/// <summary>
		/// Null until init. Every JNI helper uses it, so calling isAvailable or showAd on an
		/// enabled provider before init throws NullReferenceException.
		/// </summary>
		private static AndroidJavaClass _pluginClass;
		private Action<AdvertDisplayResult> _callback;
		private bool _isEnabled = true;
		#endregion
		public static FFChartBoostSuperSonic GetOrCreateGameObject( Transform parent )
		{
			if(Instance == null)
			{
				FuzzNetAdManager.DebugLog("FNAP GetOrCreate FFChartBoostSuperSonic");
				GameObject gameObj = new GameObject( "FFChartBoostSuperSonic" );
				Instance = gameObj.AddComponent<FFChartBoostSuperSonic>();
				gameObj.transform.parent = parent;
				FuzzNetAdManager.DebugLog("FNAP GetOrCreate FFChartBoostSuperSonic Complete");
			}
			return Instance;
		}
		#region Utilities
		public void init( Dictionary<string, object> lInitData )
		{
			// The "id" and "signature" keys must both exist; a missing key throws before the
			// plugin class is created.
			string appID = lInitData["id"] as string;
			string signature = lInitData["signature"] as string;

			FuzzNetAdManager.DebugLog ("FNAP FFChartBoostSuperSonic Init");

			_pluginClass = new AndroidJavaClass("com.brivaro.ffchartboostinterstitials.FFChartboost");
			_pluginClass.CallStatic("init", appID, signature, true);
			// One cache request is made at init, for the same location name that isAvailable and
			// showAd use.
			cacheInterstitial(INTERSTITIAL_NAME);

			FuzzNetAdManager.DebugLog ("FNAP FFChartBoostSuperSonic Init Complete");
		}
		#endregion
		#region Interface Functions
		public string getName()
		{
			return "Chartboost";
		}

		public bool isAvailable( FFAdSector.AdType type )
		{
			if(!_isEnabled)
				return false;
			if(type == FFAdSector.AdType.Interstitial)
				return hasInterstitial(INTERSTITIAL_NAME);
			return false;
		}

		public void showAd( FFAdSector.AdType type, Action<AdvertDisplayResult> callback )
		{
			if(isAvailable(type))
			{
				// The callback is held for the ad's outcome, and a later showAd overwrites it.
				// When no ad is available, NotReady is reported right away instead.
				_callback = callback;
				if(type == FFAdSector.AdType.Interstitial)
					showInterstitial(INTERSTITIAL_NAME);
			}
			else
			{
				if(callback != null)
					callback.Invoke( AdvertDisplayResult.NotReady );
			}
		}
		#endregion
		public bool isEnabled()
		{
			return _isEnabled;
		}
		public void setEnabled( bool lEnabled )
		{
			_isEnabled = lEnabled;
		}
		private void cacheInterstitial( string location )
		{
			FuzzNetAdManager.DebugLog( "FNAP JNI CALL: cacheInterstitial" );
			_pluginClass.CallStatic( "cacheInterstitial", location );
		}
		
		private bool hasInterstitial( string location )
		{
			FuzzNetAdManager.DebugLog( "FNAP JNI CALL: hasInterstitial" );
			// The Java method is named hasCachedInterstitial, and its return value is marshalled
			// as a bool.
			return _pluginClass.CallStatic<bool>( "hasCachedInterstitial", location );
		}
		
		private void showInterstitial( string location )
		{
			FuzzNetAdManager.DebugLog( "FNAP JNI CALL: showInterstitial" );
			_pluginClass.CallStatic( "showInterstitial", location );
		}
	}
}
