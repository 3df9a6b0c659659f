/*
 * Wraps a Prime31 AdMob interstitial as an ad provider kept in one static instance. init stores
 * the ad ID, subscribes to the received and failed events, and requests the first interstitial.
 * showAd displays a ready ad and reports Complete at once. A failed load schedules one delayed
 * retry at a time; the retry waits five seconds and then for as long as recaching is disallowed.
 * After an ad has been shown, the next resume from pause requests a fresh interstitial.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Prime31;

namespace BrivaRo.Adverts
{
    public class FFAdMob : MonoBehaviour, IAdProvider
    {
        /// <summary>
        /// init subscribes the handlers of Instance rather than this, so GetOrCreateGameObject must
        /// have run before init or the subscription throws.
        /// </summary>
        public static FFAdMob Instance { get; private set; }
        #region member vars
        private const float RECACHE_DELAY = 5f;
        private string _adId;
        /// <summary>
        /// Set when an ad is displayed, and cleared by OnApplicationPause once it has requested a
        /// replacement.
        /// </summary>
        private bool _shown;
        /// <summary>
        /// Keeps failures that arrive before the first retry runs from stacking extra retry
        /// coroutines.
        /// </summary>
        private bool _delayedRecacheActive = false;
        private bool _isEnabled = true;
        /// <summary>
        /// While this is false, a pending retry keeps waiting after its delay instead of
        /// requesting.
        /// </summary>
        private bool _allowedToRecache = true;
        #endregion
        public static FFAdMob GetOrCreateGameObject( Transform parent )
        {
            // Only the first call creates the object; later calls return the same instance and
            // ignore the parent they pass.
            if(Instance == null)
            {
                GameObject gameObj = new GameObject( "AdMob" );
                Instance = gameObj.AddComponent<FFAdMob>();
                gameObj.transform.parent = parent;
            }
            return Instance;
        }
        #region Utilities
        public void init( Dictionary<string, object> lInitData )
        {
            // The "id" key must exist or the indexer throws KeyNotFoundException; a non-string
            // value becomes null. The same ID is passed as both arguments of the request.
            string interstitialID = lInitData["id"] as string;
            _adId = interstitialID;
            AdMob.interstitialReceivedAdEvent += Instance.onInterstitialReceived;
            AdMob.interstitialFailedToReceiveAdEvent += Instance.onInterstitialFailed;
            AdMob.requestInterstital(interstitialID, interstitialID);
        }
        #endregion
        #region Unity Functions
        void OnApplicationPause(bool lPaused)
        {
            // On resume after a show, requests the next interstitial and clears the flag, so later
            // resumes don't request again.
            if(!lPaused && _shown)
            {
                AdMob.requestInterstital(_adId, _adId);
                _shown = false;
            }
        }
        #endregion
        #region Interface Functions
        public string getName()
        {
            return "AdMob";
        }

        public bool isAvailable( FFAdSector.AdType type )
        {
            if(!_isEnabled)
                return false;
            if(type == FFAdSector.AdType.Interstitial && AdMob.isInterstitalReady())
                return true;
            return false;
        }

        public void showAd( FFAdSector.AdType type, Action<AdvertDisplayResult> callback )
        {
            if(isAvailable( type ))
            {
                AdMob.displayInterstital();
                _shown = true;
                // Complete is reported as soon as display is called, not when the ad closes.
                if(callback != null)
                    callback.Invoke( AdvertDisplayResult.Complete );
            }
            else
            {
                if(callback != null)
                    callback.Invoke( AdvertDisplayResult.NotReady );
            }
        }
        #endregion
        #region Prime31 AdMob Callbacks
        private void onInterstitialReceived()
        {
        }

        private void onInterstitialFailed( string error )
        {
            // A failure that arrives while a retry is pending is dropped, because that retry will
            // request again anyway.
            if(!_delayedRecacheActive)
            {
                _delayedRecacheActive = true;
                StartCoroutine( _DelayedRecache() );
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

        private IEnumerator _DelayedRecache()
        {
            // WaitForSeconds counts scaled time, so the delay stretches with Time.timeScale;
            // afterwards the loop polls once per frame until recaching is allowed.
            yield return new WaitForSeconds( RECACHE_DELAY );

            while(!_allowedToRecache)
                yield return null;
            
            AdMob.requestInterstital( _adId, _adId );

            // Cleared only after the request, so failures that arrive during the wait never start
            // a second coroutine.
            _delayedRecacheActive = false;
        }

        public void SetAllowedToRecache( bool lCanRecache )
        {
            _allowedToRecache = lCanRecache;
        }
    }
}
