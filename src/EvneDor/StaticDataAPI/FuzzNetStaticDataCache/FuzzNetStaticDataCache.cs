/*
 * Keeps one named static data document available by combining a copy stored on the device with a
 * check against the server. GetLatestStaticData reads the local copy via GetCachedStaticData, asks
 * RequestLatestTimeStamp for the server's timestamp, and only when that is newer fetches the
 * document with RequestLatestStaticData and stores it via UpdateCache. Network-access failures at
 * either step fall back to the local copy with a null error, while other errors reach the caller
 * with null data.
 */
using EvneDor.StaticDataAPI.Core;
using EvneDor.MiniJSON;
using System;
using UnityEngine;
using System.Collections.Generic;
namespace EvneDor.StaticDataAPI.FuzzNetStaticDataCache{
    public class FuzzNetStaticDataCache 
    {
        /// <summary>
        /// The PlayerPrefs key uses the document name alone, so caches for one document with
        /// different variation names share one stored entry; the variation only picks the precache
        /// resource and is compared with server responses.
        /// </summary>
        public FuzzNetStaticDataCache(BasicFuzzNetter fuzzNetter, string staticDataDocumentName, string knownVariationName = "Default")
        {
            m_FuzzNetter = fuzzNetter;
            m_StaticDataDocumentName = staticDataDocumentName;
            m_PlayerPrefsCacheKey = "StaticDataCache_" + m_StaticDataDocumentName;
            m_KnownVariationName = knownVariationName;
        }

        /// <summary>
        /// Gives a Resources-relative path with no extension, as Resources.Load expects; document
        /// "Items" with variation "Default" gives PreCache/StaticDataPreCache_Items_Default.
        /// </summary>
        public static string GetPreCacheFileName(string staticDataDocumentName, string variationName) 
        {
            return "PreCache/StaticDataPreCache_" + staticDataDocumentName + "_" + variationName;
        }

        public void GetLatestStaticData(IncomingStaticDataDelegate callback)
        {
            // The local copy is read once, before any request, so every fallback below hands back
            // this snapshot rather than reading PlayerPrefs again.
            GetStaticDataResponse cachedData = GetCachedStaticData();

            RequestLatestTimeStamp((FuzzNetError timeStampError, long timeStamp) => 
                {
                    if(timeStampError != null)
                    {
                        // Only the network-access error type triggers the offline fallback; any
                        // other error reaches the caller with null data and no cached copy.
                        if(timeStampError is FuzznetNetworkAccessError)
                        {
                            //If we have no network connectivity, just go with 
                            //whatever we have cached.
                            Debug.Log("[StaticDataCache] Could not contact Fuzznet, using locally cached " + m_StaticDataDocumentName);
                            if(callback != null) callback(null, cachedData);
                        }
                        else if(callback != null)
                        {
                            callback(timeStampError, null);
                        }
                    }
                    else
                    {
                        //If there's new static data, update the cache.
                        if(timeStamp > cachedData.TimeStamp)
                        {
                            // Strictly newer only: with a cached TimeStamp of 100, a server stamp
                            // of 120 starts this download, while 100 or 90 returns the cached copy
                            // unchanged.
                            RequestLatestStaticData((FuzzNetError staticDataError, GetStaticDataResponse staticData) =>
                                {
                                    if(staticDataError != null)
                                    {
                                        if(staticDataError is FuzznetNetworkAccessError)
                                        {
                                            Debug.Log("[StaticDataCache] Could not contact Fuzznet, using locally cached " + m_StaticDataDocumentName);
                                            if(callback != null) callback(null, cachedData);
                                        }
                                        else if(callback != null)
                                        {
                                            callback(staticDataError, null);
                                        }
                                    }
                                    else
                                    {
                                        // The cache is written before the callback, so
                                        // GetCachedStaticData called from inside the callback
                                        // already sees the new document.
                                        UpdateCache(staticData);

                                        if(callback != null) callback(null, staticData);
                                    }
                                });
                        }
                        else
                        {
                            if(callback != null) callback(null, cachedData);
                        }
                    }
                });
        }

