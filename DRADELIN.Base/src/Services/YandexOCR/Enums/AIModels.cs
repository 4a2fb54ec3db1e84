/*
 * No member has an explicit value, so each number is its position, starting at Page 0. Inserting a
 * member therefore shifts the number of every member after it.
 */
namespace DRADELIN.Base.Services.YandexOCR.Enums
{
    public enum AIModels
    {
        Page,
        PageColumn,
        Handwritten,
        Table,
        Passport,
        DriverLicenseFront,
        DriverLicenseBack,
        VehicleRegistrationFront,
        VehicleRegistrationBack,
        LicensePlates
    }
}
