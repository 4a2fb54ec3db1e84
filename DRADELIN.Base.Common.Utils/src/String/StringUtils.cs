/*
 * String helpers for splitting into words, trimming repeated prefixes and suffixes, extracting
 * digits, hex encoding, character replacement and copying a letter-case pattern. Trim chains
 * TrimStart and TrimEnd. The char-mask SameCase turns its mask into upper/lower flags for the
 * bool-mask overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DRADELIN.Base.Common.Utils.Enumerable;

namespace DRADELIN.Base.Common.Utils.String
{
	public static class StringUtils
	{
		public static IEnumerable<string> GetWords(this string instance)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return new List<string>();
			}

			// An empty separator array splits on whitespace and drops empty entries: "  a  b "
			// gives "a" and "b".
			return instance.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// The text as a LIKE pattern matching it anywhere: "%text%".
		/// </summary>
		public static string ToBothLikeString(this string instance)
		{
			return "%" + (instance ?? "") + "%";
		}

		public static string RemoveIfStartsWith(this string instance, string token)
		{
			if (instance == null)
			{
				return instance;
			}

			if (string.IsNullOrEmpty(token))
			{
				return instance;
			}

			if (!instance.StartsWith(token))
			{
				return instance;
			}

			// Removes the token only once, unlike TrimStart, which loops: "abab" loses just its
			// first "ab" here.
			return instance.Remove(0, token.Length);
		}

		public static int GetWordsCount(this string instance)
		{
			return instance.GetWords().Count();
		}

		public static long? CutNumber(this string instance)
		{
			// All digits anywhere are joined, so "a1-b2" gives 12; no digits, or more than a long
			// can hold, gives null.
			if (long.TryParse(new string(instance.Where(char.IsDigit).ToArray()), out var res))
			{
				return res;
			}

			return null;
		}

		public static string ToHex(this byte[] instance)
		{
			if (instance != null)
			{
				// Two uppercase hex digits per byte without separators: {0x0A, 0xFF} gives "0AFF",
				// and an empty array gives "".
				return string.Concat(Array.ConvertAll(instance, b => b.ToString("X2")));
			}

			return null;
		}

		public static string ReplaceWhere(this string instance, Func<char, bool> filter, string replacement)
		{
			if (filter == null)
			{
				throw new ArgumentNullException(nameof(filter));
			}

			// A null replacement deletes matching characters; the filter is checked before the
			// null instance.
			replacement = replacement ?? "";
			if (instance == null)
			{
				return null;
			}

			var builder = new StringBuilder();
			foreach (var item in instance)
			{
				if (filter(item))
				{
					builder.Append(replacement);
				}
				else
				{
					builder.Append(item);
				}
			}

			return builder.ToString();
		}

		public static string TrimStart(this string instance, string trim)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return instance;
			}

			if (string.IsNullOrEmpty(trim))
			{
				return instance;
			}

			// Strips the token repeatedly, so "ababc".TrimStart("ab") gives "c".
			while (instance.StartsWith(trim))
			{
				instance = instance.Substring(trim.Length, instance.Length - trim.Length);
			}

			return instance;
		}

		public static string TrimEnd(this string instance, string trim)
		{
			if (string.IsNullOrEmpty(instance))
			{
				return instance;
			}

			if (string.IsNullOrEmpty(trim))
			{
				return instance;
			}

			while (instance.EndsWith(trim))
			{
				instance = instance.Substring(0, instance.Length - trim.Length);
			}

			return instance;
		}

		public static string Trim(this string instance, string trim)
		{
			return instance.TrimStart(trim).TrimEnd(trim);
		}

		public static string SameCase(this string instance, IEnumerable<char> mask, bool cycleMask = true)
		{
			if (instance == null || mask == null)
			{
				return instance;
			}

			// Non-letters in the mask are ignored, so "Ab-C" becomes upper, lower, upper.
			var cases = mask.Where(char.IsLetter).Select(char.IsUpper);

			return instance.SameCase(cases, cycleMask);
		}

		public static string SameCase(this string instance, IEnumerable<bool> mask, bool cycleMask = true)
		{
			if (instance == null || mask == null)
			{
				return instance;
			}

			var maskList = mask.ToList();
			var maskCount = maskList.Count;
			if (0 >= maskCount)
			{
				return instance;
			}

			// j is the mask index captured by the lambda; it advances only on letters, and the
			// immediate ToArray runs the lambda once per character.
			var j = 0;

			return new string(instance.Select(c =>
				{
					if (!char.IsLetter(c))
					{
						return c;
					}

					// Once the mask is used up, the index wraps when cycling; otherwise the
					// remaining letters keep their case, so "hello" with upper, lower gives
					// "HeLlO" or "Hello".
					if (j >= maskCount)
					{
						if (!cycleMask)
						{
							return c;
						}

						j = 0;
					}

					return maskList[j++] ? char.ToUpper(c) : char.ToLower(c);
				})
				.ToArray());
		}
	}
}
