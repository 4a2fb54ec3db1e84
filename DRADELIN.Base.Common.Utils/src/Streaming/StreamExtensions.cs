/*
 * Stream helpers that check readability and writability before copying, and that turn any stream
 * into a MemoryStream. An unreadable or unwritable stream throws AggregateException carrying the
 * parameter name.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.Streaming
{
	public static class StreamExtensions
	{
		public static async Task CopyToAsync(this Stream instance, Stream target, CancellationToken ct)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}

			if (!instance.CanRead)
			{
				throw new AggregateException(nameof(instance));
			}

			if (!target.CanWrite)
			{
				throw new AggregateException(nameof(target));
			}

			// Copies from the source's current position with an 81920-byte buffer; neither stream
			// is rewound.
			await instance.CopyToAsync(target, 81920, ct);
		}

		public static MemoryStream GetOrCreateMemoryStreamFromStream(this Stream instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (!instance.CanRead)
			{
				throw new AggregateException(nameof(instance));
			}

			// A MemoryStream is returned as is, so the caller gets the same object at its current
			// position.
			if (instance is MemoryStream ims)
			{
				return ims;
			}

			MemoryStream newMs = null;
			try
			{
				newMs = new MemoryStream();
				// After the copy the new stream's position is at its end, so callers must rewind
				// it before reading; on failure it is disposed and the exception rethrown.
				instance.CopyTo(newMs);
			}
			catch
			{
				newMs?.Dispose();
				throw;
			}

			return newMs;
		}

		public static async Task<MemoryStream> GetOrCreateMemoryStreamFromStreamAsync(this Stream instance, CancellationToken ct)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (!instance.CanRead)
			{
				throw new AggregateException(nameof(instance));
			}

			if (instance is MemoryStream ims)
			{
				return ims;
			}

			MemoryStream newMs = null;
			try
			{
				newMs = new MemoryStream();
				await instance.CopyToAsync(newMs, ct);
			}
			catch
			{
				newMs?.Dispose();
				throw;
			}

			return newMs;
		}
	}
}
