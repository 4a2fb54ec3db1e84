/*
 * Jpeg is 0 and the default, followed by Png 1 and Pdf 2.
 */
namespace DRADELIN.Base.Services.YandexOCR.Enums
{
    public enum MimeTypes
    {
        Jpeg,
        Png,
        Pdf
    }
}
