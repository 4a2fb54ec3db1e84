/*
 * Holds the accounts receivable settings as static strings. Each one stays empty until Init fills
 * it through Base.Config.InitConfigurationValue, with "0" as the default. Init stops at the first
 * failed read and returns false with that read's error text. Readers such as
 * AutoCreateAccountsReceivable compare these strings with "1" or parse them as numbers, so Init
 * has to run before them.
 */
namespace DRADELIN.Base.AccountsReceivable
{
    /// <summary>
    /// Конфигурация
    /// </summary>
    public class Config
    {
        public const string AccountsReceivableTableName = "AccountsReceivable";

        /// <summary>
        /// Filled from the key "IsEnableAccountsReceivable", not from a key named after this field.
        /// Only the exact value "1" enables auto-creation.
        /// </summary>
        public static string IsEnableAutoCreateAccountsReceivable = "";
        /// <summary>
        /// Parsed as a decimal debt threshold. A value of zero or below turns off the sum
        /// condition.
        /// </summary>
        public static string SumAfterAccountsReceivableCreate = "";
        /// <summary>
        /// Parsed as a day count. A value of zero or below turns off the overdue condition.
        /// </summary>
        public static string CountDayOfOverdue = "";
        public static string DealTypeIdAccountsReceivable = "";
        public static string IsSyncSumDebit = "";
        public static string IsSyncSumDebitInClient = "";
        public static string IsFinishedWhenDebitComplete = "";
        /// <summary>
        /// Read by auto-creation only when IsSyncSumDebit is "1".
        /// </summary>
        public static string IsSyncSumDebitInContract = ""; 

        /// <summary>
        /// Метод инициализации конфигурации
        /// </summary>
        public static bool Init(out string exception)
        {
            // The out parameter must be set before any return. Each later call overwrites it, so
            // on success it holds whatever the last call wrote.
            exception = string.Empty;

            // The calls run in a fixed order. A failure leaves every later field with its previous
            // value.
            if (!Base.Config.InitConfigurationValue(
                key: "IsEnableAccountsReceivable",
                value: out IsEnableAutoCreateAccountsReceivable,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(DealTypeIdAccountsReceivable),
                value: out DealTypeIdAccountsReceivable,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(SumAfterAccountsReceivableCreate),
                value: out SumAfterAccountsReceivableCreate,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(CountDayOfOverdue),
                value: out CountDayOfOverdue,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(IsSyncSumDebit),
                value: out IsSyncSumDebit,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(IsSyncSumDebitInClient),
                value: out IsSyncSumDebitInClient,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(IsFinishedWhenDebitComplete),
                value: out IsFinishedWhenDebitComplete,
                defaultValue: "0",
                exception: out exception))
                return false;

            if (!Base.Config.InitConfigurationValue(
                key: nameof(IsSyncSumDebitInContract),
                value: out IsSyncSumDebitInContract,
                defaultValue: "0",
                exception: out exception))
                return false;

            // Reached only when all eight reads have succeeded.
            return true;
        }
    }
}
