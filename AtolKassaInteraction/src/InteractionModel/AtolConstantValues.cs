/*
 * Fixed integer codes for parameter values, grouped by prefix: text wrap, report, check type, tax
 * system, agent type, VAT type, payment type and VAT mode. AtolDriverParameters holds the ids
 * these are set under. An int passed to SetParameter takes its int branch and is cast to uint
 * before setParam.
 */
namespace AtolKassaInteraction.InteractionModel
{
    /// <summary>
    /// These are get-only static properties rather than const, so they cannot be switch case labels
    /// or attribute arguments; each value is fixed when the type initializes.
    /// </summary>
    public static class AtolConstantValues
    {
        public static int TextWrapTypeNone { get; } = 0;

        public static int TextWrapTypeWords { get; } = 1;

        public static int TextWrapTypeCharacters { get; } = 2;

        public static int CloseShiftReportCode { get; } = 0;

        /// <summary>
        /// Check types skip 3 and 6. The sell and buy correction types are 7 and 9, and their
        /// returns are 8 and 10.
        /// </summary>
        public static int SellCheckType { get; } = 1;

        public static int SellReturnCheckType { get; } = 2;

        public static int SellCorrectionCheckType { get; } = 7;

        public static int SellReturnCorrectionCheckType { get; } = 8;

        public static int BuyCheckType { get; } = 4;

        public static int BuyReturnCheckType { get; } = 5;

        public static int BuyCorrectionCheckType { get; } = 9;

        public static int BuyReturnCorrectionCheckType { get; } = 10;

        public static int TaxSystemDefault { get; } = 0;

        /// <summary>
        /// After the default 0, the tax system values are distinct powers of two from 1 to 32, as
        /// the agent types are from 1 to 64.
        /// </summary>
        public static int TaxSystemOsn { get; } = 1;

        public static int TaxSystemUsnIncome { get; } = 2;

        public static int TaxSystemUsnDiff { get; } = 4;

        public static int TaxSystemEnvd { get; } = 8;

        public static int TaxSystemEsn { get; } = 16;

        public static int TaxSystemPatent { get; } = 32;

        public static int AgentTypeNone { get; } = 0;

        public static int AgentTypeBankPaying { get; } = 1;

        public static int AgentTypeBankPayingSub { get; } = 2;

        public static int AgentTypePaying { get; } = 4;

        public static int AgentTypePayingSub { get; } = 8;

        public static int AgentTypeAttorney { get; } = 16;

        public static int AgentTypeComission { get; } = 32;

        public static int AgentTypeAnother { get; } = 64;

        public static int VatTypeDepartment { get; } = 0;

        /// <summary>
        /// VAT type values do not follow the rate in the name: VatType20 is 7 and VatType10 is 2,
        /// so refer to the property rather than the literal.
        /// </summary>
        public static int VatType20 { get; } = 7;

        public static int VatType10 { get; } = 2;

        public static int VatType120 { get; } = 8;

        public static int VatType110 { get; } = 4;

        public static int VatType0 { get; } = 5;

        public static int VatTypeNo { get; } = 6;

        public static int VatType5 { get; } = 9;

        public static int VatType7 { get; } = 10;

        public static int VatType105 { get; } = 11;

        public static int VatType107 { get; } = 12;

        public static int PaymentTypeCash { get; } = 0;

        public static int PaymentTypeElectronic { get; } = 1;

        public static int PaymentTypePrepaid { get; } = 2;

        public static int PaymentTypeCredit { get; } = 3;

        public static int PaymentTypeOther { get; } = 4;

        /// <summary>
        /// The number in these names is one above the value, from PaymentType6 at 5 up to
        /// PaymentType10 at 9.
        /// </summary>
        public static int PaymentType6 { get; } = 5;

        public static int PaymentType7 { get; } = 6;

        public static int PaymentType8 { get; } = 7;

        public static int PaymentType9 { get; } = 8;

        public static int PaymentType10 { get; } = 9;
        
        public static int VatModePosition { get; } = 0;

        public static int VatModeUnit { get; } = 1;
    }
}
