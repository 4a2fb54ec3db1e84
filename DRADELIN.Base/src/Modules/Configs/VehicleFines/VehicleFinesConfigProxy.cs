/*
 * Presents the vehicle-fines settings as an IVehicleFinesConfig and delegates every property read
 * and write to the generic Proxy base, which wraps an existing IVehicleFinesConfig. No fields are
 * declared here. Each getter passes GetValue a lambda naming its own property, and each setter
 * passes SetValue only the value, so storage and forwarding belong to the base. The properties
 * cover the fines provider and its connection, fine calculation, notifications, automatic
 * payments, payment orders, the EProkat provider and a parallel set of PaidTravels calculation
 * settings.
 */
using DRADELIN.Base.Common.Utils.Generic;
using DRADELIN.Base.Services.Interaction.VehicleFines;
using System;

namespace DRADELIN.Base.Modules.Configs.VehicleFines
{
    /// <summary>
    /// Declared public, so code outside this assembly can construct it directly, unlike the
    /// internal TPS-events proxy.
    /// </summary>
    public class VehicleFinesConfigProxy : Proxy<IVehicleFinesConfig>, IVehicleFinesConfig
    {
        /// <summary>
        /// The origin is handed to the base constructor unchanged, and no copy of it is kept here.
        /// </summary>
        public VehicleFinesConfigProxy(IVehicleFinesConfig origin) : base(origin) { }

        /// <summary>
        /// The enum type comes from the VehicleFines interaction namespace imported above, and its
        /// value passes through like any other setting.
        /// </summary>
        public FinesProviderTypes ProviderType
        {
            // The lambda refers back to this property and identifies it for the base, so invoking
            // it directly would re-enter this getter.
            get { return GetValue(() => ProviderType); }
            // SetValue receives only the value, so each property keeps its get and set paired in
            // exactly this shape.
            set { SetValue(value); }
        }

        public bool Enabled
        {
            get { return GetValue(() => Enabled); }
            set { SetValue(value); }
        }

        /// <summary>
        /// BaseUri is a plain string rather than a Uri, so no parsing or validation happens in this
        /// class.
        /// </summary>
        public string BaseUri
        {
            get { return GetValue(() => BaseUri); }
            set { SetValue(value); }
        }

        public string Login
        {
            get { return GetValue(() => Login); }
            set { SetValue(value); }
        }

        public string Password
        {
            get { return GetValue(() => Password); }
            set { SetValue(value); }
        }

