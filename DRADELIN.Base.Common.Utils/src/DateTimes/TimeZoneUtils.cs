using System;

namespace DRADELIN.Base.Common.Utils.DateTimes
{
	public static class TimeZoneUtils
	{
		/// <summary> Moscow time is UTC+3 all year round. </summary>
		public static readonly TimeSpan MskOffset = TimeSpan.FromHours(3);

		/// <summary>
		/// The Moscow time of a UTC moment (a local time is turned into UTC first).
		/// </summary>
		public static DateTime ConvertUtcToMsk(DateTime utc)
		{
			var value = utc.Kind == DateTimeKind.Local ? utc.ToUniversalTime() : utc;
			return DateTime.SpecifyKind(value + MskOffset, DateTimeKind.Unspecified);
		}
	}
}
