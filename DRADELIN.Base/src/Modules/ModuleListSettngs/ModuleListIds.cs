/*
 * String keys that identify module lists. Because they are const, the compiler copies each value
 * into every calling assembly, so changing a value takes effect there only after a rebuild. Code
 * that compares keys sees the string value, not the member name, and several values differ from
 * their names.
 */
namespace DRADELIN.Base.Modules.ModuleListSettngs
{
	public static class ModuleListIds
	{
		public const string ClientActivitiesContracts = "ClientActivitiesContracts";
		public const string ClientActivitiesRequests = "ClientActivitiesRequests";
		public const string SearchContracts = "SearchContracts";
		public const string SearchRequests = "SearchRequests";
		public const string SearchClients = "SearchClients";
		public const string SearchAuto = "SearchAuto";
		public const string SearchCalculations = "SearchCalculations";
		public const string ClientVehicleFines = "ClientVehicleFines";
		/// <summary>
		/// Value lacks the trailing s of the member name: "ClientGeovisorViolation".
		/// </summary>
		public const string ClientGeovisorViolations = "ClientGeovisorViolation";
		public const string BusinessTasksModuleListId = "BusinessTasksModuleList";
		public const string ClientsModuleListId = "ClientsModuleList";
		public const string RequestsModuleListId = "RequestsModuleList";
		/// <summary>
		/// Member name has "Telephonys", but the value is "TelephonyModuleList".
		/// </summary>
		public const string TelephonysModuleListId = "TelephonyModuleList";
		public const string VehicleFinesModuleListId = "VehicleFinesModuleList";
		public const string CallAnalysisModuleListId = "CallAnalysisModuleList";
		public const string OperationsModuleListId = "OperationsModuleList";
		/// <summary>
		/// Value is "MoneyMoveModuleList"; it does not contain "Pays".
		/// </summary>
		public const string PaysModuleListId = "MoneyMoveModuleList";
		public const string CommonCheckModuleListId = "CommonCheckModuleList";
		/// <summary>
		/// Value is "AccruedPaysModuleList"; it does not contain "Calculation".
		/// </summary>
		public const string CalculationModuleListId = "AccruedPaysModuleList";
		public const string PaymentOrdersModuleListId = "PaymentOrdersModuleList";
		public const string OperationsExchangesModuleListId = "OperationsExchangesModuleList";
		public const string SMSModuleListId = "SMSModuleList";
		public const string ChatDialogsModuleListId = "ChatDialogsModuleList";
		public const string TpsEventsModuleListId = "TpsEventsModuleList";
		public const string PaymentRequestsModuleListId = "PaymentRequestsModuleList";
		public const string UserLogModuleListId = "UserLogModuleList";
		public const string WarehouseBalanceModuleListId = "WarehouseBalanceModuleList";
		public const string WarehouseDocumentsModuleListId = "WarehouseDocumentsModuleList";
		public const string WarehouseTablePartsModuleListId = "WarehouseTablePartsModuleList";
		public const string GeoVisorModuleListId = "GeoVisorModuleList";
		public const string ContractHistoryModuleListId = "ContractHistoryModuleList";
		public const string AccountsReceivableModuleListId = "AccountsReceivableModuleList";
	}
}
