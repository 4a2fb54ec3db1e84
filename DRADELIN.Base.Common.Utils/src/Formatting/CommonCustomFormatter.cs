using System;

namespace DRADELIN.Base.Common.Utils.Formatting
{
	/// <summary>
	/// Base of the formatters of one type T: it is its own format provider (GetFormat gives it for
	/// T and for ICustomFormatter), and formats other values as they format themselves.
	/// </summary>
	public abstract class CommonCustomFormatter<T> : ICustomFormatter<T>, IFormatProvider
	{
		public abstract string Format(string format, T arg, IFormatProvider formatProvider);

		public string Format(string format, object arg, IFormatProvider formatProvider)
		{
			if (arg is T value)
			{
				return Format(format, value, formatProvider);
			}

			if (arg is IFormattable formattable)
			{
				return formattable.ToString(format, formatProvider);
			}

			return arg?.ToString() ?? "";
		}

		public object GetFormat(Type formatType)
		{
			return formatType == typeof(T) || formatType == typeof(ICustomFormatter) ? this : null;
		}
	}
}
