/*
 * Integer ids of driver parameters, passed as the parameter argument of the SetParameter and
 * GetParameter extensions. Those extensions choose the typed setParam or getParam call from the
 * value's type, never from the id. The ids fall into two ranges: 65537 to 65851, and four-digit
 * values from 1005 to 1232.
 */
namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// IFptr driver parameters.
    /// </summary>
    public static class AtolDriverParameters
    {
        public static int TextWrapType { get; } = 65537;

        public static int DocumentCLosed { get; } = 65644;

        public static int DocumentPrinted { get; } = 65709;

        public static int ReportType { get; } = 65546;

        /// <summary>
        /// CashValue and Summ are both 65613, so they name one driver parameter, and setting either
        /// one overwrites a value set through the other.
        /// </summary>
        public static int CashValue { get; } = 65613;

        public static int CheckType { get; } = 65545;

        public static int IsCheckElectronically { get; } = 65572;

        /// <summary>
        /// The four-digit ids start here and are interleaved with the larger ids, so a property's
        /// place in the class says nothing about its value.
        /// </summary>
        public static int RecipientContact { get; } = 1008;

        public static int RecipientName { get; } = 1227;

        public static int RecipientInn { get; } = 1228;

        public static int SenderEmail { get; } = 1117;

        public static int TaxSystem { get; } = 1055;

        public static int CalculationPlace { get; } = 1187;

        public static int TaxProviderEAddress { get; } = 1060;

        public static int AgentType { get; } = 1057;

        public static int AgentOperation { get; } = 1044;

        public static int AgentPhone { get; } = 1073;

        public static int ManagerAddress { get; } = 1005;

        public static int ManagerInn { get; } = 1016;

        public static int ManagerName { get; } = 1026;

        public static int ManagerPhone { get; } = 1075;

        public static int SpecialManagerPhone { get; } = 1074;

        public static int AdditionalData { get; } = 1084;

        public static int AdditionalBso { get; } = 1192;

        /// <summary>
        /// The name and the value are separate ids, so an entry needs two SetParameter calls.
        /// </summary>
        public static int AdditionalUserDataName { get; } = 1085;

        public static int AdditionalUserDataValue { get; } = 1086;

        public static int VatType { get; } = 65569;

        public static int VatSumm { get; } = 65570;

        public static int Summ { get; } = 65613;

        public static int MeasurementUnit { get; } = 65851;

        public static int PositionName { get; } = 65631;

        /// <summary>
        /// A decimal passed to SetParameter is converted to double. Any type the switch does not
        /// list is serialized and sent as a string, and null is sent as an empty string.
        /// </summary>
        public static int PositionPrice { get; } = 65632;

        public static int PositionQuantity { get; } = 65633;

        public static int PositionSumm { get; } = 65634;

        public static int PositionDepartment { get; } = 65568;

        public static int PositionUseOnlyTaxType { get; } = 65563;

        public static int PositionTaxMode { get; } = 65571;

        public static int PositionDiscountSumm { get; } = 65562;

        public static int PositionCountingFlag { get; } = 65654;

        public static int PositionCheckSummFlag { get; } = 65630;

        public static int CatalogPositionCode { get; } = 1162;

        public static int CatalogPositionAgentType { get; } = 1222;

        public static int CatalogPositionAgentData { get; } = 1223;

        public static int CatalogPositionSupplierData { get; } = 1224;

        public static int CatalogPositionSupplierInn { get; } = 1226;

        public static int CatalogPositionMoneyUnit { get; } = 1197;

        public static int CatalogPositionPaymentObjectType { get; } = 1212;

        public static int CatalogPositionMoneyType { get; } = 1214;

        public static int CatalogPositionCountryCode { get; } = 1230;

        public static int CatalogPositionBillOfEntryNumber { get; } = 1231;

        public static int CatalogPositionExcise { get; } = 1232;

        public static int PaymentType { get; } = 65564;

        public static int PaymentSumm { get; } = 65565;

        /// <summary>
        /// GetParameter&lt;string&gt; reads an id like this with getParamString. Any T that the
        /// method does not list is read as a string and deserialized, falling back to default(T).
        /// </summary>
        public static int OperatorName { get; } = 1021;

        public static int OperatorCode { get; } = 1023;
    }
}
