namespace BrivaRo.Adverts
{
	/// <summary>
	/// How an advert request ended, as a provider reports it to the caller's callback.
	/// </summary>
	public enum AdvertDisplayResult
	{
		Complete,		//The ad was shown (and a rewarded video watched to the end).
		NotComplete,	//A rewarded video was closed before its reward.
		NotReady,		//No provider had an ad to show.
		Failed,			//The ad could not be shown.
	}
}
