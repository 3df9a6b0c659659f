/*
 * Shows Supersonic rewarded videos and interstitials as an ad provider. init starts the agent,
 * initialises both ad types with the device's unique ID, and subscribes to the video open, reward
 * and close events. For a rewarded video, showAd stores the callback, and the close event later
 * invokes it with Complete if a reward arrived or NotComplete if not. Update counts down a
 * two-second unscaled delay until the open event ends it. After that, if the app was paused while
 * the video was open, any touch fails the pending video. Interstitials report Complete as soon as
 * they are shown.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
    public class FFSuperSonic : MonoBehaviour, IAdProvider
    {
        public static FFSuperSonic Instance { get; private set; }

        /// <summary>
        /// Set by the reward event only while a callback is pending; the close event reads it and
        /// clears it.
        /// </summary>
        private bool _hasReward;
        private Action<AdvertDisplayResult> _callback;

        /// <summary>
        /// Seconds of unscaled time before Update starts checking for touches. The open event skips
        /// the rest of this wait by making the timeout negative.
        /// </summary>
        private const float AD_DISPLAY_TIMEOUT = 2f;

        private float _adTimeout;
        private bool _videoDisplayed;
        /// <summary>
        /// Set when the app pauses while a video is open. Together with _videoDisplayed, it lets a
        /// touch after resume fail the video.
        /// </summary>
        private bool _pausedDuringVideo;
        private bool _isEnabled = true;
        
        public static FFSuperSonic GetOrCreateGameObject( Transform parent )
        {
            if(Instance == null)
            {
                GameObject gameObj = new GameObject( "FFSuperSonic" );
                Instance = gameObj.AddComponent<FFSuperSonic>();
                gameObj.AddComponent<SupersonicEvents>();
                gameObj.transform.parent = parent;
            }
            return Instance;
        }

        public void init( Dictionary<string, object> lInitData )
        {
            // This provider reads the "appId" key, not "id"; a missing key throws.
            string appkey = lInitData["appId"] as string;
            
            Supersonic.Agent.start();
            Supersonic.Agent.initRewardedVideo( appkey, SystemInfo.deviceUniqueIdentifier );
            Supersonic.Agent.initInterstitial( appkey, SystemInfo.deviceUniqueIdentifier );
            SupersonicEvents.onRewardedVideoAdOpenedEvent += onRewardedVideoAdOpenedEvent;
            SupersonicEvents.onRewardedVideoAdRewardedEvent += onRewardedVideoAdRewardedEvent;
            SupersonicEvents.onRewardedVideoAdClosedEvent += onRewardedVideoAdEndedEvent;
        }
        
        #region Unity Functions
        void OnApplicationPause( bool lPaused )
        {
            // Pause and resume are forwarded to the agent only when it exists.
            if( Supersonic.Agent != null )
            {
                if( lPaused )
                {
                    Supersonic.Agent.onPause();

                    if( _videoDisplayed )
                    {
                        _pausedDuringVideo = true;
                    }
                }
                else
                {
                    Supersonic.Agent.onResume();
                }
            }
        }
        #endregion

        #region Interface Functions
        public string getName()
        {
            return "SuperSonic";
        }

        public bool isAvailable( FFAdSector.AdType type )
        {
            if(!_isEnabled)
                return false;
            if(type == FFAdSector.AdType.RewardedVideo)
                return Supersonic.Agent.isRewardedVideoAvailable();
            else if(type == FFAdSector.AdType.Interstitial)
                return Supersonic.Agent.isInterstitialAdAvailalbe();

            return false;
        }

        public void showAd( FFAdSector.AdType type, Action<AdvertDisplayResult> callback )
        {			
            if(isAvailable( type ))
            {
                if(type == FFAdSector.AdType.RewardedVideo)
                {
                   // These are reset before showing, so flags left by an earlier video cannot fail
                   // this one.
                   _adTimeout = AD_DISPLAY_TIMEOUT;
					_pausedDuringVideo = false;
                    _videoDisplayed = false;

                    Supersonic.Agent.showRewardedVideo();
                    // A null callback is stored as it is, and then Update and the reward and close
                    // events all ignore this video.
                    _callback = callback;
                }
                else if(type == FFAdSector.AdType.Interstitial)
                {
                    Supersonic.Agent.showInterstitial();
                    if(callback != null)
                        callback.Invoke( AdvertDisplayResult.Complete );
                }
            }
            else if(callback != null)
                callback.Invoke( AdvertDisplayResult.NotReady );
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
        
        #region Supersonic Callback Functions
        private void onRewardedVideoAdOpenedEvent()
        {
            _videoDisplayed = true;
            // A negative timeout ends the countdown, so Update moves straight to the touch check.
            _adTimeout = -1f;
        }
        
        private void onRewardedVideoAdRewardedEvent( SupersonicPlacement placement )
        {
            if ( _callback != null )
            {
                // A reward is recorded only while someone is waiting for it; the close event
                // consumes it.
                _hasReward = true;
            }
        }
        
        private void onRewardedVideoAdEndedEvent()
        {
            // Clearing both flags first means a touch after the close cannot trigger Failed.
            _videoDisplayed = false;
			_pausedDuringVideo = false;

            if ( _callback != null )
            {
                // Example: opened, rewarded and then closed gives Complete; opened and closed with
                // no reward gives NotComplete.
                _callback.Invoke( _hasReward ? AdvertDisplayResult.Complete : AdvertDisplayResult.NotComplete );
                _hasReward = false;
                _callback = null;
            }
        }
        #endregion
        
        // For the timeout checks
        private void Update()
        {
            if ( _callback != null )
            {
                bool isFinished = false;

                // Example: after a show, if the open event never arrives, the timeout runs out
                // after about two seconds but nothing fails, because _videoDisplayed stays false.
                // If the app paused mid-video, the first touch seen after resume reports Failed.
                if( _adTimeout > 0f )
                    _adTimeout -= Time.unscaledDeltaTime;
                else if( _pausedDuringVideo && _videoDisplayed )
                {
                    if( Input.touchCount > 0 )
                        isFinished = true;
                }
                
                if( isFinished )
                {
                    // The callback is cleared after Failed, so a later close event reports nothing
                    // more.
                    _callback.Invoke( AdvertDisplayResult.Failed );
                    _callback = null;
                    _hasReward = false;
                }
            }
        }
    }
}
