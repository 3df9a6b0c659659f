using System;
using System.Collections.Generic;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// One advert network, set up by FuzzNetAdManager from its init dictionary.
	/// </summary>
	public interface IAdProvider
	{
		void init(Dictionary<string, object> lInitData);
		string getName();
		bool isAvailable(FFAdSector.AdType type);
		void showAd(FFAdSector.AdType type, Action<AdvertDisplayResult> callback);
	}
}
