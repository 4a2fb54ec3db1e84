/*
 * Collects the string identifiers of the application's modules. Other code compares these with a
 * module's Id to choose per-module behaviour, as ModuleHelper does for fines, payment requests and
 * requests. All builds its sequence from this class through GetConstantsOfType<string>.
 */
#region

using System.Collections.Generic;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Reflection;

#endregion

namespace DRADELIN.Base.Modules
{
    public static class ModuleIds
    {
        public const string BusinessTasksModuleId = "BusinessTasksModule";
        public const string AnalyticsModuleId = "AnalyticsModule";
        public const string ClientsModuleId = "ClientsModule";
        public const string RequestsModuleId = "RequestsModule";
        public const string TelephonysModuleId = "TelephonyModule";
        public const string VehicleFinesModuleId = "VehicleFinesModule";
        public const string OperationsModuleId = "OperationsModule";
        /// <summary>
        /// Values are compared as exact strings and need not match the constant name: this one is
        /// 'MoneyMoveModule', and CalculationModuleId is 'AccruedPaysModule'.
        /// </summary>
        public const string PaysModuleId = "MoneyMoveModule";
        public const string CommonCheckModuleId = "CommonCheckModule";
        public const string CallAnalysisModuleId = "CallAnalysisModule";
        public const string CalculationModuleId = "AccruedPaysModule";
        public const string PaymentOrdersModuleId = "PaymentOrdersModule";
        public const string OperationsExchangesModuleId = "OperationsExchangesModule";
        public const string SMSModuleId = "SMSModule";
        public const string ChatDialogsModuleId = "ChatDialogsModule";
        /// <summary>
        /// This value and the next four keep a 'ModuleId' suffix, so each differs from its constant
        /// name with 'Id' removed.
        /// </summary>
        public const string TpsEventsModuleId = "TpsEventsModuleId";
        public const string MetricsModuleId = "MetricsModuleId";
        public const string PaymentRequestsModuleId = "PaymentRequestsModuleId";
        public const string UsersModuleId = "UsersModuleId";
        public const string UserLogModuleId = "UserLogModuleId";
        public const string WarehouseBalanceModuleId = "WarehouseBalanceModule";
        public const string WarehouseDocumentsModuleId = "WarehouseDocuemntsModule";
        public const string WarehouseTablePartsModuleId = "WarehouseTablePartsModule";
        public const string GeoVisorModuleId = "GeoVisorModule";
        public const string ContractHistoryModuleId = "ContractHistoryModule";
        public const string AccountsReceivableModuleId = "AccountsReceivableModule";
        public const string CollateralsModuleId = "CollateralModule";

        public static IEnumerable<string> All => typeof(ModuleIds).GetConstantsOfType<string>();
    }
}
