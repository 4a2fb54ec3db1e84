using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Common.Utils.Enumerable
{
	public static class EnumerableUtils
	{
		/// <summary>
		/// A sequence holding just the item.
		/// </summary>
		public static IEnumerable<T> One<T>(this T item)
		{
			yield return item;
		}

		/// <summary>
		/// Removes the items that match and gives them (an empty list when none matches).
		/// </summary>
		public static List<T> RemoveWhere<T>(this List<T> list, Func<T, bool> predicate)
		{
			var removed = list.Where(predicate).ToList();
			list.RemoveAll(i => predicate(i));
			return removed;
		}

		/// <summary>
		/// The items that are not null; a null sequence gives an empty one.
		/// </summary>
		public static IEnumerable<T> NotNull<T>(this IEnumerable<T> instance) where T : class
		{
			return instance?.Where(i => i != null) ?? System.Linq.Enumerable.Empty<T>();
		}

		/// <summary>
		/// The values of the items that have one; a null sequence gives an empty one.
		/// </summary>
		public static IEnumerable<T> NotNull<T>(this IEnumerable<T?> instance) where T : struct
		{
			return instance?.Where(i => i.HasValue).Select(i => i.Value) ?? System.Linq.Enumerable.Empty<T>();
		}

		/// <summary>
		/// The greatest selected value, or defaultValue for a null or empty sequence.
		/// </summary>
		public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> instance, Func<T, TResult> selector, TResult defaultValue = default(TResult))
		{
			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			var values = instance?.Select(selector).ToList();

			return values == null || values.Count == 0 ? defaultValue : values.Max();
		}
	}
}
