using System;

/// <summary>
/// Countdown text. ToReadableString gives "hh:mm:ss" (hours running past 24);
/// ToReadableStringWithDays leads with the localised day count when there is at least one day,
/// e.g. "2 Days 03:04:05". A time already passed reads as zero.
/// </summary>
public static class TimespanExtension
{
	public static string ToReadableString(this TimeSpan lTimeSpan)
	{
		if (lTimeSpan < TimeSpan.Zero)
			lTimeSpan = TimeSpan.Zero;
		return string.Format("{0:00}:{1:00}:{2:00}", (int)lTimeSpan.TotalHours, lTimeSpan.Minutes, lTimeSpan.Seconds);
	}

	public static string ToReadableStringWithDays(this TimeSpan lTimeSpan)
	{
		if (lTimeSpan < TimeSpan.Zero)
			lTimeSpan = TimeSpan.Zero;
		string lTime = string.Format("{0:00}:{1:00}:{2:00}", lTimeSpan.Hours, lTimeSpan.Minutes, lTimeSpan.Seconds);
		if (lTimeSpan.Days > 0)
		{
			LocalisationEnum lDayKey = lTimeSpan.Days == 1 ? LocalisationEnum.Day : LocalisationEnum.Days;
			return string.Format("{0} {1} {2}", lTimeSpan.Days, LocalisationManager.Instance.GetLocalisation(lDayKey), lTime);
		}
		return lTime;
	}
}
