using System;

namespace DRADELIN.Base.Common.Utils.Enums
{
	public static class EnumUtils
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
	}
}
