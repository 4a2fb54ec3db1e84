/*
 * Implicit numbering gives Passport 0, DriverLicenseFront 1 and DriverLicenseBack 2, which differ
 * from the AIModels numbers for the same names.
 */
namespace DRADELIN.Base.Services.YandexOCR.Enums
{
    public enum DocTypes
    {
        Passport,
        DriverLicenseFront,
        DriverLicenseBack
    }
}
