/*
 * Shared constants; the stream copy buffer is 80 KiB, 81,920 bytes.
 */
namespace DRADELIN.Base.Common.Utils.Magic
{
    public static class MagicNumbers
    {
        public const int DefaultStreamCopyToBufferSize = 1024*80;
    }
}