        public string Token
        {
            get { return GetValue(() => Token); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Nullable interval: null stays distinct from TimeSpan.Zero, and this class substitutes
        /// neither for the other.
        /// </summary>
        public TimeSpan? RequestInterval
        {
            get { return GetValue(() => RequestInterval); }
            set { SetValue(value); }
        }

        public long CalculationCategoryId
        {
            get { return GetValue(() => CalculationCategoryId); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Codes such as CalculationType and CalculationProcessType are plain ints, and no range of
        /// allowed values is checked here.
        /// </summary>
        public int CalculationType
        {
            get { return GetValue(() => CalculationType); }
            set { SetValue(value); }
        }

        public string OnalogINN
        {
            get { return GetValue(() => OnalogINN); }
            set { SetValue(value); }
        }

        public bool NeedSynchWithShtrafovnet
        {
            get { return GetValue(() => NeedSynchWithShtrafovnet); }
            set { SetValue(value); }
        }

        public int CalculationProcessType
        {
            get { return GetValue(() => CalculationProcessType); }
            set { SetValue(value); }
        }

        public int DiscountCountDays
        {
            get { return GetValue(() => DiscountCountDays); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Comission, MinComission and PaymentOrdersAutoSum use decimal, which holds base-10
        /// fractions such as 0.1 exactly where double would round.
        /// </summary>
        public decimal Comission
        {
            get { return GetValue(() => Comission); }
            set { SetValue(value); }
        }

        public bool RoundFineSum
        {
            get { return GetValue(() => RoundFineSum); }
            set { SetValue(value); }
        }

        public bool CreatePaidTravelCalc
        {
            get { return GetValue(() => CreatePaidTravelCalc); }
            set { SetValue(value); }
        }

        public decimal MinComission
        {
            get { return GetValue(() => MinComission); }
            set { SetValue(value); }
        }

        public bool SendNotification
        {
            get { return GetValue(() => SendNotification); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The notification flags and NotificationText are stored independently, and this class
        /// enforces no relation between them.
        /// </summary>
        public bool SendNotificationToWhatsApp
        {
            get { return GetValue(() => SendNotificationToWhatsApp); }
            set { SetValue(value); }
        }

        public bool SendForPaidTravel
        {
            get { return GetValue(() => SendForPaidTravel); }
            set { SetValue(value); }
        }

        public string NotificationText
        {
            get { return GetValue(() => NotificationText); }
            set { SetValue(value); }
        }

        public int BackCountDays
        {
            get { return GetValue(() => BackCountDays); }
            set { SetValue(value); }
        }

        public bool AutoPaymentEnabled
        {
            get { return GetValue(() => AutoPaymentEnabled); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The four auto-payment flags cross opened or closed state with FromDeposit or
        /// FromClientAccount, and each is set separately from AutoPaymentEnabled.
        /// </summary>
        public bool AutoPaymentOpenedState_FromDeposit
        {
            get { return GetValue(() => AutoPaymentOpenedState_FromDeposit); }
            set { SetValue(value); }
        }

        public bool AutoPaymentOpenedState_FromClientAccount
        {
            get { return GetValue(() => AutoPaymentOpenedState_FromClientAccount); }
            set { SetValue(value); }
        }

        public bool AutoPaymentClosedState_FromDeposit
        {
            get { return GetValue(() => AutoPaymentClosedState_FromDeposit); }
            set { SetValue(value); }
        }

        public bool AutoPaymentClosedState_FromClientAccount
        {
            get { return GetValue(() => AutoPaymentClosedState_FromClientAccount); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The PaymentOrders group uses long for its category code and company id, int for the day
        /// count and decimal for the sum.
        /// </summary>
        public bool PaymentOrdersEnable
        {
            get { return GetValue(() => PaymentOrdersEnable); }
            set { SetValue(value); }
        }

        public bool PaymentOrdersAuto
        {
            get { return GetValue(() => PaymentOrdersAuto); }
            set { SetValue(value); }
        }

        public int PaymentOrdersAutoDays
        {
            get { return GetValue(() => PaymentOrdersAutoDays); }
            set { SetValue(value); }
        }

        public decimal PaymentOrdersAutoSum
        {
            get { return GetValue(() => PaymentOrdersAutoSum); }
            set { SetValue(value); }
        }

        public bool PaymentOrdersAutoOverdue
        {
            get { return GetValue(() => PaymentOrdersAutoOverdue); }
            set { SetValue(value); }
        }

        public long PaymentOrdersCategoryCode
        {
            get { return GetValue(() => PaymentOrdersCategoryCode); }
            set { SetValue(value); }
        }

        public long PaymentOrdersCompanyId
        {
            get { return GetValue(() => PaymentOrdersCompanyId); }
            set { SetValue(value); }
        }

        public bool PaymentOrdersCreateExpensesBasedOnPayments
        {
            get { return GetValue(() => PaymentOrdersCreateExpensesBasedOnPayments); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The EProkat URL and company INN are strings, so any leading zeros in the INN survive
        /// where a numeric type would drop them.
        /// </summary>
        public string EProkatProviderBaseURL
        {
            get { return GetValue(() => EProkatProviderBaseURL); }
            set { SetValue(value); }
        }

        public string EProkatProviderCompanyINN
        {
            get { return GetValue(() => EProkatProviderCompanyINN); }
            set { SetValue(value); }
        }

        public bool DisableCkadTaxes
        {
            get { return GetValue(() => DisableCkadTaxes); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The PaidTravels settings mirror the fine-calculation settings above with their own
        /// accessor pairs, so this class never reads one set in place of the other.
        /// </summary>
        public int PaidTravelsCalculationType
        {
            get { return GetValue(() => PaidTravelsCalculationType); }
            set { SetValue(value); }
        }

        public long PaidTravelsCalculationCategoryId
        {
            get { return GetValue(() => PaidTravelsCalculationCategoryId); }
            set { SetValue(value); }
        }

        public int PaidTravelsCalculationProcessType
        {
            get { return GetValue(() => PaidTravelsCalculationProcessType); }
            set { SetValue(value); }
        }

        public int PaidTravelsDiscountCountDays
        {
            get { return GetValue(() => PaidTravelsDiscountCountDays); }
            set { SetValue(value); }
        }

        public decimal PaidTravelsComission
        {
            get { return GetValue(() => PaidTravelsComission); }
            set { SetValue(value); }
        }

        public decimal PaidTravelsMinComission
        {
            get { return GetValue(() => PaidTravelsMinComission); }
            set { SetValue(value); }
        }

        /// <summary>
        /// This flag is separate from RoundFineSum: that one belongs to the fine settings, and this
        /// one to the paid-travel settings.
        /// </summary>
        public bool PaidTravelsRoundFineSum
        {
            get { return GetValue(() => PaidTravelsRoundFineSum); }
            set { SetValue(value); }
        }
    }
}
