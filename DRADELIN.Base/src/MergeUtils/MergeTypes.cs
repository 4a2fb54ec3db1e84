/*
 * Holds string constants naming two merge kinds, request-to-client and client-to-client, and the
 * property names that key merge items. As consts, they are copied into callers at compile time, so
 * changing a value requires rebuilding every user.
 */
namespace DRADELIN.Base.MergeUtils
{
    /// <summary>Типы объединений и наименования объединяемых свойств</summary>
    public static class MergeTypes
    {
        public const string RequestClientMergeType = "RequestClient";

        public const string ClientClientMergeType = "ClientClient";

        public const string FioPropertyName = "Fio";

        public const string BirthdayPropertyName = "Birthday";

        /// <summary>
        /// Phones and Phone are separate keys for the collection and a single entry, as are
        /// ContactPersons and ContactPerson below.
        /// </summary>
        public const string PhonesPropertyName = "Phones";

        public const string PhonePropertyName = "Phone";

        public const string LivingPlacePropertyName = "LivingPlace";

        public const string RegistryAddressPropertyName = "RegistryAddress";

        /// <summary>
        /// Passport names the whole document, and the Passport-prefixed keys that follow name its
        /// individual fields.
        /// </summary>
        public const string PassportPropertyName = "Passport";

        public const string PassportSeriesPropertyName = "PassportSeries";

        public const string PassportNumberPropertyName = "PassportNumber";

        public const string PassportIssueDatePropertyName = "PassportIssueDate";

        public const string PassportIssuePlacePropertyName = "PassportIssuePlace";

        public const string PassportIssuePlaceNoPropertyName = "PassportIssuePlaceNo";

        public const string PassportBirthPlacePropertyName = "PassportBirthPlace";

        /// <summary>
        /// The constant is spelled EMail, but its value is Email, and only the value reaches
        /// callers.
        /// </summary>
        public const string EMailPropertyName = "Email";

        public const string DriverLicencePropertyName = "DriverLicence";

        public const string ContactPersonsPropertyName = "ContactPersons";

        public const string ContactPersonPropertyName = "ContactPerson";

        public const string JobPlacePropertyName = "JobPlace";

        public const string CodeWordPropertyName = "CodeWord";

        public const string DiscountPropertyName = "Discount";

        public const string PassportExpirationDatePropertyName = "PassportExpirationDate";

        public const string PassportCitizenshipPropertyName = "PassportCitizenship";

        /// <summary>
        /// Unlike its neighbours, this constant has no PropertyName suffix, and its value equals
        /// its name.
        /// </summary>
        public const string PassportType = "PassportType";

    }
}
