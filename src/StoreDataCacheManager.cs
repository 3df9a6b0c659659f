using System.Collections.Generic;
using UnityEngine;
using EvneDor.Store.Cache;
using EvneDor.Store.Core;
using EvneDor;

public class StoreDataCacheManager {
	private const string CACHED_STORE_DATA_STOREFRONTS_KEY = "CachedStoreData_GetStoreFrontsResponse";
	private const string CACHED_STORE_DATA_VERSION_KEY = "CachedStoreData_Version";

	/// <summary>
	/// Copies the bundled store data into PlayerPrefs only when its revision is newer than the
	/// stored one; no stored version reads as -1, so the first run always copies.
	/// </summary>
	private static void InitialisedShippedVersionOfCache()
	{
		TextAsset cachedVersionFile = CacheManager.Instance.LoadCachedFile( "PreCached_StoreVersion" );
		if( cachedVersionFile != null )
		{
			var deserializedVersionNumber = MiniJSON.Json.Deserialize( cachedVersionFile.text ) as Dictionary<string,object>;
			GetStoreDataVersionResponse preCachedVersion = new GetStoreDataVersionResponse();
			preCachedVersion.Deserialise( deserializedVersionNumber );

			int currentVersionNumber = PlayerPrefs.GetInt( CACHED_STORE_DATA_VERSION_KEY, -1 );
			int preCachedVersionNumber = preCachedVersion.RevisionNumber;

			if( preCachedVersionNumber > currentVersionNumber )
			{
				TextAsset preCachedStoreFrontsResponse = CacheManager.Instance.LoadCachedFile( "PreCached_StoreFronts" );
				// Assumes the bundled store-fronts file exists whenever the version file does.
				PlayerPrefs.SetString( CACHED_STORE_DATA_STOREFRONTS_KEY, preCachedStoreFrontsResponse.text );
				PlayerPrefs.SetInt( CACHED_STORE_DATA_VERSION_KEY, preCachedVersionNumber );
				PlayerPrefs.Save();
			}
		}
		else
		{
			Debug.LogError( "Could not load preCachedVersionFileContent - this should never happen" );
		}
	}

	/// <summary>
	/// With nothing stored this deserialises an empty string; whatever that produces is passed to
	/// Deserialise.
	/// </summary>
	private static GetStoreFrontsResponse FetchCurrentlyCachedGetStoreFrontsResponse()
	{
		int versionNumber = PlayerPrefs.GetInt( CACHED_STORE_DATA_VERSION_KEY, -1 );
		Debug.Log( "[StoreDataCacheManager] Using locally cached content at version " + versionNumber );
		string serializedUserData = PlayerPrefs.GetString( CACHED_STORE_DATA_STOREFRONTS_KEY, string.Empty );
		var deserializedUserData = MiniJSON.Json.Deserialize( serializedUserData ) as Dictionary<string,object>;
		GetStoreFrontsResponse cachedResponse = new GetStoreFrontsResponse();
		cachedResponse.Deserialise( deserializedUserData );
		return cachedResponse;
	}

	private static void UpdateCurrentlyCachedGetStoreFrontsResponse( GetStoreFrontsResponse response, int versionNumber )
	{
		string responseSerialized = response.Serialise();
		PlayerPrefs.SetString( CACHED_STORE_DATA_STOREFRONTS_KEY, responseSerialized );
		PlayerPrefs.SetInt( CACHED_STORE_DATA_VERSION_KEY, versionNumber );
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Rejects the online data when its critical version exceeds the bundled one, then accepts it
	/// only if its revision is newer than the stored one. For example bundled critical 3 and online
	/// 4 is refused even if the revision is newer.
	/// </summary>
	private static bool CheckOnlineVersionIsNewerAndAcceptable( GetStoreDataVersionResponse onlineVersions )
	{
		//Look at the pre-cache, and make sure that it is up-to-date enough to serve the current version
		TextAsset cachedVersionFile = CacheManager.Instance.LoadCachedFile( "PreCached_StoreVersion" );
		// No null check here; the bundled version file is assumed present.
		var deserializedVersionNumber = MiniJSON.Json.Deserialize( cachedVersionFile.text ) as Dictionary<string,object>;
		GetStoreDataVersionResponse preCachedVersion = new GetStoreDataVersionResponse();
		preCachedVersion.Deserialise( deserializedVersionNumber );

		//If the current preCache version doesn't meet the critical minimum, something has gone wrong
		//wrong and we can't accept the updated version.
		if( onlineVersions.CriticalVersion > preCachedVersion.CriticalVersion )
		{
			return false;
		}
		
		//Let's see if we have anything newer, if not we don't need to do anything.
		int currentVersionNumber = PlayerPrefs.GetInt( CACHED_STORE_DATA_VERSION_KEY, -1 );
		if( onlineVersions.RevisionNumber > currentVersionNumber )
		{
			//Now we've verified the remote version is newer and deemed acceptable to use, let's update the store with the new content!
			return true;
		}

		//Cached local version is the same as remote version, no need to upgrade.
		return false;
	}

	/// <summary>
	/// Always returns through the callback, with fresh server data or the best local copy; the
	/// bundled copy is seeded first so a fallback always has data.
	/// </summary>
	public static void GetCachedStoreData( BasicFuzzNetter fuzzNetter, System.Action<GetStoreFrontsResponse> callback )
	{
		InitialisedShippedVersionOfCache();

		GetStoreDataVersion getVersionRequest = new GetStoreDataVersion();

		if( fuzzNetter != null )
		{
			// The completion callback is assigned after Send, which works only if Send never
			// completes synchronously.
			fuzzNetter.Send( getVersionRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError = true} );
		}
		else
		{
			// Without a network client the cached data is returned synchronously.
			callback( FetchCurrentlyCachedGetStoreFrontsResponse() );
			return;
		}

		getVersionRequest.fuzznetRequestCompleteCallback = (cacheRequest)=>
			{
				//No network.. fall back to most up-to-date local content
				if( cacheRequest.fuzznetError != null )
				{
					callback( FetchCurrentlyCachedGetStoreFrontsResponse() );
				}
				//Check the online version if compatible with current, and newer than what is currently in the cache
				else
				{
					GetStoreDataVersionResponse versionResponse = (GetStoreDataVersionResponse)cacheRequest.fuzznetResponse;
					if( CheckOnlineVersionIsNewerAndAcceptable( versionResponse ) == false )
					{
						//Nothing new, fall back to most up-to-date local content
						callback( FetchCurrentlyCachedGetStoreFrontsResponse() );
					}
					//If it is, go grab the latest version from the server
					else
					{
						//Must fetch new Store Data!
						GetStoreFronts getStoreFrontsRequest = new GetStoreFronts();
						fuzzNetter.Send( getStoreFrontsRequest, new BasicFuzzNetter.Options{networkErrorAsFuzzNetError = true} );
						getStoreFrontsRequest.fuzznetRequestCompleteCallback = (req)=>
							{
								if( req.fuzznetError != null )
								{
									//Something went wrong retrieving newer version of the content, use the most up-to-date local cached version
									callback( FetchCurrentlyCachedGetStoreFrontsResponse() );
								}
								else
								{
									//Awssome, new content.. we'll update our cache and return it!
									GetStoreFrontsResponse newerVersion = (GetStoreFrontsResponse)req.fuzznetResponse;
									// Stored under the revision from the earlier version check,
									// not one taken from the store-fronts response.
									UpdateCurrentlyCachedGetStoreFrontsResponse( newerVersion, versionResponse.RevisionNumber );
									callback( newerVersion );
								}
							};
					}
				}
			};
	}
}
