using System;
using System.Globalization;
using DRADELIN.Base.Common.Utils.Logging;

namespace DRADELIN.Base.Common.Utils.DateTimes
{
	public static class SerializationUtils
	{
		/// <summary>
		/// The date in text written in one of formats (invariant culture); null for empty text,
		/// and null with an error in the log for text that fits none of them. fieldName names the
		/// value in that log entry.
		/// </summary>
		public static DateTime? ReadDateTimeOrWriteErrorLog(this string instance, string fieldName, params string[] formats)
		{
			if (string.IsNullOrWhiteSpace(instance))
			{
				return null;
			}

			if (DateTime.TryParseExact(instance.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
			{
				return result;
			}

			Logger.Instance.Error($"{fieldName}: date \"{instance}\" does not fit {string.Join(", ", formats ?? new string[0])}");
			return null;
		}
	}
}
