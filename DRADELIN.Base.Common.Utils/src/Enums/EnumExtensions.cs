using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DRADELIN.Base.Common.Utils.ViewHelpers;

namespace DRADELIN.Base.Common.Utils.Enums
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The enum member with this numeric value (a value no member has stays as it is).
		/// </summary>
		public static T ToEnumValue<T>(this long instance) where T : struct
		{
			return (T)Enum.ToObject(typeof(T), instance);
		}

		public static T ToEnumValue<T>(this int instance) where T : struct
		{
			return (T)Enum.ToObject(typeof(T), instance);
		}

		/// <summary>
		/// The member's display text: its Description attribute, or else its name; null for null.
		/// </summary>
		public static string ToStringEx(this Enum instance)
		{
			if (instance == null)
			{
				return null;
			}

			var name = instance.ToString();
			var field = instance.GetType().GetField(name);
			var description = field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
				.OfType<DescriptionAttribute>()
				.FirstOrDefault();

			return description?.Description ?? name;
		}

		/// <summary>
		/// Every member of the enum T, in declaration order.
		/// </summary>
		public static IEnumerable<T> GetList<T>() where T : struct
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}

		/// <summary>
		/// One presenter for each member of enumType, shown by presenter (or by ToStringEx), led
		/// by an empty choice when nullValue is given; members in exclude are left out.
		/// </summary>
		public static IEnumerable<StringPresenter<T?>> GetStringPresenters<T>(Type enumType, Func<T, string> presenter, string nullValue, IEnumerable<T> exclude) where T : struct
		{
			if (enumType == null)
			{
				throw new ArgumentNullException(nameof(enumType));
			}

			var result = new List<StringPresenter<T?>>();
			if (nullValue != null)
			{
				result.Add(new StringPresenter<T?>(null, nullValue));
			}

			var excluded = exclude?.ToList() ?? new List<T>();
			foreach (var value in Enum.GetValues(enumType).Cast<T>().Where(v => !excluded.Contains(v)))
			{
				result.Add(new StringPresenter<T?>(value, presenter != null ? presenter(value) : ((Enum)(object)value).ToStringEx()));
			}

			return result;
		}
	}
}
