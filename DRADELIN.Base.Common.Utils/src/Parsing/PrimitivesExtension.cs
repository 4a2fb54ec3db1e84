/*
 * Lenient parsing and lookups that return a caller-supplied default instead of throwing.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.Common.Utils.Parsing
{
	public static class PrimitivesExtension
	{
		public static long ParseLongOrDefault(this string instance, long defaultValue = 0)
		{
			if (instance == null)
			{
				return defaultValue;
			}

			// Text that TryParse rejects, such as "12a" or a value beyond the long range, also
			// yields defaultValue.
			if (long.TryParse(instance, out var res))
			{
				return res;
			}

			return defaultValue;
		}

		public static T GetOrDefault<Tk, T>(
			this Dictionary<Tk, T> instance, Tk key, T defaultValue = default)
		{
			if (instance == null)
			{
				return defaultValue;
			}

			if (instance.ContainsKey(key))
			{
				return instance[key];
			}

			return defaultValue;
		}
	}
}
