/*
 * Groups the settings of a vehicle fines integration. They cover the provider type, the connection
 * credentials, the rules for computing fine and paid travel charges, notifications, automatic
 * payments and payment orders. Every member has both a getter and a setter, so any code holding
 * this interface can change a value as well as read it.
 */
using System;

namespace DRADELIN.Base.Services.Interaction.VehicleFines
{
    public interface IConfig
    {
        FinesProviderTypes ProviderType { get; set; }

        bool Enabled { get; set; }

        string BaseUri { get; set; }

        string Login { get; set; }

        string Password { get; set; }

        string Token { get; set; }

        /// <summary>
        /// This is nullable, so an implementation can leave the interval unset instead of storing a
        /// zero span.
        /// </summary>
        TimeSpan? RequestInterval { get; set; }

        long CalculationCategoryId { get; set; }

        int CalculationType { get; set; }

        int CalculationProcessType { get; set; }

        int DiscountCountDays { get; set; }

        decimal Comission { get; set; }

        decimal MinComission { get; set; }

        bool RoundFineSum { get; set; }

        /// <summary>
        /// The PaidTravels properties from here to PaidTravelsRoundFineSum repeat CalculationType
        /// through RoundFineSum under a separate prefix. CreatePaidTravelCalc is the one member in
        /// this group with no counterpart.
        /// </summary>
        int PaidTravelsCalculationType { get; set; }

        long PaidTravelsCalculationCategoryId { get; set; }

        bool CreatePaidTravelCalc { get; set; }

        int PaidTravelsCalculationProcessType { get; set; }

        int PaidTravelsDiscountCountDays { get; set; }

        decimal PaidTravelsComission { get; set; }

        decimal PaidTravelsMinComission { get; set; }

        bool PaidTravelsRoundFineSum { get; set; }

        bool SendNotification { get; set; }

        bool SendNotificationToWhatsApp { get; set; }

        bool SendForPaidTravel { get; set; }

        bool AutoPaymentEnabled { get; set; }

        /// <summary>
        /// These four flags cover each pairing of OpenedState or ClosedState with FromDeposit or
        /// FromClientAccount, one flag per pairing.
        /// </summary>
        bool AutoPaymentOpenedState_FromDeposit { get; set; }

        bool AutoPaymentOpenedState_FromClientAccount { get; set; }

        bool AutoPaymentClosedState_FromDeposit { get; set; }

        bool AutoPaymentClosedState_FromClientAccount { get; set; }

        bool PaymentOrdersEnable { get; set; }

        bool PaymentOrdersAuto { get; set; }

        int PaymentOrdersAutoDays { get; set; }

        decimal PaymentOrdersAutoSum { get; set; }

        bool PaymentOrdersAutoOverdue { get; set; }

        long PaymentOrdersCategoryCode { get; set; }

        long PaymentOrdersCompanyId { get; set; }

        bool PaymentOrdersCreateExpensesBasedOnPayments { get; set; }

        string NotificationText { get; set; }

        string OnalogINN { get; set; }

        bool NeedSynchWithShtrafovnet { get; set; }

        bool DisableCkadTaxes { get; set; }

        int BackCountDays { get; set; }

        string EProkatProviderBaseURL { get; set; }

        string EProkatProviderCompanyINN { get; set; }
    }
}
