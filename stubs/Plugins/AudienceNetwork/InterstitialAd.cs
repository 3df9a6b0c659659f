// Stand-in for Facebook Audience Network's InterstitialAd: no ad network is reachable here, so a load
// request fails (InterstitialAdDidFailWithError, on the next frame as the SDK answers asynchronously)
// and no ad is ever shown.
using System;
using UnityEngine;

namespace AudienceNetwork
{
	public sealed class InterstitialAd : IDisposable
	{
		public FBInterstitialAdBridgeCallback InterstitialAdDidLoad { internal get; set; }
		public FBInterstitialAdBridgeCallback InterstitialAdDidClose { internal get; set; }
		public FBInterstitialAdBridgeCallback InterstitialAdDidClick { internal get; set; }
		public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError { internal get; set; }

		InterstitialAdHandler m_Handler;
		bool m_Disposed;

		public InterstitialAd(string placementId)
		{
		}

		/// <summary>
		/// Callbacks are delivered through a component on this object.
		/// </summary>
		public void Register(GameObject gameObject)
		{
			m_Handler = gameObject.GetComponent<InterstitialAdHandler>();
			if (m_Handler == null)
			{
				m_Handler = gameObject.AddComponent<InterstitialAdHandler>();
			}
		}

		public void LoadAd()
		{
			if (m_Disposed)
			{
				return;
			}
			if (m_Handler != null)
			{
				m_Handler.ExecuteOnNextFrame(FailToLoad);
			}
			else
			{
				FailToLoad();
			}
		}

		void FailToLoad()
		{
			if (!m_Disposed && InterstitialAdDidFailWithError != null)
			{
				InterstitialAdDidFailWithError("No fill");
			}
		}

		/// <summary>
		/// Nothing is loaded, so nothing is shown.
		/// </summary>
		public bool Show()
		{
			return false;
		}

		public void Dispose()
		{
			m_Disposed = true;
		}
	}
}
