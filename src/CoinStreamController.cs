/*
 * Spawns a timed trail of coins for the caller. StartCoinStream fills any unset arguments from the
 * serialized defaults, creates a CoinStream, runs its Spawn coroutine on this component and
 * records the stream in activeCoinStreams. Spawn waits the delay, then takes one coin per interval
 * from the asset provider, places it, activates it and magnetizes it. It then polls every frame
 * and returns coins whose objects have gone inactive, until none are still active. Finally it
 * calls back so the stream is dropped from the list.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using ResourceMan;
using UnityEngine;

/// <summary>
/// Handles the spawning of coins over time at a designated point in the level.
/// This is used as an effect for leading the player towards another area, especially shops or SP levels.
/// </summary>
public class CoinStreamController : MonoBehaviour
{
	//Coin spawn prefab
	[SerializeField, ResManAsset(null, ".prefab")] private string defaultAssetPath;
	
	//Amount of coins to spawn & delay before each coin
	[SerializeField] private int defaultAssetCount;
	[SerializeField] private float defaultDelay;
	[SerializeField] private float defaultInterval;
	
	private List<CoinStream> activeCoinStreams = new List<CoinStream>();
	
	//Starts spawning a trail of coins
	public void StartCoinStream(IThemedAssetProvider pAssetProvider, 
								Context pThemeContext, 
								Vector3 pPosition, 
								Transform pParentTransform = null, 
								float pSpawnRadius = 0f, 
								float pInitialVelocity = 0f, 
								string pAssetPath = null, 
								int pAssetCount = -1, 
								float pInterval = -1f, 
								float pDelay = -1f)
	{
		// A value of -1 (or a null path) means "use the serialized default", so a caller cannot
		// request -1 itself.
		if (pInterval == -1f)
			pInterval = defaultInterval;
		if (pDelay == -1f)
			pDelay = defaultDelay;
		if (pAssetPath == null)
			pAssetPath = defaultAssetPath;
		if (pAssetCount == -1)
			pAssetCount = defaultAssetCount;

		CoinStream stream = new CoinStream();
		StartCoroutine(	stream.Spawn(	pAssetProvider,
										pThemeContext,
										pAssetPath, 
										pAssetCount, 
										pPosition, 
										pParentTransform,
										pSpawnRadius,
										pInitialVelocity, 
										pInterval, 
										pDelay, 
										OnCoinStreamComplete));
		// Adding the stream after StartCoroutine is still in time, because Spawn yields on its
		// delay before it can reach the completion callback.
		activeCoinStreams.Add(stream);
	}

	private void OnCoinStreamComplete(CoinStream pStream)
	{
		activeCoinStreams.Remove(pStream);
	}

	//Returns all currently spawning coins and tokens while respecting dependencies (i.e. Coins return to parent then parent tokens return to pool)
	public void ReturnAllCoinStreams()
	{
		// Every coroutine on this component is stopped first, so no stream keeps spawning while
		// its tokens are handed back. OnCoinStreamComplete therefore never runs for these streams,
		// which is why each one is removed here.
		StopAllCoroutines();
		for(int iCoinStream = activeCoinStreams.Count - 1; iCoinStream >= 0; --iCoinStream)
		{
			activeCoinStreams[iCoinStream].ReturnAllCoins();
			activeCoinStreams.RemoveAt(iCoinStream);
		}
	}
	
	[ContextMenu("Test Coin Stream")]
	public void Test()
	{
		StartCoinStream(new UnpooledAssetProvider(), new Context("Core"), FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront() + new Vector3(3,0,20), null, 1f);
	}
	
	public class CoinStream
	{
		public List<AssetToken> coinTokens = new List<AssetToken>();
		
		public void ReturnAllCoins()
		{
			// The loop walks backwards so that RemoveAt never shifts entries not yet visited. Null
			// entries are coins that Spawn has already returned.
			for(int iToken = coinTokens.Count - 1; iToken >= 0; --iToken)
			{
				if (coinTokens[iToken] != null)
					coinTokens[iToken].Return();
				
				coinTokens.RemoveAt(iToken);
			}
		}
		
		public IEnumerator Spawn(	IThemedAssetProvider pAssetProvider,
									Context pThemeContext,
									string pAssetPath, 
									int pAssetCount, 
									Vector3 pPosition, 
									Transform pParentTransform, 
									float pSpawnRadius,
									float pInitialVelocity, 
									float pInterval, 
									float pDelay, 
									Action<CoinStream> pOnComplete)
		{
			// The capacity is grown up front so adding pAssetCount tokens does not reallocate
			// mid-stream.
			coinTokens.Capacity = Mathf.Max(coinTokens.Capacity, pAssetCount);
			yield return new WaitForSeconds(pDelay);
			
			int spawnedCoins = 0;
			
			while (spawnedCoins < pAssetCount)
			{
				AssetToken token;
				pAssetProvider.TakeAsset(pAssetPath, pThemeContext, out token);
				
				// With a radius of 1, each coin lands up to 1 unit from pPosition. With a parent,
				// this point is treated as local and converted through TransformPoint.
				Vector3 spawnPos = pPosition + UnityEngine.Random.insideUnitSphere * pSpawnRadius;
				if (pParentTransform)
					token.assetTransform.position = pParentTransform.TransformPoint(spawnPos);
				else
					token.assetTransform.position = spawnPos;
				
				CoinPickup coin = token.GetCachedComponent<CoinPickup>();
				
				token.assetGameObject.SetActive(true);
				
				coin.Magnetize(pInitialVelocity);
				++spawnedCoins;
				
				coinTokens.Add(token);
				yield return new WaitForSeconds(pInterval);
			}
			
			//Wait until all spawned coins are returned
			while(true)
			{
				int activeCoins = 0;
				for(int iToken = 0; iToken < coinTokens.Count; ++iToken)
				{
					if(coinTokens[iToken] != null)
					{
						// An inactive coin is returned and its slot nulled, so it is neither
						// counted nor returned again on a later frame.
						if(!coinTokens[iToken].assetGameObject.activeSelf)
						{
							coinTokens[iToken].Return();
							coinTokens[iToken] = null;
						}
						else
						{
							++activeCoins;
						}
					}
				}
				
				if(activeCoins == 0)
					break;
					
				yield return null;
			}
			
			coinTokens.Clear();
				
			pOnComplete(this);
		}
	}
}
