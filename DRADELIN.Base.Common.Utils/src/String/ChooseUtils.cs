using System.Linq;

namespace DRADELIN.Base.Common.Utils.String
{
	public static class ChooseUtils
	{
		/// <summary>
		/// A value with its type word in front, as addresses write them ("ул Ленина", "д 5"); the
		/// type alone is dropped when there is no value, and an empty type gives the value alone.
		/// </summary>
		public static string CombineValues(string value, string type)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				return "";
			}

			return string.IsNullOrWhiteSpace(type) ? value.Trim() : type.Trim() + " " + value.Trim();
		}

		/// <summary>
		/// The first value that is neither null nor empty, or "" when there is none.
		/// </summary>
		public static string ChooseFirstNotNullOrEmpty(params string[] values)
		{
			return values?.FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
		}
	}
}
