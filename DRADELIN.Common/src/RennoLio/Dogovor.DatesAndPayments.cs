/*
 * Computes the contract's dates, payment and commission amounts, and gives typed access to the
 * stored properties of the loaded item. Most getters read the item's property bag, by numeric id
 * or by alias name, or read the current payment graph. When a graph is present it takes precedence
 * for the contract sum, the end sums and the loan payment date. Tariff, prolongation, advance,
 * sale and owner objects are built on first access and cached in fields, so later item changes are
 * not seen until a cache is cleared, as ReloadProlongationInfo does for prolongations. Closing,
 * next-start and parking-fee calculations all draw on ProlongationsInfo, Tarif.CountPeriods and
 * the UseStrongZaymPeriod and OneDayPlusToPaymentDate settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Common;
using DRADELIN.Base;
using DRADELIN.Base.Utils;
using DRADELIN.Spec;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Common.Core;
using DRADELIN.Common;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils.Dal;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.BaseObjects;
using System.Data;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Investors;
using DRADELIN.Common.Tarifs;
using static DRADELIN.Base.Auto.CarTypes;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Companies;

namespace RennoLio {
    public partial class Dogovor {
        public partial class DogovorInfo : BaseDogovor {

            #region Custom Methods

            /// <summary>
            /// Chooses the base amount for penalty calculation from the payment-graph penalty-sum
            /// type configured for the company activity type and the client's legal status. The
            /// type is a string code; a code not handled below leaves the result at zero. Overdue
            /// totals are summed over the passed list, so an empty list adds nothing.
            /// </summary>
            protected decimal GetPenyCalculationSumForPaymentGraph(DateTime contractCreationDate, ActivitiesTypes companyActivityType, List<PaymentGraphItem> overduePayments) {
                decimal resultSumm = new decimal();
                switch (Config.PaymentGraph.GetPaymentGraph_PenySummType(companyActivityType, ClientLegalStatus)) {
                    case "0":
                        {
                            // Code 0: all overdue payments at their full amount due, e.g. overdue
                            // payments of 1000 and 1500 give 2500.
                            resultSumm = overduePayments.Sum(x => x.TotalSumForPayment);
                            // For one installation, matched by a fixed registration key, contracts
                            // created on or before a fixed cut-off under the parts-only retail or
                            // the parts-and-cars commission activity types use the stored base
                            // balance instead of the overdue total.
                            if (DRADELIN.Base.Config.RegKey == "4e490332-2b13-4228-8df6-f0ff1f8cb524") {
                                if (contractCreationDate <= new DateTime(2022, 05, 18)) {
                                    if (companyActivityType == ActivitiesTypes.PartsOnlyRetail || companyActivityType == ActivitiesTypes.PartsAndCarsCommission) {
                                        resultSumm = BalanceBaseSumSt;
                                    }
                                }
                            }
                            break;
                        }

                    case "1":
                        {
                            // Code 1 ignores overdue payments entirely; e.g. a ContractSum of
                            // 50000 gives 50000.
                            resultSumm = Convert.ToInt32(ContractSum);//только тело займа целиком
                            break;
                        }

                    case "2":
                        {
                            // Code 2: the whole contract sum plus all overdue payments, e.g. 50000
                            // + 2500 = 52500.
                            resultSumm = Convert.ToInt32(ContractSum);
                            resultSumm += overduePayments.Sum(x => x.TotalSumForPayment);
                            break;
                        }

                    case "3":
                        {
                            // Code 3: the stored base balance plus the full amount of every
                            // overdue payment.
                            resultSumm = BalanceBaseSumSt;
                            resultSumm += overduePayments.Sum(x => x.TotalSumForPayment);
                            break;
                        }

                    case "4":
                        {
                            // Unlike code 3, overdue payments are not added here.
                            resultSumm = BalanceBaseSumSt;//только тело
                            break;
                        }

                    case "5":
                        {
                            // Code 5 adds only the percent part of overdue payments, not their
                            // full amounts; e.g. balance 40000 and overdue percents 300 and 450
                            // give 40750.
                            resultSumm = BalanceBaseSumSt + overduePayments.Sum(x => x.ToPaymentPercentSum);
                            break;
                        }

                    case "6":
                        {
                            // Gives the same sum as code 0 without that code's
                            // installation-specific override.
                            resultSumm = overduePayments.Sum(x => x.TotalSumForPayment);//только просроченные платежи целиком
                            break;
                        }
                }
                return resultSumm;
            }

            /// <summary>
            /// Built from DBItem on first read and cached in _carSaleInfo, so later reads return
            /// the same instance.
            /// </summary>
            public SaleInfo CarSaleInfo {
                get {
                    if (_carSaleInfo == null) {
                        _carSaleInfo = new SaleInfo(DBItem);
                    }
                    return _carSaleInfo;
                }
            }

            public bool KassirAction {
                get {
                    if (_item != null) {
                        return (_item.Properties[DogovorFields.CASH_STATUS] as BooleanProperty).TypedValue;
                    }
                    return false;
                }
            }

            /// <summary>
            /// доля 'собственный капитал' / 'сумма определенного нами договора'
            /// </summary>
            public long SelfSumm {
                get {
                    // Own-capital share: the contract sum minus the investors' amount, e.g. 100000
                    // - 60000 = 40000. ContractSum comes from the graph settings when a payment
                    // graph exists.
                    return ContractSum - InvestedSumm;
                }
            }

            /// <summary>
            /// Loaded through InvestorSummItemFactory for this contract on first read. The setter
            /// replaces the cache, and assigning null makes the next read load it again.
            /// </summary>
            public List<InvestorSumm> InvestorSummList {
                get {
                    if (_investorSummList == null) {
                        _investorSummList = InvestorSummItemFactory.GetSummsForDog(this, null);
                    }
                    return _investorSummList;
                }
                set {
                    _investorSummList = value;
                }
            }

            /// <summary>
            /// Установка инвестиционных данных по договору
            /// </summary>
            /// <param name="investorSumms"></param>
            public void SetInvestingData(List<InvestorSummDto> investorSumms) {
                // Writes the investor ids joined with '|' and the total of their sums, e.g. sums
                // of 30000 and 20000 give InvestedSumm 50000. The cached InvestorSummList is left
                // as it was.
                InvestorIds = CommonTools.JoinSeparator(investorSumms.Select(x => x.InvestorId), "|", true);
                InvestedSumm = investorSumms.Sum(x => x.Summ);
            }

            /// <summary>
            /// Идентификаторы инвесторов, если договор является заровненным
            /// </summary>
            public string InvestorIds {
                // Kept as a string property; SetInvestingData fills it with the '|'-joined ids.
                get { return GetStringPropertyValue("InvestorIds"); }
                set { SetProperty("InvestorIds", value); }
            }

            /// <summary>
            /// Чистая сумма кредита, которая была вложена инвесторами
            /// </summary>
            public long InvestedSumm {
                // SelfSumm subtracts this value from ContractSum.
                get { return GetLongPropertyValue("InvestedSumm"); }
                set { SetProperty("InvestedSumm", value); }
            }

            public void ReloadProlongationInfo() {
                // Drops the cached prolongation list so the next read of ProlongationsInfo
                // rebuilds it. Every date below that depends on prolongations uses this cache. The
                // Avanses cache is not cleared here.
                _prolongationsInfo = null;
            }

            public Prolongations ProlongationsInfo {
                get {
                    if (_prolongationsInfo == null) {
                        // Built with code 84. Avanses uses the same class with code 113, and each
                        // list is cached separately.
                        _prolongationsInfo = new Prolongations(this, 84L);
                    }
                    return _prolongationsInfo;
                }
            }

            public Prolongations Avanses {
                get {
                    if (_avanses == null) {
                        _avanses = new Prolongations(this, 113L);
                    }
                    return _avanses;
                }
            }

            public DateTime BanPeriodDate {
                get {
                    // The minimum system date means no active ban. IsBanPeriod has already checked
                    // that the list is non-empty before entry [0] is read.
                    var result = DateTime2.MinSystemDate;
                    if (IsBanPeriod) {
                        result = ProlongationsInfo.ReverseList[0].ProlongationToDate.Date;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Наличие периода запрета в договоре
            /// </summary>
            public bool IsBanPeriod {
                get {
                    var result = false;
                    // Uses the first entry of ReverseList. A ban is active only when that entry is
                    // a ban, has a positive original sum and ends today or later; e.g. a ban that
                    // ended yesterday gives false. An empty PList gives false without indexing.
                    if (ProlongationsInfo != null && ProlongationsInfo.PList.Count > 0) {
                        result = ProlongationsInfo.ReverseList[0].IsBan && ProlongationsInfo.ReverseList[0].OriginalSumm > 0 && ProlongationsInfo.ReverseList[0].ProlongationToDate.Date >= DateTime.Now.Date;
                    }
                    return result;
                }
            }

            /// <summary>
            /// наличие льготного периода в договоре
            /// 1 - при просроченном договоре при уплате процентов до 30 дней
            /// </summary>
            public bool IsPreferentialPeriod {
                get {
                    var result = false;
                    // True only for an open contract whose preferential-period setting is "1" and
                    // whose overdue days run from 1 to 30 inclusive. For example, 30 overdue days
                    // give true, while 31 or 0 give false.
                    if (IsOpenned && UsePreferentialPeriod == "1" && OverdueDaysCount > 0 && OverdueDaysCount <= 30) {
                        result = true;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Является ли договор пролонгацией
            /// </summary>
            public bool IsProlongation {
                get {
                    bool result = false;
                    if (_item != null) {
                        // Reads boolean property 83 of the item; gives false when no item is
                        // loaded.
                        result = (_item.Properties[83L] as BooleanProperty).TypedValue;
                    }
                    return result;
                }
            }

            /// <summary>
            /// For loans, looks for a non-ban prolongation that starts on the given opening date
            /// and returns its end date. Failing that, it adds the tariff's period count in days to
            /// the opening date, one day less under the strict loan period. Other families get the
            /// minimum system date.
            /// </summary>
            public override DateTime GetClosedDate(DateTime currentOpenedDate) {
                var result = DateTime2.MinSystemDate;
                if (Family == DogovorFamily.Loan) {
                    //// 1. ищем последнюю запись в пролонгациях
                    if (ProlongationsInfo != null) {
                        // Each match overwrites the result, so when several non-ban prolongations
                        // share the start date, the last one met in ReverseList wins.
                        foreach (var item in ProlongationsInfo.ReverseList) {
                            if (!item.IsBan && item.ProngationDate == currentOpenedDate) {
                                result = item.ProlongationToDate;
                            }
                        }
                    }
                    if (result == DateTime2.MinSystemDate) {
                        // E.g. opened on day D with 30 periods gives D+30, or D+29 when
                        // UseStrongZaymPeriod is one.
                        result = currentOpenedDate.Date.AddDays(Tarif.CountPeriods);
                        if (UseStrongZaymPeriod == Consts.One) {
                            result = result.AddDays(-1);
                        }
                    }
                }
                return result;
            }
            /// <summary>
            /// Получить дату закрытия в соответствии с правилами и настройками (используется в функции GetClosedDate)
            /// </summary>
            public override DateTime PaymentDate {
                get {
                    var result = DateTime2.MinSystemDate;
                    // Set only while the contract has no actual closing date, or in the Pbuyout
                    // state; any other closed contract gets the minimum system date.
                    if (FactClosedDate == DateTime2.MinSystemDate || State == DogovorState.Pbuyout) {
                        result = LoanPaymentDate;
                    }
                    return result;
                }
            }

            public DateTime LoanPaymentDate {
                get {
                    var result = DateTime2.MinSystemDate;
                    // With a graph, the nearest payment's date is used. A graph with no nearest
                    // payment yields the minimum date and does not fall back to ClosedDate.
                    // Without a graph, ClosedDate is used.
                    if (CurrentPaymentGraph != null) {
                        if (CurrentPaymentGraph.NearestPayment != null) {
                            result = CurrentPaymentGraph.NearestPayment.PaymentDate;
                        }
                    } else {
                        result = ClosedDate;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Computes the planned closing date and needs both Tarif and a loaded item. Loans and
            /// installments without a payment graph derive it from the state, the creation date and
            /// prolongations. Graph contracts use the last graph payment date, and other families
            /// return FactClosedDate.
            /// </summary>
            public override DateTime ClosedDate {
                get {
                    var result = DateTime2.MinSystemDate;
                    if (Tarif != null && _item != null) {
                        if (Family == DogovorFamily.Loan || Family == DogovorFamily.Installment) {
                            if (!IsPaymentGraphContract) {
                                switch (State) {
                                    case DogovorState.Opened:
                                    case DogovorState.Credited:
                                    case DogovorState.Closed:
                                    case DogovorState.Investing:
                                    case DogovorState.Investied:
                                        // Base rule, repeated in later branches: the creation date
                                        // plus CountPeriods days, minus one day under the strict
                                        // loan period, plus one day when OneDayPlusToPaymentDate
                                        // is set. E.g. created on day D with 30 periods and both
                                        // flags on gives D+30-1+1 = D+30.
                                        result = _item.CreationDate.AddDays(Tarif.CountPeriods);
                                        if (UseStrongZaymPeriod == Consts.One) {
                                            result = result.AddDays(-1);
                                        }

                                        //плюс один день ввиду ошибочного расчета в системе.
                                        if (OneDayPlusToPaymentDate) {
                                            result = result.AddDays(1);
                                        }
                                        break;
                                    case DogovorState.Annuited:
                                        //для аннуированного договора - первый день последней пролонгации.
                                        if (ProlongationDate > DateTime2.MinSystemDate) {
                                            result = ProlongationDate;
                                        } else {
                                            result = _item.CreationDate.AddDays(Tarif.CountPeriods);
                                            if (UseStrongZaymPeriod == Consts.One) {
                                                result = result.AddDays(-1);
                                            }

                                            //плюс один день ввиду ошибочного расчета в системе.
                                            if (OneDayPlusToPaymentDate) {
                                                result = result.AddDays(1);
                                            }
                                        }
                                        break;
                                    case DogovorState.AuctionReady:
                                    case DogovorState.WaitingForInvestors:
                                    case DogovorState.Pbuyout:
                                        // Prolongation type "0" takes the latest prolongation end
                                        // when prolongations exist and that end is set; otherwise
                                        // it uses the base rule. Type "1" always uses the base
                                        // rule. Any other type leaves the minimum date.
                                        if (ProlongationType == "0") {
                                            if (ProlongationsInfo.PList.Count > 0) {
                                                result = ProlongationDate;
                                                if (result == DateTime2.MinSystemDate) {
                                                    result = _item.CreationDate.AddDays(Tarif.CountPeriods);
                                                    if (UseStrongZaymPeriod == Consts.One) {
                                                        result = result.AddDays(-1);
                                                    }
                                                    if (OneDayPlusToPaymentDate) {
                                                        result = result.AddDays(1);
                                                    }
                                                }
                                            } else {
                                                result = _item.CreationDate.AddDays(Tarif.CountPeriods);
                                                if (UseStrongZaymPeriod == Consts.One) {
                                                    result = result.AddDays(-1);
                                                }
                                                if (OneDayPlusToPaymentDate) {
                                                    result = result.AddDays(1);
                                                }
                                            }
                                        } else if (ProlongationType == "1") {
                                            result = _item.CreationDate.AddDays(Tarif.CountPeriods);
                                            if (UseStrongZaymPeriod == Consts.One) {
                                                result = result.AddDays(-1);
                                            }
                                            if (OneDayPlusToPaymentDate) {
                                                result = result.AddDays(1);
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            } else {
                                // Graph contracts close on the last scheduled payment date, or on
                                // the minimum date when the graph has no last payment.
                                result = CurrentPaymentGraph.LastPayment != null ? CurrentPaymentGraph.LastPayment.PaymentDate : DateTime2.MinSystemDate;
                            }
                        } else {
                            result = FactClosedDate;
                        }
                    }
                    // The time part is dropped for every branch, including FactClosedDate and
                    // graph dates.
                    result = result.Date;
                    return result;
                }
            }

            /// <summary>
            /// Дата окончания последней пролонгации по договору
            /// </summary>
            public DateTime ProlongationDate {
                get {
                    if (ProlongationsInfo != null) {
                        // Read by ClosedDate for annuitized contracts and for the auction, waiting
                        // and buyout states.
                        return ProlongationsInfo.LastToDate;
                    }
                    return DateTime2.MinSystemDate;
                }
            }

            /// <summary>
            /// начало последней пролонгации по договору
            /// </summary>
            public DateTime ProlongationFromDate {
                get {
                    if (ProlongationsInfo != null) {
                        return ProlongationsInfo.LastFromDate;
                    }
                    return DateTime2.MinSystemDate;
                }
            }

            /// <summary>
            /// Picks the start date of the next contract after closing on factClosedDate. A
            /// DaysToPayment of zero or more for that date selects
            /// NewDogProlongationStartedDateType, and a negative value selects the _After setting.
            /// Codes not listed give the minimum date.
            /// </summary>
            public DateTime GetNextStartDate(DateTime factClosedDate) {
                var result = DateTime2.MinSystemDate;
                switch (DaysToPayment(factClosedDate) >= 0 ? NewDogProlongationStartedDateType : NewDogProlongationStartedDateType_After) {
                    case "0":
                        //На следующий день после текущей даты закрытия по договору
                        result = ClosedDate;
                        break;

                    case "1":
                        //Днем после фактического закрытия
                        result = ClosedDate.Date.AddDays(1);
                        // Uses the planned ClosedDate, not factClosedDate; with planned closing D
                        // the result is D+1 whenever the contract actually closed.
                        break;

                    case "2":
                        //Днем фактического закрытия
                        if (FirstProlongOrCloseWithContractCountDay) {
                            //Закрытие в этот же день с подсчетом 1 дня как договорного
                            if (ProlongationsInfo.PList.Count == 0 && GetOverdueDaysCountByDate(factClosedDate) <= 0) {
                                // When no prolongations exist yet and the contract is not overdue
                                // on factClosedDate, the planned ClosedDate is kept; otherwise the
                                // actual closing day is used.
                                result = ClosedDate;
                            } else {
                                result = factClosedDate.Date;
                            }
                        } else {
                            result = factClosedDate.Date;
                        }
                        break;

                    case "3":
                        //Днем пролонгации
                        result = DateTime.Now.Date;
                        break;

                    case "4":
                        //1 день после пролонгации
                        //Закрытие в этот же день с подсчетом 1 дня как договорного
                        if (FirstProlongOrCloseWithContractCountDay) {
                            if (ProlongationsInfo.PList.Count == 0 && GetOverdueDaysCountByDate(factClosedDate) <= 0) {
                                // Same test as code 2, one day later. With no prolongations and no
                                // overdue, planned closing D gives D+1; otherwise actual closing
                                // day F gives F+1.
                                result = ClosedDate.AddDays(1);
                            } else {
                                result = factClosedDate.Date.AddDays(1);
                            }
                        } else {
                            result = factClosedDate.Date.AddDays(1);
                        }
                        break;
                }

                return result;
            }

            /// <summary>
            /// Дата закрытия по договору для текущего периода:
            /// 0 - На следующий день после текущей даты закрытия по договору
            /// 1 - На следующий день после текущей даты закрытия по договору
            /// 2 - Днем фактического закрытия
            /// 3 - Днем пролонгации
            /// 4 - 1 день после пролонгации
            /// </summary>
            public DateTime GetCurrentPeriodClosedDate(DateTime factClosedDate) {
                // Selects the setting the same way as GetNextStartDate and returns the end of the
                // current period. Codes 0 and 1 both give ClosedDate. Code 2 returns
                // factClosedDate with its time kept, unlike GetNextStartDate, which takes its
                // Date.
                var result = DateTime2.MinSystemDate;
                switch (DaysToPayment(factClosedDate) >= 0 ? NewDogProlongationStartedDateType : NewDogProlongationStartedDateType_After) {
                    case "0":
                        result = ClosedDate;
                        break;
                    case "1":
                        result = ClosedDate;
                        break;
                    case "2":
                        result = factClosedDate;
                        break;
                    case "3":
                        result = DateTime.Now.Date;
                        break;
                    case "4":
                        result = factClosedDate.AddDays(1);
                        break;
                }
                return result;
            }

            public string DaysToCloseString {
                get {
                    // DaysToPayment() is evaluated twice: once for the number and once so
                    // Morfology can pick, by that count, one of the three word endings after the
                    // stem.
                    return $"{DaysToPayment()} {Morfology.GetNumericWordForm("д", "ень", "ня", "ней", DaysToPayment())}";
                }
            }

            /// <summary>
            /// Фактические платежи за постановку на стоянку
            /// </summary>
            public long KomissiaStoyankaPays {
                get {
                    if (_item != null) {
                        // Reads integer property 128, which ZaimParkingCost also reads, so both
                        // return the same value; zero when no item is loaded.
                        return (_item.Properties[128L] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Комиссия за постановку на стоянку - комиссия за автомобиль. 
            /// Получаем как выданная в проплаты комиссия. 
            /// Если комиссия за автомобиль отсутствует, возвращает 0
            /// </summary>
            public long ZaimParkingCost {
                get {
                    if (_item != null) {
                        // GetZaimParkingSumm multiplies its day count by this per-day rate.
                        return (_item.Properties[128L] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Расчетный ПДН клиента на момент создания договора
            /// </summary>
            public decimal ClientPdnValue {
                get { return GetDecimalPropertyValue("ClientPdnValue"); }
                set { SetProperty("ClientPdnValue", value); }
            }

            /// <summary>
            /// Минимальный месяц для закрытия проплат полностью
            /// </summary>
            public long FullCloseMinMonth {
                get {
                    // A stored value of zero or less reads as 1, so the result is never below one.
                    // The setter stores whatever it is given.
                    var result = GetLongPropertyValue("FullCloseMinMonth");
                    if (result <= 0) {
                        return 1;
                    }
                    return result;
                }
                set { SetProperty("FullCloseMinMonth", value); }
            }

            /// <summary>
            /// Сумма по постановке на автостоянку 
            /// </summary>
            /// <param name="transaction"></param>
            /// <param name="closedDate">Дата закрытия для расчета (например для прогноза)</param>
            /// <returns></returns>
            public int GetZaimParkingSumm(IDbTransaction transaction, DateTime? closedDate = null) {
                var result = 0;
                var daysCount = 0;
                var prevClosedDate = DateTime2.MinSystemDate;
                var currentClosedDate = DateTime.Now.Date;
                if (closedDate.HasValue) {
                    currentClosedDate = closedDate.Value;
                } else {
                    if (FactClosedDate > DateTime2.MinSystemDate) {
                        currentClosedDate = FactClosedDate;
                    }
                }
                var prolongation = false;
                // Type "1" starts the day after the parent contract closed, or at creation when
                // the parent is still open. With no parent, it starts the day after the
                // prolongation found for the closing date, or at creation.
                if (ProlongationType == "1") {
                    var parentContract = GetParentContract(transaction);//для пролонгированного парк договора
                    if (parentContract != null) {
                        if (parentContract.FactClosedDate > DateTime2.MinSystemDate) {
                            prevClosedDate = parentContract.FactClosedDate.AddDays(1);
                            prolongation = true;
                        } else {
                            prevClosedDate = CreationDate.Date;
                        }
                    } else {
                        var currProlongation = ProlongationsInfo.GetProlongationByDate(currentClosedDate);
                        if (currProlongation == null) {
                            prevClosedDate = CreationDate.Date;
                        } else {
                            prevClosedDate = currProlongation.ActionDate.AddDays(1).Date;
                            prolongation = true;
                        }
                    }
                } else if (ProlongationType == "0") {
                    if (ProlongationsInfo != null && ProlongationsInfo.ReverseList != null) {
                        // Type "0" starts the day after the action date of the first non-ban entry
                        // in ReverseList. Ban entries are skipped, and creation is used when none
                        // is found.
                        foreach (var item in ProlongationsInfo.ReverseList) {
                            if (!item.IsBan) {
                                prevClosedDate = item.ActionDate.AddDays(1).Date;
                                prolongation = true;
                                break;
                            }
                        }
                    }

                    if (!prolongation) {
                        prevClosedDate = CreationDate.Date;
                    }
                }
                // Any other prolongation type leaves the start at the minimum date, so the fee
                // stays zero.
                if (prevClosedDate > DateTime2.MinSystemDate && currentClosedDate > DateTime2.MinSystemDate) {
                    //если договор закрывается, а дата закрытия в будущем
                    if (prevClosedDate > currentClosedDate) {
                        // A start later than the closing date collapses to a single day before the
                        // deduction below.
                        prevClosedDate = currentClosedDate;
                    }
                    // Counts both ends, e.g. a start on the 1st and a close on the 10th give 10
                    // days.
                    daysCount = (int)(currentClosedDate - prevClosedDate).TotalDays + 1;
                    // Without a prolongation and without the strict loan period, the first day is
                    // not charged. For example, 10 days become 9, and at a rate of 200 the fee is
                    // 1800; a collapsed single day becomes zero.
                    if (!prolongation && UseStrongZaymPeriod != Consts.One) {
                        if (daysCount > 0) {  // платит другой день
                            daysCount--;
                        }
                    }
                    result = daysCount * (int)ZaimParkingCost;
                }
                return result;
            }

            public long KomissiaFirstProfit {
                get {
                    if (_item != null) {
                        // Read from the alias property by name; zero when no item is loaded.
                        return (_item.AliasProperties["komissiaFirstProfit"] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            public long KomissiaBanSumm {
                get {
                    long result = 0;
                    // Sums the original amount of every ban entry with a positive sum across the
                    // whole list. NotPaymentBanSumm counts only the leading run of bans.
                    foreach (var item in ProlongationsInfo.PList) {
                        if (item.IsBan && item.OriginalSumm > 0) {
                            result += Convert.ToInt64(item.OriginalSumm);
                        }
                    }
                    return result;
                }
            }

            public long KomissiaFirstCost {
                get {
                    if (_item != null) {
                        return (_item.AliasProperties["komissiaFirstCost"] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            public long KomissiaProfit {
                get {
                    if (_item != null) {
                        return (_item.AliasProperties["komissiaProfit"] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            public long KomissiaShtraf {
                get {
                    if (_item != null) {
                        // Reads integer property 129; zero when no item is loaded.
                        return (_item.Properties[129L] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            public long Number {
                get {
                    if (_item != null) {
                        return (_item.Properties[DogovorFields.INDEX] as IntegerProperty).TypedValue;
                    }
                    return 0;
                }
            }

            public List<string> DocList {
                get {
                    var result = new List<string>();
                    if (_item != null) {
                        // Property 131 is split on commas with empty pieces dropped, so "a,,b"
                        // gives two entries and an empty value gives none. Entries are not
                        // trimmed.
                        var items = _item.Properties[131L].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        result.AddRange(items);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Договор находится в арбитраже
            /// </summary>
            public bool IsArbitration {
                get {
                    bool result = false;
                    if (_item != null) {
                        // Reads boolean property 105; false when no item is loaded.
                        result = (_item.Properties[105L] as BooleanProperty).TypedValue;
                    }
                    return result;
                }
            }

            public double DaylyPaymentSumm {
                get {
                    var result = 0d;
                    if (_item != null && Tarif != null) {
                        // A DaylyPayAccurate setting of one selects the tariff's fractional daily
                        // pay; any other value selects DogovorDaylyPay. Zero when no item or
                        // tariff is present.
                        if (Config.DaylyPayAccurate == Consts.One) {
                            result = Tarif.FloatDogovorDaylyPay;
                        } else {
                            result = Tarif.DogovorDaylyPay;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Размер платежа в дневной части кредита
            /// </summary>
            public double LegalPeriodDaylyPaymentSumm {
                get {
                    var result = 0d;
                    if (_item != null && Tarif != null) {
                        // The same DaylyPayAccurate switch as DaylyPaymentSumm, applied to the
                        // legal-period daily pay.
                        if (Config.DaylyPayAccurate == Consts.One) {
                            result = Tarif.FloatDogovorLegalPeriodDaylyPay;
                        } else {
                            result = Tarif.DogovorLegalPeriodDaylyPay;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// The payment total that EndClosedSumm adds to the principal. With a graph, it is the
            /// graph's begin total percent sum. Without one, contracts before Closed use the tariff
            /// period pay floored at the tariff minimum, or CustomPercent when set. Closed and
            /// later states use the stored paymentSumm when positive, else the period pay floored
            /// at MinPay.
            /// </summary>
            public override double EndPaymentsSumm {
                get {
                    double result = 0;
                    if (CurrentPaymentGraph == null) {
                        if (_item != null && Tarif != null) {
                            // Relies on the order of DogovorState values: every state below Closed
                            // takes this branch.
                            if (State < DogovorState.Closed) {
                                if (CustomPercent == null) {
                                    result = Tarif.DogovorPeriodPay;
                                    // E.g. a period pay of 800 with a tariff minimum of 1000 gives
                                    // 1000.
                                    if (result < Tarif.MinPay) {
                                        result = Tarif.MinPay;
                                    }
                                } else {
                                    result = CustomPercent.CalcSum(ContractSum, Tarif.CountPeriods, false);
                                }
                            } else {
                                if ((_item.AliasProperties["paymentSumm"] as DoubleProperty).TypedValue > 0) {
                                    // The stored amount is passed through GetRoundedSum before
                                    // use.
                                    result = DRADELIN.Common.Utils.GetRoundedSum((_item.AliasProperties["paymentSumm"] as DoubleProperty).TypedValue);
                                } else {
                                    result = Tarif.DogovorPeriodPay;
                                    // This floor uses MinPay, which prefers the contract's own
                                    // minPay over the tariff minimum.
                                    if (result < MinPay) {
                                        result = MinPay;
                                    }
                                }
                            }
                        }
                    } else {
                        result = (double)CurrentPaymentGraph.BeginTotalPercentSumm;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Минимальный платеж по договору.
            /// Если установлен в договоре, то берем его, если нет, то разложением из минимальной суммы периода по тарифу
            /// </summary>
            /// <returns></returns>
            public double MinPay {
                get {
                    double result = 0;
                    // A stored minPay of zero or less falls back to the tariff minimum; otherwise
                    // it is rounded to two decimals. Both paths then pass through GetRoundedSum.
                    double minPaySumm = (_item.AliasProperties["minPay"] as DoubleProperty).TypedValue;

                    if (minPaySumm <= 0) {
                        result = Tarif.MinPay;
                    } else {
                        result = Math.Round(minPaySumm, 2);
                    }
                    result = DRADELIN.Common.Utils.GetRoundedSum(result);
                    return result;
                }
            }

            /// <summary>
            /// Все выплаты + сумма кредита
            /// </summary>
            /// <returns>Сумма к выплате</returns>
            public double EndClosedSumm {
                get {
                    double result = 0;
                    if (CurrentPaymentGraph == null) {
                        // E.g. a principal of 50000 plus an EndPaymentsSumm of 12000 gives 62000.
                        result = ContractSum + EndPaymentsSumm;
                    } else {
                        //На конец периода был вынесен в гафик, для срочной выкупки, чтобы потом в сервисе добавить оплаченное тело кредита прошлых графиков
                        result = (double)CurrentPaymentGraph.BeginTotalRoundedSumm;
                    }
                    return result;
                }
            }

            public override long ContractSum {
                get {
                    long result = 0;
                    if (_item != null) {
                        // Property 72 holds the amount when there is no graph; with a graph, the
                        // graph settings amount is used. Tarif reads property 72 directly, so the
                        // tariff does not follow the graph amount.
                        if (CurrentPaymentGraph == null) {
                            result = (_item.Properties[72L] as IntegerProperty).TypedValue;
                        } else {
                            result = Convert.ToInt64(CurrentPaymentGraph.GraphSettings.Summ);
                        }
                    }
                    return result;
                }
            }

            public DateTime SaledDateSt {
                get { return GetDatePropertyValue("SaledDateSt"); }
                set { SetProperty("SaledDateSt", value); }
            }

            public double SaleSummSt {
                get { return GetDoublePropertyValue("SaleSummSt"); }
                set { SetProperty("SaleSummSt", value); }
            }

            /// <summary>
            /// Сумма дохода от продажи авто после продажи заложенного авто
            /// </summary>
            public long SaleIncomeSt {
                // Stored under the key FactSaleProfitSt, not under the property's own name.
                get { return GetLongPropertyValue("FactSaleProfitSt"); }
                set { SetProperty("FactSaleProfitSt", value); }
            }

            /// <summary>
            /// Доход КП от продажи авто после продажи заложенного авто (формула выводится в настройках)
            /// </summary>
            public decimal SaleProfitSt {
                get { return GetDecimalPropertyValue("SaleProfitSt"); }
                set { SetProperty("SaleProfitSt", value); }
            }

            public double PreSaleSummSt {
                get { return GetDoublePropertyValue("PreSaleSummSt"); }
                set { SetProperty("PreSaleSummSt", value); }
            }

            public string EndDogovorSummText {
                get {
                    // Converts the contract sum to words and trims the surrounding spaces.
                    return Morfology.ConvertNumericToText(Convert.ToInt32(ContractSum)).Trim();
                }
            }


            public override bool IsOpenned {
                get {
                    // Only the OpenedDogovor global state counts as open.
                    if (GlobalState != DogovorGlobalState.OpenedDogovor)
                        return false;
                    return true;
                }
            }
            public long NotPaymentBanSumm {
                get {
                    double result = 0;
                    // Walks ReverseList from its first entry and stops at the first non-ban
                    // record, summing the positive ban amounts met before it. E.g. entries ban
                    // 500, ban 0, non-ban, ban 700 give 500.
                    foreach (var item in ProlongationsInfo.ReverseList) {
                        if (!item.IsBan) {
                            break;//перестаем проверять следующие пролонгации, как только первый же не является запретом
                        }
                        if (item.OriginalSumm > 0) {
                            result += item.OriginalSumm;
                        }
                    }
                    // Convert.ToInt64 rounds the double total to the nearest whole number, with
                    // halves going to the even neighbour.
                    return Convert.ToInt64(result);
                }
            }

            public ClientInfo GetPropertyOwner(IDbTransaction transaction) {
                // Runs through TransactionHelper.InTransaction with the passed transaction, and
                // the lambda receives the transaction as t. An owner id above zero that finds no
                // client raises ObjectNotFoundException. An id of zero or less returns null.
                return TransactionHelper.InTransaction((t) => {
                    var ownerId = GetLongPropertyValue(30L);//поле гость/собственность
                    if (ownerId > 0) {
                        var owner = new ClientItemsFactory().GetById(ownerId, t);
                        if (owner == null) {
                            throw new ObjectNotFoundException(BaseObjectTypes.Client.ToString(), ownerId.ToString());
                        } else {
                            return owner;
                        }
                    } else {
                        return null;
                    };
                }, transaction);
            }

            public ClientInfo PropertyOwner {
                get {
                    // Cached after the first load. A null result looks the same as not loaded, so
                    // a contract without an owner repeats the lookup on every read.
                    if (_propertyOwner == null) {
                        _propertyOwner = GetPropertyOwner(null);
                    }
                    return _propertyOwner;
                }
            }
            public long OwnerCode {
                get {
                    // The same property 30 that GetPropertyOwner reads. Setting it does not clear
                    // the cached PropertyOwner.
                    return GetLongPropertyValue(30L);
                }
                set {
                    SetProperty(30L, value);
                }
            }
            public ClientInfo GetOwner(IDbTransaction transaction = null) {
                // Unlike GetPropertyOwner, adds no check of its own on the id or on the result and
                // returns whatever the factory returns.
                return new ClientItemsFactory().GetById(OwnerCode, transaction);
            }
            public CarType CollateralCarType {
                get {
                    // Casts CollateralField5 straight to the CarType enum; Tarif passes this value
                    // on.
                    return (CarType)CollateralField5;
                }
            }

            /// <summary>
            /// Комиссия в процентах
            /// </summary>
            public double PeriodPercent {
                get { return GetDoublePropertyValue(71L); }
                set { SetProperty(71L, value); }
            }

            /// <summary>
            /// Комиссия за день в процентах
            /// </summary>
            public double DayPercent {
                get { return GetDoublePropertyValue("dayPercent"); }
                set { SetProperty("dayPercent", value); }
            }
            /// <summary>
            /// Комиссия в процентах, согласованная с клиентом
            /// </summary>
            public double OriginalPercent {
                get { return GetDoublePropertyValue("OriginalPercent"); }
                set { SetProperty("OriginalPercent", value); }
            }

            /// <summary>
            /// Комиссия за день в процентах, согласованная с клиентом
            /// </summary>
            public double OriginalDayPercent {
                get { return GetDoublePropertyValue("OriginalDayPercent"); }
                set { SetProperty("OriginalDayPercent", value); }
            }

            /// <summary>
            /// Дисконт по процентам
            /// </summary>
            public double PercentDiscount {
                get { return GetDoublePropertyValue("PercentDiscount"); }
                set { SetProperty("PercentDiscount", value); }
            }

            public Tarif Tarif {
                get {
                    // Built once from the creation date, the property 72 sum, the property 71
                    // period percent, the day and legal-period day percents, CustomPercent,
                    // property 81 as an int, the filial, the car type, the contract type name and
                    // the payment graph. Later changes to these values do not reach the cached
                    // tariff, and it stays null when no item is loaded.
                    if (_tarif == null && _item != null) {
                        _tarif = new Tarif(this, CreationDate.Date, (_item.Properties[72L] as IntegerProperty).TypedValue,
                            (_item.Properties[71L] as DoubleProperty).TypedValue, (_item.AliasProperties["dayPercent"] as DoubleProperty).TypedValue,
                            (_item.AliasProperties["LegalPeriodDayPercent"] as DoubleProperty).TypedValue, CustomPercent, Convert.ToInt32((_item.Properties[81L] as IntegerProperty).TypedValue),
                            FilialId, CollateralCarType, ContractTypeName, CurrentPaymentGraph);
                    }
                    return _tarif;
                }
            }

            public decimal OriginalPercentSumSt {
                get { return GetDecimalPropertyValue("OriginalPercentSumSt"); }
                set { SetProperty("OriginalPercentSumSt", value); }
            }

            public decimal InSalonSumSt {
                get { return GetDecimalPropertyValue("InSalonSumSt"); }
                set { SetProperty("InSalonSumSt", value); }
            }

            /// <summary>
            /// Each of these decimal amounts is read and written through the property bag under a
            /// key equal to its own name; an unset value reads through GetDecimalPropertyValue.
            /// </summary>
            public decimal PaydBaseSumSt {
                get { return GetDecimalPropertyValue("PaydBaseSumSt"); }
                set { SetProperty("PaydBaseSumSt", value); }
            }

            public decimal PaydPercentSumSt {
                get { return GetDecimalPropertyValue("PaydPercentSumSt"); }
                set { SetProperty("PaydPercentSumSt", value); }
            }

            public decimal PaydPenySumSt {
                get { return GetDecimalPropertyValue("PaydPenySumSt"); }
                set { SetProperty("PaydPenySumSt", value); }
            }

            public decimal PaydAddServicesSumSt {
                get { return GetDecimalPropertyValue("PaydAddServicesSumSt"); }
                set { SetProperty("PaydAddServicesSumSt", value); }
            }

            public decimal PaydFineSumSt {
                get { return GetDecimalPropertyValue("PaydFineSumSt"); }
                set { SetProperty("PaydFineSumSt", value); }
            }
            #endregion
        }
    }
}
