/*
 * Works out the penalty (peny) owed on a contract's payment graph and spreads penalties already
 * charged across individual calendar days. CalculatePenyForGraph starts from the overdue graph
 * items. It derives the chargeable overdue days from the graph settings and asks
 * InitPenyPercentForPaymentGraph to split those days between a first and a second daily rate. It
 * then writes the amounts into the caller's SummInfo and KassaPaymentInfo, and, when configured,
 * builds one extra payment per overdue period. CalcPenyDays replays graph snapshots stored in
 * contract operations (or uses the current graph), and each snapshot's single penalty period is
 * broken into per-day amounts ordered by date with a running total.
 * InitPenyPercentForShortContract splits days the same way but takes its rates from contract-type
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using static DRADELIN.Base.Config;
using DRADELIN.Base.Companies;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common;
using DRADELIN.Base.Dogovors;
using LANBEREX.Fields;
using DRADELIN.ARP.InterOp;
using System.Data;
using DRADELIN.Base.Clients;
using Newtonsoft.Json;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo
        {
            /// <summary>
            /// Рассчитать пени для графика
            /// </summary>
            /// <param name="factPaymentDate">Дата расчета</param>
            /// <param name="overduePayments">просроченные платежи</param>
            /// <param name="graph">график</param>
            /// <param name="countUsedDays">Просрочка</param>
            /// <param name="defaultPayment">Текущий платеж</param>
            /// <param name="companyActivity">Деятельность компании-владельца договора</param>
            /// <param name="additionalSumms">Информация о начислениях</param>
            /// <param name="lastKassaPayment">платеж сформированный для прошлой даты расчета</param>                        
            /// <param name="dividedOverduePayments">платежи, сформированные для отдельного взятого просроченного периода</param>
            public void CalculatePenyForGraph(DateTime? factPaymentDate, List<PaymentGraphItem> overduePayments, PaymentGraphInfo graph, int countUsedDays,
                KassaPaymentInfo defaultPayment, ActivitiesTypes companyActivity, DRADELIN.Base.FinTech.PaymentGraph.SummInfo additionalSumms,
                DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo lastKassaPayment, List<DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo> dividedOverduePayments)
            {
                #region Расчет пени по графику. NEW
                // With no overdue items the whole penalty calculation is skipped, but the
                // carry-over of earlier penalty at the end of the method still runs.
                if (overduePayments.Count > 0)
                {
                    // Starts from the already-paid penalty days of the first overdue item. These
                    // days are later subtracted from the overdue day count so that they are not
                    // charged again.
                    int countMintPenyDays = overduePayments.FirstOrDefault().PaydPenyCountDays;

                    #region Смещение начала начислений пени по указанию клиента включительно
                    // A penalty correction date above the system minimum replaces the paid-days
                    // baseline with the days between the first unpaid day and that date.
                    if (graph.GraphSettings.DatePenyCorrection > DateTime2.MinSystemDate)
                    {
                        // Only applies once the calculation date (the fact payment date, or today
                        // when it is null) has reached the correction date.
                        if ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) >= graph.GraphSettings.DatePenyCorrection)
                        {
                            DateTime firstCalcDate = DateTime2.MinSystemDate;

                            // The count starts the day after the last closed payment, or at the
                            // graph opening date if nothing has been closed yet.
                            if (graph.LastClosedPayment != null)
                            {
                                firstCalcDate = graph.LastClosedPayment.PaymentDate.AddDays(1);
                            }
                            else
                            {
                                firstCalcDate = graph.GraphSettings.OpenedDate;
                            }

                            // If the correction date is not after the start, countMintPenyDays
                            // keeps the paid-days value of the first overdue item.
                            if (graph.GraphSettings.DatePenyCorrection > firstCalcDate)
                            {
                                #region Дата оплаты больше даты смещения для расчета пени

                                // The number of days from the start to the correction date becomes
                                // the new baseline of days not to charge.
                                countMintPenyDays = DateTools.GetCountDaysBeetwenDates(firstCalcDate, graph.GraphSettings.DatePenyCorrection);

                                // Removes the nearest payment's own period days, mirroring how the
                                // overdue total is reduced below. For example, a 40-day span minus
                                // 30 period days leaves 10 days that are not charged.
                                countMintPenyDays -= graph.NearestPayment.CountDays;

                                // Clamped so that a correction date inside the current period
                                // cannot give a negative baseline.
                                if (countMintPenyDays < 0)
                                {
                                    countMintPenyDays = 0;
                                }

                                #endregion
                            }
                        }
                    }
                    #endregion

                    #region Пропускаемое кол-во дней пени в связи с - "Исключить пени с даты"
                    // skipPenyCountDays is also reported to the caller through additionalSumms,
                    // but only when a penalty is actually charged.
                    int skipPenyCountDays = 0;
                    PenyDetailInfo penyDetail = null;
                    List<PenyDetailInfo> penyPeriods = new List<PenyDetailInfo>();

                    // The overdue days passed in minus the nearest payment's period days. For
                    // example, 45 used days with a 30-day period gives 15 overdue days.
                    int maxDayCountForPenyCorrectionByLawAct = countUsedDays - graph.NearestPayment.CountDays;

                    // A disable-penalty date above the system minimum stops penalty days from
                    // accruing after that date.
                    if (graph.GraphSettings.DateDisablePeny > DateTime2.MinSystemDate)    
                    {
                        DateTime calcDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date;

                        if (graph.GraphSettings.DateDisablePeny <= calcDate)
                        {
                            // Days from the disable date to the calculation date are taken off the
                            // overdue count.
                            skipPenyCountDays = DateTools.GetCountDaysBeetwenDates(graph.GraphSettings.DateDisablePeny, calcDate);

                            if (skipPenyCountDays > 0)
                            {
                                // For example, 15 overdue days with 5 skipped days leaves 10.
                                maxDayCountForPenyCorrectionByLawAct -= skipPenyCountDays;

                                // The overdue count is never allowed below a positive baseline, so
                                // that countPenyDays computed later does not go negative because
                                // of skipped days.
                                if (countMintPenyDays > 0 && maxDayCountForPenyCorrectionByLawAct < countMintPenyDays)
                                {
                                    maxDayCountForPenyCorrectionByLawAct = countMintPenyDays;
                                }
                            }

                            // This clamp is only reached inside the disable-date branch.
                            if (maxDayCountForPenyCorrectionByLawAct < 0)
                            {
                                maxDayCountForPenyCorrectionByLawAct = 0;
                            }
                        }
                    }
                    #endregion

                    // The overdue day count is recorded on the default payment whether or not a
                    // penalty is charged.
                    defaultPayment.OverdueDaysCount = maxDayCountForPenyCorrectionByLawAct;

                    // NeedCalcPeny decides from the calculation date and the overdue count whether
                    // any penalty is computed at all.
                    if (NeedCalcPeny(factPaymentDate, maxDayCountForPenyCorrectionByLawAct))
                    {
                        // Chargeable days are the overdue days minus the baseline. For example, 15
                        // overdue days with 5 already paid gives 10.
                        int countPenyDays = maxDayCountForPenyCorrectionByLawAct - countMintPenyDays;

                        defaultPayment.CalculatedOverdueDaysCount = countPenyDays;

                        decimal calculationSum = 0;
                        decimal penySum = 0;
                        decimal penySum1 = 0;
                        decimal penySum2 = 0;

                        int day1 = 0;
                        decimal penyProcent1 = 0;
                        decimal penyProcent2 = 0;

                        int day2 = 0;

                        penyPeriods = new List<PenyDetailInfo>();

                        #region РАсчет пени
                        // When the single-period setting is "0", one combined penalty is computed
                        // over all overdue items; any other value computes a separate penalty for
                        // each item.
                        if(Config.PaymentGraph.PaymentGraph_PenySinglePeriodCalc == "0")
                        {
                            // Splits the chargeable days between the first and second rates, using
                            // the overdue count as the total so that the switch to the second rate
                            // falls on the right day number.
                            InitPenyPercentForPaymentGraph(graph.GraphSettings, countPenyDays, maxDayCountForPenyCorrectionByLawAct, out penyProcent1, out day1, out penyProcent2, out day2);

                            // The base amount for the penalty comes from
                            // GetPenyCalculationSumForPaymentGraph for all overdue items, keyed on
                            // the contract creation date and the company activity.
                            calculationSum = GetPenyCalculationSumForPaymentGraph(this.CreationDate.Date, companyActivity, overduePayments);

                            decimal percentPeny = 0;
                            // When the activity's setting allows it, the base is raised by the
                            // daily interest on the base sums of items still overdue at the
                            // calculation date, for the chargeable days.
                            if (Config.PaymentGraph.GetPaymentGraph_CalcOverduePercent(companyActivity))
                            {
                                percentPeny = CommonTools.GetPercentSummWithKop(
                                    (overduePayments.Where(x => x.GetOverdueDays(factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) > 0).Sum(x => x.ToPaymentBaseSum)),
                                    graph.GraphSettings.DayPercent * countPenyDays);
                            }

                            // The penalty is therefore also charged on that added interest, not
                            // only on the original base.
                            calculationSum += percentPeny;

                            // Each part is the base times (days × daily rate) percent. A part is
                            // skipped when its rate, its days or the base is zero or less.
                            if (penyProcent1 > decimal.Zero && day1 > 0 && calculationSum > decimal.Zero)
                            {
                                penySum1 = CommonTools.GetPercentSummWithKop(calculationSum, day1 * penyProcent1);
                            }

                            if (penyProcent2 > decimal.Zero && day2 > 0 && calculationSum > decimal.Zero)
                            {
                                penySum2 = CommonTools.GetPercentSummWithKop(calculationSum, day2 * penyProcent2);
                            }

                            // For example, a base of 1000 with 30 days at 0.1 and 10 days at 0.2
                            // gives 30 + 20 = 50 (assuming GetPercentSummWithKop takes a plain
                            // percentage).
                            penySum = penySum1 + penySum2;

                            // Without kopecks the total is rounded to whole units after the two
                            // parts are added. The parts stored in the detail keep their
                            // fractions.
                            if (graph.GraphSettings.CalculateWithKop == false)
                            {
                                penySum = Math.Round(penySum);
                            }

                            // The single detail record is tied to the last overdue item's id and
                            // date; Guid.Empty and the minimum system date are only fallbacks.
                            penyDetail = new PenyDetailInfo
                            {
                                AccountDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date,
                                PenySum = penySum,
                                CountDays = countPenyDays,
                                PenySum1 = penySum1,
                                CountDays1 = day1,
                                PenySum2 = penySum2,
                                CountDays2 = day2,
                                CalculationSum = calculationSum,
                                PaymentId = overduePayments.LastOrDefault()?.PaymentId ?? Guid.Empty,
                                PaymentPeriodDate = overduePayments.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate
                            };

                            // penyPeriods gets exactly one entry in this mode. CalcPenyDays relies
                            // on that single entry to spread the penalty over days.
                            penyPeriods.Add(penyDetail);
                        }
                        else
                        {
                            // In per-item mode each overdue item gets its own day split, base and
                            // rounding, and its detail is added to penyPeriods.
                            foreach(var opl in overduePayments)
                            {
                                // For each item, the total days are counted from its own payment
                                // date to the calculation date, and the chargeable days are that
                                // total minus the item's own paid penalty days. For example, 40
                                // days since payment with 10 already paid gives factOvedueDays 30
                                // and totalOverdueDays 40.
                                InitPenyPercentForPaymentGraph(graph.GraphSettings, ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) - opl.PaymentDate).Days - opl.PaydPenyCountDays, ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) - opl.PaymentDate).Days, out penyProcent1, out day1, out penyProcent2, out day2);

                                // Per-item mode does not add the daily interest that the combined
                                // mode adds.
                                decimal oplCalculationSum = GetPenyCalculationSumForPaymentGraph(this.CreationDate.Date, companyActivity, new List<PaymentGraphItem> { opl});

                                calculationSum += oplCalculationSum;

                                decimal sum1 = 0;
                                decimal sum2 = 0;
                                decimal sum = 0;

                                if (penyProcent1 > decimal.Zero && day1 > 0 && oplCalculationSum > decimal.Zero)
                                {
                                    sum1 = CommonTools.GetPercentSummWithKop(oplCalculationSum, day1 * penyProcent1);
                                }

                                if (penyProcent2 > decimal.Zero && day2 > 0 && oplCalculationSum > decimal.Zero)
                                {
                                    sum2 = CommonTools.GetPercentSummWithKop(oplCalculationSum, day2 * penyProcent2);
                                }
                                sum = sum1 + sum2;

                                if (graph.GraphSettings.CalculateWithKop == false)
                                {
                                    sum = Math.Round(sum);
                                }

                                // Each item is rounded before it is added to the total, so the
                                // total can differ from rounding the sum of unrounded items.
                                penySum += sum;

                                // In this mode CountDays is the item's own chargeable days. The
                                // countPenyDays written to additionalSumms below stays the
                                // graph-level value computed earlier.
                                penyDetail = new PenyDetailInfo
                                {
                                    AccountDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date,
                                    CalculationSum = oplCalculationSum,
                                    CountDays = ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) - opl.PaymentDate).Days - opl.PaydPenyCountDays,
                                    PenySum = sum,
                                    PenySum1 = sum1,
                                    CountDays1 = day1,
                                    PenySum2 = sum2,
                                    CountDays2 = day2,
                                    PaymentId = opl.PaymentId,
                                    PaymentPeriodDate = opl.PaymentDate
                                };

                                penyPeriods.Add(penyDetail);
                            }

                        }
                        #endregion

                        // The results are only published when some penalty exists; otherwise
                        // additionalSumms and the default payment's overdue lists are left as they
                        // were.
                        if (penySum > decimal.Zero)
                        {
                            additionalSumms.PenySumm = penySum;
                            additionalSumms.PenyCalcSum = calculationSum;
                            additionalSumms.PenyDays = countPenyDays;
                            additionalSumms.SkippedPenyCountDays = skipPenyCountDays;
                            defaultPayment.OverdueItems = overduePayments;
                            defaultPayment.PenyPeriods = penyPeriods;
                        }

                        // The default payment gets a fixed title when paying by days is disabled,
                        // even if the penalty is zero.
                        if (graph.GraphSettings.EnablePayByDays == false)
                        {
                            defaultPayment.PaymentTitle = "Оплатить просроченный период";
                        }

                        // When dividing is set to "1", the method also builds one payment per
                        // overdue item and adds it to dividedOverduePayments.
                        if (Config.PaymentGraph.PaymentGraph_DivideOverduePeriods == "1")
                        {
                            // tmpList grows by one item on each pass, so the payment built for the
                            // k-th overdue item covers items 1 to k.
                            List<PaymentGraphItem> tmpList = new List<PaymentGraphItem>();

                            foreach (var opl in overduePayments)
                            {
                                penyPeriods = new List<PenyDetailInfo>();
                                calculationSum = 0;
                                countPenyDays = 0;
                                penySum = 0;

                                // Because the list is cumulative, each divided payment includes
                                // every earlier overdue period as well as the current one.
                                tmpList.Add(opl);

                                if (Config.PaymentGraph.PaymentGraph_PenySinglePeriodCalc == "0")
                                {
                                    // Here the baseline is always the first item's paid days, even
                                    // when the correction-date logic above changed
                                    // countMintPenyDays.
                                    countPenyDays = maxDayCountForPenyCorrectionByLawAct - overduePayments.FirstOrDefault().PaydPenyCountDays;

                                    InitPenyPercentForPaymentGraph(graph.GraphSettings, countPenyDays, maxDayCountForPenyCorrectionByLawAct, out penyProcent1, out day1, out penyProcent2, out day2);

                                    // The base, and the interest added to it, cover only the
                                    // cumulative items gathered so far.
                                    calculationSum = GetPenyCalculationSumForPaymentGraph(this.CreationDate.Date, companyActivity, tmpList);

                                    decimal percentPeny = 0;
                                    if (Config.PaymentGraph.GetPaymentGraph_CalcOverduePercent(companyActivity))
                                    {
                                        percentPeny = CommonTools.GetPercentSummWithKop(
                                            (tmpList.Where(x => x.GetOverdueDays(factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) > 0).Sum(x => x.ToPaymentBaseSum)),
                                            graph.GraphSettings.DayPercent * countPenyDays);
                                    }

                                    calculationSum += percentPeny;

                                    if (penyProcent1 > decimal.Zero && day1 > 0 && calculationSum > decimal.Zero)
                                    {
                                        penySum1 = CommonTools.GetPercentSummWithKop(calculationSum, day1 * penyProcent1);
                                    }

                                    if (penyProcent2 > decimal.Zero && day2 > 0 && calculationSum > decimal.Zero)
                                    {
                                        penySum2 = CommonTools.GetPercentSummWithKop(calculationSum, day2 * penyProcent2);
                                    }

                                    penySum = penySum1 + penySum2;

                                    if (graph.GraphSettings.CalculateWithKop == false)
                                    {
                                        penySum = Math.Round(penySum);
                                    }

                                    penyDetail = new PenyDetailInfo
                                    {
                                        AccountDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date,
                                        PenySum = penySum,
                                        PenySum1 = penySum1,
                                        CountDays1 = day1,
                                        PenySum2 = penySum2,
                                        CountDays2 = day2,
                                        CalculationSum = calculationSum,
                                        CountDays = countPenyDays,
                                        PaymentId = tmpList.LastOrDefault()?.PaymentId ?? Guid.Empty,
                                        PaymentPeriodDate = tmpList.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate
                                    };

                                    penyPeriods.Add(penyDetail);
                                }
                                else
                                {
                                    // countPenyDays is the graph-level value and is only reported
                                    // on the payment. The per-item loop below uses each item's own
                                    // day counts.
                                    countPenyDays = maxDayCountForPenyCorrectionByLawAct - overduePayments.FirstOrDefault().PaydPenyCountDays;

                                    // Each cumulative item is calculated again on each outer pass,
                                    // in the same way as the per-item branch above.
                                    foreach (var opl1 in tmpList)
                                    {
                                        // The first count (days since the item's date minus its
                                        // paid penalty days) is the chargeable part. The second
                                        // count is the item's total overdue days, which places the
                                        // switch to the second rate.
                                        int countPenyDays1 = ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) - opl1.PaymentDate).Days - opl1.PaydPenyCountDays;
                                        int countPenyDays2 = ((factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date) - opl1.PaymentDate).Days;

                                        InitPenyPercentForPaymentGraph(graph.GraphSettings, countPenyDays1, countPenyDays2, out penyProcent1, out day1, out penyProcent2, out day2);

                                        decimal calculationSum1 = GetPenyCalculationSumForPaymentGraph(this.CreationDate.Date, companyActivity, new List<PaymentGraphItem> { opl1 });

                                        // The base on the payment is the sum of the per-item bases
                                        // of the items covered.
                                        calculationSum += calculationSum1;

                                        decimal sum1 = 0;
                                        decimal sum2 = 0;
                                        decimal sum = 0;

                                        if (penyProcent1 > decimal.Zero && day1 > 0 && calculationSum1 > decimal.Zero)
                                        {
                                            sum1 = CommonTools.GetPercentSummWithKop(calculationSum1, day1 * penyProcent1);
                                        }

                                        if (penyProcent2 > decimal.Zero && day2 > 0 && calculationSum1 > decimal.Zero)
                                        {
                                            sum2 = CommonTools.GetPercentSummWithKop(calculationSum1, day2 * penyProcent2);
                                        }
                                        sum = sum1 + sum2;

                                        if (graph.GraphSettings.CalculateWithKop == false)
                                        {
                                            sum = Math.Round(sum);
                                        }

                                        penySum += sum;

                                        penyDetail = new PenyDetailInfo
                                        {
                                            AccountDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date,
                                            CalculationSum = calculationSum1,
                                            CountDays = countPenyDays1,
                                            PenySum = sum,
                                            PenySum1 = sum1,
                                            CountDays1 = day1,
                                            PenySum2 = sum2,
                                            CountDays2 = day2,
                                            PaymentId = opl1.PaymentId,
                                            PaymentPeriodDate = opl1.PaymentDate
                                        };

                                        penyPeriods.Add(penyDetail);
                                    }
                                }

                                // Each divided payment gets its own SummInfo, separate from the
                                // additionalSumms filled above.
                                DRADELIN.Base.FinTech.PaymentGraph.SummInfo inputSumms = new DRADELIN.Base.FinTech.PaymentGraph.SummInfo();
                                inputSumms.PenySumm = penySum;
                                inputSumms.PenyCalcSum = calculationSum;
                                inputSumms.PenyDays = countPenyDays;

                                // Penalty left unpaid on the payment from the previous calculation
                                // date is added to each divided payment. For example, 50 charged
                                // with 20 paid adds 30.
                                if (lastKassaPayment != null && lastKassaPayment.InputSumms.PenySumm - lastKassaPayment.InputSumms.PaydPenySum > decimal.Zero)
                                {
                                    inputSumms.PrevPenySum = lastKassaPayment.InputSumms.PenySumm - lastKassaPayment.InputSumms.PaydPenySum;
                                    inputSumms.PenySumm += lastKassaPayment.InputSumms.PenySumm - lastKassaPayment.InputSumms.PaydPenySum;
                                }

                                // The title holds the current item's payment date in the
                                // configured date format.
                                KassaPaymentInfo payment = new DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo()
                                {
                                    PaymentDate = factPaymentDate.HasValue ? factPaymentDate.Value : DateTime.Now.Date,
                                    OverdueDaysCount = maxDayCountForPenyCorrectionByLawAct,
                                    CalculatedOverdueDaysCount = countPenyDays,
                                    InputSumms = inputSumms,
                                    PenyPeriods = penyPeriods,
                                    PaymentTitle = "Просроченный период " + opl.PaymentDate.ToString(DRADELIN.Base.Config.DefaultDateFormat)
                                };
                                // Clones are stored so that the divided payment does not share
                                // item objects with the graph.
                                var tmpPaymnets = tmpList.Select(x => x.Clone() as PaymentGraphItem).ToList();

                                payment.PaymentItems.AddRange(tmpPaymnets);
                                // The last cumulative item's saldo decides the payment type: zero
                                // closes the contract, anything else is a payment by the graph.
                                payment.ResultSaldo = tmpPaymnets.Last().Saldo;
                                if (payment.ResultSaldo == 0)
                                {
                                    payment.PaymentType = FactPaymentTypes.TotalClose;
                                }
                                else
                                {
                                    payment.PaymentType = FactPaymentTypes.ByGraph;
                                }
                                // OverdueItems gets a second, separate set of clones of the same
                                // cumulative items.
                                payment.OverdueItems.AddRange(tmpList.Select(x => x.Clone() as PaymentGraphItem).ToList());

                                // The number of payments added equals the number of overdue items.
                                dividedOverduePayments.Add(payment);
                            }
                        }
                    }
                }
                #endregion

                // This carry-over runs on every call, including when there were no overdue items
                // or no penalty.
                decimal prevPenySum = 0;

                // When a correction date is set, the configured correction sum replaces the unpaid
                // remainder from the last payment.
                if (graph.GraphSettings.DatePenyCorrection > DateTime2.MinSystemDate)
                {
                    prevPenySum = graph.GraphSettings.PenyCorrectionSum;
                }
                else if (lastKassaPayment != null)
                {
                    // The previous remainder is the penalty charged on the last payment minus the
                    // penalty paid on it.
                    prevPenySum = lastKassaPayment.InputSumms.PenySumm - lastKassaPayment.InputSumms.PaydPenySum;
                }

                // The amount is only carried when positive, so a payment that was overpaid does
                // not reduce the new penalty.
                if (prevPenySum > decimal.Zero)
                {
                    additionalSumms.PrevPenySum = prevPenySum;
                    // The amount is added to whatever PenySumm already holds, which is this call's
                    // penalty, or the caller's value if no penalty was published.
                    additionalSumms.PenySumm += prevPenySum;
                }
            }

            /// <summary>
            /// Инициализировать списки с процентами пени
            /// </summary>
            /// <param name="settings">настройки графика</param>
            /// <param name="factOvedueDays">фактическая просрочка</param>
            /// <param name="totalOverdueDays">общая просрочка</param>
            /// <param name="penyDayPercent_1">процент за 1 день</param>
            /// <param name="countPenyDays_1">количество 1 дней</param>
            /// <param name="penyDayPercent_2">процент за 2 день</param>
            /// <param name="countPenyDays_2">количество 2 дней</param>
            protected void InitPenyPercentForPaymentGraph(DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphSettings settings, int factOvedueDays, int totalOverdueDays,
                out decimal penyDayPercent_1, out int countPenyDays_1, out decimal penyDayPercent_2, out int countPenyDays_2)
            {
                countPenyDays_1 = 0;
                countPenyDays_2 = 0;

                // The rates and the day numbers where each rate starts are read from the graph
                // settings first.
                penyDayPercent_1 = settings.PenyPercentPerDay;
                penyDayPercent_2 = settings.PenyPercentPerDay_Second;
                int numberDayPenyPercent_1 = settings.PenyPercentCountDays;
                int numberDayPenyPercent_2 = settings.PenyPercentCountDays_Second;

                // A first day number of zero or less means the graph has no penalty settings of
                // its own. In that case all four values come from configuration, keyed on company
                // activity and client legal status.
                if (numberDayPenyPercent_1 <= 0)
                {
                    // A missing company falls back to ActivitiesTypes.None.
                    ActivitiesTypes companyActivity = Company?.ActivitiType ?? ActivitiesTypes.None;
                    // Plain leasing contracts use the leasing activity when the configuration flag
                    // is "1".
                    if (Family == DogovorFamily.PlainLeasing && Config.PlainLeasingSetRentCompanyDinamicalyForPaymentGraph == "1")
                    {
                        companyActivity = ActivitiesTypes.Leasing;
                    }

                    numberDayPenyPercent_1 = Config.PaymentGraph.GetPaymentGraph_DayNumberPeny(companyActivity, this.ClientLegalStatus);
                    numberDayPenyPercent_2 = Config.PaymentGraph.GetPaymentGraph_DayNumberPeny_Second(companyActivity, this.ClientLegalStatus);
                    penyDayPercent_1 = Config.PaymentGraph.GetPaymentGraph_DaylyPenyPercent(companyActivity, this.ClientLegalStatus);
                    penyDayPercent_2 = Config.PaymentGraph.GetPaymentGraph_DaylyPenyPercent_Second(companyActivity, this.ClientLegalStatus);
                }

                // When both counts are equal, no days were paid earlier, so the split is worked
                // out from the day numbers alone.
                if (factOvedueDays == totalOverdueDays)
                {
                    #region Общая просрочка == фактической просрочке

                    // Second-rate days run from day number n2 to the last overdue day, inclusive.
                    // For example, with n2 = 31 and 40 days, the second rate covers 10 days.
                    if (factOvedueDays >= numberDayPenyPercent_2 && numberDayPenyPercent_2 > 0)
                    {
                        countPenyDays_2 = factOvedueDays - numberDayPenyPercent_2 + 1;
                    }

                    // The remaining days go to the first rate, but only if the overdue count has
                    // reached the first day number. In the example that is 40 − 10 = 30 days; with
                    // n1 = 5 and 3 days, the result is 0.
                    if (factOvedueDays >= numberDayPenyPercent_1 && numberDayPenyPercent_1 > 0)
                    {
                        countPenyDays_1 = factOvedueDays - countPenyDays_2;
                    }
                    #endregion
                }
                else
                {
                    #region Общая просрочка > фактической просрочки

                    // When earlier days were paid, the second-rate tail is measured on the total
                    // overdue days, and the chargeable days are taken from its end.
                    if (totalOverdueDays >= numberDayPenyPercent_2 && numberDayPenyPercent_2 > 0)
                    {
                        // If the tail is longer than the chargeable days, all chargeable days are
                        // at the second rate. For example, n2 = 31 with 40 total and 5 chargeable
                        // days gives 5 at the second rate and 0 at the first.
                        if ((totalOverdueDays - numberDayPenyPercent_2 + 1) > factOvedueDays)
                        {
                            countPenyDays_2 = factOvedueDays;
                            countPenyDays_1 = 0;
                        }
                        else
                        {
                            countPenyDays_2 = totalOverdueDays - numberDayPenyPercent_2 + 1;
                            countPenyDays_1 = factOvedueDays - countPenyDays_2;
                        }
                    }
                    else
                    {
                        // Below the second day number every chargeable day is at the first rate.
                        // Unlike the equal branch, the first day number is not checked here.
                        countPenyDays_1 = factOvedueDays;
                        countPenyDays_2 = 0;
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Инициализировать списки с процентами пени для краткосрочных договоров
            /// </summary>            
            /// <param name="factOvedueDays">фактическая просрочка</param>
            /// <param name="penyDayPercent_1">процент за 1 день</param>
            /// <param name="countPenyDays_1">количество 1 дней</param>
            /// <param name="penyDayPercent_2">процент за 2 день</param>
            /// <param name="countPenyDays_2">количество 2 дней</param>
            protected void InitPenyPercentForShortContract(int factOvedueDays,
                out decimal penyDayPercent_1, out int countPenyDays_1, out decimal penyDayPercent_2, out int countPenyDays_2)
            {
                countPenyDays_1 = 0;
                countPenyDays_2 = 0;

                // Rates and day numbers come from Settings by contract type name and client legal
                // status, with no fallback.
                penyDayPercent_1 = Settings.GetDaylyPenyPercent(ContractTypeName, ClientLegalStatus);
                penyDayPercent_2 = Settings.GetDaylyPenyPercent_Second(ContractTypeName, ClientLegalStatus);

                int numberDayPenyPercent_1 = Settings.GetDayNumberPeny(ContractTypeName, ClientLegalStatus);
                int numberDayPenyPercent_2 = Settings.GetDayNumberPeny_Second(ContractTypeName, ClientLegalStatus);

                // Same inclusive split as the equal-count case of InitPenyPercentForPaymentGraph.
                // For example, n2 = 31 with 40 days gives 10 second-rate days and 30 first-rate
                // days.
                if (factOvedueDays >= numberDayPenyPercent_2 && numberDayPenyPercent_2 > 0)
                {
                    countPenyDays_2 = factOvedueDays - numberDayPenyPercent_2 + 1;
                }

                if (factOvedueDays >= numberDayPenyPercent_1 && numberDayPenyPercent_1 > 0)
                {
                    countPenyDays_1 = factOvedueDays - countPenyDays_2;
                }
            }

            /// <summary>
            /// Builds a list of per-day penalty amounts with running totals from the graph
            /// snapshots saved on contract operations.
            /// </summary>
            public override List<PenyDayInfo> CalcPenyDays()
            {
                List<PenyDayInfo> penyDays = new List<PenyDayInfo>();
                List<KeyValuePair<DateTime, PaymentGraphInfo>> penyDates = new List<KeyValuePair<DateTime, PaymentGraphInfo>>();

                // Only opening, penalty-calculation and the two other listed operation types are
                // read, oldest accounting date first.
                var operations = GetContractOperations(false).Where(x => x.OperationType == OperationTypes.OpenContract
                || x.OperationType == OperationTypes.ДатаСозданияСудебногоПриказа || x.OperationType == OperationTypes.ДатаСозданияРасписки
                || x.OperationType == OperationTypes.РасчетПени).OrderBy(x => x.AccountingDate).ToList();

                // Set when any operation other than opening carries a snapshot. If none does,
                // today's current graph is added at the end.
                bool currentGraphExists = false;

                foreach (var op in operations)
                {
                    // The snapshot is taken from PreviousData, or from the big-data record when
                    // that field is empty and a big-data id exists.
                    string use = op.PreviousData;
                    // Operations with no snapshot, or one that does not deserialize to a
                    // PaymentGraphInfo, are skipped.
                    if (string.IsNullOrEmpty(use) && op.BigDataId > 0)
                    {
                        use = new OperationBigDataFactory().GetById(op.BigDataId).PrevData;
                    }
                    if (string.IsNullOrEmpty(use))
                    {
                        continue;
                    }

                    // The configured JSON date settings are used so that dates read back the same
                    // way they were saved.
                    var tmp = JsonConvert.DeserializeObject(use, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                    if (tmp == null)
                    {
                        continue;
                    }

                    // Each snapshot is paired with its operation's accounting date, which later
                    // serves as the calculation date.
                    penyDates.Add(new KeyValuePair<DateTime, PaymentGraphInfo>(op.AccountingDate, tmp));


                    if (op.OperationType == OperationTypes.ДатаСозданияСудебногоПриказа || 
                        op.OperationType == OperationTypes.ДатаСозданияРасписки ||
                        op.OperationType == OperationTypes.РасчетПени)
                    {
                        currentGraphExists = true;
                    }
                }

                // Without a stored snapshot of a current state, the live graph is evaluated as of
                // today.
                if (!currentGraphExists)
                {
                    penyDates.Add(new KeyValuePair<DateTime, PaymentGraphInfo>(DateTime.Now.Date, this.CurrentPaymentGraph));
                }

                foreach (var item in penyDates)
                {
                    // The time part is dropped so that each day's date is a whole calendar day.
                    DateTime itemDate = item.Key.Date;

                    PaymentGraphInfo date = item.Value;

                    // Only the first payment that GetPaymentsForGraph returns for the snapshot and
                    // date is used.
                    KassaPaymentInfo currentGraph = GetPaymentsForGraph(date, itemDate, true).FirstOrDefault();

                    // Snapshots whose penalty is entirely carried over from before (nothing new
                    // beyond PrevPenySum) add no days.
                    if (currentGraph == null || currentGraph.InputSumms.PenySumm - currentGraph.InputSumms.PrevPenySum <= decimal.Zero)
                    {
                        continue;
                    }

                    // Penalties are only spread over days when the payment has exactly one penalty
                    // period, as the combined mode produces. Payments with several periods add
                    // nothing here.
                    if (currentGraph != null && currentGraph.PenyPeriods != null && currentGraph.PenyPeriods.Count == 1)
                    {
                        var currentPeny = currentGraph.PenyPeriods[0];

                        // The cap on the days includes the carried-over penalty, because PenySumm
                        // already contains it.
                        decimal totalPeny = currentGraph.InputSumms.PenySumm;

                        decimal sum = 0;
                        // sum starts again for each snapshot, so the cap limits the days of one
                        // snapshot only.
                        if (currentPeny.CountDays1 > 0)
                        {
                            // The daily amount is rounded to two places and any remainder is not
                            // spread. For example, 10 over 3 days gives 3.33 per day, 9.99 in
                            // total.
                            decimal currentSum = Math.Round((currentPeny.PenySum1 / currentPeny.CountDays1), 2);

                            for (int i = 0; i < currentPeny.CountDays1; i++)
                            {
                                decimal resultDaySum = currentSum;

                                // The last day is cut so that the running sum never passes the
                                // cap. For example, a cap of 5 at 2 per day gives 2, 2, 1 and then
                                // stops.
                                if (sum + resultDaySum > totalPeny)
                                {
                                    resultDaySum = totalPeny - sum;
                                }

                                sum += resultDaySum;

                                // First-rate days come before second-rate days. With CountDays1 =
                                // 3 and CountDays2 = 2 they fall on AccountDate−5, −4 and −3.
                                DateTime currentDate = currentPeny.AccountDate.Date.AddDays((-1) * (currentPeny.CountDays2 + currentPeny.CountDays1 - i));

                                // The carried-over amount is attached only to the day equal to the
                                // period's payment date.
                                PenyDayInfo dayPeny = new PenyDayInfo(currentDate, resultDaySum)
                                {
                                    MaxPenySum = currentGraph.InputSumms.PenySumm,
                                    PrevPenySum = currentPeny.PaymentPeriodDate == currentDate ? currentGraph.InputSumms.PrevPenySum : 0
                                };

                                penyDays.Add(dayPeny);

                                // Stops the loop once the cap is reached exactly.
                                if (sum == totalPeny)
                                {
                                    break;
                                }
                            }
                        }

                        // Second-rate days are only spread if the first-rate days left room under
                        // the cap.
                        if (currentPeny.CountDays2 > 0 && sum < totalPeny)
                        {
                            // The same two-place rounding applies to the second-rate daily amount.
                            decimal currentDaySum = Math.Round((currentPeny.PenySum2 / currentPeny.CountDays2), 2);

                            for (int i = 0; i < currentPeny.CountDays2; i++)
                            {
                                decimal resultDaySum = currentDaySum;

                                if (sum + resultDaySum > totalPeny)
                                {
                                    resultDaySum = totalPeny - sum;
                                }

                                sum += resultDaySum;

                                // Second-rate days end on the day before AccountDate. In the
                                // example above they are AccountDate−2 and −1.
                                DateTime currentDate = currentPeny.AccountDate.Date.AddDays((-1) * (currentPeny.CountDays2 - i));

                                PenyDayInfo dayPeny = new PenyDayInfo(currentDate, resultDaySum)
                                {
                                    MaxPenySum = currentGraph.InputSumms.PenySumm
                                };

                                penyDays.Add(dayPeny);

                                if (sum == totalPeny)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }



                // Days from all snapshots are merged by date. Duplicate dates from different
                // snapshots are kept as separate entries.
                penyDays = penyDays.OrderBy(x => x.Date).ToList();

                // The current graph's disable date removes that day and every later day, whichever
                // snapshot the days came from.
                if (CurrentPaymentGraph.GraphSettings.DateDisablePeny > DateTime2.MinSystemDate)
                {
                    penyDays = penyDays.Where(x => x.Date < CurrentPaymentGraph.GraphSettings.DateDisablePeny).ToList();
                }

                // TotalSum on each day is the running total of the sorted, filtered list up to and
                // including that day.
                decimal totalResultSum = 0;
                foreach (var item in penyDays)
                {
                    totalResultSum += item.Sum;
                    item.TotalSum = totalResultSum;
                }


                return penyDays;
            }
        }
    }
}
