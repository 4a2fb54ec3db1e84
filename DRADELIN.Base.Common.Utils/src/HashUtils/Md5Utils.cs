using System;
using System.Security.Cryptography;
using System.Text;

namespace DRADELIN.Base.Common.Utils.HashUtils
{
	public static class Md5Utils
	{
		/// <summary>
		/// The MD5 hash of the data as 32 lower-case hex digits.
		/// </summary>
		public static string ComputeHashString(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(data);
				var builder = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
				{
					builder.Append(b.ToString("x2"));
				}

				return builder.ToString();
			}
		}
	}
}
