/*
 * Represents an investor backed by an Item. Its tariff settings are packed in one
 * semicolon-separated string in property 8, which is parsed on construction and rewritten after
 * each setter. Balances and related lists are read from the database on first access and cached in
 * fields until ResetData clears them. GetDetailPercent picks a routine by tariff that maps the
 * dates where the balance changes after the last accrual, and DetailPercentFillAllDays expands
 * that map to every day with its percent. CreateDetailInvestPercentPay records such a total as a
 * calculation, while CalculatePercent accrues the percent for one contract summ as a payment.
 */
namespace DRADELIN.Base.Investors
{
    using OBBELOR.Libs;
    using OBBELOR.Libs.Services.Tasks;
    using OBBELOR.Libs.Text;
    using Tortalor.Aquilon2.Core;
    using static Tortalor.Aquilon2.Core.BaseInfo;
    using Tortalor.KORM;
    using LANBEREX.Fields;
    using Microsoft.VisualBasic;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Web.UI;
    using DRADELIN.Base;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.Common;
    using DRADELIN.Base.Common.CoreLink;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.Utils.Exceptions;
    using DRADELIN.Base.Companies;
    using DRADELIN.Base.Contracts;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Sources;
    using DRADELIN.Base.Users;
    using DRADELIN.Base.Utils;
    using DRADELIN.Logging;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.BaseContracts;

    public class Investor : CoreValues
    {
        /// <summary>
        /// Contracts referenced by the calculated percent entries, keyed by contract ID; null means
        /// not loaded yet, and ResetData sets it back to null.
        /// </summary>
        protected Dictionary<long, BaseDogovor> _calculatedPercentsDogs;
        protected List<CalculationInfo> _calculatedPercentsList;
        protected List<PayTask> _investorMoneyMoveList;
        /// <summary>
        /// Percent fields hold the values parsed by InitSettings; the setters clamp them at zero
        /// and persist them through SetSettings.
        /// </summary>
        protected double _percentYear;
        protected double _percentMonth;
        protected double _percentDay;
        protected List<PayTask> _paydPercentList;
        protected Dictionary<long, BaseDogovor> _usedSummsDogs;
        protected List<InvestorSumm> _usingSummsList;
        /// <summary>
        /// Tariff and period type are kept as long values; InvestTarif casts the tariff to the enum
        /// through int.
        /// </summary>
        protected long _tarifType;
        protected long _percentPeriodType;
        /// <summary>
        /// The literal equals long.MinValue and serves as a sentinel meaning not computed yet or
        /// last load failed; UsedSumm and CurrentSumm query again while the field holds it.
        /// </summary>
        protected long _usedSumm = -9223372036854775808L;
        protected long _currentSumm = -9223372036854775808L;

        public Investor(Item item) : base(item)
        {
            // Parsing here fills the percent fields before any getter runs; if the stored string
            // has fewer than five parts, every field keeps its default of zero.
            this.InitSettings();
        }

        public override string ToString() => 
            this.InvestorName;

        public string InvestorName
        {
            get => 
                this._item.Title;
            set => 
                this._item.Title = value;
        }

        public bool NotUsing
        {
            get => 
                base.GetBoolPropertyValue("boolValue0");
            set => 
                base.SetProperty("boolValue0", value);
        }

        /// <summary>
        /// Writes tariff, period type, yearly, monthly and daily percent in this order, which must
        /// match the indices InitSettings reads. Commas are replaced with dots so a culture with a
        /// decimal comma still writes a dot, e.g. tariff 1, period 0 and percents 12, 1 and 0.0333
        /// become "1;0;12;1;0.0333". PercentDay is read through its getter, so a zero daily percent
        /// may be stored as the value derived from the monthly one.
        /// </summary>
        protected void SetSettings()
        {
            string[] values = new string[] { ((long) this.InvestTarif).ToString(), this.PercentPeriodType.ToString(), this.PercentYear.ToString().Replace(",", "."), this.PercentMonth.ToString().Replace(",", "."), this.PercentDay.ToString().Replace(",", ".") };
            this._item.Properties[8L].ObjectValue = CommonTools.JoinSeparator<string>(values, ";", false);
        }

        protected void InitSettings()
        {
            // Empty segments are dropped before the count check, so positions refer to the
            // non-empty parts only.
            string[] tmp = this._item.Properties[8L].StringValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (tmp.Length >= 5)
            {
                this._tarifType = CommonTools.GetLong(tmp[0], false);
                // Each value below zero is clamped to zero, the same rule the setters apply.
                if (this._tarifType < 0)
                {
                    this._tarifType = 0L;
                }
                this._percentPeriodType = CommonTools.GetLong(tmp[1], false);
                if (this._percentPeriodType < 0)
                {
                    this._percentPeriodType = 0L;
                }
                this._percentYear = CommonTools.GetDouble(tmp[2]);
                if (this._percentYear < 0)
                {
                    this._percentYear = 0.0;
                }
                this._percentMonth = CommonTools.GetDouble(tmp[3]);
                if (this._percentMonth < 0)
                {
                    this._percentMonth = 0.0;
                }
                this._percentDay = CommonTools.GetDouble(tmp[4]);
                if (this._percentDay < 0)
                {
                    this._percentDay = 0.0;
                }
            }
        }

