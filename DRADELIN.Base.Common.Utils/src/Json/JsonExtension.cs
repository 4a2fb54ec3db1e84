using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace DRADELIN.Base.Common.Utils.Json
{
	/// <summary>
	/// JSON (Newtonsoft.Json) and plain-text conversions used across the parts.
	/// </summary>
	public static class JsonExtension
	{
		/// <summary>
		/// The object as JSON text, with the given settings or Json.NET's defaults.
		/// </summary>
		public static string Serialize<T>(this T instance, JsonSerializerSettings settings = null)
		{
			return settings == null
				? JsonConvert.SerializeObject(instance)
				: JsonConvert.SerializeObject(instance, settings);
		}

		/// <summary>
		/// The object read from JSON text; default(T) when the text is empty or does not parse.
		/// </summary>
		public static T Deserialize<T>(this string instance)
		{
			return Deserialize(instance, null, default(T));
		}

		/// <summary>
		/// The object read from JSON text; defaultValue when the text is empty or does not parse.
		/// </summary>
		public static T Deserialize<T>(this string instance, T defaultValue)
		{
			return Deserialize(instance, null, defaultValue);
		}

		/// <summary>
		/// The object read from JSON text with the given settings; defaultValue when the text is
		/// empty or does not parse.
		/// </summary>
		public static T Deserialize<T>(this string instance, JsonSerializerSettings settings, T defaultValue = default(T))
		{
			if (string.IsNullOrEmpty(instance))
			{
				return defaultValue;
			}

			try
			{
				return settings == null
					? JsonConvert.DeserializeObject<T>(instance)
					: JsonConvert.DeserializeObject<T>(instance, settings);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// The value under key, or defaultValue when the dictionary is null or lacks the key.
		/// </summary>
		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> instance, TKey key, TValue defaultValue = default(TValue))
		{
			if (instance == null || key == null)
			{
				return defaultValue;
			}

			return instance.TryGetValue(key, out var value) ? value : defaultValue;
		}

		/// <summary>
		/// The number in the text, spaces (also non-breaking) ignored; int.MinValue when there is
		/// none, or 0 when returnZero is set.
		/// </summary>
		public static int GetInt(this string instance, bool returnZero = false)
		{
			var result = int.TryParse(ClearNumber(instance), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
				? value
				: int.MinValue;

			return result == int.MinValue && returnZero ? 0 : result;
		}

		/// <summary>
		/// The number in the text, or errorValue when there is none.
		/// </summary>
		public static int GetInt(this string instance, int errorValue)
		{
			return int.TryParse(ClearNumber(instance), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
				? value
				: errorValue;
		}

		/// <summary>
		/// The number in the text, spaces (also non-breaking) ignored; long.MinValue when there is
		/// none, or 0 when returnZero is set.
		/// </summary>
		public static long GetLong(this string instance, bool returnZero = false)
		{
			var result = long.TryParse(ClearNumber(instance), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
				? value
				: long.MinValue;

			return result == long.MinValue && returnZero ? 0 : result;
		}

		/// <summary>
		/// The number in the text, or errorValue when there is none.
		/// </summary>
		public static long GetLong(this string instance, long errorValue)
		{
			return long.TryParse(ClearNumber(instance), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
				? value
				: errorValue;
		}

		private static string ClearNumber(string instance)
		{
			return instance?.Trim().Replace('\u00A0', ' ').Replace(" ", "");
		}
	}
}
