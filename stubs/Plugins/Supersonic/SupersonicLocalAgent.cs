// Stand-in for the Supersonic SDK's platform agent: no ad network is reachable here, so nothing is ever
// available and show calls display nothing.
using UnityEngine;

internal class SupersonicLocalAgent : SupersonicIAgent
{
	public void start()
	{
	}

	public void onResume()
	{
	}

	public void onPause()
	{
	}

	public void setAge(int age)
	{
	}

	public void setGender(string gender)
	{
	}

	public void initRewardedVideo(string appKey, string userId)
	{
	}

	public void showRewardedVideo()
	{
		Debug.Log("Supersonic: no rewarded video available.");
	}

	public bool isRewardedVideoAvailable()
	{
		return false;
	}

	public void showRewardedVideo(string placementName)
	{
		showRewardedVideo();
	}

	public SupersonicPlacement getPlacementInfo(string name)
	{
		return null;
	}

	public void initInterstitial(string appKey, string userId)
	{
	}

	public void showInterstitial()
	{
		Debug.Log("Supersonic: no interstitial available.");
	}

	public bool isInterstitialAdAvailalbe()
	{
		return false;
	}

	public void initOfferwall(string appKey, string userId)
	{
	}

	public void showOfferwall()
	{
		Debug.Log("Supersonic: no offerwall available.");
	}

	public bool isOfferwallAvailable()
	{
		return false;
	}

	public void getOfferwallCredits()
	{
	}
}
