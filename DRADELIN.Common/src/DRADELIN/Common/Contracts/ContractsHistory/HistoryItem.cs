/*
 * Maps one contract history row to properties and back. LoadAdditionalFields reads every column by
 * name through small converters that turn NULL into 0, an empty string or MinSystemDate.
 * AddAdditionalFields and UpdateAdditionalFields both call AddColumns, so inserts and updates send
 * the same parameters, with strings defaulted to "" and dates raised to at least MinSystemDate.
 * Together these keep a round trip stable: a row read with NULLs is saved back as defaults, not as
 * NULLs. The IBaseObject members expose the row under the ContractHistoryItem type, with
 * AccountDate as its date.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.FinTech.PaymentGraph;

namespace DRADELIN.Common.Contracts.ContractsHistory
{
    /// <summary>
    /// Запись истории договора: снимок показателей договора на дату учёта (AccountDate), одна
    /// строка таблицы lombardContractHistory на договор и день; колонки названы как свойства.
    /// </summary>
    public class HistoryItem : SmartTask, IBaseObject, IBaseObject<long>
    {
        /// <summary>
        /// "new" hides the base TableName; GetTableName returns this value, so base data access
        /// uses this table.
        /// </summary>
        public new static string TableName = "lombardContractHistory";

        /// <summary>
        /// An object created with this constructor starts with the defaults given by the property
        /// initializers, so every date is MinSystemDate and every string is "".
        /// </summary>
        public HistoryItem() { }
        /// <summary>
        /// The id and transaction are passed to the base constructor, which fills the object from
        /// that id.
        /// </summary>
        public HistoryItem(long id) : base(id) { }
        public HistoryItem(long id, IDbTransaction transaction) : base(id, transaction) { }
        /// <summary>
        /// This constructor builds the item from an existing task object through the base
        /// constructor.
        /// </summary>
        public HistoryItem(OBBELOR.Libs.Services.Tasks.Task task) : base(task) { }

        protected override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// Date properties default to MinSystemDate rather than DateTime.MinValue, matching what
        /// ToDate returns for NULL.
        /// </summary>
        public DateTime AccountDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public long ContractId { get; set; }
        public DateTime CreationDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string ContractNumber { get; set; } = "";
        /// <summary>
        /// The state is stored as an int column and cast to the enum on read; a NULL column reads
        /// as the enum value 0.
        /// </summary>
        public DogovorState ContractState { get; set; }
        public long FilialId { get; set; }
        public string FilialRegionName { get; set; } = "";
        public long CompanyId { get; set; }
        public string FamilyCode { get; set; } = "";
        public string PackTitle { get; set; } = "";
        public string ContractSource { get; set; } = "";
        public long ContractClientId { get; set; }
        public string ContractClientName { get; set; } = "";
        public DateTime PaymentDateSt { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public long DaysToPaymentSt { get; set; }
        /// <summary>
        /// The graph type is stored as an int, like ContractState.
        /// </summary>
        public PaymentGraphTypes PaymentGraphType { get; set; }
        /// <summary>
        /// The column is read through ToDecimal and then cast to double, so 12.5 in the database
        /// becomes 12.5 here.
        /// </summary>
        public double PercentDiscount { get; set; }
        public long FullCloseMinMonth { get; set; }
        public long CountOpenedDaysSt { get; set; }
        public decimal OriginalContractSumSt { get; set; }
        public decimal CollateralAssessedCost { get; set; }
        public decimal OriginalPercentSumSt { get; set; }
        public decimal TotalSumByGraphSt { get; set; }
        public decimal BaseSumByGraphSt { get; set; }
        public decimal PercentSumByGraphSt { get; set; }
        public decimal CurrentToPaymentTotalSumSt { get; set; }
        public decimal CurrentToPaymentBaseAndPercentSumSt { get; set; }
        public decimal CurrentToPaymentBaseSumSt { get; set; }
        public decimal CurrentToPaymentPercentSumSt { get; set; }
        public decimal CurrentToPaymentPenySumSt { get; set; }
        public decimal CurrentToPaymentAdditionalServicesSumSt { get; set; }
        public decimal BalanceBaseSumSt { get; set; }
        public decimal TotalBalanceSumSt { get; set; }
        public DateTime LastPaymentDateTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public decimal TotalCloseSumSt { get; set; }
        public decimal OperationBalanceSumSt { get; set; }
        public decimal CurrentCalculationsDebitSumSt { get; set; }
        public decimal DebitTotalSumSt { get; set; }
        public decimal DebitBaseSumSt { get; set; }
        public decimal DebitPercentSumSt { get; set; }
        public decimal DebitPenySumSt { get; set; }
        public decimal DebitAdditionalServicesSumSt { get; set; }
        /// <summary>Резерв по телу договора на дату записи.</summary>
        public decimal BaseSumReserved { get; set; }
        public decimal PaydBaseSumSt { get; set; }
        public decimal PaydPercentSumSt { get; set; }
        public decimal PaydPenySumSt { get; set; }
        public decimal PaydFineSumSt { get; set; }
        public decimal PaydAddServicesSumSt { get; set; }
        public decimal PaydTotalSumSt { get; set; }
        public decimal ProfitInSt { get; set; }
        public decimal ProfitOutSt { get; set; }
        public decimal TotalProfitSt { get; set; }
        /// <summary>
        /// The flag is written as a bool parameter and read back as a long compared with 0; true is
        /// stored and read as 1, so it survives a round trip.
        /// </summary>
        public bool IsEmptyAttorney { get; set; }
        /// <summary>
        /// The column is read as a long and cast to int.
        /// </summary>
        public int TarifLen { get; set; }
        public int TotalMonths { get; set; }
        /// <summary>
        /// The column is read as a decimal and converted to double, like PercentDiscount.
        /// </summary>
        public double TarifPercent { get; set; }
        public string CollateralField1 { get; set; } = "";
        public string CollateralField2 { get; set; } = "";
        public string CollateralField3 { get; set; } = "";
        public string CollateralField6 { get; set; } = "";
        public string CollateralField7 { get; set; } = "";
        public string SubAttr1 { get; set; } = "";
        public string SubAttr2 { get; set; } = "";
        public string SubAttr3 { get; set; } = "";
        public string CustomAttribute1 { get; set; } = "";
        public string CustomAttribute2 { get; set; } = "";
        public string CustomAttribute3 { get; set; } = "";
        public string CustomAttribute4 { get; set; } = "";
        public string CustomAttribute5 { get; set; } = "";
        public string CustomAttribute6 { get; set; } = "";
        public string CustomAttribute7 { get; set; } = "";
        public string CustomAttribute8 { get; set; } = "";
        public string CustomAttribute9 { get; set; } = "";
        public string CustomAttribute10 { get; set; } = "";
        public string CustomCode1 { get; set; } = "";
        public string CustomCode2 { get; set; } = "";

        /// <summary>Филиал договора из буфера филиалов; null, если его там нет.</summary>
        public Filial Filial => FilialId > 0 && DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(FilialId) ? DRADELIN.Base.Filials.Config.FilialsBuffer[FilialId] : null;

        /// <summary>Компания договора из буфера компаний; null, если её там нет.</summary>
        public Company Company => CompanyId > 0 && DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(CompanyId) ? DRADELIN.Base.Companies.Config.CompaniesBuffer[CompanyId] : null;

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // The base fields are loaded first. Each named column below must exist in the reader,
            // because SqlDataReader throws for an unknown name.
            base.LoadAdditionalFields(reader);
            // A NULL AccountDate reads as MinSystemDate, not as an exception.
            AccountDate = ToDate(reader["AccountDate"]);
            ContractId = ToLong(reader["ContractId"]);
            CreationDate = ToDate(reader["CreationDate"]);
            ContractNumber = ToText(reader["ContractNumber"]);
            // NULL becomes 0 through ToLong and is then cast through int to the enum.
            ContractState = (DogovorState)(int)ToLong(reader["ContractState"]);
            FilialId = ToLong(reader["FilialId"]);
            FilialRegionName = ToText(reader["FilialRegionName"]);
            CompanyId = ToLong(reader["CompanyId"]);
            FamilyCode = ToText(reader["FamilyCode"]);
            PackTitle = ToText(reader["PackTitle"]);
            ContractSource = ToText(reader["ContractSource"]);
            ContractClientId = ToLong(reader["ContractClientId"]);
            ContractClientName = ToText(reader["ContractClientName"]);
            PaymentDateSt = ToDate(reader["PaymentDateSt"]);
            DaysToPaymentSt = ToLong(reader["DaysToPaymentSt"]);
            PaymentGraphType = (PaymentGraphTypes)(int)ToLong(reader["PaymentGraphType"]);
            // The decimal is cast to double, so very small fractional digits can round.
            PercentDiscount = (double)ToDecimal(reader["PercentDiscount"]);
            FullCloseMinMonth = ToLong(reader["FullCloseMinMonth"]);
            CountOpenedDaysSt = ToLong(reader["CountOpenedDaysSt"]);
            OriginalContractSumSt = ToDecimal(reader["OriginalContractSumSt"]);
            CollateralAssessedCost = ToDecimal(reader["CollateralAssessedCost"]);
            OriginalPercentSumSt = ToDecimal(reader["OriginalPercentSumSt"]);
            TotalSumByGraphSt = ToDecimal(reader["TotalSumByGraphSt"]);
            BaseSumByGraphSt = ToDecimal(reader["BaseSumByGraphSt"]);
            PercentSumByGraphSt = ToDecimal(reader["PercentSumByGraphSt"]);
            CurrentToPaymentTotalSumSt = ToDecimal(reader["CurrentToPaymentTotalSumSt"]);
            CurrentToPaymentBaseAndPercentSumSt = ToDecimal(reader["CurrentToPaymentBaseAndPercentSumSt"]);
            CurrentToPaymentBaseSumSt = ToDecimal(reader["CurrentToPaymentBaseSumSt"]);
            CurrentToPaymentPercentSumSt = ToDecimal(reader["CurrentToPaymentPercentSumSt"]);
            CurrentToPaymentPenySumSt = ToDecimal(reader["CurrentToPaymentPenySumSt"]);
            CurrentToPaymentAdditionalServicesSumSt = ToDecimal(reader["CurrentToPaymentAdditionalServicesSumSt"]);
            BalanceBaseSumSt = ToDecimal(reader["BalanceBaseSumSt"]);
            TotalBalanceSumSt = ToDecimal(reader["TotalBalanceSumSt"]);
            LastPaymentDateTime = ToDate(reader["LastPaymentDateTime"]);
            TotalCloseSumSt = ToDecimal(reader["TotalCloseSumSt"]);
            OperationBalanceSumSt = ToDecimal(reader["OperationBalanceSumSt"]);
            CurrentCalculationsDebitSumSt = ToDecimal(reader["CurrentCalculationsDebitSumSt"]);
            DebitTotalSumSt = ToDecimal(reader["DebitTotalSumSt"]);
            DebitBaseSumSt = ToDecimal(reader["DebitBaseSumSt"]);
            DebitPercentSumSt = ToDecimal(reader["DebitPercentSumSt"]);
            DebitPenySumSt = ToDecimal(reader["DebitPenySumSt"]);
            DebitAdditionalServicesSumSt = ToDecimal(reader["DebitAdditionalServicesSumSt"]);
            BaseSumReserved = ToDecimal(reader["BaseSumReserved"]);
            PaydBaseSumSt = ToDecimal(reader["PaydBaseSumSt"]);
            PaydPercentSumSt = ToDecimal(reader["PaydPercentSumSt"]);
            PaydPenySumSt = ToDecimal(reader["PaydPenySumSt"]);
            PaydFineSumSt = ToDecimal(reader["PaydFineSumSt"]);
            PaydAddServicesSumSt = ToDecimal(reader["PaydAddServicesSumSt"]);
            PaydTotalSumSt = ToDecimal(reader["PaydTotalSumSt"]);
            ProfitInSt = ToDecimal(reader["ProfitInSt"]);
            ProfitOutSt = ToDecimal(reader["ProfitOutSt"]);
            TotalProfitSt = ToDecimal(reader["TotalProfitSt"]);
            // Any nonzero stored value counts as true. For example, 1 gives true and 0 or NULL
            // gives false.
            IsEmptyAttorney = ToLong(reader["IsEmptyAttorney"]) != 0;
            // The long is narrowed to int.
            TarifLen = (int)ToLong(reader["TarifLen"]);
            TotalMonths = (int)ToLong(reader["TotalMonths"]);
            TarifPercent = (double)ToDecimal(reader["TarifPercent"]);
            CollateralField1 = ToText(reader["CollateralField1"]);
            CollateralField2 = ToText(reader["CollateralField2"]);
            CollateralField3 = ToText(reader["CollateralField3"]);
            CollateralField6 = ToText(reader["CollateralField6"]);
            CollateralField7 = ToText(reader["CollateralField7"]);
            SubAttr1 = ToText(reader["SubAttr1"]);
            SubAttr2 = ToText(reader["SubAttr2"]);
            SubAttr3 = ToText(reader["SubAttr3"]);
            CustomAttribute1 = ToText(reader["CustomAttribute1"]);
            CustomAttribute2 = ToText(reader["CustomAttribute2"]);
            CustomAttribute3 = ToText(reader["CustomAttribute3"]);
            CustomAttribute4 = ToText(reader["CustomAttribute4"]);
            CustomAttribute5 = ToText(reader["CustomAttribute5"]);
            CustomAttribute6 = ToText(reader["CustomAttribute6"]);
            CustomAttribute7 = ToText(reader["CustomAttribute7"]);
            CustomAttribute8 = ToText(reader["CustomAttribute8"]);
            CustomAttribute9 = ToText(reader["CustomAttribute9"]);
            CustomAttribute10 = ToText(reader["CustomAttribute10"]);
            CustomCode1 = ToText(reader["CustomCode1"]);
            CustomCode2 = ToText(reader["CustomCode2"]);
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // The base parameters are added first, and AddColumns then adds this table's columns.
            base.AddAdditionalFields(cmd);
            AddColumns(cmd);
        }

        /// <summary>
        /// Insert and update write the same columns.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // The base parameters are added first, and then the same set that an insert uses.
            base.UpdateAdditionalFields(cmd);
            AddColumns(cmd);
        }

        private void AddColumns(SqlCommand cmd)
        {
            // Each parameter name matches its column name, which matches the property name. Dates
            // go through NotBelowMin, so a default DateTime is stored as MinSystemDate.
            cmd.Parameters.AddWithValue("@AccountDate", NotBelowMin(AccountDate));
            cmd.Parameters.AddWithValue("@ContractId", ContractId);
            cmd.Parameters.AddWithValue("@CreationDate", NotBelowMin(CreationDate));
            // Null strings are sent as "", so these columns never receive NULL from this class.
            cmd.Parameters.AddWithValue("@ContractNumber", ContractNumber ?? "");
            // Enums are sent as ints, which LoadAdditionalFields casts back.
            cmd.Parameters.AddWithValue("@ContractState", (int)ContractState);
            cmd.Parameters.AddWithValue("@FilialId", FilialId);
            cmd.Parameters.AddWithValue("@FilialRegionName", FilialRegionName ?? "");
            cmd.Parameters.AddWithValue("@CompanyId", CompanyId);
            cmd.Parameters.AddWithValue("@FamilyCode", FamilyCode ?? "");
            cmd.Parameters.AddWithValue("@PackTitle", PackTitle ?? "");
            cmd.Parameters.AddWithValue("@ContractSource", ContractSource ?? "");
            cmd.Parameters.AddWithValue("@ContractClientId", ContractClientId);
            cmd.Parameters.AddWithValue("@ContractClientName", ContractClientName ?? "");
            cmd.Parameters.AddWithValue("@PaymentDateSt", NotBelowMin(PaymentDateSt));
            cmd.Parameters.AddWithValue("@DaysToPaymentSt", DaysToPaymentSt);
            cmd.Parameters.AddWithValue("@PaymentGraphType", (int)PaymentGraphType);
            cmd.Parameters.AddWithValue("@PercentDiscount", PercentDiscount);
            cmd.Parameters.AddWithValue("@FullCloseMinMonth", FullCloseMinMonth);
            cmd.Parameters.AddWithValue("@CountOpenedDaysSt", CountOpenedDaysSt);
            cmd.Parameters.AddWithValue("@OriginalContractSumSt", OriginalContractSumSt);
            cmd.Parameters.AddWithValue("@CollateralAssessedCost", CollateralAssessedCost);
            cmd.Parameters.AddWithValue("@OriginalPercentSumSt", OriginalPercentSumSt);
            cmd.Parameters.AddWithValue("@TotalSumByGraphSt", TotalSumByGraphSt);
            cmd.Parameters.AddWithValue("@BaseSumByGraphSt", BaseSumByGraphSt);
            cmd.Parameters.AddWithValue("@PercentSumByGraphSt", PercentSumByGraphSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentTotalSumSt", CurrentToPaymentTotalSumSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentBaseAndPercentSumSt", CurrentToPaymentBaseAndPercentSumSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentBaseSumSt", CurrentToPaymentBaseSumSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentPercentSumSt", CurrentToPaymentPercentSumSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentPenySumSt", CurrentToPaymentPenySumSt);
            cmd.Parameters.AddWithValue("@CurrentToPaymentAdditionalServicesSumSt", CurrentToPaymentAdditionalServicesSumSt);
            cmd.Parameters.AddWithValue("@BalanceBaseSumSt", BalanceBaseSumSt);
            cmd.Parameters.AddWithValue("@TotalBalanceSumSt", TotalBalanceSumSt);
            // LastPaymentDateTime is raised to at least MinSystemDate, like the other dates.
            cmd.Parameters.AddWithValue("@LastPaymentDateTime", NotBelowMin(LastPaymentDateTime));
            cmd.Parameters.AddWithValue("@TotalCloseSumSt", TotalCloseSumSt);
            cmd.Parameters.AddWithValue("@OperationBalanceSumSt", OperationBalanceSumSt);
            cmd.Parameters.AddWithValue("@CurrentCalculationsDebitSumSt", CurrentCalculationsDebitSumSt);
            cmd.Parameters.AddWithValue("@DebitTotalSumSt", DebitTotalSumSt);
            cmd.Parameters.AddWithValue("@DebitBaseSumSt", DebitBaseSumSt);
            cmd.Parameters.AddWithValue("@DebitPercentSumSt", DebitPercentSumSt);
            cmd.Parameters.AddWithValue("@DebitPenySumSt", DebitPenySumSt);
            cmd.Parameters.AddWithValue("@DebitAdditionalServicesSumSt", DebitAdditionalServicesSumSt);
            cmd.Parameters.AddWithValue("@BaseSumReserved", BaseSumReserved);
            cmd.Parameters.AddWithValue("@PaydBaseSumSt", PaydBaseSumSt);
            cmd.Parameters.AddWithValue("@PaydPercentSumSt", PaydPercentSumSt);
            cmd.Parameters.AddWithValue("@PaydPenySumSt", PaydPenySumSt);
            cmd.Parameters.AddWithValue("@PaydFineSumSt", PaydFineSumSt);
            cmd.Parameters.AddWithValue("@PaydAddServicesSumSt", PaydAddServicesSumSt);
            cmd.Parameters.AddWithValue("@PaydTotalSumSt", PaydTotalSumSt);
            cmd.Parameters.AddWithValue("@ProfitInSt", ProfitInSt);
            cmd.Parameters.AddWithValue("@ProfitOutSt", ProfitOutSt);
            cmd.Parameters.AddWithValue("@TotalProfitSt", TotalProfitSt);
            // The bool is sent as is, and LoadAdditionalFields turns the stored 1 or 0 back into
            // true or false through ToLong.
            cmd.Parameters.AddWithValue("@IsEmptyAttorney", IsEmptyAttorney);
            cmd.Parameters.AddWithValue("@TarifLen", TarifLen);
            cmd.Parameters.AddWithValue("@TotalMonths", TotalMonths);
            cmd.Parameters.AddWithValue("@TarifPercent", TarifPercent);
            cmd.Parameters.AddWithValue("@CollateralField1", CollateralField1 ?? "");
            cmd.Parameters.AddWithValue("@CollateralField2", CollateralField2 ?? "");
            cmd.Parameters.AddWithValue("@CollateralField3", CollateralField3 ?? "");
            cmd.Parameters.AddWithValue("@CollateralField6", CollateralField6 ?? "");
            cmd.Parameters.AddWithValue("@CollateralField7", CollateralField7 ?? "");
            cmd.Parameters.AddWithValue("@SubAttr1", SubAttr1 ?? "");
            cmd.Parameters.AddWithValue("@SubAttr2", SubAttr2 ?? "");
            cmd.Parameters.AddWithValue("@SubAttr3", SubAttr3 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute1", CustomAttribute1 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute2", CustomAttribute2 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute3", CustomAttribute3 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute4", CustomAttribute4 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute5", CustomAttribute5 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute6", CustomAttribute6 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute7", CustomAttribute7 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute8", CustomAttribute8 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute9", CustomAttribute9 ?? "");
            cmd.Parameters.AddWithValue("@CustomAttribute10", CustomAttribute10 ?? "");
            cmd.Parameters.AddWithValue("@CustomCode1", CustomCode1 ?? "");
            cmd.Parameters.AddWithValue("@CustomCode2", CustomCode2 ?? "");
        }

        /// <summary>
        /// The base object id is the row id, so each day's history row has its own id.
        /// </summary>
        public long BaseObjectId => Id;
        public BaseObjectTypes BaseObjectType => BaseObjectTypes.ContractHistoryItem;
        /// <summary>
        /// Номер договора и дата записи истории.
        /// </summary>
        public string BaseObjectName => "Договор №" + ContractNumber + " на " + AccountDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
        /// <summary>
        /// The object's date is the accounting date of the snapshot, not CreationDate.
        /// </summary>
        public DateTime BaseObjectDate => AccountDate;

        /// <summary>
        /// Any date earlier than MinSystemDate is raised to it; later dates pass through unchanged.
        /// </summary>
        private static DateTime NotBelowMin(DateTime value) { return value < OBBELOR.Libs.DateTime2.MinSystemDate ? OBBELOR.Libs.DateTime2.MinSystemDate : value; }
        /// <summary>
        /// NULL or DBNull gives 0, and any other value goes through Convert.ToInt64, so true
        /// becomes 1 and "5" becomes 5.
        /// </summary>
        private static long ToLong(object value) { return value == null || value is DBNull ? 0 : Convert.ToInt64(value); }
        /// <summary>
        /// NULL or DBNull gives 0m, and any other value goes through Convert.ToDecimal.
        /// </summary>
        private static decimal ToDecimal(object value) { return value == null || value is DBNull ? 0 : Convert.ToDecimal(value); }
        /// <summary>
        /// NULL or DBNull gives "", so text properties read from the database are never null.
        /// </summary>
        private static string ToText(object value) { return value == null || value is DBNull ? "" : Convert.ToString(value); }
        /// <summary>
        /// NULL or DBNull gives MinSystemDate, and any other value goes through Convert.ToDateTime.
        /// </summary>
        private static DateTime ToDate(object value) { return value == null || value is DBNull ? OBBELOR.Libs.DateTime2.MinSystemDate : Convert.ToDateTime(value); }
    }
}
