/*
 * Converts the OCR request enums and the document type enum into the strings they are sent or
 * shown as. Each switch returns an empty string for a value it does not list.
 */
namespace DRADELIN.Base.Services.YandexOCR.Enums
{
    public static class Extensions
    {
        /// <summary>
        /// Jpeg and Png give upper-case short names, while Pdf gives a full MIME type string.
        /// </summary>
        public static string ToStringRepresentation(this MimeTypes instance) => instance switch
        {
            MimeTypes.Jpeg => "JPEG",
            MimeTypes.Pdf => "application/pdf",
            MimeTypes.Png => "PNG",
            _ => ""
        };
        /// <summary>
        /// All maps to the asterisk wildcard rather than to a list of languages.
        /// </summary>
        public static string ToStringRepresentation(this LanguageCodes instance) => instance switch
        {
            LanguageCodes.All => "*",
            LanguageCodes.Ru => "ru",
            LanguageCodes.En => "en",
            _ => ""
        };
        /// <summary>
        /// Each model maps to a lower-case, hyphenated name, such as PageColumn to
        /// "page-column-sort".
        /// </summary>
        public static string ToStringRepresentation(this AIModels instance) => instance switch
        {
            AIModels.Page => "page",
            AIModels.PageColumn => "page-column-sort",
            AIModels.Handwritten => "handwritten",
            AIModels.Table => "table",
            AIModels.Passport => "passport",
            AIModels.DriverLicenseFront => "driver-license-front",
            AIModels.DriverLicenseBack => "driver-license-back",
            AIModels.VehicleRegistrationFront => "vehicle-registration-front",
            AIModels.VehicleRegistrationBack => "vehicle-registration-back",
            AIModels.LicensePlates => "license-plates",
            _ => "",
        };
        /// <summary>
        /// The passport label appends the default citizenship from Classes.Passport, so that part
        /// is fetched on every call.
        /// </summary>
        public static string ToStringRepresentation(this DocTypes instance) => instance switch
        {
            DocTypes.Passport => "Паспорт гражданина " + DRADELIN.Base.Classes.Passport.GetDefaultCitizenShip(),
            DocTypes.DriverLicenseFront => "Водительское удостоверение",
            DocTypes.DriverLicenseBack => "Водительское удостоверение - обратная сторона",
            _ => ""
        };
    }
}