        /// <summary>
        /// Name of the item property holding the pipe-separated company IDs that GetCompanyList
        /// parses.
        /// </summary>
        public static string COMPANYIDS_PROPNAME =>
            "strValue0";

        public string CompanyIds
        {
            get => 
                base.GetStringPropertyValue(COMPANYIDS_PROPNAME);
            set => 
                base.SetProperty(COMPANYIDS_PROPNAME, value);
        }

        /// <summary>
        /// Returns false without touching storage when no item is attached; the operation log
        /// argument is not passed on to the base update.
        /// </summary>
        public override bool Update(System.Data.IDbTransaction transaction = null, System.Text.StringBuilder operationLog = null)
        {
            bool ok = false;
            if (this._item != null)
            {
                ok = base.Update(transaction, null);
            }
            return ok;
        }

        /// <summary>
        /// Erase runs only after Delete succeeds, so false means either step failed, and when
        /// Delete failed Erase was never tried.
        /// </summary>
        public bool Delete()
        {
            bool ok = false;
            ok = this._item.Delete();
            if (ok)
            {
                ok = this._item.Erase();
            }
            return ok;
        }

        /// <summary>
        /// Restores the sentinels and clears every cached list so the next read of each lazy
        /// property queries again; without this call, cached values survive accruals made through
        /// this instance, such as CalculatePercent.
        /// </summary>
        public void ResetData()
        {
            this._currentSumm = long.MinValue;
            this._usedSumm = long.MinValue;
            this._usingSummsList = null;
            this._usedSummsDogs = null;
            this._calculatedPercentsList = null;
            this._calculatedPercentsDogs = null;
            this._paydPercentList = null;
            this._investorMoneyMoveList = null;
        }

        /// <summary>
        /// For the InvestedSum and CompanyProfit tariffs UsedSumm returns CurrentSumm, so the
        /// result is zero; a failed load leaves long.MinValue in an operand, and that value flows
        /// into the difference.
        /// </summary>
        public long AviableSumm =>
            (this.CurrentSumm - this.UsedSumm);

        public Dictionary<long, BaseDogovor> CalculatedPercentsDogs
        {
            get
            {
                // Built once from CalculatedPercentsList: only positive FirstSlaveObjectId values
                // are collected, and all contracts are fetched in a single GetByIds call. An empty
                // result is cached too, so later reads do not query again until the field is
                // cleared.
                if (this._calculatedPercentsDogs == null)
                {
                    this._calculatedPercentsDogs = new Dictionary<long, BaseDogovor>();
                    List<long> ids = new List<long>();
                    foreach (CalculationInfo inf in this.CalculatedPercentsList)
                    {
                        if (inf.FirstSlaveObjectId > 0L)
                        {
                            ids.Add(inf.FirstSlaveObjectId);
                        }
                    }
                    if (ids.Count > 0)
                    {
                        foreach (BaseDogovor dog in new ContractItemsFactory().GetByIds(ids, null))
                        {
                            this._calculatedPercentsDogs.Add(dog.ID, dog);
                        }
                    }
                }
                return this._calculatedPercentsDogs;
            }
            set => 
                this._calculatedPercentsDogs = value;
        }

        public List<CalculationInfo> CalculatedPercentsList
        {
            get
            {
                if (this._calculatedPercentsList == null)
                {
                    // Loaded once through InvestorsFactory for this investor's ID and kept until
                    // ResetData or the setter replaces it.
                    this._calculatedPercentsList = InvestorsFactory.GetCalculatedPercentPays(this.ItemID, null);
                }
                return this._calculatedPercentsList;
            }
            set => 
                this._calculatedPercentsList = value;
        }

        /// <summary>
        /// The extension methods' results are cast to long, which drops any fraction.
        /// </summary>
        public long CalculatedPercentsToPaymentSumm =>
            ((long) this.CalculatedPercentsList.CalculationsToPaymentSum());

        public long CalculatedPercentsSumm =>
            ((long) this.CalculatedPercentsList.CalculationsSum());

        public List<PayTask> PaydPercentList
        {
            get
            {
                if (this._paydPercentList == null)
                {
                    this._paydPercentList = InvestorsFactory.GetPaydPercentPays(this.ItemID, null);
                }
                return this._paydPercentList;
            }
            set => 
                this._paydPercentList = value;
        }

