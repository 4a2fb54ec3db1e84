/*
 * Keeps a contract's money figures as named properties on the contract info object, collects its
 * additional agreements, and splits its debt on a date into parts. Each stored property reads
 * through the base class's typed getters (GetDecimalPropertyValue, GetDoublePropertyValue,
 * GetLongPropertyValue) and writes through SetProperty, keyed by its own name. Two overridden
 * read-only sums give the amount due now from these stored values or from EndPaymentsSumm. Each
 * agreement lookup comes in two forms: an "Own" form that asks a
 * CollateralContractLinkItemsFactory about this contract's ID, and a form that, inside
 * TransactionHelper.InTransaction, uses the own form or climbs to the master contract.
 * CalculateDebit fills the debt parts from GetPaymentSumm when there is no current payment graph,
 * and from the graph's payment rows otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : DRADELIN.Base.Dogovors.BaseDogovor
        {
            #region Свойства (общие)

            /// <summary>
            /// сумма скидки на дату через 0 дней
            /// </summary>
            public decimal PaydDiscountSumSt
            {
                get
                {
                    // The storage key is the property's own name, taken through nameof. Renaming
                    // the property therefore changes the key it reads and writes, and values
                    // stored under the old name are no longer found. Every property in this file
                    // follows the same pattern.
                    return GetDecimalPropertyValue(nameof(PaydDiscountSumSt));
                }

                set
                {
                    // The write goes into the same named slot the getter reads. A later read
                    // returns this value until something sets it again.
                    SetProperty(nameof(PaydDiscountSumSt), value);
                }
            }

            /// <summary>
            /// общая сумма оплаты на дату через 0 дней
            /// </summary>
            public decimal PaydTotalSumSt
            {
                get
                {
                    // Together with the discount sum above, this stored figure describes payment
                    // on the current date. It is only kept here; nothing in this file computes it.
                    return GetDecimalPropertyValue(nameof(PaydTotalSumSt));
                }

                set
                {
                    SetProperty(nameof(PaydTotalSumSt), value);
                }
            }

            /// <summary>
            /// ##1 Предварительно рассчитанная сумма Основного долга на получение < №31>
            /// </summary>
            public decimal CaclBaseSumSt
            {
                get
                {
                    // The four "Cacl" properties store the parts of an amount that was calculated
                    // beforehand: base, percent, penalty and additional services. Any code that
                    // sets them must keep them matched to one another. This class does not sum or
                    // check them.
                    return GetDecimalPropertyValue(nameof(CaclBaseSumSt));
                }

                set
                {
                    SetProperty(nameof(CaclBaseSumSt), value);
                }
            }

            /// <summary>
            /// ##2 Предварительно рассчитанная сумма Процентов на получение < №32>
            /// </summary>
            public decimal CaclPercentSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CaclPercentSumSt));
                }

                set
                {
                    SetProperty(nameof(CaclPercentSumSt), value);
                }
            }

            /// <summary>
            /// ##3 Предварительно рассчитанная сумма Штрафа\пени на получение < №34>
            /// </summary>
            public decimal CaclPenySumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CaclPenySumSt));
                }

                set
                {
                    SetProperty(nameof(CaclPenySumSt), value);
                }
            }

            /// <summary>
            /// ##4 Предварительно рассчитанная сумма Доп.платы *%D0%B4%D0%BE%D0%BF%D0%BE%D0%BB%D0%BD%D0%B8%D1%82%D0%B5%D0%BB%D1%8C%D0%BD%D1%8B%D1%85% на получение < №57>
            /// </summary>
            public decimal CaclAdditionalServicesSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CaclAdditionalServicesSumSt));
                }

                set
                {
                    SetProperty(nameof(CaclAdditionalServicesSumSt), value);
                }
            }

            /// <summary>
            /// ##5 Сумма расчетной Основной задолженности < №11>
            /// </summary>
            public decimal DebitBaseSumSt
            {
                get
                {
                    // The four "Debit" parts and DebitTotalSumSt are stored apart from each other.
                    // Setting one part does not update the stored total. CalculateDebit returns
                    // its figures through out parameters and does not write into these properties.
                    return GetDecimalPropertyValue(nameof(DebitBaseSumSt));
                }

                set
                {
                    SetProperty(nameof(DebitBaseSumSt), value);
                }
            }

            /// <summary>
            /// ##6 Расчетная сумма Задолженности по процентам < №12>
            /// </summary>
            public decimal DebitPercentSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(DebitPercentSumSt));
                }

                set
                {
                    SetProperty(nameof(DebitPercentSumSt), value);
                }
            }

            /// <summary>
            /// ##7 Расчетная сумма Задолженности по штрафу\пени < №13>
            /// </summary>
            public decimal DebitPenySumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(DebitPenySumSt));
                }

                set
                {
                    SetProperty(nameof(DebitPenySumSt), value);
                }
            }

            /// <summary>
            /// ##8 Расчетная сумма Задолженности по доп платежам < №14>
            /// </summary>
            public decimal DebitAdditionalServicesSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(DebitAdditionalServicesSumSt));
                }

                set
                {
                    SetProperty(nameof(DebitAdditionalServicesSumSt), value);
                }
            }

            /// <summary>
            /// ##9 Расчетная суммарная Задолженность < №15>
            /// </summary>
            public decimal DebitTotalSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(DebitTotalSumSt));
                }

                set
                {
                    SetProperty(nameof(DebitTotalSumSt), value);
                }
            }

            /// <summary>
            /// ##10: остаток задолженности по основному долгу на дату запроса
            /// </summary>
            public decimal BalanceBaseSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(BalanceBaseSumSt));
                }

                set
                {
                    SetProperty(nameof(BalanceBaseSumSt), value);
                }
            }

            /// <summary>
            /// Сумма договора при открытии (до изменений графика)
            /// </summary>
            public decimal OriginalContractSumSt
            {
                get
                {
                    // This sum holds the contract amount as it was at opening. Later changes to
                    // the schedule must not overwrite it if it is to stay the starting figure.
                    return GetDecimalPropertyValue(nameof(OriginalContractSumSt));
                }

                set
                {
                    SetProperty(nameof(OriginalContractSumSt), value);
                }
            }

            /// <summary>
            /// Сумма депозита по договору
            /// </summary>
            public double DepositSummSt
            {
                get
                {
                    // Both deposit figures are doubles, unlike the decimal sums around them.
                    // Mixing them with the decimal properties needs an explicit conversion.
                    return GetDoublePropertyValue(nameof(DepositSummSt));
                }

                set
                {
                    SetProperty(nameof(DepositSummSt), value);
                }
            }

            /// <summary>
            /// Остаток депозита по договору
            /// </summary>
            public double DepositBalanceSt
            {
                get
                {
                    return GetDoublePropertyValue(nameof(DepositBalanceSt));
                }

                set
                {
                    SetProperty(nameof(DepositBalanceSt), value);
                }
            }

            /// <summary>
            /// Состояние депозита по договору
            /// </summary>
            public DRADELIN.Base.Money.DepositStates DepositStateSt
            {
                get
                {
                    // The state is stored as a long and cast back to the enum on read. A stored
                    // number that matches no member of DepositStates still comes back as that raw
                    // enum value, and no error is raised.
                    return (DRADELIN.Base.Money.DepositStates)GetLongPropertyValue(nameof(DepositStateSt));
                }

                set
                {
                    // Writing the value as a long keeps the stored form the same as what the
                    // getter reads back through GetLongPropertyValue.
                    SetProperty(nameof(DepositStateSt), (long)value);
                }
            }

            /// <summary>
            /// Доход по договору
            /// </summary>
            public decimal ProfitInSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(ProfitInSt));
                }

                set
                {
                    SetProperty(nameof(ProfitInSt), value);
                }
            }

            /// <summary>
            /// Упущенный доход: доход за вычетом комиссий по партнерской сделке
            /// </summary>
            public decimal LostIncomeSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(LostIncomeSt));
                }

                set
                {
                    SetProperty(nameof(LostIncomeSt), value);
                }
            }

            /// <summary>
            /// ##11: остаток задолженности по процентам на дату запроса
            /// </summary>
            public decimal BalancePercentSumSt
            {
                get
                {
                    // This is the percent counterpart of BalanceBaseSumSt: what is still owed on
                    // interest on the date asked.
                    return GetDecimalPropertyValue(nameof(BalancePercentSumSt));
                }

                set
                {
                    SetProperty(nameof(BalancePercentSumSt), value);
                }
            }

            /// <summary>
            /// общий расчет по договору
            /// </summary>
            public decimal TotalCalcSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(TotalCalcSumSt));
                }

                set
                {
                    SetProperty(nameof(TotalCalcSumSt), value);
                }
            }

            #endregion

            #region "Свойства (для экрана дата - сумма)"
            /// <summary>
            /// Текущая к оплате на дату сумма основного долга
            /// </summary>
            public decimal CurrentToPaymentBaseSumSt
            {
                get
                {
                    // The "CurrentToPayment" values in this region are only stored here. The two
                    // overrides below read from them, so whoever fills them decides what the
                    // overrides report.
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentBaseSumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentBaseSumSt), value);
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма процентов к получению
            /// </summary>
            public decimal CurrentToPaymentPercentSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentPercentSumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentPercentSumSt), value);
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма неустоек к получению
            /// </summary>
            public decimal CurrentToPaymentPenySumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentPenySumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentPenySumSt), value);
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма доп услуг к получению
            /// </summary>
            public decimal CurrentToPaymentAdditionalServicesSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentAdditionalServicesSumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentAdditionalServicesSumSt), value);
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма общая
            /// </summary>
            public override decimal ActualCalculatedPaymentSum
            {
                get
                {
                    // No calculation happens here. The override returns whatever was last stored
                    // in CurrentToPaymentTotalSumSt.
                    return CurrentToPaymentTotalSumSt;
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма без пени
            /// </summary>
            public override decimal ActualCalculatedPaymentWithotPenySum
            {
                get
                {
                    var result = (decimal)0;
                    // The source depends on the kind of contract. Contracts without a payment
                    // graph use EndPaymentsSumm converted to decimal. Graph contracts use the
                    // stored base plus percent sum, which leaves penalties out.
                    if (!IsPaymentGraphContract)
                    {
                        result = Convert.ToDecimal(EndPaymentsSumm);
                    }
                    else
                    {
                        result = CurrentToPaymentBaseAndPercentSumSt;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма общая
            /// </summary>
            public decimal CurrentToPaymentTotalSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentTotalSumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentTotalSumSt), value);
                }
            }

            /// <summary>
            /// Текущая к оплате на дату сумма основного долга + проценты к получению
            /// </summary>
            public decimal CurrentToPaymentBaseAndPercentSumSt
            {
                get
                {
                    return GetDecimalPropertyValue(nameof(CurrentToPaymentBaseAndPercentSumSt));
                }
                set
                {
                    SetProperty(nameof(CurrentToPaymentBaseAndPercentSumSt), value);
                }
            }
            #endregion

            /// <summary>
            /// Получить все дополнительные соглашения по договору
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public IEnumerable<DRADELIN.Base.Collaterals.CollateralBase> GetOwnCollaterals(IDbTransaction transaction = null)
            {
                // A new factory is created on every call, and nothing is cached. Each call asks
                // the factory again.
                var collateralContractLinkItemsFactory = new DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLinkItemsFactory();

                // The lookup is keyed only by this contract's ID. Agreements linked to a master
                // contract are not included, which is why GetCollaterals exists.
                return collateralContractLinkItemsFactory.GetCollateralsForContract(ID, transaction);
            }

            /// <summary>
            /// Получить все дополнительные соглашения по договору или по его главному договору, если он есть
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public IEnumerable<DRADELIN.Base.Collaterals.CollateralBase> GetCollaterals(IDbTransaction transaction = null)
            {
                // The optional transaction is handed to InTransaction, and the lambda receives t.
                // That t is passed to every nested call, so the master lookup and the collateral
                // query run on the same transaction.
                return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction
                (
                    (t) =>
                    {
                        // A MasterContractId of zero or below counts as "no master". In that case
                        // this contract's own agreements are the answer.
                        if (0 >= MasterContractId)
                        {
                            return GetOwnCollaterals(t);
                        }
                        // This is a direct cast. A master object of another type throws
                        // InvalidCastException, while a null master passes through to the null
                        // check below.
                        var contract = (DogovorInfo)GetMasterContract(t);
                        // The method recurses into the master's GetCollaterals, so the chain is
                        // followed upward until it reaches a contract with no master. For example,
                        // if A has master B and B has MasterContractId 0, then A returns B's own
                        // agreements. A master that is not found gives an empty sequence instead
                        // of null.
                        return contract?.GetCollaterals(t) ?? Enumerable.Empty<DRADELIN.Base.Collaterals.CollateralBase>();
                    }
                    , transaction
                );
            }

            /// <summary>
            /// Получить все дополнительные соглашения по договору
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public IEnumerable<DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLink> GetOwnCollateralLinks(IDbTransaction transaction = null)
            {
                var collateralContractLinkItemsFactory = new DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLinkItemsFactory();

                // This returns the link records themselves rather than the agreements they point
                // to, and only for this contract's ID.
                return collateralContractLinkItemsFactory.GetForContract(ID, transaction);
            }

            /// <summary>
            /// Получить все дополнительные соглашения по договору или по его главному договору, если он есть
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public IEnumerable<DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLink> GetCollateralLinks(IDbTransaction transaction = null)
            {
                return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction
                (
                    (t) =>
                    {
                        // The master rule is the same as in GetCollaterals: a value of zero or
                        // below means the links belong to this contract itself.
                        if (0 >= MasterContractId)
                        {
                            return GetOwnCollateralLinks(t);
                        }
                        var contract = (DogovorInfo)GetMasterContract(t);
                        // The walk up the master chain works as it does for agreements. If the
                        // master cannot be loaded, the result is an empty link sequence.
                        return contract?.GetCollateralLinks(t) ?? Enumerable.Empty<DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLink>();
                    }
                    , transaction
                );
            }

            /// <summary>
            /// Все связанные с договором доп соглашения
            /// </summary>
            public IEnumerable<DRADELIN.Base.Collaterals.CollateralBase> Collaterals { get { return GetCollaterals(); } }

            /// <summary>
            /// Получить главное доп соглашение по договору
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public DRADELIN.Base.Collaterals.CollateralBase GetMainOwnCollateral(IDbTransaction transaction = null)
            {
                var collateralContractLinkItemsFactory = new DRADELIN.Base.Collaterals.CollateralContractLinks.CollateralContractLinkItemsFactory();

                // The factory decides which agreement counts as the main one for this contract's
                // ID.
                return collateralContractLinkItemsFactory.GetMainCollateralForContract(ID, transaction);
            }

            /// <summary>
            /// Получить главное доп соглашение по договору или по его главному договору, если он есть
            /// </summary>
            /// <param name="transaction"></param>
            /// <returns></returns>
            public DRADELIN.Base.Collaterals.CollateralBase GetMainCollateral(IDbTransaction transaction = null)
            {
                return DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction
                (
                    (t) =>
                    {
                        // Zero or below means no master, so the answer is this contract's own main
                        // agreement.
                        if (0 >= MasterContractId)
                        {
                            return GetMainOwnCollateral(t);
                        }
                        var contract = (DogovorInfo)GetMasterContract(t);
                        // Unlike the collection methods, this returns null when the master cannot
                        // be loaded, or when the factory finds no main agreement. Callers must
                        // check for null.
                        return contract?.GetMainCollateral(t);
                    }
                    , transaction
                );
            }
            /// <summary>
            /// Splits the debt on the given date into base, percent, penalty and additional-service
            /// parts and returns their sum. The amount needed to close the contract fully comes
            /// back separately in resTotalCloseSum and is not part of the return value.
            /// </summary>
            public decimal CalculateDebit(DateTime date, IDbTransaction transaction, out decimal resDebitBaseSum, out decimal resDebitPercentSum, out decimal resDebitPenySum, out decimal resDebitAdditionalServicesSum, out decimal resTotalCloseSum)
            {
                // Every out parameter must be assigned before the method returns. Starting them at
                // zero also means that any part with no matching source stays zero.
                resTotalCloseSum = default(decimal);
                resDebitBaseSum = default(decimal);
                resDebitPercentSum = default(decimal);
                resDebitPenySum = default(decimal);
                resDebitAdditionalServicesSum = default(decimal);

                // With no current payment graph, the debt comes from the tariff-based
                // GetPaymentSumm instead of from a schedule.
                if (null == CurrentPaymentGraph)
                {
                    DRADELIN.Common.Tarifs.ClosedPayTypes closedPayType = DRADELIN.Common.Tarifs.ClosedPayTypes.PeriodPay;
                    // GetPaymentSumm returns the base debt as an int, so the base part is a whole
                    // number when it reaches resDebitBaseSum. The closedPayType it reports is not
                    // used after the call.
                    int baseSum = 0;
                    double percentSum = 0.0;
                    double closedPercent = 0.0;
                    double deductedPercent = 0.0;
                    double penySum = 0.0;
                    double additionalServicesSum = 0.0;

                    // The date is cut to its date part, so calls at different times on the same
                    // day give the same figures.
                    GetPaymentSumm(false, out baseSum, out percentSum, out closedPercent, out penySum, out deductedPercent, out additionalServicesSum, out closedPayType, date.Date, false, transaction);

                    resDebitBaseSum = baseSum;
                    // The percent part is current percent plus closed percent minus deducted
                    // percent. For example, 100 + 20 - 30 gives 90.
                    resDebitPercentSum = Convert.ToDecimal(percentSum + closedPercent - deductedPercent);
                    resDebitPenySum = Convert.ToDecimal(penySum);
                    resDebitAdditionalServicesSum = Convert.ToDecimal(additionalServicesSum);
                    // On this path, the closing sum is EndPaymentsSumm plus ContractSum. It does
                    // not use the parts calculated just above.
                    resTotalCloseSum = Convert.ToDecimal(EndPaymentsSumm + ContractSum);
                }
                else
                {
                    // The payment options are built from the current graph for the given day, and
                    // rows are then picked out of them by title or type.
                    var ss = GetPaymentsForGraph(CurrentPaymentGraph, date.Date, false, transaction);
                    // The overdue row comes first. Rows are matched by exact title text, so a row
                    // whose title differs in any way is not found, and the parts stay zero.
                    var payment = ss.Where(x => x.PaymentTitle == "Оплатить просроченный период").FirstOrDefault();
                    if (payment == null)
                    {
                        // When nothing is overdue, the current period's row is used instead.
                        payment = ss.Where(x => x.PaymentTitle == "Оплатить текущий период").FirstOrDefault();
                    }
                    if (payment != null)
                    {
                        resDebitBaseSum = payment.BaseSumm;
                        // Extra percent charged for the overdue period is added to the row's own
                        // percent.
                        resDebitPercentSum = payment.PercentSumm + payment.InputSumms.AdditionalPercentForOverdue;
                        resDebitPenySum = payment.InputSumms.PenySumm;
                        resDebitAdditionalServicesSum = payment.InputSumms.AdditionalServicesSumm;

                        var resDebitTotalSum = payment.TotalPaymentSumm;
                    }

                    // The full-close row is found by payment type rather than by title, apart from
                    // the debt row chosen above.
                    payment = ss.Where(x => x.PaymentType == DRADELIN.Base.FinTech.PaymentGraph.FactPaymentTypes.TotalClose).FirstOrDefault();
                    if (payment != null)
                    {
                        // The closing sum is the row's total calculation plus its recalculation
                        // amount. If there is no such row, it stays zero.
                        resTotalCloseSum = payment.TotalCalculationSum + payment.RecalculationSumm;
                    }
                }

                var result = (decimal)0;

                // Only the four debt parts are added. For example, 1000 + 150 + 20 + 30 returns
                // 1200, whatever resTotalCloseSum holds.
                result = resDebitBaseSum + resDebitPercentSum + resDebitPenySum + resDebitAdditionalServicesSum;

                return result;
            }

            /// <summary>
            /// Дата последнего платежа по графику
            /// </summary>
            public DateTime LastClosedPeriodPaymentDateByGraphSt
            {
                get
                {
                    // The date is stored like the sums, under its own name, through the base
                    // class's date getter.
                    return this.GetDateTimePropertyValue(nameof(LastClosedPeriodPaymentDateByGraphSt));
                }
                set
                {
                    this.SetProperty(nameof(LastClosedPeriodPaymentDateByGraphSt), value);
                }
            }
        }
    }
}
