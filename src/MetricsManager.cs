/*
 * Writes each analytics event as a single log line. Every public method maps its arguments to an
 * event name and a set of string parameters, then hands them to Write. Write formats them and logs
 * the result through MoonBug.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Analytics events. There is no analytics service in this build, so every event is written to
/// the log.
/// </summary>
public class MetricsManager : SingletonMonoBehaviour<MetricsManager>
{
	public static void LogEvent(string lEventName, bool lTimed = false, bool lImmediate = false)
	{
		Write(lEventName, null);
	}

	public static void LogEventWithParameters(string lEventName, Dictionary<string, string> lParameters, bool lTimed = false)
	{
		Write(lEventName, lParameters);
	}

	public static void LogGoogleEvent(string lCategory, string lAction, long lValue)
	{
		LogGoogleEvent(lCategory, lAction, string.Empty, lValue);
	}

	public static void LogGoogleEvent(string lCategory, string lAction, string lLabel, long lValue)
	{
		// The category becomes the event name, and the action, label and value become its
		// parameters.
		Write(lCategory, new Dictionary<string, string> { { "Action", lAction }, { "Label", lLabel }, { "Value", lValue.ToString() } });
	}

	public static void LogLocationOfPurchase(bool lRealMoney, string lItemName, string lLocation)
	{
		Write("Purchase Location", new Dictionary<string, string> { { "Real Money", lRealMoney.ToString() }, { "Item", lItemName }, { "Location", lLocation } });
	}

	public static void LogStorePurchase(string lProductId, string lCountryCode, double lPrice)
	{
		// double.ToString uses the current culture, so the price's decimal separator can be a
		// comma.
		Write("Store Purchase", new Dictionary<string, string> { { "Product", lProductId }, { "Country", lCountryCode }, { "Price", lPrice.ToString() } });
	}

	public static void LogTransactionUnity(string lProductId, decimal lPrice, string lCountryCode, string lReceipt, string lSignature)
	{
		// Only the product, price and country are logged; the receipt and signature are not
		// written.
		Write("Transaction", new Dictionary<string, string> { { "Product", lProductId }, { "Price", lPrice.ToString() }, { "Country", lCountryCode } });
	}

	private static void Write(string lEventName, Dictionary<string, string> lParameters)
	{
		// A line reads "[Metrics] " followed by the event name and then each parameter as a
		// space-separated key=value pair.
		StringBuilder lLine = new StringBuilder("[Metrics] ").Append(lEventName);
		// LogEvent passes null, which yields just the prefix and the event name.
		if (lParameters != null)
		{
			foreach (KeyValuePair<string, string> lParameter in lParameters)
				lLine.Append(' ').Append(lParameter.Key).Append('=').Append(lParameter.Value);
		}
		MoonBug.Log(lLine.ToString(), false);
	}
}
