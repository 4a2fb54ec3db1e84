/*
 * Decimal comparisons on instance minus other, tested strictly between two bounds, optionally
 * after taking the absolute value.
 */
using System;

namespace DRADELIN.Base.Common.Utils.Numbers
{
	public static class NumbersUtils
	{
		public static bool DiffInRange(this decimal instance, decimal other, decimal diffMin, decimal diffMax, bool abs)
		{
			var diff = instance - other;
			if (abs)
			{
				diff = Math.Abs(diff);
			}

			return diff > diffMin && diff < diffMax;
		}

		public static bool EqualsWithPresition(this decimal instance, decimal other, decimal threshold)
		{
			// Because |diff| always exceeds decimal.MinValue, this reduces to |instance − other| <
			// threshold: 1.05 against 1.00 is true with 0.1 and false with 0.05.
			return instance.DiffInRange(other, decimal.MinValue, threshold, true);
		}
	}
}
