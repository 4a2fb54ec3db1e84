/*
 * Broad document categories, with Unknown as the zero default value.
 */
namespace DRADELIN.Base.Common.Utils.MimeTypes
{
    public enum DocTypes
    {
        Unknown = 0,
        Word,
        Excel,
        Pdf,
        Image
    }
}
