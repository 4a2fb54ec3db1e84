/*
 * Holds the money section's settings as static raw strings loaded from the shared configuration
 * store, with typed properties that parse them on demand. Init reads every key through
 * DRADELIN.Base.Config.InitConfigurationValue, gathers each failure's message into one error text
 * and returns true only when none failed. Until Init runs, each raw field keeps its declared
 * default. Flag properties treat exactly "1" as on, while list, number and enum properties parse
 * the raw text, some on every read and some once into a private cache. UpdateImportPaymentsRules
 * writes rule text back to the store and reruns Init, so the cached rule list is rebuilt on its
 * next read.
 */
using OBBELOR.Libs.Text;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Money.BonusCardTypes;
using DRADELIN.Base.Money.ImportPayments;
using DRADELIN.Base.Money.Peny;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Money
{
    /// <summary>
    /// All members are static, so every caller shares one set of values. A read before Init sees
    /// the field's declared default, and a read after a later Init call sees the newly loaded text.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Store key shared by the UseSortIndexCategory property and the read near the end of Init,
        /// so both address the same stored entry.
        /// </summary>
        private const string UseSortIndexCategoryKey = "UseSortIndexCategory";

        /// <summary>
        /// Raw comma-separated list, filled by Init from the key of the same name with an empty
        /// default.
        /// </summary>
        public static string DiscountRolesIdsString = "";

        public static List<string> DiscountRolesIds
        {
            // Builds a fresh list on every read. The comma split drops empty entries but trims
            // nothing: "3,,5" gives "3" and "5", while "3, 5" gives "3" and " 5". Null or empty
            // text skips the split and returns an empty list.
            get
            {
                var ids = new List<string>();
                if (!string.IsNullOrEmpty(DiscountRolesIdsString))
                {
                    ids = DiscountRolesIdsString.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                return ids;
            }
        }

        /// <summary>
        /// Raw flag text, loaded by Init with default "0", so the property below stays false until
        /// the store holds exactly "1".
        /// </summary>
        public static string EnableAddCalculationOnPaymentFormValue = "";

        public static bool EnableAddCalculationOnPaymentForm
        {
            // Only the exact text "1" counts as on; "true", " 1" or "01" all read as false.
            get { return EnableAddCalculationOnPaymentFormValue == "1"; }
        }

        /// <summary>
        /// Writes the given rules to the store one per line with ToStringLine, then runs Init,
        /// whose result and error become this method's result. Init nulls the parsed rule cache, so
        /// the next MoneyImportPaymentsRules read parses the new text. Passing null or an empty
        /// list stores an empty string. Because every other money setting is reread too, error can
        /// report failures that have nothing to do with the rules.
        /// </summary>
        public static bool UpdateImportPaymentsRules(List<ImportPaymentRule> rules, out string error)
        {
            error = "";
            string s = "";
            if (rules != null)
            {
                // Lines are joined with Environment.NewLine, and the parser splits them with
                // StringReader.ReadLine, which accepts "\r\n", "\n" or "\r", so the separator
                // round-trips. Two rules become lineA, a newline, then lineB, and that reads back
                // as two lines.
                s = string.Join(Environment.NewLine, rules.Select(x => x.ToStringLine()));
            }

            // Writes straight to the store. The static MoneyImportPaymentsRulesValue field keeps
            // its old text until Init below reads the key back.
            DRADELIN.Base.Config.SetConfigurationValue("MoneyImportPaymentsRulesValue", s);

            return Init(out error);
        }

        /// <summary>
        /// Raw flag for deposit operations on opened contracts. Init loads it with default "0", and
        /// the property below is true only for "1".
        /// </summary>
        public static string EnableDipositOperationsForOpenedContractsValue = "";

        public static bool EnableDipositOperationsForOpenedContracts
        {
            get { return EnableDipositOperationsForOpenedContractsValue == "1"; }
        }

        #region Начисление пени

        /// <summary>
        /// Raw penalty flag, read by Init from the key "EnableClientPenyValue" with default "0".
        /// </summary>
        public static string EnableClientPenyValue = "";

        public static bool EnableClientPeny
        {
            get
            {
                // Any text other than exactly "1" turns this off, including the empty declared
                // default before Init runs.
                if (EnableClientPenyValue != "1")
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Raw id list with an empty default in Init.
        /// </summary>
        public static string CalculatedPenyCategoriesIdsValue = "";

        public static List<long> CalculatedPenyCategoriesIds
        {
            // Reparsed by CommonTools.GetLongArray on every read with no cache, so it always
            // reflects the current raw text.
            get { return CommonTools.GetLongArray(CalculatedPenyCategoriesIdsValue); }
        }

        /// <summary>
        /// Raw text for the first of two percent and start-day pairs below; Init gives each of the
        /// four the default "0".
        /// </summary>
        public static string CalculatedPenyPercent1Value = "";

        public static decimal CalculatedPenyPercent1
        {
            // CommonTools.GetDecimal receives 0 as its second argument, and the text is reparsed
            // on every read.
            get { return CommonTools.GetDecimal(CalculatedPenyPercent1Value, 0); }
        }

        public static string CalculatedPenyPercent2Value = "";

        public static decimal CalculatedPenyPercent2
        {
            get { return CommonTools.GetDecimal(CalculatedPenyPercent2Value, 0); }
        }

        public static string StartDayAccrualPeny1Value = "";

        public static int StartDayAccrualPeny1
        {
            // Parsed on every read by CommonTools.GetInt with 0 as its second argument; the second
            // start day below follows the same rule.
            get { return CommonTools.GetInt(StartDayAccrualPeny1Value, 0); }
        }

        public static string StartDayAccrualPeny2Value = "";

        public static int StartDayAccrualPeny2
        {
            get { return CommonTools.GetInt(StartDayAccrualPeny2Value, 0); }
        }

        /// <summary>
        /// Raw comma list of legal status numbers. Unlike the other id lists, Init's default here
        /// is "0" rather than "".
        /// </summary>
        public static string PenyClientLegalStatusesValue = "";

        /// <summary>
        /// Converts each comma-separated entry with CommonTools.GetInt and casts it to
        /// ClientLegalStatusTypes, building a new list on each call. The split drops empty entries.
        /// The cast does not check that the number is a defined member of the enum. With Init's
        /// default "0" the text is not empty, so the result holds one entry parsed from "0".
        /// </summary>
        public static List<ClientLegalStatusTypes> GetPenyClientLegalStatuses()
        {
            var ret = new List<ClientLegalStatusTypes>();

            if (!string.IsNullOrEmpty(PenyClientLegalStatusesValue))
            {
                var ids = PenyClientLegalStatusesValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (var id in ids)
                {
                    ClientLegalStatusTypes curClientLegalStatus = (ClientLegalStatusTypes)CommonTools.GetInt(id, false);
                    ret.Add(curClientLegalStatus);
                }
            }

            return ret;
        }

        /// <summary>
        /// Raw accrual-type code, loaded by Init with default "0".
        /// </summary>
        public static string TypeAccrualPenyValue = "0";

        /// <summary>
        /// Lazy cache, where Undefined means the raw text has not yet been resolved.
        /// </summary>
        private static TypeAccrualPeny _typeAccrualPeny = TypeAccrualPeny.Undefined;

        public static TypeAccrualPeny TypeAccrualPeny
        {
            get
            {
                // The switch runs only while the cache is Undefined. Once resolved, the cached
                // value is returned without looking at the raw text again. "0" resolves to
                // PaymentTransaction. Any other text leaves the cache Undefined, so Undefined is
                // returned and the switch runs again on the next read.
                if (_typeAccrualPeny == TypeAccrualPeny.Undefined)
                {
                    string stringValue = TypeAccrualPenyValue;

                    switch (stringValue)
                    {
                        case "0":
                            _typeAccrualPeny = TypeAccrualPeny.PaymentTransaction;
                            break;
                    }
                }

                return _typeAccrualPeny;
            }
        }

        /// <summary>
        /// Raw calculation-method code, loaded by Init with default "0".
        /// </summary>
        public static string PenyCalculationMethodValue = "0";

        private static CalculationMethodPeny _penyCalculationMethod = CalculationMethodPeny.Undefined;

        public static CalculationMethodPeny PenyCalculationMethod
        {
            get
            {
                // "0" resolves to LastInterval and "1" to SumInterval, and the result is cached
                // for later reads. Other text returns Undefined and is rechecked on the next read.
                if (_penyCalculationMethod == CalculationMethodPeny.Undefined)
                {
                    string stringValue = PenyCalculationMethodValue;

                    switch (stringValue)
                    {
                        case "0":
                            _penyCalculationMethod = CalculationMethodPeny.LastInterval;
                            break;
                        case "1":
                            _penyCalculationMethod = CalculationMethodPeny.SumInterval;
                            break;
                    }
                }

                return _penyCalculationMethod;
            }
        }

        /// <summary>
        /// Raw taxable-sum code, loaded by Init with default "0".
        /// </summary>
        public static string TypeTaxableSumPenyValue = "0";

        private static TypeTaxableSum _typeTaxableSumPeny = TypeTaxableSum.Undefined;

        public static TypeTaxableSum TypeTaxableSumPeny
        {
            get
            {
                // "0" resolves to ToPayment and "1" to Total, with the same caching as the two
                // properties above. Any other text returns Undefined each time.
                if (_typeTaxableSumPeny == TypeTaxableSum.Undefined)
                {
                    string stringValue = TypeTaxableSumPenyValue;

                    switch (stringValue)
                    {
                        case "0":
                            _typeTaxableSumPeny = TypeTaxableSum.ToPayment;
                            break;
                        case "1":
                            _typeTaxableSumPeny = TypeTaxableSum.Total;
                            break;
                    }
                }

                return _typeTaxableSumPeny;
            }
        }

        #endregion

        #region Начисление бонусов

        /// <summary>
        /// Raw bonus flag, read by Init from the key "EnableClientBonusesValue" with default "0".
        /// </summary>
        public static string EnableClientBonusesValue = "";

        public static bool EnableClientBonuses
        {
            get
            {
                // As with penalties, only exactly "1" enables bonuses, and the empty pre-Init
                // default reads as false.
                if (EnableClientBonusesValue != "1")
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Raw flag with Init default "0", so the property below stays false until the store holds
        /// "1".
        /// </summary>
        public static string DisableInnerSourcesBonusesValue = "";

        public static bool DisableInnerSourcesBonuses
        {
            get
            {
                if (DisableInnerSourcesBonusesValue != "1")
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Raw flag with Init default "0". Like its neighbours, its property returns true only for
        /// the exact text "1".
        /// </summary>
        public static string DisableClientBonusesForLegalValue = "";

        public static bool DisableClientBonusesForLegal
        {
            get
            {
                if (DisableClientBonusesForLegalValue != "1")
                    return false;

                return true;
            }
        }

        public static string CalculatedBonusesCategoriesIdsValue = "";

        public static List<long> CalculatedBonusesCategoriesIds
        {
            // Reparsed on every read with no cache, unlike PartnerCategoriesIds below.
            get { return CommonTools.GetLongArray(CalculatedBonusesCategoriesIdsValue); }
        }

        /// <summary>
        /// Raw partner category list. Init clears _partnerCategoriesIds before rereading this key,
        /// so the next read parses the new text.
        /// </summary>
        public static string PartnerCategoriesIdsValue = "";
        /// <summary>
        /// Parsed cache, where null means the list must be rebuilt.
        /// </summary>
        private static List<long> _partnerCategoriesIds = null;

        public static List<long> PartnerCategoriesIds
        {
            get
            {
                // Parsed once into the cache. Later reads return the same list instance, so a
                // caller that adds or removes ids changes what every other caller sees until Init
                // clears the cache. Null or empty text gives an empty list without calling
                // GetLongArray.
                if (_partnerCategoriesIds == null)
                {
                    if (!string.IsNullOrEmpty(PartnerCategoriesIdsValue))
                    {
                        _partnerCategoriesIds = CommonTools.GetLongArray(PartnerCategoriesIdsValue);
                    }
                    else
                    {
                        _partnerCategoriesIds = new List<long>();
                    }
                }
                return _partnerCategoriesIds;
            }
        }

        public static string PaymentBonusesCategoriesIdsValue = "";

        public static List<long> PaymentBonusesCategoriesIds
        {
            // Reparsed on every read with no cache.
            get { return CommonTools.GetLongArray(PaymentBonusesCategoriesIdsValue); }
        }

        /// <summary>
        /// Raw text loaded by Init with default "0".
        /// </summary>
        public static string MaxBonusesPaymentPercentValue = "";

        public static decimal MaxBonusesPaymentPercent
        {
            get { return CommonTools.GetDecimal(MaxBonusesPaymentPercentValue, 0); }
        }

        public static string CalculatedBonusesPercentValue = "";

        /// <summary>
        /// Unlike the decimal settings above, this one is a double, parsed by CommonTools.GetDouble
        /// with 0 as its second argument on every read.
        /// </summary>
        public static double CalculatedBonusesPercent
        {
            get { return CommonTools.GetDouble(CalculatedBonusesPercentValue, 0); }
        }

        #endregion

        //последний выбранный пользователем филиал и использовать его при проведении плтажей, если включена настройка
        public static string UseCurrentUserFilialForPeyments = "";

        //отвечает за проверку ввода данных в чеки чтобы они совпадали с данными операции
        public static string EnableСashboxCheck = "";

        /// <summary>
        /// This field and the plain string settings after it up to RoundType have no typed wrapper
        /// here, so callers compare the text themselves. Init loads each of them from the key with
        /// the same name, most with default "0" and the import account, login, password and mail
        /// fields with "".
        /// </summary>
        public static string EnableEditUserDiscountInContract = "";

        public static string CreateAutoPayments = "";

        public static string CreateAutoPaymentsDefaultOn = "";

        public static string DivideAutoPaymentsForPeriods = "";

        /// <summary>
        /// DisableCashPoint below reads this field as well and is true only for "1".
        /// </summary>
        public static string DisableKassaOperaitons = "";

        public static string ImportPaymentsEnabled = "";

        public static string PaymentOperationCancelTypeAfterChangeContrcact = "";

        public static string ImportPaymentsDefaultPaymentCategoryId = "";

        public static string PartnerPaymentCategoryId = "";

        /// <summary>
        /// JSON text of the import account list. ImportPaymentsAccounts deserializes it on each
        /// read.
        /// </summary>
        public static string ImportPaymentsAccountsValue = "";

        public static string ImportPaymentsLogin = "";

        public static string ImportPaymentsPassword = "";

        /// <summary>
        /// The declared default is "0", but Init loads this key with default "". RoundTypeValue
        /// maps both of these to None.
        /// </summary>
        public static string RoundType = "0";
        /// <summary>
        /// Lazy cache, where Undefined means RoundType has not yet been resolved.
        /// </summary>
        private static RoundTypes _roundTypeValue = RoundTypes.Undefined;

        public static RoundTypes RoundTypeValue
        {
            get
            {
                if (_roundTypeValue == RoundTypes.Undefined)
                {
                    // "1" maps to To10, "2" to To50 and "3" to To100. "0", "" and any other text
                    // map to None. Every branch sets a value other than Undefined, so the first
                    // result is cached and RoundType is not consulted again.
                    switch (RoundType)
                    {
                        case "0":
                            _roundTypeValue = RoundTypes.None;
                            break;
                        case "1":
                            _roundTypeValue = RoundTypes.To10;
                            break;
                        case "2":
                            _roundTypeValue = RoundTypes.To50;
                            break;
                        case "3":
                            _roundTypeValue = RoundTypes.To100;
                            break;
                        default:
                            _roundTypeValue = RoundTypes.None;
                            break;
                    }
                }
                return _roundTypeValue;
            }
        }

        public static string ImportPaymentsMailService = "";

        public static List<ImportAccountSettings> ImportPaymentsAccounts
        {
            get
            {
                // Deserializes the JSON text with Newtonsoft on every read. Null or empty text
                // skips deserialization and returns an empty list.
                var bankAccounts = new List<ImportAccountSettings>();
                Exception ex;
                // When ExceptionsEater.TryCallDefault returns false, the result is replaced with a
                // new empty list, so a failed parse does not leave a partial value.
                if (!string.IsNullOrEmpty(ImportPaymentsAccountsValue) && !ExceptionsEater.TryCallDefault(() =>
                {
                    // The as cast yields null for any result that is not a
                    // List<ImportAccountSettings>. JSON text "null" deserializes to null without
                    // failing, so in that case the property returns null rather than an empty
                    // list.
                    bankAccounts = JsonConvert.DeserializeObject(ImportPaymentsAccountsValue, typeof(List<ImportAccountSettings>)) as List<ImportAccountSettings>;
                }, out ex))
                {
                    bankAccounts = new List<ImportAccountSettings>();
                }

                return bankAccounts;
            }
        }

        /// <summary>
        /// Init loads this from the key "PayBankPaymentWithOperationDate", not from a key that
        /// matches the field name, so look for the stored value under that key.
        /// </summary>
        public static string CreatePaymentsWithOperationDateValue = "";

        public static bool CreatePaymentsWithOperationDate
        {
            get { return CreatePaymentsWithOperationDateValue == "1"; }
        }

        public static string OperationOpenDateFromOpenContractValue = "";

        public static bool OperationOpenDateFromOpenContract
        {
            get { return OperationOpenDateFromOpenContractValue == "1"; }
        }

        public static string CreatePaymentsWithCalculationFilialValue = "";

        public static bool CreatePaymentsWithCalculationFilial
        {
            get { return CreatePaymentsWithCalculationFilialValue == "1"; }
        }

        /// <summary>
        /// This flag and the two that follow are each true only for exactly "1". Init gives each of
        /// them the default "0".
        /// </summary>
        public static string ExecutePaymentOperationOnServerValue = "";

        public static bool ExecutePaymentOperationOnServer
        {
            get { return ExecutePaymentOperationOnServerValue == "1"; }
        }

        public static string ExecuteCalculationOperationOnServerValue = "";

        public static bool ExecuteCalculationOperationOnServer
        {
            get { return ExecuteCalculationOperationOnServerValue == "1"; }
        }

        public static string ExecuteCancelOperationOnServerValue = "";

        public static bool ExecuteCancelOperationOnServer
        {
            get { return ExecuteCancelOperationOnServerValue == "1"; }
        }

        /// <summary>
        /// Raw flag with Init default "0", compared by its callers.
        /// </summary>
        public static string EnableOnlyTwoPaymentForMoneyMoveOperation = "";

        public static bool DisableCashPoint
        {
            get
            {
                // Derived from DisableKassaOperaitons: true only when that text is exactly "1".
                if (DisableKassaOperaitons != "1")
                    return false;

                return true;
            }
        }


        /// <summary>
        /// Raw source code number, loaded by Init with default "-1".
        /// </summary>
        public static string MoneyMoveDefaultSourceCode = "";

        public static SourceObject MoneyMoveDefaultSource
        {
            get {
                // Looked up on every read, with -1 passed to GetLong as its second argument. A
                // code of 0 or more goes to SourcesManager.GetSourceByCode, so "12" looks up
                // source 12. A negative result, such as Init's default "-1", returns null without
                // any lookup.
                long soruceCode = CommonTools.GetLong(MoneyMoveDefaultSourceCode, -1);
                if (soruceCode >= 0)
                {
                    return SourcesManager.GetSourceByCode(soruceCode);
                }

                return null;
            }
        }

        /// <summary>
        /// This field and the raw flags after it through DisableRigthNowPayments are each loaded by
        /// Init from the key with the same name, almost all with default "0".
        /// </summary>
        public static string EnableBonusCardChangeNotification = "";

        public static string RoundMoneyBonuses = "";

        public static string DefaultDontAddBonuses = "";

        public static string UseImprestOnlyWithTotalSum = "";

        public static string ShowDropDownListPromocodes = "";

        public static string AutoSetDebitorFlag = "";

        /// <summary>
        /// Init passes "1" as the default for this key, unlike the "0" its neighbours get.
        /// </summary>
        public static string AutoSetDiscountAndBonusFromTotalProfit = "";

        public static string CreateNotificationAfterChangeProfitType = "";

        public static string LinkSecondaryObjectWithDeposit = "";

        public static string UseStornoForDepositPayment = "";

        public static string SplitClientAccountForCompany = "";

        public static string LinkSecondaryObjectWithPrepaiment = "";

        public static string ViewOnlySummaryInOperationExchangeShortList = "";

        public static string NOTViewSummaryInOperationExchangeShortList = "";
        public static string SpliCalculationsPeriodTypeDefaultValue = "";

        public static int SpliCalculationsPeriodTypeDefault
        {
            get
            {
                // Reparsed on every read by CommonTools.GetInt with 0 as its second argument.
                return CommonTools.GetInt(SpliCalculationsPeriodTypeDefaultValue, 0);
            }
        }

        public static string DisableRigthNowPayments = "";

        /// <summary>
        /// No field backs this property. Each read and each write go straight to the store through
        /// the shared key, so a set takes effect at once without Init. A read is true only when the
        /// stored text is exactly "1", and the setter writes "1" or "0".
        /// </summary>
        public static bool UseSortIndexCategory
        {
            get { return DRADELIN.Base.Config.GetConfigurationValue(UseSortIndexCategoryKey) == "1"; }
            set { DRADELIN.Base.Config.SetConfigurationValue(UseSortIndexCategoryKey, value ? "1" : "0"); }
        }


        /// <summary>
        /// Raw import rule text, one rule per line. UpdateImportPaymentsRules writes it to the
        /// store, and Init reads it back.
        /// </summary>
        public static string MoneyImportPaymentsRulesValue = "";
        /// <summary>
        /// Parsed rule cache, where null means the list must be rebuilt. Init and
        /// ReloadMoneyImportPaymentsRules reset it.
        /// </summary>
        private static List<ImportPaymentRule> _moneyImportPaymentsRules = null;

        public static List<ImportPaymentRule> MoneyImportPaymentsRules
        {
            get
            {
                if (_moneyImportPaymentsRules == null)
                {
                    _moneyImportPaymentsRules = new List<ImportPaymentRule>();
                    if (!string.IsNullOrEmpty(MoneyImportPaymentsRulesValue))
                    {
                        StringReader tr = new StringReader(MoneyImportPaymentsRulesValue);
                        string line = null;
                        // Each line read by StringReader.ReadLine becomes an ImportPaymentRule.
                        // Only rules whose IsValid is true are kept, so unusable lines are skipped
                        // without failing the read.
                        while ((line = tr.ReadLine()) != null)
                        {
                            var rule = new ImportPaymentRule(line);
                            if (rule.IsValid)
                            {
                                _moneyImportPaymentsRules.Add(rule);
                            }
                        }
                    }
                }

                return _moneyImportPaymentsRules;
            }
        }

        /// <summary>
        /// Clears only the parsed cache, not the raw text, so the next read reparses the current
        /// MoneyImportPaymentsRulesValue. To pick up a changed stored value, Init must run first.
        /// </summary>
        public static void ReloadMoneyImportPaymentsRules()
        {
            _moneyImportPaymentsRules = null;
        }

        public static string MoneyMoveOperationRulesValue = "";
        /// <summary>
        /// Parsed cache of money move rules, where null means the list must be built from
        /// MoneyMoveOperationRulesValue.
        /// </summary>
        private static List<MoneyMoveOperationRule> _moneyMoveOperationRules = null;

        public static List<MoneyMoveOperationRule> MoneyMoveOperationRules
        {
            get
            {
                if (_moneyMoveOperationRules == null)
                {
                    _moneyMoveOperationRules = new List<MoneyMoveOperationRule>();
                    if (!string.IsNullOrEmpty(MoneyMoveOperationRulesValue))
                    {
                        StringReader tr = new StringReader(MoneyMoveOperationRulesValue);
                        string line = null;
                        // Unlike the import rules, every line becomes a MoneyMoveOperationRule
                        // with no validity filter, so a blank line between rules also yields a
                        // rule.
                        while ((line = tr.ReadLine()) != null)
                        {
                            var rule = new MoneyMoveOperationRule(line);
                            _moneyMoveOperationRules.Add(rule);
                        }
                    }
                }

                return _moneyMoveOperationRules;
            }
        }

        /// <summary>
        /// Starts as Default. Init replaces it only when reading its key succeeds.
        /// </summary>
        public static ActualPaymentSourceTypes DefaultPaymentSource = ActualPaymentSourceTypes.Default;

        /// <summary>
        /// Reads every money setting from the store into the raw fields, then configures
        /// BonusCardTypesFactory and DefaultPaymentSource. Each read that fails appends its message
        /// and a line break to error, and processing continues, so one bad key does not stop the
        /// rest. Returns true only when error stays empty; otherwise error gets a section prefix
        /// and false is returned.
        /// </summary>
        public static bool Init(out string error)
        {
            var res = false;

            error = "";
            string curError = "";

            // Cleared before the reads so that the next MoneyImportPaymentsRules and
            // PartnerCategoriesIds reads parse the freshly loaded text instead of the old cache.
            _moneyImportPaymentsRules = null;
            _partnerCategoriesIds = null;

            // Each call passes the store key, the target field, the default text and an error
            // slot. When it returns false, curError holds the message that is appended to error.
            if (!DRADELIN.Base.Config.InitConfigurationValue("PayBankPaymentWithOperationDate", out CreatePaymentsWithOperationDateValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("OperationOpenDateFromOpenContract", out OperationOpenDateFromOpenContractValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CreatePaymentsWithCalculationFilial", out CreatePaymentsWithCalculationFilialValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecutePaymentOperationOnServer", out ExecutePaymentOperationOnServerValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteCalculationOperationOnServer", out ExecuteCalculationOperationOnServerValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteCancelOperationOnServer", out ExecuteCancelOperationOnServerValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DisableKassaOperaitons", out DisableKassaOperaitons, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsEnabled", out ImportPaymentsEnabled, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentOperationCancelTypeAfterChangeContrcact", out PaymentOperationCancelTypeAfterChangeContrcact, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsDefaultPaymentCategoryId", out ImportPaymentsDefaultPaymentCategoryId, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PartnerPaymentCategoryId", out PartnerPaymentCategoryId, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsAccountsValue", out ImportPaymentsAccountsValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsLogin", out ImportPaymentsLogin, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsPassword", out ImportPaymentsPassword, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ImportPaymentsMailService", out ImportPaymentsMailService, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            // Default "" here, which RoundTypeValue maps to None like "0".
            if (!DRADELIN.Base.Config.InitConfigurationValue("RoundType", out RoundType, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DisableRigthNowPayments", out DisableRigthNowPayments, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableСashboxCheck", out EnableСashboxCheck, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableEditUserDiscountInContract", out EnableEditUserDiscountInContract, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CreateAutoPayments", out CreateAutoPayments, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CreateAutoPaymentsDefaultOn", out CreateAutoPaymentsDefaultOn, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DivideAutoPaymentsForPeriods", out DivideAutoPaymentsForPeriods, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableOnlyTwoPaymentForMoneyMoveOperation", out EnableOnlyTwoPaymentForMoneyMoveOperation, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            // Default "-1", so MoneyMoveDefaultSource returns null until a code of 0 or more is
            // stored.
            if (!DRADELIN.Base.Config.InitConfigurationValue("MoneyMoveDefaultSourceCode", out MoneyMoveDefaultSourceCode, "-1", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableBonusCardChangeNotification", out EnableBonusCardChangeNotification, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("RoundMoneyBonuses", out RoundMoneyBonuses, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DefaultDontAddBonuses", out DefaultDontAddBonuses, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("UseImprestOnlyWithTotalSum", out UseImprestOnlyWithTotalSum, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ShowDropDownListPromocodes", out ShowDropDownListPromocodes, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoSetDebitorFlag", out AutoSetDebitorFlag, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoSetDiscountAndBonusFromTotalProfit", out AutoSetDiscountAndBonusFromTotalProfit, "1", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CreateNotificationAfterChangeProfitType", out CreateNotificationAfterChangeProfitType, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("SplitClientAccountForCompany", out SplitClientAccountForCompany, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("LinkSecondaryObjectWithDeposit", out LinkSecondaryObjectWithDeposit, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("UseStornoForDepositPayment", out UseStornoForDepositPayment, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("LinkSecondaryObjectWithPrepaiment", out LinkSecondaryObjectWithPrepaiment, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ViewOnlySummaryInOperationExchangeShortList", out ViewOnlySummaryInOperationExchangeShortList, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("NOTViewSummaryInOperationExchangeShortList", out NOTViewSummaryInOperationExchangeShortList, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("SpliCalculationsPeriodTypeDefaultValue", out SpliCalculationsPeriodTypeDefaultValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableClientBonusesValue", out EnableClientBonusesValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableClientPenyValue", out EnableClientPenyValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CalculatedPenyCategoriesIdsValue", out CalculatedPenyCategoriesIdsValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CalculatedPenyPercent1Value", out CalculatedPenyPercent1Value, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CalculatedPenyPercent2Value", out CalculatedPenyPercent2Value, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("StartDayAccrualPeny1Value", out StartDayAccrualPeny1Value, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("StartDayAccrualPeny2Value", out StartDayAccrualPeny2Value, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("TypeAccrualPenyValue", out TypeAccrualPenyValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PenyCalculationMethodValue", out PenyCalculationMethodValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("TypeTaxableSumPenyValue", out TypeTaxableSumPenyValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            // Default "0" rather than "", so GetPenyClientLegalStatuses returns one entry when
            // nothing else is stored.
            if (!DRADELIN.Base.Config.InitConfigurationValue("PenyClientLegalStatusesValue", out PenyClientLegalStatusesValue, "0", out curError))
            {
                error = error + curError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DisableInnerSourcesBonusesValue", out DisableInnerSourcesBonusesValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableDipositOperationsForOpenedContractsValue", out EnableDipositOperationsForOpenedContractsValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableAddCalculationOnPaymentFormValue", out EnableAddCalculationOnPaymentFormValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DiscountRolesIdsString", out DiscountRolesIdsString, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DisableClientBonusesForLegalValue", out DisableClientBonusesForLegalValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CalculatedBonusesCategoriesIdsValue", out CalculatedBonusesCategoriesIdsValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PartnerCategoriesIdsValue", out PartnerCategoriesIdsValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("PaymentBonusesCategoriesIdsValue", out PaymentBonusesCategoriesIdsValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("MaxBonusesPaymentPercentValue", out MaxBonusesPaymentPercentValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("CalculatedBonusesPercentValue", out CalculatedBonusesPercentValue, "0", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            // Read after the caches were cleared at the top, so the next MoneyImportPaymentsRules
            // read parses this value.
            if (!DRADELIN.Base.Config.InitConfigurationValue("MoneyImportPaymentsRulesValue", out MoneyImportPaymentsRulesValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("MoneyMoveOperationRulesValue", out MoneyMoveOperationRulesValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }

            #region BonusCardTypesValue

            string bonusCardTypesValue = "";
            // No field keeps this raw value. It is handed straight to the factory below.
            if (!DRADELIN.Base.Config.InitConfigurationValue("BonusCardTypesValue", out bonusCardTypesValue, "", out curError))
            {
                error = error + curError + Environment.NewLine;
            }
            // Runs even when the read above failed, with whatever text bonusCardTypesValue then
            // holds.
            BonusCardTypesFactory.Init(bonusCardTypesValue);

            #endregion

            #region DefaultPaymentSource

            string defaultPaymentSourceCode = "DefaultPaymentSource";
            string defaultPaymentSource = "";
            // On a failed read, DefaultPaymentSource keeps its previous value, which is Default on
            // the first run.
            if (!DRADELIN.Base.Config.InitConfigurationValue(defaultPaymentSourceCode, out defaultPaymentSource, "-1", out curError))
            {
                error = error + curError + Environment.NewLine;
            }
            else
            {
                // The text is parsed by GetInt with -1 as its second argument and converted with
                // ToEnumValue.
                DefaultPaymentSource = CommonTools.GetInt(defaultPaymentSource, -1).ToEnumValue<ActualPaymentSourceTypes>();
            }
            
            #endregion

            #region UseSortIndexCategory

            string useSortIndexCategory = "";
            // This overload returns text instead of a bool, and that text is appended to error
            // directly, so any non-empty return makes Init fail. The value it reads is dropped
            // because the UseSortIndexCategory property reads the store itself.
            error = error + DRADELIN.Base.Config.InitConfigurationValue(UseSortIndexCategoryKey, out useSortIndexCategory, "0");

            #endregion

            // res stays false whenever any read added text to error.
            if (string.IsNullOrEmpty(error))
                res = true;

            // Labels the gathered messages as coming from the money settings.
            if (!string.IsNullOrEmpty(error))
                error = "Деньги:" + error;
            
            return res;
        }


    }
}
