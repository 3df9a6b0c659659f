using System;

namespace EvneDor
{
	/// <summary>
	/// The clock of the FuzzNet servers: UTC shifted by the difference to the server's time that
	/// the last SynchroniseWithServerTime measured. Epoch values are milliseconds unless asked
	/// otherwise.
	/// </summary>
	public static class FuzzNetTime
	{
		private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private static TimeSpan m_ServerOffset = TimeSpan.Zero;

		public static DateTime UtcNow
		{
			get { return DateTime.UtcNow + m_ServerOffset; }
		}

		/// <summary>
		/// Takes the server's current time, in epoch milliseconds.
		/// </summary>
		public static void SynchroniseWithServerTime(long lServerEpochMilliseconds)
		{
			m_ServerOffset = EpochToDateTime(lServerEpochMilliseconds) - DateTime.UtcNow;
		}

		/// <summary>
		/// A local or UTC time as epoch milliseconds, or seconds if lInSeconds.
		/// </summary>
		public static long DateTimeToEpoch(DateTime lDateTime, bool lInSeconds = false)
		{
			TimeSpan tSinceEpoch = lDateTime.ToUniversalTime() - EPOCH;
			return lInSeconds ? (long)tSinceEpoch.TotalSeconds : (long)tSinceEpoch.TotalMilliseconds;
		}

		/// <summary>
		/// An epoch value in milliseconds, or seconds if not lInMilliseconds, as a UTC time.
		/// </summary>
		public static DateTime EpochToDateTime(long lEpoch, bool lInMilliseconds = true)
		{
			return lInMilliseconds ? EPOCH.AddMilliseconds(lEpoch) : EPOCH.AddSeconds(lEpoch);
		}

		/// <summary>
		/// The last millisecond of the (UTC) day the time falls on, in epoch milliseconds.
		/// </summary>
		public static long GetEndOfDay(DateTime lDateTime)
		{
			return DateTimeToEpoch(lDateTime.ToUniversalTime().Date.AddDays(1)) - 1;
		}
	}
}