        /// <summary>
        /// Returns the cached value unless it is the sentinel. For InvestedSum and CompanyProfit
        /// the whole CurrentSumm counts as used, for UsedSum and ContractProfit the value is summed
        /// from the database, and for any other tariff value the sentinel itself is returned.
        /// </summary>
        public long UsedSumm
        {
            get
            {
                if (this._usedSumm != long.MinValue)
                {
                    return this._usedSumm;
                }
                if ((this.InvestTarif != InvestTarif.InvestedSum) && (this.InvestTarif != InvestTarif.CompanyProfit))
                {
                    if ((this.InvestTarif == InvestTarif.UsedSum) || (this.InvestTarif == InvestTarif.ContractProfit))
                    {
                        if (!ExceptionsEater.TryCallDefault(delegate {
                            this._usedSumm = TransactionHelper.InTransaction<long>(delegate (System.Data.IDbTransaction t) {
                                // Column names are resolved by property name each time the query
                                // runs, while the contract state column is given by a fixed
                                // property number.
                                long propDogovorId = GetPropertyId(0x13L, "dogId");
                                long propInvestorId = GetPropertyId(0x13L, "investorId");
                                long propSumm = GetPropertyId(0x13L, "summ");
                                long propState = GetPropertyId(0x13L, "state");
                                long propDogState = 48L;
                                // The enum values become a comma-separated integer list for the
                                // NOT IN filter. Summs whose contracts are in Closed, Realisation,
                                // Sold, Terminated or Defolt state are excluded, as are rows whose
                                // own state is not 0.
                                string dogStates = CommonTools.JoinSeparator<int>(from x in new DogovorState[] { DogovorState.Closed, DogovorState.Realisation, DogovorState.Sold, DogovorState.Terminated, DogovorState.Defolt } select (int) x, ",", false);
                                List<SqlParameter> parameters = new List<SqlParameter>();
                                // Sums the summ column of rows in items_19 tied to this investor,
                                // each joined to its contract row in items_16.
                                string sql = $"\r\n                            select sum(s.Property_1_{propSumm})\r\n                            from items_19 s\r\n                            inner join items_16 dog on dog.Id = s.Property_1_{propDogovorId}\r\n                            where s.property_1_{propInvestorId} = {this.ItemID} \r\n\t                            and s.property_1_{propState} = 0\r\n\t                            and dog.property_1_{propDogState} not in ({dogStates})\r\n                            ";
                                return Convert.ToInt64(new PaymentItemsFactory().GetSumm(t, sql, parameters));
                            }, null);
                        }, out _))
                        {
                            // A failed query puts the sentinel back, so the next read retries
                            // instead of keeping a partial value.
                            this._usedSumm = long.MinValue;
                        }
                    }
                    return this._usedSumm;
                }
                return this.CurrentSumm;
            }
            set => 
                this._usedSumm = value;
        }

        /// <summary>
        /// Runs the same payment query as InvestorMoneyMoveList but bounded by the two dates and
        /// not cached; GetDetailPercentFromInvestedSum treats its last element as the earliest
        /// move, so it relies on the factory returning the newest first.
        /// </summary>
        protected List<PayTask> GetMoneyMoveForPeriod(DateTime beginDate, DateTime endDate) => 
            new PaymentItemsFactory().GetPaysAll(MoneyDirection.Undefined, -1L, beginDate, endDate, default(TaskStates), null, -1L, -1L, PaymentCategories.Config.PaysCategoryInvestorOborotMoney, -1L, 1, "", null, this.ItemID, -1L, null);

        public List<PayTask> InvestorMoneyMoveList
        {
            get
            {
                if (this._investorMoneyMoveList == null)
                {
                    // Both date bounds are MinSystemDate here, unlike GetMoneyMoveForPeriod; the
                    // list is cached until ResetData or the setter replaces it.
                    this._investorMoneyMoveList = new PaymentItemsFactory().GetPaysAll(MoneyDirection.Undefined, -1L, DateTime2.MinSystemDate, DateTime2.MinSystemDate, default(TaskStates), null, -1L, -1L, PaymentCategories.Config.PaysCategoryInvestorOborotMoney, -1L, 1, "", null, this.ItemID, -1L, null);
                }
                return this._investorMoneyMoveList;
            }
            set => 
                this._investorMoneyMoveList = value;
        }

        public long CurrentSumm
        {
            get
            {
                // Computed only while the field holds the sentinel. The query adds floatSumm for
                // payDirection 1 and subtracts it for every other direction over this investor's
                // tasks in the money-move category, so moves of 1000 in and 300 out give 700. A
                // failure restores the sentinel, which is then returned.
                if ((this._currentSumm == long.MinValue) && !ExceptionsEater.TryCallDefault(() => this._currentSumm = TransactionHelper.InTransaction<long>(delegate (System.Data.IDbTransaction t) {
                    List<SqlParameter> parameters = new List<SqlParameter>();
                    string sql = "select sum(case payDirection when 1 then floatSumm else floatSumm*(-1) end) from a2_tasks where objectType = 0 and systemId = " + Payments.Config.PaysTaskCategoryId.ToString() + " and objectid_1 = " + PaymentCategories.Config.PaysCategoryInvestorOborotMoney.ToString() + " and employeeid = '" + this.ItemID.ToString() + "'";
                    return Convert.ToInt64(new PaymentItemsFactory().GetSumm(t, sql, parameters));
                }, null), out _))
                {
                    this._currentSumm = long.MinValue;
                }
                return this._currentSumm;
            }
            set => 
                this._currentSumm = value;
        }

        /// <summary>
        /// Alias of PercentYear, so setting it also rewrites the settings string; CalculatePercent
        /// applies it as the share percent for the ContractProfit tariff.
        /// </summary>
        public double ProfitPercent
        {
            get => 
                this.PercentYear;
            set => 
                this.PercentYear = value;
        }

        public double PercentYear
        {
            get => 
                this._percentYear;
            set
            {
                // Negative input is stored as zero, then SetSettings rewrites property 8 with all
                // current values.
                this._percentYear = value;
                if (this._percentYear < 0.0)
                {
                    this._percentYear = 0.0;
                }
                this.SetSettings();
            }
        }

        public double PercentMonth
        {
            get => 
                this._percentMonth;
            set
            {
                // Same clamp-then-persist rule as PercentYear.
                this._percentMonth = value;
                if (this._percentMonth < 0.0)
                {
                    this._percentMonth = 0.0;
                }
                this.SetSettings();
            }
        }

