using System;

namespace DRADELIN.Base.Common.Utils.DateTimes
{
	public static class DateTimeUtils
	{
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary> Smallest date a SQL Server datetime column takes. </summary>
		public static readonly DateTime SqlDateTimeMin = new DateTime(1753, 1, 1);

		/// <summary> Greatest date a SQL Server datetime column takes. </summary>
		public static readonly DateTime SqlDateTimeMax = new DateTime(9999, 12, 31, 23, 59, 59, 997);

		/// <summary>
		/// The UTC moment that lies the given time after 1970-01-01 UTC.
		/// </summary>
		public static DateTime UnixToUniversalTime(TimeSpan unixTime)
		{
			return UnixEpoch + unixTime;
		}

		/// <summary>
		/// Time since 1970-01-01 UTC; a local time is turned into UTC first, an unspecified one is
		/// taken as UTC.
		/// </summary>
		public static TimeSpan ToUnixTime(this DateTime instance)
		{
			var utc = instance.Kind == DateTimeKind.Local ? instance.ToUniversalTime() : instance;
			return new DateTime(utc.Ticks, DateTimeKind.Utc) - UnixEpoch;
		}

		/// <summary>
		/// Whether the date fits the datetime columns of the database.
		/// </summary>
		public static bool InA2LibsDateTime2Range(this DateTime instance)
		{
			return instance >= SqlDateTimeMin && instance <= SqlDateTimeMax;
		}

		/// <summary>
		/// The value, or DateTime.MinValue when there is none.
		/// </summary>
		public static DateTime GetValueOrMin(this DateTime? instance)
		{
			return instance ?? DateTime.MinValue;
		}
	}
}
