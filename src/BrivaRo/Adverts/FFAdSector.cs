using System.Collections.Generic;

namespace BrivaRo.Adverts
{
	/// <summary>
	/// A place in the game that shows adverts: the kind of ad it wants and the providers to try, in order.
	/// </summary>
	public class FFAdSector
	{
		public enum AdType
		{
			Interstitial,
			RewardedVideo,
		}

		public string Name;
		public AdType Type;
		public List<string> Providers = new List<string>();
	}
}
