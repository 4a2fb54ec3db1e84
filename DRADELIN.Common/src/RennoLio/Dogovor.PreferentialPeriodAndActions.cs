/*
 * Looks up per-contract settings for the grace (preferential) period, for prolongation and for
 * closing documents. Each value comes from the configuration section that matches
 * ContractTypeName: dkpo, zalog, bilet or bilet2, where each _pts variant shares its base type's
 * section. Grace-period dates are built in a chain: the begin date is the day after ClosedDate,
 * the end date adds GetLegalPeriodCountDays, and realisation starts the day after the end.
 * Promotional actions are kept as a comma-separated id string in the "dogActions" alias property
 * and parsed lazily into _dogovorActions. The append, delete and clear methods reset that list to
 * null after saving, so the next read parses the string again. The file also computes sale totals
 * and salon days for a sold car, builds money info, and archives the contract inside one
 * transaction.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using static DRADELIN.Base.Actions;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Log;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Utils;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Action = DRADELIN.Base.Actions.Action;

namespace RennoLio
{
    public partial class Dogovor
    {
        /// <summary>
        /// Договор
        /// </summary>
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Автоматически рассчитывать % в льготный период только при закрытии договора
            /// </summary>
            public bool AutoCalcPercentInPreferentialPeriodOnlyClose
            {
                get
                {
                    bool result = false;
                    // Only the bilet and bilet2 types read a setting, and only the exact string
                    // "1" counts as true. dkpo, zalog and any unknown type name give false.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = false;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = false;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriodOnlyClose == "1";
                            break;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Тип автоматического расчета процента в льготный период
            /// </summary>
            public string AutoCalcPercentInPreferentialPeriodType
            {
                get
                {
                    string result = "";
                    // Each known type family returns its own section's string unchanged. An
                    // unknown ContractTypeName matches no case and gets the empty initial value.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_AutoCalcPercentInPreferentialPeriodType;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_AutoCalcPercentInPreferentialPeriodType;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_AutoCalcPercentInPreferentialPeriodType;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_AutoCalcPercentInPreferentialPeriodType;
                            break;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Пени и проценты в период просрочки не начислять на дни выпадающие на выходные дни
            /// </summary>
            public string DontCalcPercentInPreferentialPeriodOnWeeknd
            {
                get
                {
                    string result = "";
                    // Without a payment graph, the flag comes from the contract-type section. With
                    // a payment graph, it comes from the PaymentGraph section and is chosen by the
                    // company's activity type.
                    if (CurrentPaymentGraph == null)
                    {
                        switch (ContractTypeName)
                        {
                            case "dkpo":
                            case "dkpo_pts":
                                result = Config.DKP.DKP_DontCalcPercentInPreferentialPeriodOnWeeknd;
                                break;
                            case "zalog":
                            case "zalog_pts":
                                result = Config.Zalog.Zalog_DontCalcPercentInPreferentialPeriodOnWeeknd;
                                break;
                            case "bilet":
                            case "bilet_pts":
                                result = Config.Bilet.Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd;
                                break;
                            case "bilet2":
                            case "bilet2_pts":
                                result = Config.Bilet2.Bilet_DontCalcPercentInPreferentialPeriodOnWeeknd;
                                break;
                        }
                    }
                    else
                    {
                        // With no company there is no activity type to switch on, so the general
                        // PaymentGraph setting is used.
                        if (Company == null)
                        {
                            result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd;
                        }
                        else
                        {
                            var activiType = Company.ActivitiType;

                            // When the dynamic rent setting is "1", a plain-leasing contract is
                            // treated as a rent company, replacing the company's own activity type
                            // for this lookup.
                            if (Family == DogovorFamily.PlainLeasing && Config.PlainLeasingSetRentCompanyDinamicalyForPaymentGraph == "1")
                            {
                                activiType = ActivitiesTypes.Rent;
                            }

                            // MFK and MKK share the MFO setting. Any activity type not listed
                            // falls back to the general PaymentGraph setting.
                            switch (activiType)
                            {
                                case ActivitiesTypes.Leasing:
                                    result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Leasing;
                                    break;
                                case ActivitiesTypes.MFK:
                                case ActivitiesTypes.MKK:
                                    result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_MFO;
                                    break;
                                case ActivitiesTypes.Pawnshop:
                                    result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Pawn;
                                    break;
                                case ActivitiesTypes.Rent:
                                    result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Rent;
                                    break;
                                default:
                                    result = Config.PaymentGraph.PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd;
                                    break;
                            }
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Процент % дней льготного периода
            /// </summary>
            public string PreferentialPeriodDayPercent
            {
                // Unlike the switch-based properties, this property and the two day-percent
                // properties below hand the type lookup to Settings, keyed by ContractTypeName.
                get { return Settings.PreferentialPeriodDayPercent(ContractTypeName); }
            }

            /// <summary>
            /// Использовать льготный период
            /// </summary>
            public string UsePreferentialPeriod
            {
                get
                {
                    string result = "";
                    // Returns the raw setting string of the matching section. An unknown contract
                    // type gives the empty initial value, as in the other string lookups here.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_UsePreferentialPeriod;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_UsePreferentialPeriod;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_UsePreferentialPeriod;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_UsePreferentialPeriod;
                            break;
                    }
                    return result;

                }
            }

            /// <summary>
            /// Автоматический расчет % дня
            /// </summary>
            public string DayPercentAutoCalc
            {
                get { return Settings.DayPercentAutoCalc(ContractTypeName); }
            }

            /// <summary>
            /// Использовать % дня
            /// </summary>
            public string UseDayPercent
            {
                get { return Settings.UseDayPercent(ContractTypeName); }
            }

            /// <summary>
            /// Признак бесплатной пролонгации после льготного периода при автоматической пролонгации
            /// </summary>
            public string NewDogProlongationStartedDateType_After
            {
                get
                {
                    string result = "";
                    // Same per-type lookup as NewDogProlongationStartedDateType below, but reading
                    // the "_After" variant of the setting from each section.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_NewDogProlongationStartedDateType_After;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_NewDogProlongationStartedDateType_After;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_NewDogProlongationStartedDateType_After;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_NewDogProlongationStartedDateType_After;
                            break;
                    }
                    return result;

                }
            }

            /// <summary>
            /// Новый договор при автоматической продлении с учетом льгтоного периода и времени просрочки начинается с (старта первоначалного договора, старта предыдущего договора, подстановка даты, указанной пользователем)
            /// </summary>
            public string NewDogProlongationStartedDateType
            {
                get
                {
                    string result = "";
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_NewDogProlongationStartedDateType;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_NewDogProlongationStartedDateType;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_NewDogProlongationStartedDateType;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_NewDogProlongationStartedDateType;
                            break;
                    }
                    return result;

                }
            }

            /// <summary>
            /// Day number on which the grace period starts, read from the contract type's section.
            /// The returned value is always at least 1.
            /// </summary>
            public int PreferentialPeriodBeginDayNumber
            {
                get
                {
                    string value = "";
                    // The default of 1 is kept when the type is unknown or the setting is null or
                    // empty, because the parsing block is then skipped.
                    var result = 1;

                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            value = Config.DKP.DKP_PreferentialPeriodBeginDayNumber;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            value = Config.Zalog.Zalog_PreferentialPeriodBeginDayNumber;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            value = Config.Bilet.Bilet_PreferentialPeriodBeginDayNumber;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            value = Config.Bilet2.Bilet_PreferentialPeriodBeginDayNumber;
                            break;
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A failed TryParse sets result to 0, so it is reset to 1. A parsed zero
                        // or negative value, such as "-3", is also raised to 1 by the next check.
                        if (!int.TryParse(value, out result))
                            result = 1;

                        if (result <= 0)
                            result = 1;
                    }


                    return result;
                }
            }

            /// <summary>
            /// Документы, которые следует формировать после закрытия договора
            /// </summary>
            public string ClosedDogovorDocuments
            {
                get
                {
                    string result = "";
                    // Returns the contract type's closed-document setting string as stored. This
                    // code does not split or check it.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_ClosedDogovorDocuments;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_ClosedDogovorDocuments;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_ClosedDogovorDocuments;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_ClosedDogovorDocuments;
                            break;
                    }
                    return result;

                }
            }

            /// <summary>
            /// Тип пролонгации (автоматич, по заявлению)
            /// </summary>
            public string ProlongationType
            {
                get
                {
                    string result = "";
                    // The prolongation type string is returned as stored. An unknown contract type
                    // gives the empty initial value.
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = Config.DKP.DKP_ProlongationType;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = Config.Zalog.Zalog_ProlongationType;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = Config.Bilet.Bilet_ProlongationType;
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = Config.Bilet2.Bilet_ProlongationType;
                            break;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Дата начала льготного периода
            /// </summary>
            public DateTime LegalPeriodBegin
            {
                get
                {
                    // The grace period begins on the day after ClosedDate, and the time of day of
                    // ClosedDate is carried over here.
                    var result = ClosedDate;
                    return result.AddDays(1);
                }
            }

            /// <summary>
            /// Дата окончания льготного периода
            /// </summary>
            public DateTime LegalPeriodEnd
            {
                get
                {
                    DateTime result = LegalPeriodBegin;
                    // The time part is dropped, then the count minus one is added, so the count
                    // includes the first day. Example: ClosedDate 10 March and 30 days give begin
                    // 11 March and end 9 April. A count of 0 makes the end equal ClosedDate's
                    // date.
                    result = result.Date;
                    result = result.AddDays(GetLegalPeriodCountDays(ClosedDate) - 1);
                    return result;
                }
            }

            /// <summary>
            /// Дата начала реализации
            /// </summary>
            public DateTime BeginRealisationDate
            {
                get
                {
                    // Realisation starts on the day after the grace period ends, at midnight,
                    // because LegalPeriodEnd has no time part.
                    var result = LegalPeriodEnd;
                    return result.AddDays(1);
                }
            }

            /// <summary>
            /// Returns the grace-period length in days for closedDate, depending on the contract
            /// type. An unknown type returns 0.
            /// </summary>
            public int GetLegalPeriodCountDays(DateTime closedDate)
            {
                var result = 0;

                switch (ContractTypeName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        // The setting is parsed with CommonTools.GetInt. A result of 0 falls back
                        // to 30 days; any other result is used as is, so a negative value would
                        // pass through.
                        if (CommonTools.GetInt(Config.DKP.DKP_LegalPeriodCountDays, true) == 0)
                            result = 30;
                        else
                            result = CommonTools.GetInt(Config.DKP.DKP_LegalPeriodCountDays, true);
                        break;
                    case "zalog":
                    case "zalog_pts":
                        if (CommonTools.GetInt(Config.Zalog.Zalog_LegalPeriodCountDays, true) == 0)
                            result = 30;
                        else
                            result = CommonTools.GetInt(Config.Zalog.Zalog_LegalPeriodCountDays, true);
                        break;
                    case "bilet":
                    case "bilet_pts":
                        // Type "0" means a fixed 30 days, and type "1" ties the length to calendar
                        // months. Any other value leaves result at 0.
                        if (Config.Bilet.Bilet_LegalPeriodType == "0")
                            result = 30;
                        else if (Config.Bilet.Bilet_LegalPeriodType == "1")
                        {
                            // узнаем сколько дней в месяце
                            var days = DateTools.GetLastDayOfMonth(closedDate).Day; // рачитываем следующий месяц относительно даты договора
                            // days is the length of closedDate's month. The trial end is
                            // closedDate plus that many days.
                            var endPeriodTest = closedDate.AddDays(1).AddDays(days - 1);

                            // The month difference goes above 1 only when closedDate is late in a
                            // month that is followed by a shorter one. Example: 31 January 2023
                            // has days 31 and a trial end of 3 March, a difference of 2. The
                            // result is then 31 January to 1 March, which is 29 days.
                            if ((endPeriodTest.Year - closedDate.Year) * 12 + endPeriodTest.Month - closedDate.Month > 1) //если налезаем на новый месяц то берем разницу от даты закрытия договора до 1 дня нового месяцаи назначаем его количеством дней
                            {
                                // If the date difference has a fractional part, for example from a
                                // time of day in closedDate, Convert.ToInt32 rounds it to the
                                // nearest whole day.
                                result = Convert.ToInt32(((DateTools.GetFirstDayOfMonth(endPeriodTest) - closedDate).TotalDays));
                                endPeriodTest = closedDate.AddDays(1).AddDays(result - 1);
                            }
                            else // если нет то количество дней равно числу дней в месяце
                            {
                                // Example: closedDate 15 April gives days 30 and a trial end of 15
                                // May, a difference of 1. The result is 30, so the grace period
                                // runs from 16 April to 15 May.
                                result = days;
                            }
                        }
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        // bilet2 applies the same month-based rule, reading the type setting from
                        // its own Bilet2 section.
                        if (Config.Bilet2.Bilet_LegalPeriodType == "0")
                            result = 30;
                        else if (Config.Bilet2.Bilet_LegalPeriodType == "1")
                        {
                            // узнаем сколько дней в месяце
                            var days = DateTools.GetLastDayOfMonth(closedDate).Day; // рачитываем следующий месяц относительно даты договора
                            var endPeriodTest = closedDate.AddDays(1).AddDays(days - 1);
                            if ((endPeriodTest.Year - closedDate.Year) * 12 + endPeriodTest.Month - closedDate.Month > 1) //если налезаем на новый месяц то берем разницу от даты закрытия договора до 1 дня нового месяцаи назначаем его количеством дней
                            {
                                result = Convert.ToInt32(((DateTools.GetFirstDayOfMonth(endPeriodTest) - closedDate).TotalDays));
                                endPeriodTest = closedDate.AddDays(1).AddDays(result - 1);
                            }
                            else // если нет то количество дней равно числу дней в месяце
                            {
                                result = days;
                            }
                        }
                        break;
                    default:
                        break;
                }
                return result;
            }

            /// <summary>
            /// после льготного периода % от текущего займа
            /// </summary>
            public double AfterLegalPeriodPercent
            {
                get
                {
                    // Only bilet and bilet2 have a value, parsed by GetDouble with a default of 0.
                    // Every other type yields 0.
                    double result = 0;
                    switch (ContractTypeName)
                    {
                        case "dkpo":
                        case "dkpo_pts":
                            result = 0;
                            break;
                        case "zalog":
                        case "zalog_pts":
                            result = 0;
                            break;
                        case "bilet":
                        case "bilet_pts":
                            result = CommonTools.GetDouble(Config.Bilet.Bilet_AfterLegalPeriodPercent, 0);
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            result = CommonTools.GetDouble(Config.Bilet2.Bilet_AfterLegalPeriodPercent, 0);
                            break;
                    }
                    return result;

                }
            }

            /// <summary>
            /// Возвращает сумму пролонгации по ставке первоначальной, в случае фиксированной ставки или ввода указанной пользователем обычное, в случае процентов - в зависимости от суммы в ломбардном договоре
            /// </summary>
            /// <returns></returns>
            public double GetProlongationPay()
            {
                double result = 0;
                string ProlongationPayType = "";
                // The pay type comes from the contract type's section. An unknown type leaves a
                // value that matches no case in the second switch, so the payment is 0.
                switch (this.ContractTypeName)
                {
                    case "dkpo":
                    case "dkpo_pts":
                        ProlongationPayType = Config.DKP.DKP_ProlongationPayType;
                        break;
                    case "zalog":
                    case "zalog_pts":
                        ProlongationPayType = Config.Zalog.Zalog_ProlongationPayType;
                        break;
                    case "bilet":
                    case "bilet_pts":
                        ProlongationPayType = Config.Bilet.Bilet_ProlongationPayType;
                        break;
                    case "bilet2":
                    case "bilet2_pts":
                        ProlongationPayType = Config.Bilet2.Bilet_ProlongationPayType;
                        break;
                }
                double ProlongationPayVal = this.ProlongationPayVal;
                // A ProlongationPayVal of zero or less gives 0, whatever the pay type.
                if (ProlongationPayVal > 0)
                {
                    switch (ProlongationPayType)
                    {
                        // Type "0" takes the value as an amount rounded to two decimals. Type "1"
                        // treats it as a percent of ContractSum.
                        case "0":  //в рублях
                            result = Math.Round(ProlongationPayVal, 2);
                            break;
                        case "1":  //в процентах от суммы займа
                            result = CommonTools.GetPercentSummWithKop((double)this.ContractSum, ProlongationPayVal);
                            break;
                        default:
                            result = 0;
                            break;
                    }
                }
                else
                    result = 0;

                // Every path, including the zero results, goes through the shared GetRoundedSum
                // step before returning.
                result = DRADELIN.Common.Utils.GetRoundedSum(result);
                return result;
            }

            public bool IsSecondDogovor
            {
                get
                {
                    bool result = false;
                    // Reads boolean property 101 of the underlying item. Returns false when there
                    // is no item.
                    if (this._item != null)
                    {
                        result = ((BooleanProperty)this._item.Properties[101L]).TypedValue;
                    }
                    return result;
                }
            }
            public List<DRADELIN.Base.Log.LogMessage> GetLogData()
            {
                List<DRADELIN.Base.Log.LogMessage> list = new List<DRADELIN.Base.Log.LogMessage>();
                // A contract without a parent queries the log for its own ID only. Otherwise the
                // query covers this ID followed by every id in ParentContractsIds, so the parent
                // contracts' entries come back in the same list.
                if (this.ParentContractId <= 0)
                {
                    // Both date arguments are the minimal system date, and 1 and 1000 are passed
                    // unchanged to LogFactory.GetLogData.
                    list = LogFactory.GetLogData(DateTime2.MinSystemDate, DateTime2.MinSystemDate, LogFactory.DogovorLogId, -1L, "", this.ID, 1, 1000, "", "");
                }
                else
                {
                    List<long> contractIds = new List<long>();
                    contractIds.Add(this.ID);
                    contractIds.AddRange(base.ParentContractsIds);
                    list = LogFactory.GetLogData(DateTime2.MinSystemDate, DateTime2.MinSystemDate, LogFactory.DogovorLogId, -1L, "", contractIds.ToArray(), 1, 1000, "", "");
                }
                return list;
            }
            /// <summary>
            /// Сумма всех акций, не превышающая размер платежа
            /// </summary>
            /// <param name="operationType">передается тип операции, здесь может осуществляться фильтрация логикой установленной самими акциями</param>
            /// <param name="clientPaymentSumm">размер платежа</param>
            /// <param name="actionsString">строковые представления акций и их сумм, добавленных к договору (для вывода на UI)</param>
            /// <returns></returns>
            public double CalcActionsSumm(OperationTypes operationType, double clientPaymentSumm, out string actionsString)
            {
                double result = 0;
                actionsString = "";
                // Adds up GetActionSumm for each attached action, given this contract, the payment
                // and the operation type. Amounts of zero or less are neither added nor listed.
                foreach (Action item in this.DogovorActions)
                {
                    double actionSumSumm = item.GetActionSumm(this, clientPaymentSumm, operationType);
                    if (actionSumSumm > 0)
                    {
                        result = result + actionSumSumm;
                        // Each counted action is appended as "Title: amount руб., ".
                        actionsString += item.Title + ": " + actionSumSumm + " руб., ";
                    }
                }

                if (actionsString.Length > 0)
                {
                    // Cuts the trailing ", ". Example: two actions give "A: 100 руб., B: 50 руб.".
                    actionsString = actionsString.Substring(0, actionsString.Length - 2);
                }
                return result;
            }

            /// <summary>
            /// Свойство инициализируется ленивым способом
            /// При сохранении договора, после сохранения устанавливать его в null!
            /// </summary>
            public List<Action> DogovorActions
            {
                get
                {
                    if (_dogovorActions == null)
                    {
                        _dogovorActions = new List<Action>();
                        // The string is split on commas with empty parts dropped. Ids that fail to
                        // parse, are not positive, or are missing from ActionsCache are skipped.
                        // An id repeated in the string is added once for each occurrence, and list
                        // order follows the string.
                        foreach (string actionId in this._item.AliasProperties["dogActions"].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            long id = 0;
                            long.TryParse(actionId, out id);

                            if (id > 0 && ActionsCache.ContainsKey(id))
                                _dogovorActions.Add(ActionsCache[id]);
                        }
                    }
                    return _dogovorActions;
                }
                set
                {
                    // Setting null forces the next read to parse the stored id string again.
                    _dogovorActions = value;
                }
            }

            public bool ActionExists(long actionId)
            {
                bool result = false;
                // Compares ItemID against the lazily loaded list, so an id that is stored but
                // missing from ActionsCache is reported as absent.
                foreach (Action item in DogovorActions)
                {
                    if (item.ItemID == actionId)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }

            public bool ClearActions(long userId, bool withoutSave = false)
            {
                bool result = false;

                // The string is emptied and the cached list dropped before any save. The in-memory
                // item is therefore cleared whether or not Update succeeds.
                this._item.AliasProperties["dogActions"].StringValue = "";
                _dogovorActions = null;
                // With withoutSave, the cleared item is left for the caller to save, nothing is
                // logged, and the method returns true. Otherwise the result is Update's return
                // value, and a log entry is written only on success.
                if (!withoutSave)
                {
                    result = this._item.Update();
                    if (result)
                    {
                        LogFactory.AppendDogovorLog(FilialId, userId, this.ID, "Операции с договором", "Список акций очищен", "", 0);
                    }
                }
                else
                    result = true;
                return result;
            }

            /// <summary>
            /// Добавляем контракту id акции, если такого id нету - добвляем
            /// Пишем лог, если акция успешно добавлена
            /// </summary>
            /// <param name="actionId">id добавляемой акции</param>
            /// <param name="userId">id пользователя, производящего операцию</param>
            /// <param name="withoutSave">Если false, сохраняем изменения в контракте сразу</param>
            /// <returns></returns>
            public bool AppendAction(long actionId, long userId, bool withoutSave = false)
            {
                bool result = false;
                Action action = null;

                // First looks for the id among the current actions. If it is found, nothing is
                // written to the string and the method still returns true.
                foreach (Action item in this.DogovorActions)
                {
                    if (actionId == item.ItemID)
                    {
                        action = item;
                        break;
                    }
                }

                if (action == null)
                { //если действия еще нету в контракте - добавляем его в контракт
                    // Only ids present in ActionsCache can be added. The id is appended with a
                    // trailing comma, which matches the format the DogovorActions parser splits
                    // on.
                    if (ActionsCache.ContainsKey(actionId))
                    {
                        action = ActionsCache[actionId];
                        this._item.AliasProperties["dogActions"].StringValue = this._item.AliasProperties["dogActions"].StringValue + action.ItemID + ",";

                        // With withoutSave, the cached list is not reset, so DogovorActions
                        // returns the old list until someone sets it to null.
                        if (!withoutSave)
                        {
                            // A failed Update sets action back to null, so the method returns
                            // false and writes no log.
                            if (!this._item.Update())
                                action = null;
                            else
                            {
                                _dogovorActions = null;
                            }
                        }
                    }
                }

                // When withoutSave is false, the "added" log entry is written for any non-null
                // action. That includes an action that was already attached and found by the loop
                // above.
                if (action != null)
                {
                    result = true;
                    if (!withoutSave)
                        LogFactory.AppendDogovorLog(FilialId, userId, this.ID, "Операции с договором", "Добавлена акция " + action.Title, "", 0);
                }

                return result;
            }

            /// <summary>
            /// Удаляем акцию у контракта
            /// Пишем лог, если акция успешно удалена
            /// </summary>
            /// <param name="actionId">id удаляемой акции</param>
            /// <param name="userId">id пользователя, производящего операцию</param>
            /// <param name="withoutSave">Если false, сохраняем изменения в контракте сразу</param>
            /// <returns></returns>
            public bool DeleteAction(long actionId, long userId, bool withoutSave = false)
            {
                bool result = false;

                // Only an id present in the loaded list is removed. Otherwise the loop finds
                // nothing and the method returns false without touching the string.
                foreach (Action item in this.DogovorActions)
                {
                    if (actionId == item.ItemID)
                    {
                        // Every occurrence of the id's text is filtered out, and the remaining ids
                        // are rejoined, each with a trailing comma. Example: "3,7,9," without 7
                        // becomes "3,9,".
                        var remainingIds = this._item.AliasProperties["dogActions"].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Where(id => id != actionId.ToString());
                        this._item.AliasProperties["dogActions"].StringValue = string.Concat(remainingIds.Select(id => id + ","));

                        // With withoutSave, saving and logging are left to the caller, the cached
                        // list is kept, and the method returns true.
                        if (!withoutSave)
                        {
                            result = this._item.Update();

                            // A failed Update leaves the loop with false and skips the log. On
                            // success, the cached list is reset before the log entry is written.
                            if (!result)
                                break;
                            else
                            {
                                _dogovorActions = null;
                            }

                            LogFactory.AppendDogovorLog(FilialId, userId, this.ID, "Операции с договором", "Удалена акция " + item.Title, "", 0);
                        }
                        else
                            result = true;

                        break;
                    }
                }

                return result;
            }
            /// <summary>
            /// Stored as the decimal property of this name on the base contract.
            /// CalculateRealisationTotalParams fills it with the loan's share of the sale income.
            /// </summary>
            public decimal SaleProfitLoanSt
            {
                get
                {
                    return base.GetDecimalPropertyValue("SaleProfitLoanSt");
                }
                set
                {
                    base.SetProperty("SaleProfitLoanSt", value);
                }
            }
            /// <summary>
            /// Holds the salon's share of the sale income. For commission contracts it is set to
            /// the whole profit.
            /// </summary>
            public decimal SaleProfitSalonSt
            {
                get
                {
                    return base.GetDecimalPropertyValue("SaleProfitSalonSt");
                }
                set
                {
                    base.SetProperty("SaleProfitSalonSt", value);
                }
            }
            public void ResetSaledInfo()
            {
                // Zeroes every sale total and sets the sale date to the minimal system date.
                // SalonCountDays treats that date as meaning no sale yet.
                this.SaleIncomeSt = 0L;
                this.SaleProfitSt = 0;
                this.SaleProfitLoanSt = 0;
                this.SaleProfitSalonSt = 0;
                this.SaledDateSt = DateTime2.MinSystemDate;
                this.SaleSummSt = 0;
            }
            public void CalculateRealisationTotalParams(decimal autoExpenses)
            {
                // Totals are reset first, so when a sale is missing or incomplete they all stay at
                // zero.
                this.ResetSaledInfo();
                decimal result = 0;
                decimal result2 = 0;
                decimal result3 = 0;

                // A sale counts only with a date after the minimal system date, a positive client
                // id and a non-negative sale sum.
                if (this.CarSaleInfo != null && this.CarSaleInfo.SaledDate > DateTime2.MinSystemDate && this.CarSaleInfo.ClientId > 0 && this.CarSaleInfo.SaleSumm >= 0.0)
                {
                    SaledDateSt = CarSaleInfo.SaledDate;
                    SaleSummSt = CarSaleInfo.SaleSumm;
                    // result is the sale income: the sale sum minus the amount in the salon.
                    // Example: 500000 sold with 420000 in the salon gives 80000.
                    result = Convert.ToDecimal(CarSaleInfo.SaleSumm) - this.InSalonSumSt;

                    // Only a positive income of a Loan or PlainLeasing contract, with
                    // SalonSaledZalogProfitType "1", is split between the loan share (result3) and
                    // the salon share (result2). Otherwise both shares stay 0.
                    if (result > 0)
                    {
                        if (Family == DogovorFamily.Loan || Family == DogovorFamily.PlainLeasing)
                        {
                            if (Config.SalonSaledZalogProfitType == "1")
                            {
                                switch (Config.SalonSaledZalogProfitSummType)
                                {
                                    // Type "0" gives a fixed amount to the loan and the rest to
                                    // the salon. Example: 10000 out of 80000 leaves 70000. An
                                    // amount above the income makes the salon share negative.
                                    case "0":
                                        long sum = CommonTools.GetLong(Config.SalonSaledZalogProfitSummValue, false);
                                        if (sum > 0)
                                        {
                                            result2 = result - sum;
                                            result3 = sum;
                                        }
                                        break;
                                    case "1":
                                        // Type "1" gives the configured percent of the income to
                                        // the loan through GetPercentSumWithRound, and the salon
                                        // gets the remainder.
                                        decimal percent = CommonTools.GetDecimal(Config.SalonSaledZalogProfitSummValue);
                                        if (percent > 0)
                                        {
                                            result3 = (decimal)CommonTools.GetPercentSumWithRound(result, percent);
                                            result2 = result - result3;
                                        }
                                        break;
                                    case "2":
                                        long percent2 = CommonTools.GetLong(Config.SalonSaledZalogProfitSummValue, false);
                                        if (percent2 > 0)
                                        {
                                            // Type "2" gives the loan the configured percentage of
                                            // the remaining debt, rounded to a whole number. For
                                            // example, 5% of a remaining debt of 1000 gives 50.
                                            result3 = (decimal)(Convert.ToInt64(Math.Round(EndPaymentsSumm, 2)) * percent2) / 100;//Остаток долга x на (%)
                                            result2 = result - result3;
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // For non-commission contracts, the income is stored as a whole number.
                    // Convert.ToInt64 rounds the decimal to the nearest integer, with ties going
                    // to even.
                    if (this.Family != DogovorFamily.Commission)
                    {
                        this.SaleIncomeSt = Convert.ToInt64(result);

                        // With SalonInSummPlusPays set to "1", profit equals income. Otherwise
                        // autoExpenses are subtracted.
                        if (Config.SalonInSummPlusPays == "1")
                            this.SaleProfitSt = SaleIncomeSt;
                        else
                            this.SaleProfitSt = SaleIncomeSt - autoExpenses;

                        this.SaleProfitLoanSt = result3;
                        this.SaleProfitSalonSt = result2;
                    }
                    else
                    {
                        List<CalculationData> clearResultCalc = null;

                        // For commission contracts there is no split. CalculateProfit fills
                        // clearResultCalc, and its sum is added to the sale sum by subtracting its
                        // negation.
                        this.CommisionContractValues.CalculateProfit(this, out clearResultCalc);
                        var income = CarSaleInfo.SaleSumm - (-1 * clearResultCalc.CalculationsSum());

                        this.SaleIncomeSt = Convert.ToInt64(income);

                        var profit = this.SaleIncomeSt - autoExpenses;
                        this.SaleProfitSt = profit;
                        // The whole commission profit goes to the salon share. The loan share
                        // keeps the zero set by ResetSaledInfo.
                        this.SaleProfitSalonSt = profit;
                    }
                }
            }

            /// <summary>
            /// Кол-во дней нахождения автомобиля в салоне
            /// </summary>
            public int SalonCountDays
            {
                get
                {
                    int countDays = 0;

                    // Days are counted inclusively, so arriving and leaving on the same day gives
                    // 1. Any family other than Loan, Commission and Purchase gives 0.
                    switch (this.Family)
                    {
                        case DogovorFamily.Loan:
                            //выбираем кол-во дней просрочки
                            switch (State)
                            {
                                // For a Loan, counting starts at FactClosedDate. It runs to today
                                // while the contract is in realisation, or to the sale date once
                                // sold; other states give 0.
                                case DogovorState.Realisation:
                                    countDays = Convert.ToInt32((DateTime.Now.Date - FactClosedDate.Date).TotalDays) + 1;
                                    break;
                                case DogovorState.Sold:
                                    // SaledDate is used with its time part, so any fraction of a
                                    // day is rounded by Convert.ToInt32 before the added 1.
                                    countDays = Convert.ToInt32((CarSaleInfo.SaledDate - FactClosedDate.Date).TotalDays) + 1;
                                    break;
                            }
                            break;
                        case DogovorFamily.Commission:
                        case DogovorFamily.Purchase:
                            // Commission and Purchase count from CreationDate to today until
                            // SaledDateSt is set, then to the sale date. Example: created 1 May
                            // and sold 10 May gives 10.
                            if (this.SaledDateSt == DateTime2.MinSystemDate)
                            {
                                countDays = Convert.ToInt32((DateTime.Now.Date - CreationDate.Date).TotalDays) + 1;
                            }
                            else
                            {
                                countDays = Convert.ToInt32((this.SaledDateSt.Date - CreationDate.Date).TotalDays) + 1;
                            }
                            break;
                    }

                    return countDays;
                }
            }

            public override ContractMoneyInfo GetMoneyInfo(IDbTransaction transaction)
            {
                // Builds the money info from a module DTO of this contract and its ClientId, using
                // the given transaction.
                return new LombardMoneyInfo(XLContractModuleHelper.ToModuleDto(this), ClientId,
                    false, transaction, true);
            }

            public LombardMoneyInfo GetLombardMoneyInfo(IDbTransaction transaction)
            {
                // The cast relies on GetMoneyInfo here constructing a LombardMoneyInfo.
                return (LombardMoneyInfo)GetMoneyInfo(transaction);
            }

            public bool MoveToArchive(IDbTransaction transaction)
            {
                System.Exception error;
                // The whole archive step runs inside ExceptionsEater.TryCallDefault, and its
                // boolean result is what the method returns.
                return ExceptionsEater.TryCallDefault(() =>
                {
                    TransactionHelper.InTransaction(t =>
                   {
                       // Property 84 is cleared, the cash status is set to false, property 78 is
                       // set to the minimal system date, and the type becomes ArchivedDogovor. All
                       // of these are changes on DBItem that only the Update call below saves.
                       DBItem.Properties[84L].ObjectValue = "";
                       DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                       DBItem.Properties[78L].ObjectValue = DateTime2.MinSystemDate;
                       DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.ArchivedDogovor;

                       // Deletes the a2_tasks rows with system id 1010 for this contract. It uses
                       // t's connection and transaction, which are cast to their SqlClient types,
                       // and passes the id as a parameter.
                       var deleteTasksCommand = new System.Data.SqlClient.SqlCommand("delete from a2_tasks where systemid = 1010 and dogId = @dogId", (SqlConnection)t.Connection, (SqlTransaction)t);
                       deleteTasksCommand.Parameters.AddWithValue("@dogId", DBItem.ID);
                       deleteTasksCommand.ExecuteNonQuery();

                       // A failed Update throws to leave the block, so the archive log entry below
                       // is written only after a successful save.
                       if (!Update(t, null))
                           throw new System.Exception();

                       // The log entry is attributed to the current session user, not to a user id
                       // passed in by the caller.
                       LogFactory.AppendDogovorLog(FilialId, DRADELIN.Base.ClientSession.Instance.CurrentUserId, this.ID, 
                           "Операции с договором", "Договор переведен в архив", "", 0);
                   }, transaction);
                }, out error);
            }
        }
    }
}
