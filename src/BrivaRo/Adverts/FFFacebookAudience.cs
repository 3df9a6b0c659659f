/*
 * Serves Facebook Audience Network interstitials as an ad provider, keeping one InterstitialAd at
 * a time. init reads the placement ID and builds the ad, whose delegates flip two flags: one for
 * loaded and one for a request in flight. isAvailable issues a new load whenever neither flag is
 * set, so polling it retries failed loads. When a shown ad closes, it is disposed and replaced by
 * a fresh one that starts loading at once. The game object survives scene loads.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
    public class FFFacebookAudience : MonoBehaviour, IAdProvider
    {
        public static FFFacebookAudience Instance { get; private set; }

        private AudienceNetwork.InterstitialAd m_InterstitialAd;
        /// <summary>
        /// True from a successful load until the close handler rebuilds the ad; showing the ad does
        /// not clear it by itself.
        /// </summary>
        private bool m_InterstitialLoaded = false;
        /// <summary>
        /// Stops isAvailable from issuing overlapping LoadAd calls while a request is still
        /// outstanding.
        /// </summary>
        private bool m_RequestActive = false;
        private string m_PlacementID;
        
        private bool m_Enabled = true;

        public static FFFacebookAudience GetOrCreateGameObject( Transform parent )
        {
            if(Instance == null)
            {
                GameObject gameObj = new GameObject( "FFFacebookAudience" );
                Instance = gameObj.AddComponent< FFFacebookAudience >();
                gameObj.transform.parent = parent;
                DontDestroyOnLoad( gameObj );
            }
            return Instance;
        }

        #region Public init
        public void init( Dictionary<string, object> lInitData )
        {
            // Verify the init data contains our placement ID.
            if( lInitData.ContainsKey( "PlacementID" ) )
            {
                // Copy the ID and trigger a new interstitial load.
                m_PlacementID = lInitData[ "PlacementID" ] as string;
                // Without PlacementID no ad object is created, and isAvailable then reports no
                // interstitial.
                _InitInterstitial();

                DebugLog( "FFFacebookAudience Init complete." );
            }
            else
            {
                DebugLog( "Could not find PlacementID in the init data dictionary." );
            }
        }
        #endregion
        #region Private init
        private void _InitInterstitial()
        {
            DebugLog( "Initializing new interstitial object with placement ID: " + m_PlacementID );
            m_InterstitialAd = new AudienceNetwork.InterstitialAd( m_PlacementID );
            DebugLog( "Registering game object with interstitial." );
            m_InterstitialAd.Register( gameObject );
            
            // On success, the ad is marked loaded and the in-flight request is ended.
            m_InterstitialAd.InterstitialAdDidLoad = delegate()
            {
                DebugLog( "Interstitial Loaded." );
                m_InterstitialLoaded = true;
                m_RequestActive = false;
            };
            
            DebugLog( "Setting up the interstitial delegates." );
            m_InterstitialAd.InterstitialAdDidFailWithError = delegate( string lError )
            {
                DebugLog( "Interstitial failed to load: " + lError );
                // A failure leaves both flags false, so the next isAvailable call starts another
                // load.
                m_InterstitialLoaded = false;
                m_RequestActive = false;
            };

            // The closure reads the field, which at this point still holds the closing ad. The
            // recursive call replaces it with a new ad that has its own delegates and load, so
            // each close yields one new request.
            m_InterstitialAd.InterstitialAdDidClose = delegate() 
            {
                DebugLog( "Interstitial closed, disposing interstitial." );
                m_InterstitialAd.Dispose();

                DebugLog( "Interstitial disposed, initializing a new one." );
                _InitInterstitial();
            };

            m_InterstitialAd.InterstitialAdDidClick = delegate()
            {
                DebugLog( "InterstitialAdDidClick" );
            };

            // Set the interstitial as unloaded and trigger an ad request.
            DebugLog( "Setting flags and triggering load request." );
            // Cleared before loading so isAvailable reports false for the new object until its own
            // load finishes.
            m_InterstitialLoaded = false;
            m_InterstitialAd.LoadAd();
            m_RequestActive = true;
        }
        #endregion
        #region IAdProvider members
        public string getName()
        {
            return "FacebookAudience";
        }

        public bool isAvailable( FFAdSector.AdType type )
        {
            if( !m_Enabled )
                return false;
            if( type == FFAdSector.AdType.Interstitial )
            {
                // Example: after a failure (loaded false, request false), the first call starts a
                // load and returns false; further calls return false while it runs; once the load
                // delegate fires, calls return true. The null check skips loading when init never
                // found a placement ID.
                if( !m_InterstitialLoaded && !m_RequestActive && m_InterstitialAd != null )
                {
                    m_RequestActive = true;
                    m_InterstitialAd.LoadAd();
                }
                return m_InterstitialLoaded;
            }
            return false;
        }

        public void showAd( FFAdSector.AdType type, Action<AdvertDisplayResult> callback )
        {
            if( type == FFAdSector.AdType.Interstitial )
            {
                // Complete is reported right after Show, not on close. Types other than
                // interstitial get Failed rather than NotReady.
                if( m_InterstitialLoaded )
                {
                    m_InterstitialAd.Show();
                    if( callback != null  )
                        callback.Invoke( AdvertDisplayResult.Complete );
                }
                else
                {
                    if( callback != null )
                        callback.Invoke( AdvertDisplayResult.NotReady );
                }
            }
            else
            {
                if( callback != null )
                    callback.Invoke( AdvertDisplayResult.Failed );
            }
        }

        public bool isEnabled()
        {
            return m_Enabled;
        }

        public void setEnabled( bool lEnabled )
        {
            m_Enabled = lEnabled;
        }
        #endregion

        static AudienceNetwork.FBInterstitialAdBridgeCallback oc;

        /// <summary>
        /// The logging helpers have empty bodies, so every log call in this class does nothing.
        /// </summary>
        private static void DebugLog( string lMessage )
        {
        }

        private static void DebugLogWarning( string lMessage )
        {
        }

        private static void DebugLogError( string lMessage )
        {
        }
    }
}
