/// <summary>
/// Contract for an ad agent: lifecycle calls, user age and gender, then init, availability check
/// and show for rewarded video, interstitial and offerwall.
/// </summary>
public interface SupersonicIAgent
{
	void start();

	void onResume();

	void onPause();

	void setAge(int age);

	void setGender(string gender);

	void initRewardedVideo(string appKey, string userId);

	void showRewardedVideo();

	bool isRewardedVideoAvailable();

	/// <summary>
	/// Overload of showRewardedVideo that names a placement.
	/// </summary>
	void showRewardedVideo(string placementName);

	SupersonicPlacement getPlacementInfo(string name);

	void initInterstitial(string appKey, string userId);

	void showInterstitial();

	bool isInterstitialAdAvailalbe();

	void initOfferwall(string appKey, string userId);

	void showOfferwall();

	bool isOfferwallAvailable();

	void getOfferwallCredits();
}
