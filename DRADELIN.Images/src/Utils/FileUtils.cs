/*
 * Copies a file asynchronously: both streams use async I/O, and Stream.CopyToAsync moves the bytes
 * with the given buffer size, 4096 by default. The two overloads differ only in cancellation
 * support and in how they treat an existing target.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Images.Utils
{
    public static class FileUtils
    {
        public static async Task FileCopyAsync(this string sourcePath, string targetPath, int bufferSize = 4096)
        {
            using (var sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, true))
            using (var destinationStream = new FileStream(targetPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, bufferSize, true))
            {
                await sourceStream.CopyToAsync(destinationStream, bufferSize);
            }

            return;
        }

        public static async Task FileCopyAsync(this string sourcePath, string targetPath, CancellationToken ct, int bufferSize = 4096)
        {
            using (var sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, true))
            using (var destinationStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true))
            {
                await sourceStream.CopyToAsync(destinationStream, bufferSize, ct);
            }

            return;
        }
    }
}
