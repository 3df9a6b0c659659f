/*
 * Picks one shared utility bridge the first time the class is used. The macOS editor gets this
 * class, whose methods return fixed sizes and a scale of 2 for any input.
 */
using UnityEngine;

namespace AudienceNetwork
{
	internal class AdUtilityBridge: IAdUtilityBridge
	{
	  public static readonly IAdUtilityBridge Instance;

		internal AdUtilityBridge()
		{
		}

		static AdUtilityBridge()
		{
			Instance = createInstance();
		}

		private static IAdUtilityBridge createInstance()
		{
			// Every platform other than the macOS editor, not only Android, gets the Android
			// bridge.
			if (Application.platform != RuntimePlatform.OSXEditor)
			{
				return new AdUtilityBridgeAndroid();
			}
			return new AdUtilityBridge();
		}

		public virtual double deviceWidth()
		{
			return 2208;
		}

		public virtual double deviceHeight()
		{
			return 1242;
		}

		public virtual double width()
		{
			return 1104;
		}

		public virtual double height()
		{
			return 621;
		}

		public virtual double convert(double deviceSize)
		{
			return 2;
		}

		public virtual void prepare()
		{
		}
	}
}
