using System;

namespace DRADELIN.Base.Common.Utils.Text.Ru
{
	public static class WordFormUtils
	{
		/// <summary>
		/// The Russian form of a noun that goes with the count: one (1, 21, 101 …), few (2–4,
		/// 22–24 …) or many (0, 5–20, 25–30, 111 …).
		/// </summary>
		public static string GetCorrectCountForm(long count, string one, string few, string many)
		{
			var n = Math.Abs(count) % 100;
			if (n >= 11 && n <= 14)
			{
				return many;
			}

			switch (n % 10)
			{
				case 1:
					return one;
				case 2:
				case 3:
				case 4:
					return few;
				default:
					return many;
			}
		}
	}
}
