/*
 * Models one cash payment against a payment schedule. It splits an incoming amount into extra
 * services, peny, percents, an extra overdue percent and body, item by item across PaymentItems,
 * then classifies the result as a full, partial, closing or over payment. SetCurrentSum, or
 * SetCurrentSumWithotPeny, is the entry point. It resets the per-call state, writes the per-item
 * Part sums and the InputSumms paid fields through one of the SetPartSum_* routines or
 * RecalcPartSum, sets RecalculationSumm to the excess, and may compute Nds. The derived properties
 * (TotalBaseSumm, TotalPercentSum, TotalResultSaldo and others) read that state afterwards. They
 * route RecalculationSumm into percent, base or saldo shares according to
 * RecalculationSumAccountingType, which normalizes itself on every read.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System.Linq;
using OBBELOR.Libs;

#endregion

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Instances are mutable and stateful. The distribution methods write into the PaymentGraphItem
    /// objects held in PaymentItems and into InputSumms, so two calculations over one instance must
    /// not run at the same time. Clone exists to get an independent copy of the main fields.
    /// </summary>
    public class KassaPaymentInfo
    {
        #region Public Fields
        /// <summary>
        /// Наименование платежа
        /// </summary>
        public string PaymentTitle = "";

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment = "";

        /// <summary>
        /// Признак переноса
        /// </summary>
        public bool IsPreviousVersionPayment;

        /// <summary>
        /// Идентификатор платежа
        /// </summary>
        public Guid PaymentId = Guid.Empty;

        /// <summary>
        /// Дата платежа
        /// </summary>
        public System.DateTime PaymentDate = DateTime2.MinSystemDate;

        /// <summary>
        /// Порядок зачёта платежа
        /// </summary>
        public PaymentAccountingTypes AccountingType = PaymentAccountingTypes.Undefined;

        /// <summary>
        /// Идентификатор операции
        /// </summary>
        public long OperationId;

        /// <summary>
        /// Признак частичной оплаты
        /// </summary>
        public bool IsPartPayment;

        /// <summary>
        /// Текущая сумма для расчёта
        /// </summary>
        public decimal CurrentSum;

        /// <summary>
        /// Ставка НДС компании
        /// </summary>
        public int CompanyNds;

        /// <summary>
        /// Признак необходимости расчёта НДС
        /// </summary>
        public bool NeedCalcNds;

        /// <summary>
        /// Сумма НДС
        /// </summary>
        public decimal Nds;

        /// <summary>
        /// Текущий график
        /// </summary>
        [JsonIgnore]
        public PaymentGraphInfo CurrentGraph;

        /// <summary>
        /// Holds the close-period flag passed to the last SetCurrentSum or SetCurrentSumWithotPeny
        /// call, so RecalcCurrentSum can replay it. Either setter may force it to true for a
        /// constant-saldo graph whose last item is also the last entry of PaymentItems.
        /// </summary>
        [JsonIgnore]
        protected bool _closePeriodWithPeny;

        /// <summary>
        /// Body share covered by a partial payment. TotalBaseSumm reads it in place of BaseSumm
        /// while IsPartPayment is true. SetCurrentSum resets it to 0 before each distribution.
        /// </summary>
        public decimal PartBaseSumm;
        /// <summary>
        /// Percent share covered by a partial payment. TotalPercentSum reads it, plus XPercentSum,
        /// while IsPartPayment is true. It is reset to 0 on each SetCurrentSum call.
        /// </summary>
        public decimal PartPercentSumm;
        /// <summary>
        /// When positive, this replaces the item-based percent total in PercentSumm. The value -1
        /// makes the item-based part zero. Any other value lets PercentSumm be summed from the
        /// items.
        /// </summary>
        public decimal DaylyPaymentSum;
        public decimal NextPeriodDaylyPaymentSum;
        /// <summary>
        /// When either this or RecalculationBaseSumStatic is positive, TotalPercentSum adds this
        /// fixed value instead of the computed RecalculationPercentSum.
        /// </summary>
        public decimal RecalculationPercentSumStatic;
        /// <summary>
        /// When either static value is positive, TotalBaseSumm adds this fixed value instead of the
        /// computed RecalculationBaseSum. RecalculationSaldoSum is added in both cases.
        /// </summary>
        public decimal RecalculationBaseSumStatic;
        public int OverdueDaysCount;
        public int CalculatedOverdueDaysCount;
        /// <summary>
        /// The planned type of this payment. Every SetCurrentSum call starts CurrentPaymentType
        /// from this value and then replaces it with the outcome. PaymentType itself is never
        /// changed by the calculation.
        /// </summary>
        public FactPaymentTypes PaymentType;
        /// <summary>
        /// Outcome of the last calculation, for example PartPay, NotEnough, PartClose, TotalClose
        /// or OverPayment. IsValidCurrentPaymentType and IsTotalClose judge the payment by it.
        /// </summary>
        public FactPaymentTypes CurrentPaymentType;
        /// <summary>
        /// Baseline saldo. TotalResultSaldo subtracts the base and saldo shares of
        /// RecalculationSumm from it to decide between TotalClose, PartClose and OverPayment.
        /// </summary>
        public decimal ResultSaldo;

        /// <summary>
        /// Входящие суммы
        /// </summary>
        public SummInfo InputSumms = new SummInfo();

        /// <summary>
        /// Оставшиеся платежи
        /// </summary>
        [JsonIgnore]
        public List<PaymentGraphItem> RemainingPayments = new List<PaymentGraphItem>();

        /// <summary>
        /// Платежи графика
        /// </summary>
        public List<PaymentGraphItem> PaymentItems = new List<PaymentGraphItem>();

        /// <summary>
        /// Просроченные платежи
        /// </summary>
        public List<PaymentGraphItem> OverdueItems = new List<PaymentGraphItem>();

        /// <summary>
        /// Список пеней
        /// </summary>
        public List<PenyDetailInfo> PenyPeriods;

        /// <summary>
        /// Список дополнительных платежей
        /// </summary>
        public List<PaymentGraphItem> AdditionalItems;

        /// <summary>
        /// Возвращает информацию для пени по конкретному платежу
        /// </summary>
        /// <param name="paymentId">Идентификатор платежа</param>
        /// <returns>Найденный PenyDetailInfo</returns>
        public PenyDetailInfo GetPenyInfo(Guid paymentId)
        {
            // A null or empty PenyPeriods list yields null, and so does a list with no matching
            // PaymentId. If several entries share the id, the first one in list order is returned.
            if (this.PenyPeriods != null && this.PenyPeriods.Count > 0)
            {
                return this.PenyPeriods.FirstOrDefault(x => x.PaymentId == paymentId);
            }
            return null;
        }

        /// <summary>
        /// Backing value for RecalculationSumAccountingType. FixRecalculationSumAccountingType may
        /// overwrite it during a property read, so reading the property can change this field.
        /// </summary>
        protected RecalculationSumAccountingType _recalculationSumAccountingType;

        /// <summary>
        /// Normalizes the stored accounting type. A TotalClose payment always gets Saldo, whatever
        /// was stored. Otherwise, a stored None becomes BaseSum for the listed graph types, and any
        /// explicitly stored value other than None is left alone. Example: PaymentType PartClose,
        /// graph type Gradient, stored None; the property then reads BaseSum.
        /// </summary>
        protected void FixRecalculationSumAccountingType()
        {
            if (PaymentType != FactPaymentTypes.TotalClose)
            {
                // The upgrade needs a non-null graph and settings. It is skipped for a Flat graph
                // that has AviableOverSaldoForSymmtricGraph set. FlatGradient, Concession,
                // ConcessionSaldo, Gradient, Symmetric and SymmetricBack are upgraded regardless
                // of that flag, and so is Flat without it.
                if (_recalculationSumAccountingType == RecalculationSumAccountingType.None && CurrentGraph != null && CurrentGraph.GraphSettings != null && !(CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.Flat && CurrentGraph.GraphSettings.AviableOverSaldoForSymmtricGraph)
                    && (CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.Flat || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.FlatGradient || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.Concession || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.ConcessionSaldo || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.Gradient || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.Symmetric || CurrentGraph.GraphSettings.GraphType == PaymentGraphTypes.SymmetricBack))
                {
                    _recalculationSumAccountingType = RecalculationSumAccountingType.BaseSum;
                }
            }
            else
            {
                // This overrides even a value set explicitly through the setter. A caller cannot
                // keep, say, Percents on a payment whose PaymentType is TotalClose.
                _recalculationSumAccountingType = RecalculationSumAccountingType.Saldo;
            }
        }

        /// <summary>
        /// Тип распределения суммы реструктуризации
        /// </summary>
        public RecalculationSumAccountingType RecalculationSumAccountingType
        {
            get
            {
                // Normalizing on every read lets later changes to PaymentType or CurrentGraph take
                // effect without anyone calling the setter again.
                FixRecalculationSumAccountingType();

                return _recalculationSumAccountingType;
            }
            set
            {
                _recalculationSumAccountingType = value;
                // Normalizing straight after assignment means setting None can read back as
                // BaseSum at once, and any value can read back as Saldo when PaymentType is
                // TotalClose.
                FixRecalculationSumAccountingType();
            }
        }
        #endregion

        public override string ToString()
        {
            return PaymentTitle;
        }

        /// <summary>
        /// Полная сумма платежа
        /// </summary>
        [JsonIgnore]
        public decimal TotalPaymentSumm
        {
            get
            {
                // For ChangeGraph the externally supplied UpperSum is taken as is. Every other
                // type sums the body and percent totals, which already include the restructuring
                // shares, and adds InputSumms.TotalSum.
                if (CurrentPaymentType == FactPaymentTypes.ChangeGraph)
                    return UpperSum;
                return TotalBaseSumm + TotalPercentSum + InputSumms.TotalSum;
            }
        }

        /// <summary>
        /// Полная сумма, подсчитанная по всем суммам в графике
        /// </summary>
        [JsonIgnore]
        public decimal TotalCalculationSum
        {
            get
            {
                // This is the exact amount SetCurrentSum compares the incoming sum against. Equal
                // means a plain full payment, less means a partial one, more means an excess.
                // Example: BaseSumm 1000, PercentSumm 200, services 50, peny 30, manual peny 0,
                // extra overdue percent 0, discount 10 gives 1270.
                return BaseSumm + PercentSumm + InputSumms.AdditionalServicesSumm + InputSumms.PenySumm + InputSumms.ManualPenySum + InputSumms.AdditionalPercentForOverdue - InputSumms.DiscountSumm;
            }
        }

        /// <summary>
        /// Полная сумма, подсчитанная по всем суммам в графике, без пени
        /// </summary>
        [JsonIgnore]
        public decimal TotalCalculationSumWithotPeny
        {
            get
            {
                // Same total as TotalCalculationSum without the automatic and manual peny.
                // SetCurrentSumWithotPeny classifies against it, so peny neither blocks nor
                // absorbs money on that path.
                return BaseSumm + PercentSumm + InputSumms.AdditionalServicesSumm + InputSumms.AdditionalPercentForOverdue - InputSumms.DiscountSumm;
            }
        }

        #region рассчёт сумм в зависимости от выбранного порядка зачёта
        /// <summary>
        /// Рассчитывает сумму с разбиением на части для пени, процентов и тела
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_PenyPercentsBody(decimal sum)
        {
            // Extra services come off the top and are not tracked per item. If the sum does not
            // exceed them, nothing below runs and every part stays at its reset value.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            // Cleared first so that the value from an earlier run cannot survive when the loop
            // stops before it reaches the extra overdue percent.
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                // The comparison is strict. A remainder exactly equal to the peny goes to the else
                // branch, all to peny, and PartPercentSumm and PartBaseSumm keep the zeros set by
                // SetCurrentSum.
                if (summ > (InputSumms.PenySumm + InputSumms.ManualPenySum))
                {
                    InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                    summ -= InputSumms.PenySumm + InputSumms.ManualPenySum;

                    var partPercentSumm = 0M;
                    var partBaseSumm = 0M;
                    var partAdditionalPercentForOverdue = 0M;
                    bool additionalCalculated = false;
                    // Walks items in list order. For each one it pays the unpaid percent, then
                    // once only the extra overdue percent, then the unpaid body. It stops at the
                    // first share it cannot cover in full. Example: remainder 150; item 1 has
                    // percent 40 and body 100; item 2 has percent 40. Item 1 takes 40 then 100,
                    // leaving 10. Item 2 gets PartPercentSum 10, and the loop breaks.
                    foreach (PaymentGraphItem item in PaymentItems)
                    {
                        var rest = item.PercentSumm - item.PaydPercentSum;
                        if (summ >= rest)
                        {
                            // Caps the running percent at the object's PercentSumm. That total can
                            // be smaller than the sum of item rests when DaylyPaymentSum replaces
                            // it, and then the item only gets what is left up to PercentSumm.
                            if ((partPercentSumm + rest) <= PercentSumm)
                            {
                                summ -= rest;
                                item.PartPercentSum = rest;
                                partPercentSumm += rest;
                            }
                            else
                            {
                                summ -= PercentSumm - partPercentSumm;
                                item.PartPercentSum = PercentSumm - partPercentSumm;
                                partPercentSumm += PercentSumm - partPercentSumm;
                            }
                            // The extra overdue percent is charged only once: after the first
                            // item's percent and before that item's body.
                            if (InputSumms.AdditionalPercentForOverdue > 0 && !additionalCalculated)
                            {
                                additionalCalculated = true;
                                if (summ >= InputSumms.AdditionalPercentForOverdue)
                                {
                                    summ -= InputSumms.AdditionalPercentForOverdue;
                                    partAdditionalPercentForOverdue += InputSumms.AdditionalPercentForOverdue;
                                    InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                                }
                                else
                                {
                                    // A remainder too small for the extra overdue percent is spent
                                    // on it completely. No body share is assigned, and the loop
                                    // ends.
                                    InputSumms.PaydAdditionalPercentForOverdue = summ;
                                    partAdditionalPercentForOverdue += summ;
                                    summ = 0;
                                    break;
                                }
                            }
                            if (summ >= (item.BaseSumm - item.PaydBaseSum))
                            {
                                summ -= (item.BaseSumm - item.PaydBaseSum);
                                partBaseSumm += (item.BaseSumm - item.PaydBaseSum);
                                item.PartBaseSum = (item.BaseSumm - item.PaydBaseSum);
                            }
                            else
                            {
                                item.PartBaseSum = summ;
                                partBaseSumm += summ;
                                summ = 0;
                                break;
                            }
                        }
                        else
                        {
                            // The remainder cannot cover this item's percent, so the item gets
                            // whatever is left. Later items keep their reset zero parts.
                            item.PartPercentSum = summ;
                            partPercentSumm += summ;
                            summ = 0;
                            break;
                        }
                    }
                    // The totals are published only on the branch where peny was fully covered. On
                    // the peny-only branch they stay at the zeros set by SetCurrentSum.
                    PartPercentSumm = partPercentSumm;
                    PartBaseSumm = partBaseSumm;
                }
                else
                {
                    // The whole post-services amount is booked as paid peny, with no percent or
                    // body parts.
                    InputSumms.PaydPenySum = summ;
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части для пени, предыдущих процентов и тела
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_PenyPrevPercentsBodyPeny(decimal sum)
        {
            // Unlike the previous routine, only the earlier peny (PrevPenySum) is charged before
            // the item loop. The remaining peny is charged after the items.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                // Strict comparison: a remainder equal to PrevPenySum is spent on it completely
                // and no item share is paid.
                if (summ > InputSumms.PrevPenySum)
                {
                    InputSumms.PaydPenySum = InputSumms.PrevPenySum;
                    summ -= InputSumms.PrevPenySum;

                    var partPercentSumm = 0M;
                    var partBaseSumm = 0M;
                    var partAdditionalPercentForOverdue = 0M;
                    bool additionalCalculated = false;
                    // This uses the same per-item order (percent, extra overdue percent once,
                    // body) and the same PercentSumm cap as SetPartSum_PenyPercentsBody.
                    foreach (PaymentGraphItem item in PaymentItems)
                    {
                        var rest = item.PercentSumm - item.PaydPercentSum;
                        if (summ >= rest)
                        {
                            if ((partPercentSumm + rest) <= PercentSumm)
                            {
                                summ -= rest;
                                item.PartPercentSum = rest;
                                partPercentSumm += rest;
                            }
                            else
                            {
                                summ -= PercentSumm - partPercentSumm;
                                item.PartPercentSum = PercentSumm - partPercentSumm;
                                partPercentSumm += PercentSumm - partPercentSumm;
                            }
                            if (InputSumms.AdditionalPercentForOverdue > 0 && !additionalCalculated)
                            {
                                additionalCalculated = true;
                                if (summ >= InputSumms.AdditionalPercentForOverdue)
                                {
                                    summ -= InputSumms.AdditionalPercentForOverdue;
                                    partAdditionalPercentForOverdue += InputSumms.AdditionalPercentForOverdue;
                                    InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                                }
                                else
                                {
                                    InputSumms.PaydAdditionalPercentForOverdue = summ;
                                    partAdditionalPercentForOverdue += summ;
                                    summ = 0;
                                    break;
                                }
                            }
                            if (summ >= (item.BaseSumm - item.PaydBaseSum))
                            {
                                summ -= (item.BaseSumm - item.PaydBaseSum);
                                partBaseSumm += (item.BaseSumm - item.PaydBaseSum);
                                item.PartBaseSum = (item.BaseSumm - item.PaydBaseSum);
                            }
                            else
                            {
                                item.PartBaseSum = summ;
                                partBaseSumm += summ;
                                summ = 0;
                                break;
                            }
                        }
                        else
                        {
                            item.PartPercentSum = summ;
                            partPercentSumm += summ;
                            summ = 0;
                            break;
                        }
                    }
                    PartPercentSumm = partPercentSumm;
                    PartBaseSumm = partBaseSumm;

                    // Money is left here only if every item was fully covered, because each
                    // partial branch above zeroes the remainder and breaks.
                    if (summ > 0)
                    {
                        // Pays the peny not covered by PrevPenySum, capped at that difference.
                        // Example: peny 50, manual peny 10, previous 20 gives an outstanding 40. A
                        // leftover of 25 raises PaydPenySum from 20 to 45, and a leftover of 60
                        // raises it to 60.
                        if (summ > (InputSumms.PenySumm + InputSumms.ManualPenySum - InputSumms.PrevPenySum))
                        {
                            InputSumms.PaydPenySum += InputSumms.PenySumm + InputSumms.ManualPenySum - InputSumms.PrevPenySum;
                        }
                        else
                        {
                            InputSumms.PaydPenySum += summ;
                        }
                    }
                }
                else
                {
                    // The post-services amount does not exceed the earlier peny, so it is all
                    // booked against peny.
                    InputSumms.PaydPenySum = summ;
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части только для пени
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_OnlyPeny(decimal sum)
        {
            // Only services and peny are served. Nothing is written to the schedule items.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            if (summ > 0)
            {
                // Example: services 0, peny 30, manual 5, sum 100. PaydPenySum becomes 35 and
                // RecalculationSumm becomes 65. RecalculationSumm is assigned here, not added to.
                if (summ > (InputSumms.PenySumm + InputSumms.ManualPenySum))
                {
                    InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                    summ -= InputSumms.PenySumm + InputSumms.ManualPenySum;
                    RecalculationSumm = summ;
                }
                else
                {
                    InputSumms.PaydPenySum = summ;
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части для пени, процентов и тела
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_PercentsPenyBody(decimal sum, bool closePeriodWithPeny)
        {
            // Serves percents first, then peny, then body, in two separate passes over the items.
            // SetCurrentSum chooses it for PercentsPenyBase on constant-saldo graphs.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            var baseSumm = BaseSumm;
            var percentSumm = PercentSumm;
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                var partPercentSumm = 0M;
                var partBaseSumm = 0M;
                var partAdditionalPercentForOverdue = 0M;
                bool additionalCalculated = false;
                // First pass: percents, plus the extra overdue percent once, in item order. No
                // body is paid in this loop, so money moves on to the next item's percent.
                foreach (PaymentGraphItem item in PaymentItems)
                {
                    var rest = item.PercentSumm - item.PaydPercentSum;
                    if (summ >= rest)
                    {
                        if ((partPercentSumm + rest) <= PercentSumm)
                        {
                            summ -= rest;
                            item.PartPercentSum = rest;
                            partPercentSumm += rest;
                        }
                        else
                        {
                            summ -= PercentSumm - partPercentSumm;
                            item.PartPercentSum = PercentSumm - partPercentSumm;
                            partPercentSumm += PercentSumm - partPercentSumm;
                        }
                        if (InputSumms.AdditionalPercentForOverdue > 0 && !additionalCalculated)
                        {
                            additionalCalculated = true;
                            if (summ >= InputSumms.AdditionalPercentForOverdue)
                            {
                                summ -= InputSumms.AdditionalPercentForOverdue;
                                partAdditionalPercentForOverdue += InputSumms.AdditionalPercentForOverdue;
                                InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                            }
                            else
                            {
                                InputSumms.PaydAdditionalPercentForOverdue = summ;
                                partAdditionalPercentForOverdue += summ;
                                summ = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        item.PartPercentSum = summ;
                        partPercentSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartPercentSumm = partPercentSumm;

                // Whatever is left after all percents goes to peny next, with the same strict
                // comparison as the other routines.
                if (summ > 0)
                {
                    if (summ > (InputSumms.PenySumm + InputSumms.ManualPenySum))
                    {
                        InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                        summ -= InputSumms.PenySumm + InputSumms.ManualPenySum;

                        // The second pass restarts from the first item and fills each item's
                        // unpaid body in turn. Unlike the percent pass, it has no cap against
                        // BaseSumm.
                        var partBasumm = 0M;
                        foreach (PaymentGraphItem item in PaymentItems)
                        {
                            if (summ >= item.BaseSumm - item.PaydBaseSum)
                            {
                                summ -= item.BaseSumm - item.PaydBaseSum;
                                partBasumm += item.BaseSumm - item.PaydBaseSum;
                                item.PartBaseSum = item.BaseSumm - item.PaydBaseSum;
                            }
                            else
                            {
                                item.PartBaseSum = summ;
                                partBasumm += summ;
                                summ = 0;
                                break;
                            }
                        }

                        PartBaseSumm = partBasumm;
                    }
                    else
                    {
                        // The leftover does not exceed the peny, so it is all booked as peny.
                        // PartBaseSumm stays at the zero set by SetCurrentSum.
                        InputSumms.PaydPenySum = summ;
                    }
                }
                // With the close-period flag set, covering the whole body and percent turns the
                // payment back into a regular one. IsPartPayment is cleared, and
                // CurrentPaymentType returns to PaymentType instead of PartPay.
                if (closePeriodWithPeny)
                {
                    if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                    {
                        IsPartPayment = false;
                        CurrentPaymentType = PaymentType;
                    }
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части только для процентов
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_OnlyPercents(decimal sum, bool closePeriodWithPeny)
        {
            // Serves only the percent side. Any money left after it becomes RecalculationSumm.
            // SetCurrentSumWithotPeny also calls it with the percent amount alone, so the services
            // sum comes off that percent amount.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            var baseSumm = BaseSumm;
            var percentSumm = PercentSumm;
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                var partPercentSumm = 0M;
                var partBaseSumm = 0M;
                var partAdditionalPercentForOverdue = 0M;
                bool additionalCalculated = false;
                // This uses the same percent loop, PercentSumm cap and single
                // extra-overdue-percent charge as the other routines. Item body shares are not
                // touched.
                foreach (PaymentGraphItem item in PaymentItems)
                {
                    var rest = item.PercentSumm - item.PaydPercentSum;
                    if (summ >= rest)
                    {
                        if ((partPercentSumm + rest) <= PercentSumm)
                        {
                            summ -= rest;
                            item.PartPercentSum = rest;
                            partPercentSumm += rest;
                        }
                        else
                        {
                            summ -= PercentSumm - partPercentSumm;
                            item.PartPercentSum = PercentSumm - partPercentSumm;
                            partPercentSumm += PercentSumm - partPercentSumm;
                        }
                        if (InputSumms.AdditionalPercentForOverdue > 0 && !additionalCalculated)
                        {
                            additionalCalculated = true;
                            if (summ >= InputSumms.AdditionalPercentForOverdue)
                            {
                                summ -= InputSumms.AdditionalPercentForOverdue;
                                partAdditionalPercentForOverdue += InputSumms.AdditionalPercentForOverdue;
                                InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                            }
                            else
                            {
                                InputSumms.PaydAdditionalPercentForOverdue = summ;
                                partAdditionalPercentForOverdue += summ;
                                summ = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        item.PartPercentSum = summ;
                        partPercentSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartPercentSumm = partPercentSumm;

                if (summ > 0)
                {
                    // Assigns rather than adds. When SetPartSum_OnlyBody runs afterwards it adds
                    // its own excess on top, so the two must be called in that order.
                    RecalculationSumm = summ;
                }

                // PartBaseSumm is not set by this routine. It still holds its earlier value, the
                // reset zero on the SetCurrentSumWithotPeny path, so the body condition is met
                // only if it already equals BaseSumm.
                if (closePeriodWithPeny)
                {
                    if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                    {
                        IsPartPayment = false;
                        CurrentPaymentType = PaymentType;
                    }
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части только для тела
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_OnlyBody(decimal sum, bool closePeriodWithPeny)
        {
            // In SetCurrentSumWithotPeny the caller adds AdditionalServicesSumm to the body
            // amount, so this subtraction gives back the original body amount. Example: base 500,
            // services 50; passed 550, distributed 500.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            var baseSumm = BaseSumm;
            var percentSumm = PercentSumm;
            if (summ > 0)
            {
                var partBaseSumm = 0M;
                // Fills each item's unpaid body in order. The running total is capped at BaseSumm,
                // and the loop stops at the first item it cannot cover in full.
                foreach (PaymentGraphItem item in PaymentItems)
                {
                    var rest = item.BaseSumm - item.PaydBaseSum;
                    if (summ >= rest)
                    {
                        if ((partBaseSumm + rest) <= BaseSumm)
                        {
                            summ -= rest;
                            item.PartBaseSum = rest;
                            partBaseSumm += rest;
                        }
                        else
                        {
                            summ -= BaseSumm - partBaseSumm;
                            item.PartBaseSum = BaseSumm - partBaseSumm;
                            partBaseSumm += BaseSumm - partBaseSumm;
                        }
                    }
                    else
                    {
                        item.PartBaseSum = summ;
                        partBaseSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartBaseSumm = partBaseSumm;

                if (summ > 0)
                {
                    // Adds to RecalculationSumm so that an excess already recorded by
                    // SetPartSum_OnlyPercents is kept.
                    RecalculationSumm += summ;
                }

                // Here PartPercentSumm comes from an earlier SetPartSum_OnlyPercents call in the
                // same run. That is why this check, after both halves are done, can see a complete
                // payment.
                if (closePeriodWithPeny)
                {
                    if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                    {
                        IsPartPayment = false;
                        CurrentPaymentType = PaymentType;
                    }
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части для тела, процентов и пени
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_BodyPercentsPeny(decimal sum)
        {
            // Serves body before percent within each item. Whatever is left after all items is
            // booked as paid peny, with no cap against the peny owed.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            if (summ > 0)
            {
                var partPercentSumm = 0M;
                var partBaseSumm = 0M;

                foreach (PaymentGraphItem item in PaymentItems)
                {
                    // For each item, the unpaid body is taken first and then its unpaid percent. A
                    // shortfall on either share stops the loop.
                    var rest = item.BaseSumm - item.PaydBaseSum;
                    if (summ >= rest)
                    {
                        if ((partBaseSumm + rest) <= BaseSumm)
                        {
                            summ -= rest;
                            item.PartBaseSum = rest;
                            partBaseSumm += rest;
                        }
                        else
                        {
                            summ -= BaseSumm - partBaseSumm;
                            item.PartBaseSum = PercentSumm - partBaseSumm;
                            partBaseSumm += BaseSumm - partBaseSumm;
                        }

                        if (summ >= (item.PercentSumm - item.PaydPercentSum))
                        {
                            summ -= item.PercentSumm - item.PaydPercentSum;
                            partPercentSumm += item.PercentSumm - item.PaydPercentSum;
                            item.PartPercentSum = item.PercentSumm - item.PaydPercentSum;
                        }
                        else
                        {
                            item.PartPercentSum = summ;
                            partPercentSumm += summ;
                            summ = 0;
                            break;
                        }
                    }
                    else
                    {
                        item.PartBaseSum = summ;
                        partBaseSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartPercentSumm = partPercentSumm;
                PartBaseSumm = partBaseSumm;
                if (summ > 0)
                {
                    InputSumms.PaydPenySum = summ;
                }
                // This check runs without any close-period flag. A payment that covers the whole
                // outstanding body and percent stops being partial.
                if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                {
                    IsPartPayment = false;
                    CurrentPaymentType = PaymentType;
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части для процентов и тела
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_PercentsBody(decimal sum, bool closePeriodWithPeny)
        {
            // Charges the extra overdue percent before any item. If the payment cannot strictly
            // exceed it, the call is rejected as NotEnough and nothing is distributed.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                var partPercentSumm = 0M;
                var partBaseSumm = 0M;
                if (InputSumms.AdditionalPercentForOverdue > 0)
                {
                    // Example: extra overdue percent 20 and remainder 20. The comparison fails,
                    // CurrentPaymentType becomes NotEnough, and every part stays at its reset
                    // zero.
                    if (summ > InputSumms.AdditionalPercentForOverdue)
                    {
                        summ -= InputSumms.AdditionalPercentForOverdue;
                        InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                    }
                    else
                    {
                        CurrentPaymentType = FactPaymentTypes.NotEnough;
                        return;
                    }
                }

                // After the extra overdue percent, items are served percent then body. This is the
                // same shape as the main loop, without a second extra-overdue-percent step.
                foreach (PaymentGraphItem item in PaymentItems)
                {
                    var rest = item.PercentSumm - item.PaydPercentSum;
                    if (summ >= rest)
                    {
                        if ((partPercentSumm + rest) <= PercentSumm)
                        {
                            summ -= rest;
                            item.PartPercentSum = rest;
                            partPercentSumm += rest;
                        }
                        else
                        {
                            summ -= PercentSumm - partPercentSumm;
                            item.PartPercentSum = PercentSumm - partPercentSumm;
                            partPercentSumm += PercentSumm - partPercentSumm;
                        }
                        if (summ >= (item.BaseSumm - item.PaydBaseSum))
                        {
                            summ -= (item.BaseSumm - item.PaydBaseSum);
                            partBaseSumm += (item.BaseSumm - item.PaydBaseSum);
                            item.PartBaseSum = (item.BaseSumm - item.PaydBaseSum);
                        }
                        else
                        {
                            item.PartBaseSum = summ;
                            partBaseSumm += summ;
                            summ = 0;
                            break;
                        }
                    }
                    else
                    {
                        item.PartPercentSum = summ;
                        partPercentSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartPercentSumm = partPercentSumm;
                PartBaseSumm = partBaseSumm;

                // Covering all outstanding body and percent makes this a regular payment, with no
                // close-period condition.
                if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                {
                    IsPartPayment = false;
                    CurrentPaymentType = PaymentType;
                }
            }
        }

        /// <summary>
        /// Рассчитывает сумму с разбиением на части для процентов, тела и пени
        /// </summary>
        /// <param name="sum">Полная сумма</param>
        protected void SetPartSum_PercentsBodyPeny(decimal sum, bool closePeriodWithPeny)
        {
            // Same as SetPartSum_PercentsBody, except that money left after all items goes to
            // peny. The extra overdue percent must still be strictly exceeded, or the call ends as
            // NotEnough.
            var summ = sum - InputSumms.AdditionalServicesSumm;
            InputSumms.PaydAdditionalPercentForOverdue = 0;
            if (summ > 0)
            {
                var partPercentSumm = 0M;
                var partBaseSumm = 0M;
                if (InputSumms.AdditionalPercentForOverdue > 0)
                {
                    if (summ > InputSumms.AdditionalPercentForOverdue)
                    {
                        summ -= InputSumms.AdditionalPercentForOverdue;
                        InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                    }
                    else
                    {
                        CurrentPaymentType = FactPaymentTypes.NotEnough;
                        return;
                    }
                }

                foreach (PaymentGraphItem item in PaymentItems)
                {
                    var rest = item.PercentSumm - item.PaydPercentSum;
                    if (summ >= rest)
                    {
                        if ((partPercentSumm + rest) <= PercentSumm)
                        {
                            summ -= rest;
                            item.PartPercentSum = rest;
                            partPercentSumm += rest;
                        }
                        else
                        {
                            summ -= PercentSumm - partPercentSumm;
                            item.PartPercentSum = PercentSumm - partPercentSumm;
                            partPercentSumm += PercentSumm - partPercentSumm;
                        }
                        if (summ >= (item.BaseSumm - item.PaydBaseSum))
                        {
                            summ -= (item.BaseSumm - item.PaydBaseSum);
                            partBaseSumm += (item.BaseSumm - item.PaydBaseSum);
                            item.PartBaseSum = (item.BaseSumm - item.PaydBaseSum);
                        }
                        else
                        {
                            item.PartBaseSum = summ;
                            partBaseSumm += summ;
                            summ = 0;
                            break;
                        }
                    }
                    else
                    {
                        item.PartPercentSum = summ;
                        partPercentSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                PartPercentSumm = partPercentSumm;
                PartBaseSumm = partBaseSumm;
                // Only a payment that fully covered every item can reach here with money left. All
                // of it becomes PaydPenySum, with no cap against the peny owed.
                if (summ > 0)
                {
                    InputSumms.PaydPenySum = summ;
                }
                if (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm)
                {
                    IsPartPayment = false;
                    CurrentPaymentType = PaymentType;
                }
            }
        }

        /// <summary>
        /// Spreads RecalculationSumm over upcoming schedule entries whose OperationId is 0, in
        /// RemainingPayments order. For each entry it covers ToPaymentPercentSum first and then
        /// ToPaymentBaseSum, and it stops once the sum is used up. The percent and base totals come
        /// out through the two out parameters.
        /// </summary>
        protected void GetRecalRemainingSums(out decimal recalcPercentSum, out decimal recalcBaseSum)
        {
            recalcPercentSum = 0;
            recalcBaseSum = 0;
            foreach (PaymentGraphItem item in RemainingPayments)
            {
                if (item.OperationId == 0)
                {
                    // Recomputed before each share because both accumulators grow. Example:
                    // RecalculationSumm 300; entry A has percent 50 and base 200; entry B has
                    // percent 80. A takes 50 and 200, leaving 50. B's percent takes the last 50,
                    // giving percent 100 and base 200.
                    var rest = RecalculationSumm - (recalcPercentSum + recalcBaseSum);
                    if (rest <= 0)
                        break;
                    if (item.ToPaymentPercentSum > 0)
                    {
                        if ((rest - item.ToPaymentPercentSum) >= 0)
                            recalcPercentSum += item.ToPaymentPercentSum;
                        else
                        {
                            // A partial percent share uses up the sum exactly, so the method
                            // returns at once.
                            recalcPercentSum += rest;
                            return;
                        }
                    }
                    rest = RecalculationSumm - (recalcPercentSum + recalcBaseSum);
                    if (rest <= 0)
                        break;
                    if (item.ToPaymentBaseSum > 0)
                    {
                        if ((rest - item.ToPaymentBaseSum) >= 0)
                            recalcBaseSum += item.ToPaymentBaseSum;
                        else
                        {
                            // A partial base share also uses up the sum. The loop then ends at the
                            // next entry's rest check rather than through a return.
                            recalcBaseSum += rest;
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Пересчитывает текущую сумму платежа с сохранёнными параметрами
        /// </summary>
        public void RecalcCurrentSum()
        {
            // Replays the last SetCurrentSum with the stored arguments. It passes the stored
            // CompanyNds, which is the caller's value, so a graph's custom Nds value is applied
            // again inside SetCurrentSum.
            SetCurrentSum(CurrentSum, CurrentGraph, _closePeriodWithPeny, CompanyNds, NeedCalcNds);
        }

        /// <summary>
        /// Устанавливает текущую сумму для расчёта
        /// </summary>
        /// <param name="percentSum">сумма процентов</param>
        /// <param name="baseSum">сумма тела</param>
        public void SetCurrentSumWithotPeny(decimal percentSum, decimal baseSum, PaymentGraphInfo currentGraph, bool closePeriodWithPeny)
        {
            // The percent and body amounts are distributed separately. Classification uses their
            // total against TotalCalculationSumWithotPeny, so peny is never charged on this path
            // except for PayCorrection.
            var sum = percentSum + baseSum;
            CurrentSum = sum;
            CurrentGraph = currentGraph;
            _closePeriodWithPeny = closePeriodWithPeny;
            // A constant-saldo graph closes the period when the last entry of PaymentItems is the
            // graph's last item, even if the caller passed false.
            if (!_closePeriodWithPeny)
            {
                if (CurrentGraph != null && CurrentGraph.GraphSettings.IsContantSaldoGraph)
                {
                    var lastItem = currentGraph.Items.LastOrDefault();
                    if (lastItem != null && PaymentItems.Count > 0)
                    {
                        if (PaymentItems.Last().PaymentId == lastItem.PaymentId)
                        {
                            _closePeriodWithPeny = true;
                        }
                    }
                }
            }
            // Resets everything a distribution writes. The -1 values mark the NextPayments caches
            // as stale, so the Recalculation*Sum getters call GetRecalRemainingSums again. Without
            // this reset, results from the previous sum would leak into this one.
            RecalculationSumm = 0;
            RecalculationBaseSumForNextPayments = -1;
            RecalculationSaldoSumForNextPayments = -1;
            RecalculationPercentSumForNextPayments = -1;
            PartBaseSumm = 0;
            PartPercentSumm = 0;
            InputSumms.PaydPenySum = 0;
            IsPartPayment = false;
            CurrentPaymentType = PaymentType;
            // Clears the per-item parts, because the routines below only write items they reach
            // before breaking.
            foreach (PaymentGraphItem item in PaymentItems)
            {
                item.PartBaseSum = 0;
                item.PartPercentSum = 0;
            }

            if (PaymentType != FactPaymentTypes.PayCorrection)
            {
                if (sum > 0)
                {
                    // An exact payment is split in one pass by RecalcPartSum. That method first
                    // clears PaydAdditionalPercentForOverdue and then sets it again from its own
                    // loop.
                    if (sum == TotalCalculationSumWithotPeny)
                    {
                        InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                        CurrentPaymentType = PaymentType;
                        RecalcPartSum(sum);
                    }
                    else if (sum < TotalCalculationSumWithotPeny)
                    {
                        // A partial payment must at least cover the extra services. Otherwise it
                        // is NotEnough and nothing is distributed.
                        if (sum >= (InputSumms.AdditionalServicesSumm))
                        {
                            IsPartPayment = true;
                            CurrentPaymentType = FactPaymentTypes.PartPay;
                            // The percent half runs first because it assigns RecalculationSumm and
                            // the body half adds to it. Adding the services back to the body
                            // amount makes sure they are deducted from the percent amount only.
                            SetPartSum_OnlyPercents(percentSum, closePeriodWithPeny);
                            SetPartSum_OnlyBody(baseSum + InputSumms.AdditionalServicesSumm, closePeriodWithPeny);
                        }
                        else
                        {
                            CurrentPaymentType = FactPaymentTypes.NotEnough;
                        }
                    }
                    else
                    {
                        // Excess over what this period needs becomes RecalculationSumm. It has to
                        // be set before TotalResultSaldo is read, since that property derives from
                        // it.
                        RecalculationSumm = sum - TotalCalculationSumWithotPeny;
                        if (RecalculationSumm > 0)
                        {
                            if (PaymentType == FactPaymentTypes.DaylyPay)
                            {
                                CurrentPaymentType = FactPaymentTypes.DaylyPayPartClose;
                            }
                            else
                            {
                                CurrentPaymentType = FactPaymentTypes.PartClose;
                            }
                        }
                        else
                        {
                            CurrentPaymentType = PaymentType;
                        }
                        // The final type comes from the saldo left after the excess is applied.
                        // Zero means TotalClose, positive means PartClose or DaylyPayPartClose,
                        // negative means OverPayment. Example: ResultSaldo 5000, excess 5000
                        // routed to base on a non-constant-saldo graph gives 0, so TotalClose.
                        if (TotalResultSaldo == 0)
                        {
                            CurrentPaymentType = FactPaymentTypes.TotalClose;
                        }
                        else if (TotalResultSaldo > 0)
                        {
                            if (PaymentType == FactPaymentTypes.DaylyPay)
                            {
                                CurrentPaymentType = FactPaymentTypes.DaylyPayPartClose;
                            }
                            else
                            {
                                CurrentPaymentType = FactPaymentTypes.PartClose;
                            }
                        }
                        else if (TotalResultSaldo < 0)//сумма оплаты больше, чем сумма закрытия - возникает переплата
                        {
                            CurrentPaymentType = FactPaymentTypes.OverPayment;
                        }
                      
                        // An overpayment leaves the item parts at zero. Any other outcome
                        // distributes the two halves.
                        if (CurrentPaymentType != FactPaymentTypes.OverPayment)
                        {
                            // The halves overwrite and then add to RecalculationSumm. Saving and
                            // restoring keeps the excess computed above instead of their
                            // leftovers.
                            var recalculationSumm = RecalculationSumm;
                            SetPartSum_OnlyPercents(percentSum, closePeriodWithPeny);
                            SetPartSum_OnlyBody(baseSum + InputSumms.AdditionalServicesSumm, closePeriodWithPeny);
                            RecalculationSumm = recalculationSumm;
                        }
                    }
                }
                else
                {
                    CurrentPaymentType = FactPaymentTypes.NotEnough;
                }
            }
            else
            {
                // A correction does not touch the schedule items. It pays services, then peny up
                // to the amount owed, and the rest becomes RecalculationSumm. CurrentPaymentType
                // stays PaymentType unless the sum is below the services.
                if (sum >= (InputSumms.AdditionalServicesSumm))
                {
                    var summ = sum - InputSumms.AdditionalServicesSumm; ;
                    if (summ > 0)
                    {
                        if (InputSumms.PenySumm + InputSumms.ManualPenySum > 0)
                        {
                            if (summ >= InputSumms.PenySumm + InputSumms.ManualPenySum)
                            {
                                summ -= InputSumms.PenySumm + InputSumms.ManualPenySum;
                                InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                            }
                            else
                            {
                                InputSumms.PaydPenySum = summ;
                                summ = 0;
                            }
                        }
                        if (summ > 0)
                        {
                            RecalculationSumm = summ;
                        }
                    }
                }
                else
                {
                    CurrentPaymentType = FactPaymentTypes.NotEnough;
                }
            }
        }

        /// <summary>
        /// Устанавливает текущую сумму для расчёта
        /// </summary>
        /// <param name="sum">сумма</param>
        public void SetCurrentSum(decimal sum, PaymentGraphInfo currentGraph, bool closePeriodWithPeny, int companyNds, bool needCalcNds)
        {
            // Stores the arguments first so that RecalcCurrentSum can repeat exactly this call
            // later.
            CurrentSum = sum;
            CurrentGraph = currentGraph;
            CompanyNds = companyNds;
            NeedCalcNds = needCalcNds;
            _closePeriodWithPeny = closePeriodWithPeny;
            if (!_closePeriodWithPeny)
            {
                if (CurrentGraph != null && CurrentGraph.GraphSettings.IsContantSaldoGraph)
                {
                    var lastItem = currentGraph.Items.LastOrDefault();
                    if (lastItem != null && PaymentItems.Count > 0)
                    {
                        if (PaymentItems.Last().PaymentId == lastItem.PaymentId)
                        {
                            _closePeriodWithPeny = true;
                        }
                    }
                }
            }
            RecalculationSumm = 0;
            RecalculationBaseSumForNextPayments = -1;
            RecalculationSaldoSumForNextPayments = -1;
            RecalculationPercentSumForNextPayments = -1;
            PartBaseSumm = 0;
            PartPercentSumm = 0;
            InputSumms.PaydPenySum = 0;
            IsPartPayment = false;
            CurrentPaymentType = PaymentType;
            foreach (PaymentGraphItem item in PaymentItems)
            {
                item.PartBaseSum = 0;
                item.PartPercentSum = 0;
            }

            if (PaymentType != FactPaymentTypes.PayCorrection)
            {
                if (sum > 0)
                {
                    // An exact match pays all peny and the full extra overdue percent.
                    // RecalcPartSum then spreads the whole sum over the items.
                    if (sum == TotalCalculationSum)
                    {
                        InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                        InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                        CurrentPaymentType = PaymentType;
                        RecalcPartSum(sum);
                    }
                    else if (sum < TotalCalculationSum)
                    {
                        if (sum >= (InputSumms.AdditionalServicesSumm))
                        {
                            IsPartPayment = true;
                            CurrentPaymentType = FactPaymentTypes.PartPay;
                            // AccountingType picks the order in which a partial payment is served.
                            // Undefined, or any value not listed, makes the payment NotEnough
                            // without distributing anything.
                            switch (AccountingType)
                            {
                                case PaymentAccountingTypes.PenyPercentsBase:
                                    SetPartSum_PenyPercentsBody(sum);
                                    break;
                                case PaymentAccountingTypes.PenyPrevPercentBasePeny:
                                    SetPartSum_PenyPrevPercentsBodyPeny(sum);
                                    break;
                                case PaymentAccountingTypes.PercentsPenyBase:
                                    {
                                        // For PercentsPenyBase, constant-saldo graphs pay peny
                                        // before body, while other graphs pay body before peny.
                                        if (CurrentGraph != null && CurrentGraph.GraphSettings.IsContantSaldoGraph)
                                            SetPartSum_PercentsPenyBody(sum, _closePeriodWithPeny);
                                        else
                                            SetPartSum_PercentsBodyPeny(sum, _closePeriodWithPeny);
                                        break;
                                    }
                                case PaymentAccountingTypes.PercentsBasePeny:
                                    SetPartSum_PercentsBodyPeny(sum, _closePeriodWithPeny);
                                    break;
                                case PaymentAccountingTypes.BasePercentsPeny:
                                    SetPartSum_BodyPercentsPeny(sum);
                                    break;
                                case PaymentAccountingTypes.OnlyPeny:
                                    SetPartSum_OnlyPeny(sum);
                                    break;
                                case PaymentAccountingTypes.OnlyPercents:
                                    SetPartSum_OnlyPercents(sum, _closePeriodWithPeny);
                                    break;
                                case PaymentAccountingTypes.OnlyBody:
                                    SetPartSum_OnlyBody(sum, _closePeriodWithPeny);
                                    break;
                                default:
                                    CurrentPaymentType = FactPaymentTypes.NotEnough;
                                    break;
                            }
                        }
                        else
                        {
                            CurrentPaymentType = FactPaymentTypes.NotEnough;
                        }
                    }
                    else
                    {
                        // An excess payment always settles the full peny first. The rest beyond
                        // TotalCalculationSum becomes RecalculationSumm.
                        InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                        RecalculationSumm = sum - TotalCalculationSum;
                        if (RecalculationSumm > 0)
                        {
                            if (PaymentType == FactPaymentTypes.DaylyPay)
                            {
                                CurrentPaymentType = FactPaymentTypes.DaylyPayPartClose;
                            }
                            else
                            {
                                CurrentPaymentType = FactPaymentTypes.PartClose;
                            }
                        }
                        else
                        {
                            CurrentPaymentType = PaymentType;
                        }
                        // The same saldo test as in SetCurrentSumWithotPeny decides between
                        // TotalClose, PartClose or DaylyPayPartClose, and OverPayment.
                        if (TotalResultSaldo == 0)
                        {
                            CurrentPaymentType = FactPaymentTypes.TotalClose;
                        }
                        else if (TotalResultSaldo > 0)
                        {
                            if (PaymentType == FactPaymentTypes.DaylyPay)
                            {
                                CurrentPaymentType = FactPaymentTypes.DaylyPayPartClose;
                            }
                            else
                            {
                                CurrentPaymentType = FactPaymentTypes.PartClose;
                            }
                        }
                        else if (TotalResultSaldo < 0)//сумма оплаты больше, чем сумма закрытия - возникает переплата
                        {
                            CurrentPaymentType = FactPaymentTypes.OverPayment;
                        }
                        // RecalcPartSum receives the whole sum, including the excess, and spreads
                        // it over the items. RecalculationSumm keeps the excess computed above,
                        // because RecalcPartSum does not write it.
                        if (CurrentPaymentType != FactPaymentTypes.OverPayment)
                            RecalcPartSum(sum);
                    }
                }
                else
                {
                    CurrentPaymentType = FactPaymentTypes.NotEnough;
                }
            }
            else
            {
                // The correction path matches the one in SetCurrentSumWithotPeny: services, then
                // peny up to the amount owed, and the rest goes to RecalculationSumm.
                if (sum >= (InputSumms.AdditionalServicesSumm))
                {
                    var summ = sum - InputSumms.AdditionalServicesSumm; ;
                    if (summ > 0)
                    {
                        if (InputSumms.PenySumm + InputSumms.ManualPenySum > 0)
                        {
                            if (summ >= InputSumms.PenySumm + InputSumms.ManualPenySum)
                            {
                                summ -= InputSumms.PenySumm + InputSumms.ManualPenySum;
                                InputSumms.PaydPenySum = InputSumms.PenySumm + InputSumms.ManualPenySum;
                            }
                            else
                            {
                                InputSumms.PaydPenySum = summ;
                                summ = 0;
                            }
                        }
                        if (summ > 0)
                        {
                            RecalculationSumm = summ;
                        }
                    }
                }
                else
                {
                    CurrentPaymentType = FactPaymentTypes.NotEnough;
                }
            }

            // A graph with UseCustomNDSValue replaces only the local rate. The stored CompanyNds
            // keeps the caller's value.
            if (currentGraph != null && currentGraph.GraphSettings.UseCustomNDSValue)
            {
                companyNds = currentGraph.GraphSettings.CustomNDSValue;
            }
            // Nds is computed only when requested and the rate is positive. Otherwise the Nds
            // field keeps whatever it held before this call.
            if (needCalcNds && companyNds > 0)
            {
                // The base is the full body and percent totals, including restructuring shares,
                // plus the extra overdue percent actually paid and the extra services. It is
                // converted to double for Nds.CalcNdsUpper.
                var nds = DRADELIN.Base.FinTech.Nds.CalcNdsUpper((double)(TotalBaseSumm + TotalPercentSum + InputSumms.PaydAdditionalPercentForOverdue + InputSumms.AdditionalServicesSumm), companyNds);
                // Without kopeck precision, the tax is rounded to a whole unit. Math.Round on a
                // double rounds midpoints to the even neighbour, so 12.5 becomes 12 and 13.5
                // becomes 14.
                if (currentGraph != null && currentGraph.GraphSettings.CalculateWithKop == false)
                {
                    nds = Math.Round(nds, 0);
                }
                Nds = (decimal)nds;
            }
            if (PercentSumm > 0 | TotalPercentSum > 0 | TotalPaymentSumm > 0)
            {
            }
        }

        /// <summary>
        /// Spreads a full or excess payment over the items: percent, then the extra overdue percent
        /// once, then body. Services and peny are not deducted. Only item parts and
        /// PaydAdditionalPercentForOverdue are written. Callers leave IsPartPayment false, so the
        /// totals read BaseSumm and PercentSumm rather than PartBaseSumm and PartPercentSumm.
        /// </summary>
        protected void RecalcPartSum(decimal sum)
        {
            var partPercentSumm = 0M;
            var partBaseSumm = 0M;
            var summ = sum;
            InputSumms.PaydAdditionalPercentForOverdue = 0;

            var partAdditionalPercentForOverdue = 0M;
            bool additionalCalculated = false;
            foreach (PaymentGraphItem item in PaymentItems)
            {
                var rest = item.PercentSumm - item.PaydPercentSum;
                if (summ >= rest)
                {
                    // The percent cap works as in the partial routines. Item body shares below
                    // have no cap, so an excess can fill every item's body in full.
                    if ((partPercentSumm + rest) <= PercentSumm)
                    {
                        summ -= rest;
                        item.PartPercentSum = rest;
                        partPercentSumm += rest;
                    }
                    else
                    {
                        summ -= PercentSumm - partPercentSumm;
                        item.PartPercentSum = PercentSumm - partPercentSumm;
                        partPercentSumm += PercentSumm - partPercentSumm;
                    }
                    if (InputSumms.AdditionalPercentForOverdue > 0 && !additionalCalculated)
                    {
                        additionalCalculated = true;
                        if (summ >= InputSumms.AdditionalPercentForOverdue)
                        {
                            summ -= InputSumms.AdditionalPercentForOverdue;
                            partAdditionalPercentForOverdue += InputSumms.AdditionalPercentForOverdue;
                            InputSumms.PaydAdditionalPercentForOverdue = InputSumms.AdditionalPercentForOverdue;
                        }
                        else
                        {
                            InputSumms.PaydAdditionalPercentForOverdue = summ;
                            partAdditionalPercentForOverdue += summ;
                            summ = 0;
                            break;
                        }
                    }
                    if (summ >= (item.BaseSumm - item.PaydBaseSum))
                    {
                        summ -= (item.BaseSumm - item.PaydBaseSum);
                        partBaseSumm += (item.BaseSumm - item.PaydBaseSum);
                        item.PartBaseSum = (item.BaseSumm - item.PaydBaseSum);
                    }
                    else
                    {
                        item.PartBaseSum = summ;
                        partBaseSumm += summ;
                        summ = 0;
                        break;
                    }
                }
                else
                {
                    item.PartPercentSum = summ;
                    partPercentSumm += summ;
                    summ = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Spreads a percent amount and a body amount independently. Each goes over the items in
        /// its own pass and is capped at PercentSumm or BaseSumm. A shortfall in one pass does not
        /// affect the other.
        /// </summary>
        protected void RecalcPartSum(decimal percentSum, decimal baseSum)
        {
            var partPercentSumm = 0M;
            var partBaseSumm = 0M;
            var summPercents = percentSum;
            var summBase = baseSum;
            InputSumms.PaydAdditionalPercentForOverdue = 0;

            foreach (PaymentGraphItem item in PaymentItems)
            {
                var rest = item.PercentSumm - item.PaydPercentSum;
                if (summPercents >= rest)
                {
                    if ((partPercentSumm + rest) <= PercentSumm)
                    {
                        summPercents -= rest;
                        item.PartPercentSum = rest;
                        partPercentSumm += rest;
                    }
                    else
                    {
                        summPercents -= PercentSumm - partPercentSumm;
                        item.PartPercentSum = PercentSumm - partPercentSumm;
                        partPercentSumm += PercentSumm - partPercentSumm;
                    }
                }
                else
                {
                    item.PartPercentSum = summPercents;
                    partPercentSumm += summPercents;
                    summPercents = 0;
                    break;
                }
            }

            // The body pass starts again from the first item, whatever the percent pass did, and
            // uses only the body amount.
            foreach (PaymentGraphItem item in PaymentItems)
            {
                var rest = item.BaseSumm - item.PaydBaseSum;
                if (summBase >= rest)
                {
                    if ((partBaseSumm + rest) <= BaseSumm)
                    {
                        summBase -= rest;
                        item.PartBaseSum = rest;
                        partBaseSumm += rest;
                    }
                    else
                    {
                        summBase -= BaseSumm - partBaseSumm;
                        item.PartBaseSum = BaseSumm - partBaseSumm;
                        partBaseSumm += BaseSumm - partBaseSumm;
                    }
                }
                else
                {
                    item.PartBaseSum = summBase;
                    partBaseSumm += summBase;
                    summBase = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Возвращает сумму графика с учётом реструктуризаций
        /// </summary>
        [JsonIgnore]
        public decimal BaseSumm
        {
            get
            {
                // Outstanding body over all items. Example: bodies 1000 and 500, with 200 and 0
                // already paid, give 1300.
                return PaymentItems.Sum(x => x.BaseSumm) - PaymentItems.Sum(x => x.PaydBaseSum);
            }
        }

        [JsonIgnore]
        public decimal TotalBaseSumm
        {
            get
            {
                decimal res = 0;
                // For a partial payment the covered share stands in for the outstanding body. The
                // base share of the restructuring is then added.
                if (IsPartPayment)
                    res = PartBaseSumm;
                else
                    res = BaseSumm;
                // If either static restructuring value is positive, the static base replaces the
                // computed RecalculationBaseSum. The saldo share is added in both branches.
                if (RecalculationBaseSumStatic > 0 || RecalculationPercentSumStatic > 0)
                {
                    res += RecalculationBaseSumStatic + RecalculationSaldoSum;
                }
                else
                {
                    res += RecalculationBaseSum + RecalculationSaldoSum;
                }
                return res;
            }
        }

        /// <summary>
        /// Supplied from outside. TotalPaymentSumm returns it unchanged when CurrentPaymentType is
        /// ChangeGraph.
        /// </summary>
        public decimal UpperSum;


        /// <summary>
        /// Cache of the NextPayments percent share. -1 means not yet computed, and SetCurrentSum
        /// resets it to -1 on each call.
        /// </summary>
        public decimal RecalculationPercentSumForNextPayments { get; set; } = -1;

        /// <summary>
        /// Возвращает сумму графика с учётом реструктуризаций
        /// </summary>
        [JsonIgnore]
        public decimal PercentSumm
        {
            get
            {
                decimal res = 0;
                // A positive daily amount replaces the schedule percents and -1 zeroes them. Any
                // other value sums the outstanding item percents. XPercentSum is always added.
                // Example: daily 0, percents 300 with 100 paid, and X 15 give 215.
                if (DaylyPaymentSum > 0)
                    res = DaylyPaymentSum;
                else if (DaylyPaymentSum == -1)// если -1, значит сродства нет
                {
                    res = 0;
                }
                else
                {
                    res = PaymentItems.Sum(x => x.PercentSumm) - PaymentItems.Sum(x => x.PaydPercentSum);
                }
                res += XPercentSum;
                return res;
            }
        }

        /// <summary>
        /// Доначисление
        /// </summary>
        public decimal XPercentSum;

        [JsonIgnore]
        public decimal TotalPercentSum
        {
            get
            {
                decimal res = 0;
                // For a partial payment XPercentSum is added to the covered percent. For a full
                // payment PercentSumm already contains it.
                if (IsPartPayment)
                    res = PartPercentSumm + XPercentSum;
                else
                    res = PercentSumm;
                // If either static value is positive, the static percent replaces the computed
                // RecalculationPercentSum, as in TotalBaseSumm.
                if (RecalculationPercentSumStatic > 0 || RecalculationBaseSumStatic > 0)
                {
                    res += RecalculationPercentSumStatic;
                }
                else
                {
                    res += RecalculationPercentSum;
                }
                return res;
            }
        }

        /// <summary>
        /// Excess money beyond what this payment's period needs. The RecalculationPercentSum,
        /// RecalculationBaseSum and RecalculationSaldoSum getters split it according to
        /// RecalculationSumAccountingType.
        /// </summary>
        public decimal RecalculationSumm;

        /// <summary>
        /// Cache of the NextPayments saldo share. It uses the same -1 rule as the percent cache.
        /// </summary>
        public decimal RecalculationSaldoSumForNextPayments { get; set; } = -1;
        /// <summary>
        /// Cache of the NextPayments base share. It uses the same -1 rule as the percent cache.
        /// </summary>
        public decimal RecalculationBaseSumForNextPayments { get; set; } = -1;

        /// <summary>
        /// Сумма начислений, подлежащих распределению по процентам
        /// </summary>
        [JsonIgnore]
        public decimal RecalculationPercentSum
        {
            get
            {
                decimal res = 0;
                // Percents takes the whole excess. Percent50BaseSum50 takes whatever is left after
                // the rounded half, so the two halves always add up exactly. The NextPayments
                // share comes from GetRecalRemainingSums. Every other type gives 0 here.
                if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.Percents)
                {
                    res = RecalculationSumm;
                }
                else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.Percent50BaseSum50)
                {
                    // Example: 100.01 halved is 50.005, which rounds to 50.00 because decimal
                    // Math.Round rounds midpoints to even. The percent side then gets 51.01 minus
                    // nothing extra, that is 100.01 − 50.00 = 50.01, and the base or saldo side
                    // gets 50.00.
                    res = RecalculationSumm - Math.Round(RecalculationSumm / 2, 2);
                }
                else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.NextPayments)
                {
                    // Computed once and then cached until the next SetCurrentSum. Later changes to
                    // RemainingPayments or RecalculationSumm are not picked up in between.
                    if (RecalculationPercentSumForNextPayments == -1)
                    {
                        decimal percentSum = 0, baseSum = 0;
                        GetRecalRemainingSums(out percentSum, out baseSum);
                        RecalculationPercentSumForNextPayments = percentSum;
                    }
                    res = RecalculationPercentSumForNextPayments;
                }
                return res;
            }
        }

        /// <summary>
        /// Возвращает признак, показывающий, что клиент предоставил сумму для полного закрытия
        /// </summary>
        [JsonIgnore]
        public bool IsTotalClose
        {
            get
            {
                // Requires CurrentPaymentType TotalClose plus one more sign: a fixed full-close
                // title on the payment or on its type title (compared in lowercase), a sum equal
                // to TotalCalculationSum, or parts that cover the whole body and percent.
                return CurrentPaymentType == FactPaymentTypes.TotalClose &&
                       (PaymentTitle.ToLower() == "полное закрытие"
                       || CurrentPaymentTypeTitle.ToLower() == "полное закрытие"
                       || CurrentSum == TotalCalculationSum || (PartBaseSumm == BaseSumm && PartPercentSumm == PercentSumm));
            }
        }

        /// <summary>
        /// Возвращает признак корректности текущего типа платежа
        /// </summary>
        [JsonIgnore]
        public bool IsValidCurrentPaymentType
        {
            get
            {
                var res = true;
                // None, Error, OverPayment and NotEnough are the invalid outcomes. Every other
                // type counts as valid.
                if (CurrentPaymentType == FactPaymentTypes.None
                    || CurrentPaymentType == FactPaymentTypes.Error
                    || CurrentPaymentType == FactPaymentTypes.OverPayment
                    || CurrentPaymentType == FactPaymentTypes.NotEnough)
                {
                    res = false;
                }
                return res;
            }
        }

        [JsonIgnore]
        public string CurrentPaymentTypeTitle
        {
            // The title comes from Utils.GetFactPaymentTypeTitle. IsTotalClose compares it in
            // lowercase.
            get { return Utils.GetFactPaymentTypeTitle(CurrentPaymentType); }
        }

        [JsonIgnore]
        public string PaymentTypeTitle
        {
            get { return Utils.GetFactPaymentTypeTitle(PaymentType); }
        }

        /// <summary>
        /// Сумма начислений, подлежащих распределению по сальдо
        /// </summary>
        [JsonIgnore]
        public decimal RecalculationSaldoSum
        {
            get
            {
                decimal res = 0;
                // Saldo routes the whole excess to saldo on any graph. Other types reach the saldo
                // side only for constant-saldo graphs, while RecalculationBaseSum handles the
                // rest. So each type lands on exactly one side, depending on IsContantSaldoGraph.
                if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.Saldo)
                {
                    res = RecalculationSumm;
                }
                else if (CurrentGraph != null && CurrentGraph.GraphSettings != null && CurrentGraph.GraphSettings.IsContantSaldoGraph)
                {
                    if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.BaseSum)
                    {
                        res = RecalculationSumm;
                    }
                    else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.Percent50BaseSum50)
                    {
                        // This half matches the base half in RecalculationBaseSum.
                        // RecalculationPercentSum takes the remainder, so the percent and saldo
                        // shares add back up to RecalculationSumm.
                        res = Math.Round(RecalculationSumm / 2, 2);
                    }
                    else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.NextPayments)
                    {
                        // The saldo share of NextPayments is the base total from
                        // GetRecalRemainingSums. It is cached until SetCurrentSum resets it to -1.
                        if (RecalculationSaldoSumForNextPayments == -1)
                        {
                            decimal percentSum = 0, baseSum = 0;
                            GetRecalRemainingSums(out percentSum, out baseSum);
                            RecalculationSaldoSumForNextPayments = baseSum;
                        }
                        res = RecalculationSaldoSumForNextPayments;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Сумма начислений, подлежащих распределению по телу
        /// </summary>
        [JsonIgnore]
        public decimal RecalculationBaseSum
        {
            get
            {
                decimal res = 0;
                // Used only for graphs that are not constant-saldo. With no graph, or no settings,
                // it yields 0. For constant-saldo graphs the same types feed RecalculationSaldoSum
                // instead.
                if (CurrentGraph != null && CurrentGraph.GraphSettings != null && !CurrentGraph.GraphSettings.IsContantSaldoGraph)
                {
                    if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.BaseSum)
                    {
                        res = RecalculationSumm;
                    }
                    else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.Percent50BaseSum50)
                    {
                        res = Math.Round(RecalculationSumm / 2, 2);
                    }
                    else if (this.RecalculationSumAccountingType == RecalculationSumAccountingType.NextPayments)
                    {
                        // Cached like the other NextPayments shares. Only the base output of
                        // GetRecalRemainingSums is kept.
                        if (RecalculationBaseSumForNextPayments == -1)
                        {
                            decimal percentSum = -1, baseSum = 0;
                            GetRecalRemainingSums(out percentSum, out baseSum);
                            RecalculationBaseSumForNextPayments = baseSum;
                        }
                        res = RecalculationBaseSumForNextPayments;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Итоговое значение сальдо после реструктуризации
        /// </summary>
        [JsonIgnore]
        public decimal TotalResultSaldo
        {
            get
            {
                // What remains of the saldo once the excess reaches it. Example: ResultSaldo 1000,
                // RecalculationSumm 400, Percent50BaseSum50 on a non-constant-saldo graph: base
                // 200, saldo 0, result 800, so PartClose.
                return ResultSaldo - (RecalculationSaldoSum + RecalculationBaseSum);
            }
        }

        /// <summary>
        /// Copies the calculation inputs and results into a new instance. CurrentGraph,
        /// RemainingPayments, PenyPeriods, AdditionalItems, Comment, XPercentSum, UpperSum, Nds,
        /// the rates and the static restructuring values are not copied and stay at their defaults.
        /// </summary>
        public KassaPaymentInfo Clone()
        {
            var payment = new KassaPaymentInfo();
            // When InputSumms is null, the clone keeps its own new SummInfo instead of null.
            if (InputSumms != null)
                payment.InputSumms = InputSumms.Clone();
            payment.OperationId = OperationId;
            payment.OverdueDaysCount = OverdueDaysCount;
            payment.CalculatedOverdueDaysCount = CalculatedOverdueDaysCount;
            payment.OverdueItems = new List<PaymentGraphItem>();
            foreach (var item in OverdueItems)
            {
                // Each overdue and schedule item is added as the result of
                // ClonnableJsonObject.RestoreObject on its Json, rather than as the original
                // reference.
                payment.OverdueItems.Add(ClonnableJsonObject.RestoreObject(item.Json, typeof(PaymentGraphItem), false) as PaymentGraphItem);
            }
            payment.PaymentDate = PaymentDate;
            payment.PaymentId = PaymentId;
            payment.PaymentItems = new List<PaymentGraphItem>();
            foreach (var item in PaymentItems)
            {
                payment.PaymentItems.Add(ClonnableJsonObject.RestoreObject(item.Json, typeof(PaymentGraphItem), false) as PaymentGraphItem);
            }
            payment.PaymentTitle = PaymentTitle;
            payment.PaymentType = PaymentType;
            payment.RecalculationSumm = RecalculationSumm;
            payment.ResultSaldo = ResultSaldo;
            payment.PartPercentSumm = PartPercentSumm;
            payment.DaylyPaymentSum = DaylyPaymentSum;
            payment.NextPeriodDaylyPaymentSum = NextPeriodDaylyPaymentSum;
            payment.PartBaseSumm = PartBaseSumm;
            payment.IsPartPayment = IsPartPayment;
            payment.CurrentSum = CurrentSum;
            payment.CurrentPaymentType = CurrentPaymentType;
            payment.AccountingType = AccountingType;
            // The order matters. PaymentType is copied first and the clone has no CurrentGraph, so
            // the clone's setter normalizes again: only TotalClose forces Saldo, and a None value
            // stays None.
            payment.RecalculationSumAccountingType = this.RecalculationSumAccountingType;
            return payment;
        }

        public decimal NextTotalPercentSum;
        public decimal NextTotalBaseSum;
    }
}