        /// <summary>
        /// Always returns a non-null response: PlayerPrefs data wins, the shipped precache is the
        /// fallback, and if neither parses the exception is logged and the fresh, unfilled response
        /// is returned.
        /// </summary>
        public GetStaticDataResponse GetCachedStaticData() 
        {
            GetStaticDataResponse returnValue = new GetStaticDataResponse();
            string staticDataJSON = PlayerPrefs.GetString(m_PlayerPrefsCacheKey, String.Empty);
            // An empty string means nothing has been stored under this key yet, so the precache
            // for the known variation is tried instead.
            if(staticDataJSON.Length == 0)
            {
                TextAsset preCache = (TextAsset)Resources.Load(GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName));
                if(preCache != null)
                {
                    staticDataJSON = preCache.text;
                }
                else 
                {
                    Debug.LogError("No precache text file exists for static data: " + GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName));
                }
            }

            // Reached even when both sources were empty. The as cast yields null instead of
            // throwing when the parsed root is not an object, and that null is passed to
            // Deserialise; any exception from either call is caught below.
            try
            {
                Dictionary<string, object> cachedDictionary = Json.Deserialize(staticDataJSON) as Dictionary<string, object>;
                returnValue.Deserialise(cachedDictionary);
            }
            catch(Exception)
            {
                Debug.LogError("[StaticDataCache] No valid cached data / no valid precached data.");
            }

            return returnValue;
        }

        private void UpdateCache(GetStaticDataResponse staticData) 
        {
            string serialisedStaticData = staticData.Serialise();
            PlayerPrefs.SetString(m_PlayerPrefsCacheKey, serialisedStaticData);
            // Save writes PlayerPrefs to disk now instead of at application quit, so a downloaded
            // document survives a crash.
            PlayerPrefs.Save();
        }

        private void RequestLatestTimeStamp(IncomingTimeStampDelegate callback) 
        {
            GetStaticDataTimeStampRequest timeStampRequest = new GetStaticDataTimeStampRequest
            {
                DocumentName = m_StaticDataDocumentName
            };
            m_FuzzNetter.Send(timeStampRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError=true});

            timeStampRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) =>
                {
                    if(req.fuzznetError != null)
                    {
                        // On error the timestamp is 0L; GetLatestStaticData checks the error first
                        // and never compares it.
                        callback(req.fuzznetError, 0L);
                    }
                    else
                    {
                        GetStaticDataTimeStampResponse response = req.fuzznetResponse as GetStaticDataTimeStampResponse;
                        // A variation mismatch is only logged; the server's timestamp still drives
                        // the freshness check.
                        if(response.VariationName != m_KnownVariationName)
                        {
                            Debug.LogWarning("[StaticDataCache] WARNING Incoming timestamp variation '" + response.VariationName + "' differs from client's shipped variation '" + this.m_KnownVariationName + "'.");
                        }

                        callback(null, response.TimeStamp);
                    }
                };

        }

        private void RequestLatestStaticData(IncomingStaticDataDelegate callback) 
        {
            GetStaticDataRequest staticDataRequest = new GetStaticDataRequest{DocumentName = m_StaticDataDocumentName};
            m_FuzzNetter.Send(staticDataRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError=true});

            staticDataRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) =>
                {
                    if(req.fuzznetError != null)
                    {
                         callback(req.fuzznetError, null);
                    }
                    else
                    {
                        var response = req.fuzznetResponse as GetStaticDataResponse;

                        // As with the timestamp, a differing variation is logged but the response
                        // is still delivered and then cached by GetLatestStaticData.
                        if(response.VariationName != m_KnownVariationName)
                        {
                            Debug.LogWarning("[StaticDataCache] WARNING Incoming staticdata variation '" + response.VariationName + "' differs from client's shipped variation '" + this.m_KnownVariationName + "'.");
                        }

                        callback(null, response);
                    }
                };
        }

        /// <summary>
        /// Each call carries either an error with null data or a null error with data, including
        /// the offline fallback.
        /// </summary>
        public delegate void IncomingStaticDataDelegate(FuzzNetError error, GetStaticDataResponse staticData);
        private delegate void IncomingTimeStampDelegate(FuzzNetError error, long timeStamp);

        private BasicFuzzNetter m_FuzzNetter;
        private string m_StaticDataDocumentName;
        private string m_PlayerPrefsCacheKey;
        private string m_KnownVariationName;
    }
}
