/*
 * Builds strings of random capital letters A to Z from one Random per instance, behind
 * IStringGenerator. The private constructor makes Create the only way to get an instance.
 */
using System;
using System.Text;

namespace DRADELIN.Base.Common.Utils.String
{
	/// <summary>
	/// Makes random strings of English capital letters.
	/// </summary>
	public class EnAlphabeticStringGenerator : IStringGenerator
	{
		private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		private readonly Random _random = new Random();

		private EnAlphabeticStringGenerator()
		{
		}

		public static IStringGenerator Create()
		{
			return new EnAlphabeticStringGenerator();
		}

		public string CreateString(int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(length));
			}

			var builder = new StringBuilder(length);
			// System.Random must not be used from several threads at once, so concurrent calls on
			// one instance take turns here.
			lock (_random)
			{
				for (var i = 0; i < length; i++)
				{
					builder.Append(Alphabet[_random.Next(Alphabet.Length)]);
				}
			}

			return builder.ToString();
		}
	}
}
