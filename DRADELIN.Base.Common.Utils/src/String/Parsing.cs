namespace DRADELIN.Base.Common.Utils.String
{
	public static class Parsing
	{
		/// <summary>
		/// The number the text holds; null when it is empty or not a number.
		/// </summary>
		public static long? ParseLong(string value)
		{
			long result;
			return long.TryParse(value, out result) ? result : (long?)null;
		}
	}
}