        public double PercentDay
        {
            get
            {
                // A zero or double.MinValue daily percent is derived from the monthly one divided
                // by 30, rounded to four places, and cached in the field. For example, monthly 1.5
                // gives 0.05 and monthly 1 gives 0.0333. If the monthly percent is also zero, zero
                // is returned and both detail routines return an empty map.
                if ((this._percentDay == 0.0) || (this._percentDay == -1.7976931348623157E+308))
                {
                    if ((this._percentMonth != 0.0) && (this._percentMonth != -1.7976931348623157E+308))
                    {
                        this._percentDay = Math.Round((double) (this._percentMonth / 30.0), 4);
                    }
                    return this._percentDay;
                }
                return this._percentDay;
            }
            set
            {
                // Same clamp-then-persist rule; an explicit non-zero value stops the getter from
                // deriving the daily percent.
                this._percentDay = value;
                if (this._percentDay < 0.0)
                {
                    this._percentDay = 0.0;
                }
                this.SetSettings();
            }
        }

        /// <summary>
        /// Returns the date part of the latest accrual for this investor in the percent-pay
        /// category. It first takes the maximum factCreationDate among objectType 1 tasks and, when
        /// none exists, the maximum creationtime among objectType 0 tasks. MinSystemDate means
        /// neither query found a row; null means a query failed or returned something other than a
        /// date, and both detail routines then return an empty map.
        /// </summary>
        public DateTime? GetLastCalculatedDate()
        {
            DateTime? result;
            result = null;
            try
            {
                string sql = "select max(factCreationDate) from a2_tasks where objectid_1 = " + PaymentCategories.Config.PaysCategoryInvestorPayPercent.ToString();
                sql = sql + " and employeeid = " + this.ItemID.ToString() + " and objectType = " + 1.ToString();
                // Opens its own connection from the configured connection string rather than
                // joining any caller transaction.
                using (SqlConnection connection = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(sql, connection);
                    object objScalar = cmd.ExecuteScalar();
                    if (objScalar is DBNull)
                    {
                        result = new DateTime?(DateTime2.MinSystemDate);
                    }
                    else if (objScalar is DateTime)
                    {
                        result = new DateTime?(Convert.ToDateTime(objScalar).Date);
                    }
                    // Falls back to the second query only when the first found no row; if the
                    // first returned another type, result stays null and the fallback is skipped.
                    if (result.HasValue ? (result == DateTime2.MinSystemDate) : false)
                    {
                        sql = "select max(creationtime) from a2_tasks where objectid_1 = " + PaymentCategories.Config.PaysCategoryInvestorPayPercent.ToString();
                        sql = sql + " and employeeid = " + this.ItemID.ToString() + " and objectType = " + 0.ToString();
                        cmd = new SqlCommand(sql, connection);
                        objScalar = cmd.ExecuteScalar();
                        if (objScalar is DBNull)
                        {
                            result = new DateTime?(DateTime2.MinSystemDate);
                        }
                        else if (objScalar is DateTime)
                        {
                            result = new DateTime?(Convert.ToDateTime(objScalar).Date);
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception exc)
            {
                string exception = exc.ToString();
                // The exception text is discarded and null is returned to signal the failure.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns the investor's money-move balance at the end of the given day, counting rows
        /// whose factCreationDate is before midnight after that day, adding direction 1 and
        /// subtracting the rest. MinSystemDate returns 0 without a query, which gives the opening
        /// balance when no accrual exists yet. A failed query returns long.MinValue. The query runs
        /// in the passed transaction when one is given.
        /// </summary>
        public long GetInvestorSummForDate(DateTime date, System.Data.IDbTransaction transaction)
        {
            long result = 0L;
            if ((date != DateTime2.MinSystemDate) && 
                !ExceptionsEater.TryCallDefault(() => result = TransactionHelper.InTransaction<long>(delegate (System.Data.IDbTransaction t) {
                List<SqlParameter> parameters = new List<SqlParameter>();
                string sql = "select sum(case payDirection when 1 then floatSumm else floatSumm*(-1) end) from a2_tasks where objectType = 0 and employeeid = " + this.ItemID.ToString();
                sql = sql + " and objectid_1 = " + PaymentCategories.Config.PaysCategoryInvestorOborotMoney.ToString();
                sql = sql + " and factCreationDate < @date";
                parameters.Add(new SqlParameter("@date", date.AddDays(1.0)));
                return Convert.ToInt64(new PaymentItemsFactory().GetSumm(t, sql, parameters));
            }, transaction), out _))
            {
                result = long.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Records a total percent accrual as one outgoing calculation dated endDate, in the
        /// percent-pay category that GetLastCalculatedDate searches. A negative percentSumm returns
        /// false without any work, while zero is recorded but marked as not needing payment.
        /// </summary>
        public bool CreateDetailInvestPercentPay(User user, DateTime beginDate, DateTime endDate, long percentSumm, double percent, long investSumm, long originalPercentSum)
        {
            bool result = false;
            if (percentSumm >= 0L)
            {
                ExceptionsEater.TryCallDefault(delegate {
                    TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t) {
                        string description = "";
                        description = "Начисление процентов инвестору [" + this.InvestorName + "]. ";
                        description = description + "Используемый тариф: " + this.TarifTitle + ", исчисляемый процент - " + percent.ToString() + ". ";
                        description = description + "Период начисления: " + beginDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + "-" + endDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + ". ";
                        // The first test is implied by the second, so only the CompanyProfit
                        // tariff adds the profit line.
                        if ((this.InvestTarif != InvestTarif.InvestedSum) && (this.InvestTarif == InvestTarif.CompanyProfit))
                        {
                            description = description + "Прибыль в периоде: " + CommonTools.FormatSumm(investSumm, null);
                        }
                        // A differing originalPercentSum means the amount was edited, and the
                        // original is noted in the description.
                        if (percentSumm != originalPercentSum)
                        {
                            description = description + Environment.NewLine + "Сумма была изменена, оригинальная сумма: " + CommonTools.FormatSumm(originalPercentSum, null);
                        }
                        CalculationInfo calculationTask = null;
                        // The calculation needs the user's filial and some company of that filial;
                        // missing either throws, TryCallDefault catches it, and the method returns
                        // false.
                        Group userFilial = user.GetUserFilial();
                        if (userFilial == null)
                        {
                            throw new Exception("ошибка определения филиала пользователя");
                        }
                        Filial filial = new Filial(userFilial);
                        long AnyCompanyId = filial.AdditionalSettings.GetAnyCompanyId();
                        if (AnyCompanyId <= 0L)
                        {
                            throw new Exception("ошибка определения юридического лица для филиала");
                        }
                        calculationTask = new CalculationItemsFactory().AddCalculation(userFilial.ID, AnyCompanyId, MoneyDirection.Out, "", null, null, null, endDate, false, null, PaymentCategories.Config.PaysCategoryInvestorPayPercent, "", user.ID, user.FIO, description, "", percentSumm, decimal.One, "", DateTime2.MinSystemDate, DateTime2.MinSystemDate, -1L, "", 0.0, 0L, OperationTypes.None, t);
                        // The investor is attached through the employee fields after creation and
                        // saved by UpdateTask; a false result throws, so the whole call reports
                        // failure.
                        calculationTask.EmployeeId = this.ItemID;
                        calculationTask.EmployeeTitle = this.InvestorName;
                        if (percentSumm == 0L)
                        {
                            calculationTask.NotNeedPay = true;
                        }
                        if (!calculationTask.UpdateTask((SqlTransaction) t))
                        {
                            throw new Exception("ошибка обновления начисления");
                        }
                    }, null);
                }, out Exception exc);
                // True only when TryCallDefault captured no exception.
                result = exc == null;
            }
            return result;
        }

        /// <summary>
        /// Dispatches on the tariff. The returned map goes from each day, starting at firstDate, to
        /// a Triplet of that date, the balance used and that day's percent summ. CompanyProfit and
        /// ContractProfit throw NotImplementedException, and any other value throws Exception.
        /// </summary>
        public Dictionary<DateTime, Triplet> GetDetailPercent(DateTime calculatingDate, bool dontCalcNegativePercent, out DateTime firstDate, out double calcPercent, out long totalPercentSumm, out long calculatingSumm)
        {
            switch (this.InvestTarif)
            {
                case InvestTarif.InvestedSum:
                    return this.GetDetailPercentFromInvestedSum(calculatingDate, dontCalcNegativePercent, out firstDate, out calcPercent, out totalPercentSumm, out calculatingSumm);

                case InvestTarif.CompanyProfit:
                    throw new NotImplementedException("Расчёт от прибыли компании находится в разработке");

                case InvestTarif.UsedSum:
                    return this.GetDetailPercentFromUsedSum(calculatingDate, dontCalcNegativePercent, out firstDate, out calcPercent, out totalPercentSumm, out calculatingSumm);

                case InvestTarif.ContractProfit:
                    throw new NotImplementedException("Расчёт от дохода по договору находится в разработке");
            }
            throw new Exception("Неизвестный тип условий начисления");
        }

        /// <summary>
        /// For the InvestedSum tariff the balance is the investor's money-move total;
        /// calculatingSumm is always 0 here.
        /// </summary>
        private Dictionary<DateTime, Triplet> GetDetailPercentFromInvestedSum(DateTime calculatingDate, bool dontCalcNegativePercent, out DateTime firstDate, out double calcPercent, out long totalPercentSumm, out long calculatingSumm)
        {
            calculatingSumm = 0L;
            totalPercentSumm = 0L;
            firstDate = DateTime2.MinSystemDate;
            calcPercent = this.PercentDay;
            Dictionary<DateTime, Triplet> result = new Dictionary<DateTime, Triplet>();
            if (calcPercent <= 0.0)
            {
                return result;
            }
            DateTime? lastDate = this.GetLastCalculatedDate();
            if (!lastDate.HasValue)
            {
                return result;
            }
            // With no earlier accrual lastDate is MinSystemDate, so this balance is 0 and the
            // period starts at the earliest move; otherwise the period starts the day after the
            // last accrual.
            long sumForDate = this.GetInvestorSummForDate(lastDate.Value, null);
            DateTime beginDate = lastDate.Value == DateTime2.MinSystemDate ? lastDate.Value : lastDate.Value.AddDays(1.0);
            List<PayTask> list = this.GetMoneyMoveForPeriod(beginDate, calculatingDate);
            if (lastDate.Value == DateTime2.MinSystemDate)
            {
                if (list.Count > 0)
                {
                    // The last element is taken as the earliest move date.
                    firstDate = list[list.Count - 1].AccountingDate.Date;
                }
            }
            else
            {
                firstDate = lastDate.Value.AddDays(1.0);
            }
            // No earlier accrual and no moves leave firstDate unset, and an empty map is returned.
            if (firstDate == DateTime2.MinSystemDate)
            {
                return result;
            }
            // Seeds firstDate with the opening balance; if a move falls on that same day, the loop
            // below overwrites it with the running total.
            result.Add(firstDate, new Triplet(firstDate, sumForDate, 0));
            long oborot = sumForDate;
            // Walks from oldest to newest, keeping a running balance, and each date ends with the
            // balance after all its moves because later moves of the same day overwrite Second.
            // For example, balance 1000 after last accrual day D, 500 in on D+3 and 200 out on D+5
            // give D+1: 1000, D+3: 1500, D+5: 1300.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                PayTask task = list[i];
                if (!result.ContainsKey(task.AccountingDate.Date))
                {
                    result.Add(task.AccountingDate.Date, new Triplet(task.AccountingDate.Date, 0, 0));
                }
                if (task.Direction == MoneyDirection.In)
                {
                    oborot += Convert.ToInt64(task.Sum);
                }
                else if (task.Direction == MoneyDirection.Out)
                {
                    oborot -= Convert.ToInt64(task.Sum);
                }
                result[task.AccountingDate.Date].Second = oborot;
            }
            result = this.DetailPercentFillAllDays(result, firstDate, calculatingDate, calcPercent, dontCalcNegativePercent, out totalPercentSumm);
            return result;
        }

        /// <summary>
        /// For the UsedSum tariff the balance on a day is the total of InvestorSumm amounts whose
        /// contracts are open that day. The map therefore only needs the dates where a contract
        /// opens or the day after one closes. calculatingSumm is always 0 here.
        /// </summary>
        private Dictionary<DateTime, Triplet> GetDetailPercentFromUsedSum(DateTime calculatingDate, bool dontCalcNegativePercent, out DateTime firstDate, out double calcPercent, out long totalPercentSumm, out long calculatingSumm)
        {
            firstDate = DateTime2.MinSystemDate;
            calcPercent = this.PercentDay;
            totalPercentSumm = 0L;
            calculatingSumm = 0L;
            Dictionary<DateTime, Triplet> result = new Dictionary<DateTime, Triplet>();
            if (calcPercent <= 0.0)
            {
                return result;
            }
            DateTime? lastDate = this.GetLastCalculatedDate();
            if (!lastDate.HasValue)
            {
                return result;
            }
            // Keeps the contracts that IsOpenedOnDateRange reports open at some point between the
            // last accrual and calculatingDate.
            var list = from x in this.UsedSummsDogs.Values
                where x.IsOpenedOnDateRange(lastDate.Value, calculatingDate)
                select x;
            // With no such contract and no earlier accrual there is nothing to accrue; after an
            // earlier accrual the routine continues and yields zero balances.
            if ((list.Count<BaseDogovor>() == 0) && (lastDate == DateTime2.MinSystemDate))
            {
                return result;
            }
            IEnumerable<DateTime> openDates = from x in list select x.CreationDate.Date;
            // Close dates are shifted one day later, so the balance drops from the day after
            // closing. Dates outside lastDate..calculatingDate are dropped, and the rest become
            // ordered keys with zero placeholders.
            IEnumerable<DateTime> closeDates = from x in list.Where<BaseDogovor>(delegate (BaseDogovor x) {
                return x.FactClosedDate != DateTime2.MinSystemDate;
            }) select x.FactClosedDate.Date.AddDays(1.0);
            result = openDates.Union<DateTime>(closeDates).Distinct<DateTime>().Where<DateTime>(x => (lastDate.HasValue && (lastDate.Value <= x)) && (x <= calculatingDate))
                .OrderBy<DateTime, DateTime>(x => x)
                .ToDictionary<DateTime, DateTime, Triplet>(x => x, x => new Triplet(x, 0, 0));
            if (lastDate == DateTime2.MinSystemDate)
            {
                // Without an earlier accrual, the first key date starts the period.
                firstDate = (from k in result
                    select k.Key).Min<DateTime>();
            }
            else
            {
                // After an earlier accrual the period starts the next day, which is added when no
                // contract event falls on it, so DetailPercentFillAllDays has a starting entry.
                firstDate = lastDate.Value.AddDays(1.0);
                if (!result.ContainsKey(firstDate))
                {
                    result.Add(firstDate, new Triplet(firstDate, 0, 0));
                }
            }
            if (firstDate == DateTime2.MinSystemDate)
            {
                return result;
            }
            foreach (Triplet pair in result.Values)
            {
                // Each key date's balance is recomputed from all using summs whose contract is
                // open on that date, and every summ's DogovorId must be present in UsedSummsDogs
                // or the indexer throws. Setting Second while enumerating Values is allowed
                // because only the Triplet objects change, not the dictionary.
                pair.Second = (from x in this.UsingSummsList
                    where this.UsedSummsDogs[x.DogovorId].IsOpenedOnDate((DateTime) pair.First)
                    select x).Sum<InvestorSumm>(x=>x.Summ);
            }
            result = this.DetailPercentFillAllDays(result, firstDate, calculatingDate, calcPercent, dontCalcNegativePercent, out totalPercentSumm);
            return result;
        }

        /// <summary>
        /// Expands the sparse map into one entry per day from date through calculatingDate. A day
        /// present in dict takes its balance, any other day copies the previous day's entry, and
        /// days before the first known entry are skipped. The do loop always checks the first day,
        /// even when it falls after calculatingDate.
        /// </summary>
        private Dictionary<DateTime, Triplet> DetailPercentFillAllDays(Dictionary<DateTime, Triplet> dict, DateTime date, DateTime calculatingDate, double calcPercent, bool dontCalcNegativePercent, out long totalPercentSumm)
        {
            Dictionary<DateTime, Triplet> allDaysDict = new Dictionary<DateTime, Triplet>();
            do
            {
                Triplet keyVal;
                if (dict.TryGetValue(date, out keyVal) || allDaysDict.TryGetValue(date.AddDays(-1.0), out keyVal))
                {
                    allDaysDict.Add(date, new Triplet(date, keyVal.Second, keyVal.Third));   
                }
                date = date.AddDays(1.0);
            }
            while (date <= calculatingDate);
            totalPercentSumm = 0L;
            foreach (Triplet keyVal in allDaysDict.Values)
            {
                // Triplet fields are objects, hence the conversions; each day's percent summ comes
                // from GetPercentSumWithRound applied to that day's balance.
                keyVal.Third = CommonTools.GetPercentSumWithRound((double) Convert.ToInt64(keyVal.Second), calcPercent);
                long percSumm = Convert.ToInt64(keyVal.Third);
                // Negative daily amounts come from negative balances; with dontCalcNegativePercent
                // they are zeroed both in the entry and in the total. Per-day values 5, 5 and -2
                // total 8, or 10 when the flag is set.
                if (dontCalcNegativePercent && (percSumm < 0L))
                {
                    percSumm = 0L;
                    keyVal.Third = 0;
                }
                totalPercentSumm += percSumm;
            }
            return allDaysDict;
        }

        /// <summary>
        /// Accrues percent for one InvestorSumm on the BaseDogovor argument and stores it as an
        /// outgoing percent-pay payment inside the given transaction. Tariffs other than UsedSum
        /// and ContractProfit leave the amount at 0, so no payment is made and false is returned.
        /// </summary>
        public bool CalculatePercent(User user, BaseDogovor di, InvestorSumm summ, long operationId, System.Data.IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction<bool>(delegate (System.Data.IDbTransaction t) {
                bool result = false;
                double calcSumm = 0.0;
                string description = "";
                PayTask task = null;
                if (this.InvestTarif == InvestTarif.UsedSum)
                {
                    int countDays = di.GetCountOpenedDays(t);
                    description = "Начисление процентов инвестору [" + this.InvestorName + "] по договору " + di.StringNumber + ". ";
                    description = description + "Инвестируемая сумма: " + Format.FormatNumber(summ.Summ, ".") + ", ";
                    description = description + "Период использования: " + di.FirstOpenedDate.ToString("dd.MM.yyyy") + "-" + di.FactClosedDate.ToString("dd.MM.yyyy") + " (" + countDays.ToString() + " " + CommonTools.GetDaysCountString((long) countDays, false) + "). ";
                    description = description + "Используемый тариф: " + this.TarifTitle + ". ";
                    // Exactly 30 opened days use the monthly percent once; any other count uses
                    // the daily percent per day, e.g. 31 days take the daily amount on the summ
                    // times 31.
                    if (countDays == 30)
                    {
                        description = description + "Процент в месяц: " + this.PercentMonth.ToString();
                        calcSumm = CommonTools.GetPercentSumWithRound((double) summ.Summ, this.PercentMonth);
                    }
                    else
                    {
                        description = description + "Процент в день: " + this.PercentDay.ToString();
                        calcSumm = CommonTools.GetPercentSumWithRound((double) summ.Summ, this.PercentDay) * countDays;
                    }
                }
                else if (this.InvestTarif == InvestTarif.ContractProfit)
                {
                    ContractMoneyInfo moneyInfo;
                    int countDays = di.GetCountOpenedDays(t);
                    description = "Начисление процентов инвестору [" + this.InvestorName + "] по договору " + di.StringNumber + ". ";
                    description = description + "Инвестируемая сумма: " + Format.FormatNumber(summ.Summ, ".") + ", ";
                    description = description + "Период использования: " + di.FirstOpenedDate.ToString("dd.MM.yyyy") + "-" + di.FactClosedDate.ToString("dd.MM.yyyy") + " (" + countDays.ToString() + " " + CommonTools.GetDaysCountString((long) countDays, false) + "). ";
                    description = description + "Используемый тариф: " + this.TarifTitle + " (" + this.ProfitPercent.ToString() + " %). ";
                    moneyInfo = new ContractMoneyInfo(di.ToModuleDtoBase(), di.ClientId, false, t, true);

                    double clientPayed = di.GetMoneyInfo(t).ServicesTotalPaydPaysSum;
                    description = description + "Сумма платежей клиента: " + Format.FormatNumber(clientPayed, ".") + ", ";
                    // The share scales the summ by the part of the contract sum the client has
                    // paid: summ 100000, contract sum 200000 and 50000 paid give 25000. The share
                    // is rounded to long before ProfitPercent is applied.
                    double persent = (summ.Summ * clientPayed) / di.ContractSum;
                    description = description + "Доля от инвестируемой суммы: " + Format.FormatNumber(Convert.ToInt64(persent), ".") + ", ";
                    calcSumm = CommonTools.GetPercentSumWithRound((double) Convert.ToInt64(persent), this.ProfitPercent);
                }
                // Only a positive amount creates a payment; zero or a negative amount returns
                // false.
                if (calcSumm > 0.0)
                {
                    // The payment is dated now, takes the kassa source and the contract's filial
                    // and company, and passes operationId in two positions.
                    task = new PaymentItemsFactory().AddPayment(MoneyDirection.Out, "", di, null, null, DateTime.Now, di?.GetUserTypes(t), PaymentCategories.Config.PaysCategoryInvestorPayPercent, "", user.ID, user.FIO, description, calcSumm, 1, "", SourcesManager.KassaSource, di.FilialId, di.CompanyId, false, null, false, operationId, operationId, t);
                    if (task != null)
                    {
                        task.EmployeeId = this.ItemID;
                        task.EmployeeTitle = this.InvestorName;
                        task.SomeObjectId = summ.ItemID.ToString();
                        if (task.UpdateTask((SqlTransaction) t))
                        {
                            // After the payment is saved, the summ gets state 1 and is linked to
                            // the payment's ID and rounded sum, and the result is the summ's own
                            // update. Cached UsedSumm and lists are not refreshed here.
                            summ.SummState = 1L;
                            summ.CalculationId = task.Id;
                            summ.PercentSumm = Convert.ToInt64(task.Sum);
                            result = summ.Update(t, null);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                return result;
            }, transaction);
        }

        /// <summary>
        /// Contracts of all using summs, fetched in one GetByIds call and keyed by ID; the UsedSum
        /// detail routine uses them to test which summs are open on a date.
        /// </summary>
        public Dictionary<long, BaseDogovor> UsedSummsDogs
        {
            get
            {
                if (this._usedSummsDogs == null)
                {
                    this._usedSummsDogs = new Dictionary<long, BaseDogovor>();
                    List<long> ids = new List<long>();
                    foreach (InvestorSumm summ in this.UsingSummsList)
                    {
                        ids.Add(summ.DogovorId);
                    }
                    if (ids.Count > 0)
                    {
                        foreach (BaseDogovor dog in new ContractItemsFactory().GetByIds(ids, null))
                        {
                            this._usedSummsDogs.Add(dog.ID, dog);
                        }
                    }
                }
                return this._usedSummsDogs;
            }
            set => 
                this._usedSummsDogs = value;
        }

        public List<InvestorSumm> UsingSummsList
        {
            get
            {
                if (this._usingSummsList == null)
                {
                    // Loaded once for this investor with 0 as the second argument and cached until
                    // ResetData or the setter replaces it.
                    this._usingSummsList = InvestorSummItemFactory.GetSummsForInvestor(this.ItemID, 0L);
                }
                return this._usingSummsList;
            }
            set => 
                this._usingSummsList = value;
        }

        public InvestTarif InvestTarif
        {
            // The stored long is narrowed to int before the enum cast; the setter persists the new
            // value through SetSettings.
            get => 
                ((InvestTarif) ((int) this._tarifType));
            set
            {
                this._tarifType = (int) value;
                this.SetSettings();
            }
        }

        /// <summary>
        /// Label used in accrual descriptions; an unknown tariff gives an empty string.
        /// </summary>
        public string TarifTitle
        {
            get
            {
                switch (this.InvestTarif)
                {
                    case InvestTarif.InvestedSum:
                        return "от инвестируемых средств";

                    case InvestTarif.CompanyProfit:
                        return "от прибыли компании";

                    case InvestTarif.UsedSum:
                        return "от используемых средств";

                    case InvestTarif.ContractProfit:
                        return "от дохода по договору";
                }
                return "";
            }
        }

        public long PercentPeriodType
        {
            get => 
                this._percentPeriodType;
            set
            {
                // Stored without validation and persisted through SetSettings;
                // PercentPeriodTypeTitle knows only values 0 to 4.
                this._percentPeriodType = value;
                this.SetSettings();
            }
        }

        /// <summary>
        /// Labels period types 0 to 4 as daily, last day of month, first day of month, manual and
        /// by periods; any other value gives an empty string.
        /// </summary>
        public string PercentPeriodTypeTitle
        {
            get
            {
                string result = "";
                long periodType = this.PercentPeriodType;
                switch (periodType)
                {
                    case 0:
                        return "Ежедневно";

                    case 1:
                        return "Последний день месяца";

                    case 2:
                        return "Первый день месяца";

                    case 3:
                        return "Вручную";

                    case 4:
                        return "По периодам";
                }
                return result;
            }
        }

        /// <summary>
        /// Splits CompanyIds on '|', dropping empty parts, and looks each parsed ID up in the
        /// companies buffer. Found companies are kept in stored order, and IDs missing from the
        /// buffer are skipped.
        /// </summary>
        public List<Company> GetCompanyList()
        {
            return (from x in (from x in this.CompanyIds.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries) select Companies.Config.CompaniesBuffer.TryGetValue(CommonTools.GetLong(x, 0L), out var result) ? result : null) where x != null select x).ToList<Company>();
        }
    }
}
