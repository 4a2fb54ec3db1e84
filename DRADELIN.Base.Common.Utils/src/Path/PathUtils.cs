/*
 * Joins path segments with a given delimiter character.
 */
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.Utils.Enumerable;

namespace DRADELIN.Base.Common.Utils.Path
{
	public static class PathUtils
	{
		public static string Combine(this char delimiter, bool finishWithDelimiter, params string[] parts)
		{
			var stringBuilder = new StringBuilder();
			// Each part loses the delimiter at both ends and empty results are skipped:
			// '/'.Combine(false, "/a/", "", "b/") gives "a/b", or "a/b/" when finishWithDelimiter
			// is true.
			foreach (var part in parts.NotNull().Select(p => p.Trim(delimiter)).Where(p => !string.IsNullOrEmpty(p)))
			{
				stringBuilder.Append(part);
				stringBuilder.Append(delimiter);
			}

			if (0 < stringBuilder.Length && !finishWithDelimiter)
			{
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
			}

			return stringBuilder.ToString();
		}
	}
}
