/*
 * Formats doubles in fixed notation with up to 339 fractional digits and no trailing zeros, using
 * the invariant culture unless a provider is given.
 */
using System;
using System.Globalization;

namespace DRADELIN.Base.Common.Utils.Numbers
{
	public static class PresentationUtils
	{
		// ReSharper disable once StringLiteralTypo
		public static string MaximumDoubleFormat="0." + new string('#', 339);
		
		public static string FormatDoubleWithUnlimitedSigns(this double value, IFormatProvider culture = null)
		{
			return value.ToString(MaximumDoubleFormat, culture ?? CultureInfo.InvariantCulture);
		}
	}
}
