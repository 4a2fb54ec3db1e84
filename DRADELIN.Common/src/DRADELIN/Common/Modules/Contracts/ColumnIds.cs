/*
 * Holds string identifiers for table columns as public constants, so modules can refer to a column
 * by name instead of repeating its id. The class has no state or logic; each value is fixed at
 * compile time and copied into any code that uses it.
 */
namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Идентификаторы столбцов модулей реализации (проданные, салон). Столбцы, общие с другими
    /// модулями договоров, несут те же id, что и там.
    /// </summary>
    public static class ColumnIds
    {
        public const string ClosedDatenSt = "317F0DB9-432F-40AB-84BB-83F5840ABDFA";
        public const string FullClientFI = "ea7298d3-100d-4a33-a85e-c27f6d2be9ad";
        public const string MoveToRealisationDateSt = "0450cb60-d2da-4064-a63d-b684a36a7bb0";
        public const string SaledDateSt = "82f50754-2155-4486-a00e-8ca5f36fa092";
        public const string BalanceBaseSumSt = "5497A4BD-86E5-4255-A8E1-D330CCB4E5F7";
        /// <summary>
        /// The current-contracts factory uses this same value, as a literal, for its "Проценты"
        /// column id. Changing it here does not change that literal.
        /// </summary>
        public const string OriginalPercentSumSt = "4f852b52-f53c-4bd6-a65e-9e0cee351d0b";
        public const string InSalonSumSt = "dbfed119-588d-465a-a60d-fbb96363ed1f";
        /// <summary>
        /// Matches, with the same upper-case letters, the literal id of the "До оплаты" column in
        /// the current-contracts factory. Keep the casing when copying the value.
        /// </summary>
        public const string DaysToPaymentSt = "D342CC31-A85E-42FC-B6F6-944620E12F35";
        /// <summary>
        /// Equal to the literal id of the "Оценка" column in the current-contracts factory. That
        /// column also uses this name as its sort key.
        /// </summary>
        public const string CollateralAssessedCost = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
        public const string PreSaleSummSt = "8DF64940-F8C4-421B-802D-DDE96FBC4327";
        public const string SaleSummSt = "af72c7a1-6b1a-443b-aa76-f5d1759b0dee";
        public const string FactSaleProfitSt = "f2779d6c-3940-4185-822d-3638eb992aab";
        public const string AutoExpensesSt = "8404473b-058a-44ff-8685-7880b63b2f22";
        public const string OtherExpensesSt = "5baef4db-c90b-42f6-827b-425c71e30d58";
        public const string ProfitRSt = "3c6bc7ec-73bc-4d64-b635-c37f504e26d5";
        public const string ProfitDSt = "9b14f40f-ce6a-461a-b431-07e59a68a091";
        public const string ProfitInSt = "544ca223-1a80-49e3-9e0b-a223f1b4091f";
        public const string ProfitOutSt = "d385f052-dbe4-4b63-ac04-7f93f3d583f4";
        public const string TotalProfitSt = "ca711fda-01ce-41bb-8d2b-d6899118d816";
        public const string RealisationClientFio = "19d93b1b-101b-4d35-a4b8-4194772f4f0e";
        public const string LeasingAvansesCountMonth = "bcd3065d-0261-41ec-9870-6c31da37bf7c";
        public const string LeasingActDate = "105febb1-1900-4cdd-ae5b-4379ebf72cee";
        public const string LeasingAmountOfFinancing = "3175e31a-86df-4a01-b20d-3d6a3dc1c957";
    }
}
