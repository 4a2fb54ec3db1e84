using System;
using System.Text;

namespace DRADELIN.Base.Common.Utils.String
{
	public static class UriUtils
	{
		public static string UriCombine(this string instance, params string[] values)
		{
			// A null base or null parts become empty, so "a/".UriCombine(null, "/b") gives "a//b".
			var sb = new StringBuilder(instance?.TrimEnd('/', '\\') ?? "");
			foreach (var value in values ?? Array.Empty<string>())
			{
				sb.Append('/');
				sb.Append(value?.TrimStart('/', '\\') ?? "");
			}

			return sb.ToString();
		}
	}
}
