using System;

namespace Drasania.Net
{
	public static class TimeUtil
	{
		static TimeSpan? serverClockOffset;

		/// <summary>The server's clock, once a server answer has told it; null before.</summary>
		public static DateTime? serverTimeAccurate {
			get { return serverClockOffset.HasValue ? DateTime.UtcNow + serverClockOffset.Value : (DateTime?)null; }
		}

		/// <summary>The server's clock if known, else this device's.</summary>
		public static DateTime serverTimeIfAvailable {
			get { return serverTimeAccurate ?? DateTime.UtcNow; }
		}

		public static void SetServerTime (DateTime serverTimeUtc)
		{
			serverClockOffset = serverTimeUtc - DateTime.UtcNow;
		}

		/// <summary>
		/// True when lastTime is at most maxAgeSeconds before now; a lastTime after now is not up to date.
		/// </summary>
		public static Boolean IsUpToDate (DateTime now, DateTime lastTime, double maxAgeSeconds)
		{
			return lastTime <= now && (now - lastTime).TotalSeconds <= maxAgeSeconds;
		}
	}
}
