using System;

namespace DRADELIN.Base.Common.Utils.String
{
	/// <summary>
	/// Mixes the characters of strings, for making data anonymous.
	/// </summary>
	public class Shuffler
	{
		private readonly Random _random = new Random();

		/// <summary>
		/// The string with the count characters from start put in random order; a count of 0 (or
		/// less) mixes everything from start to the end. Null stays null.
		/// </summary>
		public string ShuffleString(string instance, int start, int count)
		{
			if (instance == null)
			{
				return null;
			}

			if (start < 0 || start > instance.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(start));
			}

			var end = count <= 0 ? instance.Length : Math.Min(instance.Length, start + count);
			var chars = instance.ToCharArray();

			// Fisher-Yates over chars[start .. end-1].
			for (var i = end - 1; i > start; i--)
			{
				var j = start + _random.Next(i - start + 1);
				var c = chars[i];
				chars[i] = chars[j];
				chars[j] = c;
			}

			return new string(chars);
		}
	}
}
