/*
 * All is declared first, so it is zero and the enum's default value.
 */
namespace DRADELIN.Base.Services.YandexOCR.Enums
{
    public enum LanguageCodes
    {
        All,
        Ru,
        En
    }
}
