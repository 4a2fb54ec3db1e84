/*
 * Builds the list of KassaPaymentInfo payment options for a contract's payment graph as of an
 * operation date. The options are a main option for the graph items due by that date and,
 * depending on the case, a next-period, overdue, correction or total-close option, plus peny
 * options. After gathering the required and overdue items, the code branches on whether the graph
 * allows paying by days and on how the used-day count compares with the summed days of those
 * items, prorating interest by days where config switches ask for it. CalculatePenyForGraph then
 * receives the shared SummInfo, the main option and the peny list, and the main option's overdue
 * data is copied to every option. Finishing passes set accounting types, remaining items, the peny
 * cap, overdue interest, per-option copies of the sums, identifiers and Nds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Companies;
using OBBELOR.Libs;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Returns the payment options for the given graph and operation time, using only the
            /// date part of operationTime. withotCalculateTotalClose is read in one place only, the
            /// graph-based branch with a next item, where it suppresses the total-close option.
            /// transaction and backTimeCalc are passed only to GetCurrentBaseSumBalance for that
            /// option's remaining balance.
            /// </summary>
            public override List<KassaPaymentInfo> GetPaymentsForGraph(
              PaymentGraphInfo graph,
              DateTime? operationTime,
              bool withotCalculateTotalClose = false,
              System.Data.IDbTransaction transaction = null,
              bool backTimeCalc = false)
            {
                // Stays null when no operation time is given. Several later uses fall back to
                // today's date with ??, but the lifted comparisons in the minimum-month branch
                // yield false for null, so no PDPMonth flag is set there.
                DateTime? factPaymentDate = new DateTime?();
                if (operationTime.HasValue)
                    factPaymentDate = new DateTime?(operationTime.Value.Date);
                // With no company the activity type defaults to Unspecified. It selects the
                // per-activity config switches used below, such as day recalculation for total
                // close and overdue interest.
                ActivitiesTypes activitiesTypes = this.Company?.ActivitiType ?? ActivitiesTypes.Unspecified;
                // For plain-leasing contracts a config switch forces the Rent activity type,
                // whatever the company's own type is.
                if (this.Family == DogovorFamily.PlainLeasing && Config.PlainLeasingSetRentCompanyDinamicalyForPaymentGraph == "1")
                    activitiesTypes = ActivitiesTypes.Rent;
                // The over-saldo permission is written onto the passed-in graph's own settings, so
                // it changes that object before any of its methods below are called.
                if (graph != null)
                    graph.GraphSettings.AviableOverSaldoForSymmtricGraph = Config.PaymentGraph.PaymentGraph_AviableOverSaldoForSymmtricGraph == "1";
                List<KassaPaymentInfo> payments = new List<KassaPaymentInfo>();
                // One SummInfo instance is filled by the peny calculation and the parking charge
                // and then assigned to every option; it is cloned per option only near the end.
                SummInfo summInfo = new SummInfo();
                // The main option is created up front and is the object CalculatePenyForGraph
                // receives, so its overdue data is copied to all options even in branches that
                // never add it to the list.
                KassaPaymentInfo kassaPaymentInfo = new KassaPaymentInfo();
                KassaPaymentInfo nextPeriodPayment = null;
                KassaPaymentInfo totalClosePayment = null;
                List<KassaPaymentInfo> penyPayments = new List<KassaPaymentInfo>();
                // Drives the branching below: the code compares it with the summed CountDays of
                // the required items and takes separate paths for larger, equal and smaller
                // counts.
                int countUsedDays = this.CountUsedDays(graph, factPaymentDate);
                // Gross amount computed in the pay-by-days branch; an option is only added there
                // when it is positive.
                decimal paymentSum = 0M;
                if (graph != null)
                {
                    // Captured before any options are built and passed to the peny calculation.
                    KassaPaymentInfo lastFactPayment = graph.FactPayments.LastOrDefault();
                    List<PaymentGraphItem> requiredPaymentsByDate = graph.GetRequiredPaymentsByDate(factPaymentDate);
                    List<PaymentGraphItem> overduePaymentsByDate = graph.GetOverduePaymentsByDate(factPaymentDate);
                    // When GetNextPayment returns null, the graph-based branch offers a correction
                    // option instead of a next-period one.
                    PaymentGraphItem lastRequiredPayment = requiredPaymentsByDate.LastOrDefault();
                    PaymentGraphItem nextPayment = graph.GetNextPayment(lastRequiredPayment);
                    // Read once for the main option's resulting balance; the minimum-month total
                    // close reads graph.BaseSummBalance again directly.
                    decimal baseSummBalance = graph.BaseSummBalance;
                    // Without a required item or a nearest payment nothing below runs, including
                    // the peny calculation and the parking charge, so the list can only get the
                    // lone correction option further down.
                    if (requiredPaymentsByDate.Count > 0 && graph.NearestPayment != null && lastRequiredPayment != null)
                    {
                        // Graph-based mode: options are made of whole graph items, with interest
                        // prorated by days only for the last item when config asks for it.
                        if (!graph.GraphSettings.EnablePayByDays)
                        {
                            // Prorating applies only when the activity's switch is on, no item
                            // follows the last required one, and the graph is not constant-saldo.
                            if (Config.PaymentGraph.GetPaymentGraph_DaysRecalForTotalClose(activitiesTypes) && nextPayment == null && !graph.GraphSettings.IsContantSaldoGraph)
                            {
                                // Days used inside the last required item. Example: required items
                                // of 30 and 31 days (61 in all) with 50 used days give 31 - (61 -
                                // 50) = 20, so that item is prorated; 61 or more used days give 31
                                // or more and the full totals are taken.
                                int usedDays = lastRequiredPayment.CountDays - (requiredPaymentsByDate.Sum(x => x.CountDays) - countUsedDays);
                                if (usedDays < lastRequiredPayment.CountDays)
                                {
                                    // Full totals for every item except the last, whose interest
                                    // is replaced by the prorated amount and whose base sum is
                                    // added whole.
                                    paymentSum = requiredPaymentsByDate.Sum(x => x.TotalSumm) - lastRequiredPayment.TotalSumm;
                                    decimal daylySum = 0M;
                                    // The switch decides when rounding happens. Example with
                                    // PercentSumm 1000 over 30 days and 20 used: off gives
                                    // round(1000 / 30 * 20, 2) = 666.67, on gives round(1000 / 30,
                                    // 2) * 20 = 33.33 * 20 = 666.60. The fixed-payment mode passes
                                    // the item's saldo and DayPercent to
                                    // CommonTools.GetPercentSummWithKop instead.
                                    if (Config.PaymentGraph.RecalculationByDayType == RecalculationByDayType.FixedRecalculationPayment && graph.GraphSettings.IsContantSaldoGraph)
                                        daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? CommonTools.GetPercentSummWithKop(lastRequiredPayment.Saldo, graph.GraphSettings.DayPercent * (decimal)usedDays) : CommonTools.GetPercentSummWithKop(lastRequiredPayment.Saldo, graph.GraphSettings.DayPercent) * (decimal)usedDays;
                                    else
                                        daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? Math.Round(lastRequiredPayment.PercentSumm / (decimal)lastRequiredPayment.CountDays * (decimal)usedDays, 2) : Math.Round(lastRequiredPayment.PercentSumm / (decimal)lastRequiredPayment.CountDays, 2) * (decimal)usedDays;
                                    // Without kop the prorated interest is rounded to whole units,
                                    // so 666.67 becomes 667.
                                    if (!graph.GraphSettings.CalculateWithKop)
                                        daylySum = Math.Round(daylySum, 0);
                                    // Interest still owed: the prorated amount less what was
                                    // already paid on the last item, plus the unpaid interest of
                                    // every other required item, matched by PaymentId.
                                    decimal percentSum = daylySum - lastRequiredPayment.PaydPercentSum;
                                    foreach (PaymentGraphItem requiredPayment in requiredPaymentsByDate)
                                    {
                                        if (requiredPayment.PaymentId != lastRequiredPayment.PaymentId)
                                            percentSum += requiredPayment.ToPaymentPercentSum;
                                    }
                                    // Kept apart from the gross paymentSum so the option carries
                                    // the interest figure alone.
                                    kassaPaymentInfo.DaylyPaymentSum = percentSum;
                                    paymentSum += percentSum + lastRequiredPayment.BaseSumm;
                                }
                                else
                                    paymentSum = requiredPaymentsByDate.Sum(x => x.TotalSumm);
                            }
                            else
                                paymentSum = requiredPaymentsByDate.Sum(x => x.TotalSumm);
                            // Added before its fields are filled; the list holds the reference, so
                            // the assignments below still show up in it.
                            payments.Add(kassaPaymentInfo);
                            kassaPaymentInfo.PaymentItems = requiredPaymentsByDate;
                            // Balance after this option is the graph's base balance minus the
                            // option's BaseSumm; a zero result marks the option itself as a total
                            // close.
                            kassaPaymentInfo.ResultSaldo = baseSummBalance - kassaPaymentInfo.BaseSumm;
                            if (kassaPaymentInfo.ResultSaldo == 0M)
                                kassaPaymentInfo.PaymentType = FactPaymentTypes.TotalClose;
                            else
                                kassaPaymentInfo.PaymentType = FactPaymentTypes.ByGraph;
                            kassaPaymentInfo.PaymentTitle = "Оплатить текущий период";
                            if (nextPayment != null)
                            {
                                // Used days beyond all required items: a second option that also
                                // covers the next item is offered, with that item's saldo as its
                                // resulting balance.
                                if (countUsedDays > requiredPaymentsByDate.Sum(x => x.CountDays))
                                {
                                    nextPeriodPayment = kassaPaymentInfo.Clone();
                                    nextPeriodPayment.PaymentTitle = "Оплатить текущий период";
                                    nextPeriodPayment.PaymentItems.Add(nextPayment);
                                    nextPeriodPayment.ResultSaldo = nextPayment.Saldo;
                                    if (nextPeriodPayment.ResultSaldo == 0M)
                                        nextPeriodPayment.PaymentType = FactPaymentTypes.TotalClose;
                                    payments.Add(nextPeriodPayment);
                                }
                                else
                                {
                                    // Otherwise a correction option is offered, whose balance is
                                    // the nearest payment's saldo plus its unpaid base sum.
                                    KassaPaymentInfo correctionPayment = new KassaPaymentInfo();
                                    correctionPayment.PaymentDate = factPaymentDate ?? DateTime.Now.Date;
                                    correctionPayment.ResultSaldo = graph.NearestPayment == null ? 0M : graph.NearestPayment.Saldo + graph.NearestPayment.ToPaymentBaseSum;
                                    correctionPayment.PaymentTitle = "Корректирующая оплата";
                                    correctionPayment.PaymentType = FactPaymentTypes.PayCorrection;
                                    payments.Add(correctionPayment);
                                }
                                // The total-close option is cloned from the widest option built so
                                // far, the next-period option if it exists and else the main one,
                                // but only when that option is not already a total close.
                                if (nextPeriodPayment != null)
                                {
                                    if (nextPeriodPayment.PaymentType != FactPaymentTypes.TotalClose)
                                        totalClosePayment = nextPeriodPayment.Clone();
                                }
                                else if (kassaPaymentInfo != null && kassaPaymentInfo.PaymentType != FactPaymentTypes.TotalClose)
                                    totalClosePayment = kassaPaymentInfo.Clone();
                                if (totalClosePayment != null && !withotCalculateTotalClose)
                                {
                                    // One-based position of the option's last item in the graph,
                                    // or 0 when it is not found; it is compared with the minimum
                                    // number of months before a full close.
                                    int totalClosePeiod = graph.Items.FindIndex(x => x.PaymentId == totalClosePayment.PaymentItems.Last().PaymentId) + 1;
                                    int pdpShift = 0;
                                    // With the plus-one switch one more period is required.
                                    // Example: FullCloseMinMonth 3 needs position 3, or 4 with the
                                    // switch on; a minimum of 1 or less lets any position through.
                                    if (Config.PaymentGraph.PaymentGraph_UsePDPPlus1 == "1")
                                        pdpShift = 1;
                                    if (graph.GraphSettings.FullCloseMinMonth <= 1 || totalClosePeiod >= graph.GraphSettings.FullCloseMinMonth + pdpShift)
                                    {
                                        totalClosePayment.PaymentType = FactPaymentTypes.TotalClose;
                                        totalClosePayment.PaymentTitle = "Полное закрытие";
                                        // Remaining balance is the contract's current base balance
                                        // at the operation time, or at the minimum system date
                                        // when none is given, less the base sum this option
                                        // already pays.
                                        decimal restSaldo = this.GetCurrentBaseSumBalance(operationTime.HasValue ? operationTime.Value : DateTime2.MinSystemDate, transaction, backTimeCalc) - totalClosePayment.BaseSumm;
                                        totalClosePayment.RecalculationSumm = restSaldo;
                                        totalClosePayment.ResultSaldo = restSaldo;
                                        // With no used days the option pays no items: its BaseSumm
                                        // is added back while the items are still present and only
                                        // then are they cleared, so the result equals the whole
                                        // current balance.
                                        if (countUsedDays <= 0)
                                        {
                                            totalClosePayment.RecalculationSumm += totalClosePayment.BaseSumm;
                                            totalClosePayment.ResultSaldo += totalClosePayment.BaseSumm;
                                            totalClosePayment.PaymentItems = new List<PaymentGraphItem>();
                                        }
                                        // Same proration as for the main option, but over this
                                        // option's own items, which may include the next item;
                                        // only DaylyPaymentSum is kept from it.
                                        if (Config.PaymentGraph.GetPaymentGraph_DaysRecalForTotalClose(activitiesTypes) && countUsedDays > 0)
                                        {
                                            PaymentGraphItem lastItem = totalClosePayment.PaymentItems.LastOrDefault();
                                            // Example: items of 30 and 31 days with 45 used days
                                            // leave 31 - (61 - 45) = 15 days in the last item,
                                            // which is then prorated.
                                            int lastItemDays = lastItem.CountDays - (totalClosePayment.PaymentItems.Sum(x => x.CountDays) - countUsedDays);
                                            if (lastItemDays < lastItem.CountDays)
                                            {
                                                paymentSum = totalClosePayment.PaymentItems.Sum(x => x.TotalSumm) - lastItem.TotalSumm;
                                                decimal daylySum = 0M;
                                                if (Config.PaymentGraph.RecalculationByDayType == RecalculationByDayType.FixedRecalculationPayment && graph.GraphSettings.IsContantSaldoGraph)
                                                    daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? CommonTools.GetPercentSummWithKop(lastItem.Saldo, graph.GraphSettings.DayPercent * (decimal)lastItemDays) : CommonTools.GetPercentSummWithKop(lastItem.Saldo, graph.GraphSettings.DayPercent) * (decimal)lastItemDays;
                                                else
                                                    daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? Math.Round(lastItem.PercentSumm / (decimal)lastItem.CountDays * (decimal)lastItemDays, 2) : Math.Round(lastItem.PercentSumm / (decimal)lastItem.CountDays, 2) * (decimal)lastItemDays;
                                                if (!graph.GraphSettings.CalculateWithKop)
                                                    daylySum = Math.Round(daylySum, 0);
                                                decimal percentSum = daylySum - lastItem.PaydPercentSum;
                                                foreach (PaymentGraphItem item in totalClosePayment.PaymentItems)
                                                {
                                                    if (item.PaymentId != lastItem.PaymentId)
                                                        percentSum += item.ToPaymentPercentSum;
                                                }
                                                totalClosePayment.DaylyPaymentSum = percentSum;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Too early for a regular full close: the option is
                                        // rebuilt from the graph's minimum-month item and the
                                        // items before it.
                                        bool prevPDPMonth = Config.PaymentGraph.PaymentGraph_UsePDPPlus1 == "1";
                                        PaymentGraphItem fullClosePaymentMinMonth = graph.GetFullClosePaymentMinMonth(prevPDPMonth);
                                        if (fullClosePaymentMinMonth != null)
                                        {
                                            totalClosePayment = new KassaPaymentInfo();
                                            totalClosePayment.PaymentType = FactPaymentTypes.TotalClose;
                                            totalClosePayment.PaymentTitle = "Полное закрытие";
                                            // Sets how many leading items are taken. Example:
                                            // FullCloseMinMonth 6 takes indexes 0 to 3 with offset
                                            // 2, or 0 to 4 with the plus-one switch and offset 1;
                                            // the minimum-month item is then added after them.
                                            int monthOffset = 2;
                                            if (prevPDPMonth)
                                                monthOffset = 1;
                                            for (int index = 0; index < graph.GraphSettings.FullCloseMinMonth - monthOffset; ++index)
                                            {
                                                PaymentGraphItem item = graph.Items[index];
                                                // Only items with no positive OperationId are
                                                // collected. PDPMonth is written to the graph's own
                                                // item objects, so the flag remains on them after
                                                // this call.
                                                if (item.OperationId <= 0L)
                                                {
                                                    if (factPaymentDate < item.PaymentDate)
                                                        item.PDPMonth = true;
                                                    totalClosePayment.PaymentItems.Add(item);
                                                }
                                            }
                                            // The minimum-month item gets the same PDPMonth rule
                                            // as the items before it.
                                            if (factPaymentDate < fullClosePaymentMinMonth.PaymentDate)
                                                fullClosePaymentMinMonth.PDPMonth = true;
                                            totalClosePayment.PaymentItems.Add(fullClosePaymentMinMonth);
                                            // Remaining balance is the graph's base balance minus
                                            // the unpaid base sums of the collected items.
                                            // Example: balance 100000 with collected unpaid base
                                            // sums of 15000 gives 85000.
                                            decimal restSaldo = graph.BaseSummBalance - totalClosePayment.PaymentItems.Sum(x => x.ToPaymentBaseSum);
                                            totalClosePayment.RecalculationSumm = restSaldo;
                                            totalClosePayment.ResultSaldo = restSaldo;
                                        }
                                    }
                                    // If GetFullClosePaymentMinMonth returned null, the earlier
                                    // clone is added as it stands, keeping its original type and
                                    // title.
                                    payments.Add(totalClosePayment);
                                }
                            }
                            else
                            {
                                // No next item: a correction option is always offered, and
                                // constant-saldo graphs also get a total close cloned from the
                                // main option.
                                payments.Add(new KassaPaymentInfo()
                                {
                                    PaymentDate = factPaymentDate ?? DateTime.Now.Date,
                                    ResultSaldo = graph.NearestPayment == null ? 0M : graph.NearestPayment.Saldo + graph.NearestPayment.ToPaymentBaseSum,
                                    PaymentTitle = "Корректирующая оплата",
                                    PaymentType = FactPaymentTypes.PayCorrection
                                });
                                if (graph.GraphSettings.IsContantSaldoGraph)
                                {
                                    // Cloned after the main option's items and balance were set,
                                    // so it carries the same ResultSaldo, which later becomes its
                                    // recalculation sum.
                                    totalClosePayment = kassaPaymentInfo.Clone();
                                    totalClosePayment.PaymentTitle = "Полное закрытие";
                                    totalClosePayment.PaymentType = FactPaymentTypes.TotalClose;
                                    // Same days-in-last-item formula as above; proration runs only
                                    // when the activity's switch is also on.
                                    int usedDays = lastRequiredPayment.CountDays - (requiredPaymentsByDate.Sum(x => x.CountDays) - countUsedDays);
                                    if (Config.PaymentGraph.GetPaymentGraph_DaysRecalForTotalClose(activitiesTypes) && usedDays < lastRequiredPayment.CountDays)
                                    {
                                        decimal daylySum = 0M;
                                        if (Config.PaymentGraph.RecalculationByDayType == RecalculationByDayType.FixedRecalculationPayment && graph.GraphSettings.IsContantSaldoGraph)
                                            daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? CommonTools.GetPercentSummWithKop(lastRequiredPayment.Saldo, graph.GraphSettings.DayPercent * (decimal)usedDays) : CommonTools.GetPercentSummWithKop(lastRequiredPayment.Saldo, graph.GraphSettings.DayPercent) * (decimal)usedDays;
                                        else
                                            daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? Math.Round(lastRequiredPayment.PercentSumm / (decimal)lastRequiredPayment.CountDays * (decimal)usedDays, 2) : Math.Round(lastRequiredPayment.PercentSumm / (decimal)lastRequiredPayment.CountDays, 2) * (decimal)usedDays;
                                        if (!graph.GraphSettings.CalculateWithKop)
                                            daylySum = Math.Round(daylySum, 0);
                                        decimal percentSum = daylySum - lastRequiredPayment.PaydPercentSum;
                                        foreach (PaymentGraphItem requiredPayment in requiredPaymentsByDate)
                                        {
                                            if (requiredPayment.PaymentId != lastRequiredPayment.PaymentId)
                                                percentSum += requiredPayment.ToPaymentPercentSum;
                                        }
                                        totalClosePayment.DaylyPaymentSum = percentSum;
                                    }
                                    totalClosePayment.RecalculationSumm = totalClosePayment.ResultSaldo;
                                    payments.Add(totalClosePayment);
                                }
                            }
                        }
                        else
                        {
                            // Pay-by-days mode. This first case handles used days that exceed the
                            // required items' days.
                            if (countUsedDays > requiredPaymentsByDate.Sum(x => x.CountDays))
                            {
                                // Starts with the unpaid interest of the required items; in this
                                // mode their base sums are not added.
                                paymentSum = requiredPaymentsByDate.Sum(x => x.ToPaymentPercentSum);
                                if (nextPayment != null)
                                {
                                    // Prorated share of the next item for the extra days. Example:
                                    // required items totalling 30 days with 40 used days leave 10
                                    // days; a next item of TotalSumm 3100 over 31 days gives
                                    // round(3100 / 31 * 10, 2) = 1000.00 with the rounding switch
                                    // off.
                                    decimal nextPeriodSum = 0M;
                                    if (Config.PaymentGraph.RecalculationByDayType == RecalculationByDayType.FixedRecalculationPayment && graph.GraphSettings.IsContantSaldoGraph)
                                        nextPeriodSum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? CommonTools.GetPercentSummWithKop(nextPayment.Saldo, graph.GraphSettings.DayPercent * (decimal)(countUsedDays - requiredPaymentsByDate.Sum(x => x.CountDays))) : CommonTools.GetPercentSummWithKop(nextPayment.Saldo, graph.GraphSettings.DayPercent) * (decimal)(countUsedDays - requiredPaymentsByDate.Sum(x => x.CountDays));
                                    else
                                        nextPeriodSum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? Math.Round(nextPayment.TotalSumm / (decimal)nextPayment.CountDays * (decimal)(countUsedDays - requiredPaymentsByDate.Sum(x => x.CountDays)), 2) : Math.Round(nextPayment.TotalSumm / (decimal)nextPayment.CountDays, 2) * (decimal)(countUsedDays - requiredPaymentsByDate.Sum(x => x.CountDays));
                                    if (!graph.GraphSettings.CalculateWithKop)
                                        nextPeriodSum = Math.Round(nextPeriodSum, 0);
                                    kassaPaymentInfo.NextPeriodDaylyPaymentSum = nextPeriodSum;
                                    paymentSum += nextPeriodSum;
                                    // The main option becomes a by-days payment whose
                                    // DaylyPaymentSum is the whole gross amount, covering copies
                                    // of the required items plus the next item.
                                    kassaPaymentInfo.PaymentType = FactPaymentTypes.DaylyPay;
                                    kassaPaymentInfo.DaylyPaymentSum = paymentSum;
                                    kassaPaymentInfo.PaymentItems = requiredPaymentsByDate.Select(x => x).ToList();
                                    kassaPaymentInfo.PaymentItems.Add(nextPayment);
                                    kassaPaymentInfo.PaymentTitle = "Оплатить на дату операции";
                                    // An overdue option for just the required items ends up first
                                    // in the list, with the saldo of the graph's last payment as
                                    // its resulting balance.
                                    KassaPaymentInfo overduePayment = new KassaPaymentInfo();
                                    overduePayment.PaymentTitle = "Оплатить просроченный период";
                                    overduePayment.PaymentItems = requiredPaymentsByDate.Select(x => x).ToList();
                                    overduePayment.ResultSaldo = graph.LastPayment.Saldo;
                                    overduePayment.PaymentType = FactPaymentTypes.ByGraph;
                                    if (payments.Count > 0)
                                        payments.Insert(0, overduePayment);
                                    else
                                        payments.Add(overduePayment);
                                    // Next-period option over the same items; its title and
                                    // resulting balance are filled in when the options are added
                                    // below.
                                    nextPeriodPayment = new KassaPaymentInfo();
                                    nextPeriodPayment.PaymentItems = requiredPaymentsByDate.Select(x => x).ToList();
                                    nextPeriodPayment.PaymentItems.Add(nextPayment);
                                    nextPeriodPayment.PaymentType = FactPaymentTypes.ByGraph;
                                }
                                else
                                {
                                    // No next item: the full totals of the required items are due.
                                    paymentSum = requiredPaymentsByDate.Sum(x => x.TotalSumm);
                                    kassaPaymentInfo.PaymentType = FactPaymentTypes.ByGraph;
                                }
                            }
                            else if (countUsedDays == requiredPaymentsByDate.Sum(x => x.CountDays))
                            {
                                // Used days match the required items exactly, so only their unpaid
                                // interest is due.
                                paymentSum = requiredPaymentsByDate.Sum(x => x.ToPaymentPercentSum);
                                kassaPaymentInfo.PaymentType = FactPaymentTypes.ByGraph;
                            }
                            else
                            {
                                // Used days fall inside the required items: the first required
                                // item's TotalSumm is prorated by the used days, with the same
                                // rounding switches as above.
                                PaymentGraphItem firstRequiredPayment = requiredPaymentsByDate.FirstOrDefault();
                                if (firstRequiredPayment != null)
                                {
                                    if (countUsedDays > 0)
                                    {
                                        decimal daylySum = 0M;
                                        if (Config.PaymentGraph.RecalculationByDayType == RecalculationByDayType.FixedRecalculationPayment && graph.GraphSettings.IsContantSaldoGraph)
                                            daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? CommonTools.GetPercentSummWithKop(firstRequiredPayment.Saldo, graph.GraphSettings.DayPercent * (decimal)countUsedDays) : CommonTools.GetPercentSummWithKop(firstRequiredPayment.Saldo, graph.GraphSettings.DayPercent) * (decimal)countUsedDays;
                                        else
                                            daylySum = !(Config.PaymentGraph.PaymentGraph_RoundDaylyPayForDaylyPayment == "1") ? Math.Round(firstRequiredPayment.TotalSumm / (decimal)firstRequiredPayment.CountDays * (decimal)countUsedDays, 2) : Math.Round(firstRequiredPayment.TotalSumm / (decimal)firstRequiredPayment.CountDays, 2) * (decimal)countUsedDays;
                                        if (!graph.GraphSettings.CalculateWithKop)
                                            daylySum = Math.Round(daylySum, 0);
                                        paymentSum = daylySum;
                                        kassaPaymentInfo.PaymentType = FactPaymentTypes.DaylyPay;
                                        // paymentSum stays gross while DaylyPaymentSum is net of
                                        // interest already paid on the first item. Example:
                                        // 1000.00 prorated with 200 paid gives 800.00.
                                        kassaPaymentInfo.DaylyPaymentSum = daylySum - firstRequiredPayment.PaydPercentSum;
                                        kassaPaymentInfo.PaymentTitle = "Оплатить на дату операции";
                                        // A by-graph option over the required items is offered
                                        // alongside the by-days one.
                                        nextPeriodPayment = new KassaPaymentInfo();
                                        nextPeriodPayment.PaymentType = FactPaymentTypes.ByGraph;
                                        nextPeriodPayment.PaymentItems = requiredPaymentsByDate;
                                    }
                                    else
                                    {
                                        // No used days yet: the unpaid interest is offered under
                                        // the next-period title, and that title also triggers a
                                        // correction option further down.
                                        paymentSum = requiredPaymentsByDate.Sum(x => x.ToPaymentPercentSum);
                                        kassaPaymentInfo.PaymentType = FactPaymentTypes.ByGraph;
                                        kassaPaymentInfo.PaymentTitle = "Оплатить следующий период";
                                    }
                                }
                            }
                            // Nothing is added, not even a total close, when the gross amount is
                            // zero or negative.
                            if (paymentSum > 0M)
                            {
                                payments.Add(kassaPaymentInfo);
                                // In this mode every option's resulting balance is the saldo of
                                // the graph's last payment.
                                kassaPaymentInfo.ResultSaldo = graph.LastPayment.Saldo;
                                // Fills in items for options whose branch left the item list
                                // empty, such as the equal-days case.
                                if (kassaPaymentInfo.PaymentItems.Count == 0)
                                    kassaPaymentInfo.PaymentItems = requiredPaymentsByDate;
                                if (kassaPaymentInfo.PaymentTitle == "")
                                    kassaPaymentInfo.PaymentTitle = "Оплатить текущий период";
                                if (nextPeriodPayment != null)
                                {
                                    payments.Add(nextPeriodPayment);
                                    nextPeriodPayment.ResultSaldo = graph.LastPayment.Saldo;
                                    nextPeriodPayment.PaymentTitle = "Оплатить текущий период";
                                }
                                // Cloned after the title, items and balance were set, so the total
                                // close carries all three before its type and title are
                                // overridden.
                                totalClosePayment = kassaPaymentInfo.Clone();
                                totalClosePayment.PaymentType = FactPaymentTypes.TotalClose;
                                totalClosePayment.RecalculationSumm = totalClosePayment.ResultSaldo;
                                totalClosePayment.PaymentTitle = "Полное закрытие";
                                // With no used days DaylyPaymentSum is set to -1, unless some
                                // required items have a negative PaydPercentSum; then it becomes
                                // their absolute total. Example: -50 and -20 give 70.
                                if (countUsedDays <= 0)
                                {
                                    totalClosePayment.DaylyPaymentSum = -1M;
                                    if (requiredPaymentsByDate != null && requiredPaymentsByDate.Count > 0)
                                    {
                                        decimal overpaidPercentSum = requiredPaymentsByDate.Where(x => x.PaydPercentSum < 0M).Sum(x => Math.Abs(x.PaydPercentSum));
                                        if (overpaidPercentSum > 0M)
                                            totalClosePayment.DaylyPaymentSum = overpaidPercentSum;
                                    }
                                }
                                payments.Add(totalClosePayment);
                                // The title identifies the no-used-days case. The correction
                                // option goes to the front, and its fresh SummInfo is replaced by
                                // the shared one in the loop below.
                                if (kassaPaymentInfo.PaymentTitle == "Оплатить следующий период")
                                {
                                    KassaPaymentInfo correctionPayment = new KassaPaymentInfo();
                                    correctionPayment.PaymentDate = factPaymentDate ?? DateTime.Now.Date;
                                    correctionPayment.ResultSaldo = kassaPaymentInfo.ResultSaldo;
                                    correctionPayment.InputSumms = new SummInfo();
                                    correctionPayment.PaymentTitle = "Корректирующая оплата";
                                    correctionPayment.PaymentType = FactPaymentTypes.PayCorrection;
                                    payments.Insert(0, correctionPayment);
                                }
                            }
                        }
                        // Receives the main option, the shared SummInfo and the peny list. The
                        // loop below copies the main option's overdue counts, OverdueItems and
                        // PenyPeriods to every option, so anything this call sets on the main
                        // option reaches the others only because the call runs first.
                        this.CalculatePenyForGraph(factPaymentDate, overduePaymentsByDate, graph, countUsedDays, kassaPaymentInfo, activitiesTypes, summInfo, lastFactPayment, penyPayments);
                        // Daily parking charge from the day after the last fact payment, or from
                        // the contract's creation date when there is none, up to the operation
                        // date. Example: 9 days at 150 give 1350 as the additional services sum.
                        if (this.ZaimParkingCost > 0L)
                        {
                            DateTime startDate = DateTime2.MinSystemDate;
                            if (graph.FactPayments != null && graph.FactPayments.Count > 0)
                                startDate = graph.FactPayments.LastOrDefault().PaymentDate.AddDays(1.0);
                            if (startDate == DateTime2.MinSystemDate)
                                startDate = this.CreationDate.Date;
                            // Nothing is charged when the day count is zero or negative.
                            int countDaysBeetwenDates = DateTools.GetCountDaysBeetwenDates(startDate, factPaymentDate ?? DateTime.Now.Date);
                            if (countDaysBeetwenDates > 0)
                                summInfo.AdditionalServicesSumm = (Decimal)(countDaysBeetwenDates * this.ZaimParkingCost);
                        }
                        // Every option here gets the same SummInfo instance, so a change made
                        // through one option shows in all of them until the per-option clones near
                        // the end.
                        foreach (KassaPaymentInfo payment in payments)
                        {
                            payment.InputSumms = summInfo;
                            payment.PaymentDate = factPaymentDate ?? DateTime.Now.Date;
                            if (kassaPaymentInfo != null)
                            {
                                // Overdue counts are copied only when positive, so an option keeps
                                // its own count when the main option has none; items and peny
                                // periods are copied unconditionally.
                                if (kassaPaymentInfo.OverdueDaysCount > 0)
                                    payment.OverdueDaysCount = kassaPaymentInfo.OverdueDaysCount;
                                if (kassaPaymentInfo.CalculatedOverdueDaysCount > 0)
                                    payment.CalculatedOverdueDaysCount = kassaPaymentInfo.CalculatedOverdueDaysCount;
                                payment.OverdueItems = kassaPaymentInfo.OverdueItems;
                                payment.PenyPeriods = kassaPaymentInfo.PenyPeriods;
                            }
                        }
                    }
                }
                // Peny options go to the front in their original order: walking backwards and
                // inserting at index 0 turns peny options [A, B] and existing [X] into [A, B, X].
                if (penyPayments.Count > 0)
                {
                    for (int index = penyPayments.Count - 1; index >= 0; --index)
                    {
                        if (payments.Count > 0)
                            payments.Insert(0, penyPayments[index]);
                        else
                            payments.Add(penyPayments[index]);
                    }
                }
                // When no option was built but the sums still show a calculated amount, a lone
                // correction option carries them.
                if (payments.Count == 0 && summInfo != null && summInfo.CalculatedSumm > 0M)
                {
                    KassaPaymentInfo correctionPayment = new KassaPaymentInfo();
                    correctionPayment.PaymentDate = factPaymentDate ?? DateTime.Now.Date;
                    correctionPayment.InputSumms = summInfo;
                    correctionPayment.PaymentTitle = "Корректирующая оплата";
                    correctionPayment.PaymentType = FactPaymentTypes.PayCorrection;
                    payments.Add(correctionPayment);
                }
                foreach (KassaPaymentInfo payment in payments)
                {
                    // Total-close options get no recalculation accounting; every other option uses
                    // the configured type.
                    if (payment.PaymentType != FactPaymentTypes.TotalClose)
                        payment.RecalculationSumAccountingType = Config.PaymentGraph.RecalculationSumAccountingType;
                    else
                        payment.RecalculationSumAccountingType = RecalculationSumAccountingType.None;
                    payment.AccountingType = Config.PaymentGraph.PaymentAccountingType;
                    // Next totals are read after the option's last item; an option with no items
                    // passes null.
                    payment.NextTotalPercentSum = graph.GetNextTotalPercentSum(payment.PaymentItems.LastOrDefault());
                    payment.NextTotalBaseSum = graph.GetNextTotalBaseSum(payment.PaymentItems.LastOrDefault());
                    payment.PaymentDate = factPaymentDate ?? DateTime.Now.Date;
                    // With the cap switch on, the peny sum is limited to the contract sum; options
                    // that still share one SummInfo share this cap as well.
                    if (Config.PaymentGraph.PaymentGraph_EnableMaxPenySum == "1" && payment.InputSumms.PenySumm > (Decimal)this.ContractSum)
                        payment.InputSumms.PenySumm = (Decimal)this.ContractSum;
                    // Remaining graph items are those dated after the option's last item; an
                    // option without items keeps whatever RemainingPayments it already had.
                    DateTime lastPaymentDate = payment.PaymentItems.LastOrDefault()?.PaymentDate ?? DateTime2.MinSystemDate;
                    if (lastPaymentDate > DateTime2.MinSystemDate)
                        payment.RemainingPayments = graph.Items.Where(x => x.PaymentDate > lastPaymentDate).ToList();
                }
                // Extra interest on overdue base sums, only for activities where config enables
                // it.
                if (Config.PaymentGraph.GetPaymentGraph_CalcOverduePercent(activitiesTypes))
                {
                    foreach (KassaPaymentInfo payment in payments)
                    {
                        // Unpaid base sum of this option's items that are overdue at the date, or
                        // at today when no date is given.
                        Decimal overdueBaseSum = payment.PaymentItems.Where(x => x.GetOverdueDays(factPaymentDate ?? DateTime.Now.Date) > 0).Sum(x => x.ToPaymentBaseSum);
                        if (payment.InputSumms.PenyDays > 0 && overdueBaseSum > 0M)
                        {
                            // The sums are cloned first so the extra interest, DayPercent times
                            // CalculatedOverdueDaysCount applied to the overdue base, lands on
                            // this option only and not on the shared instance.
                            payment.InputSumms = payment.InputSumms.Clone();
                            payment.InputSumms.AdditionalPercentForOverdue = CommonTools.GetPercentSummWithKop(overdueBaseSum, graph.GraphSettings.DayPercent * (Decimal)payment.CalculatedOverdueDaysCount);
                        }
                    }
                }
                if (payments.Count > 0)
                {
                    // From here each option gets its own copy of the first option's sums, keeping
                    // its own overdue interest. Any value set later on one option stays on that option.
                    SummInfo commonSumms = payments[0].InputSumms.Clone();
                    foreach (KassaPaymentInfo payment in payments)
                    {
                        Decimal overduePercent = payment.InputSumms.AdditionalPercentForOverdue;
                        payment.InputSumms = commonSumms.Clone();
                        payment.InputSumms.AdditionalPercentForOverdue = overduePercent;
                    }
                }
                // Nds rate comes from the company, or is 0 without one, and is replaced by the
                // graph's custom value when its settings ask for it.
                int ndsValue = this.Company?.NDS ?? 0;
                if (graph != null && graph.GraphSettings.UseCustomNDSValue)
                    ndsValue = graph.GraphSettings.CustomNDSValue;
                foreach (KassaPaymentInfo payment in payments)
                {
                    // Options that already have a non-empty identifier keep it.
                    if (payment.PaymentId == Guid.Empty)
                        payment.PaymentId = Guid.NewGuid();
                    // Selected by title rather than PaymentType, so an option typed TotalClose
                    // under another title is not handled here.
                    if (payment.PaymentTitle == "Полное закрытие")
                    {
                        // With added sum type 1 the X base, second X base and Nds parts all count;
                        // otherwise only the Nds part does. The stored value is the sum over graph
                        // items with no positive OperationId minus the sum over this option's
                        // items. Example: 5000 against 1200 gives 3800.
                        if (graph.GraphSettings.AddedSum > 0M && graph.GraphSettings.AddedSumType == 1)
                        {
                            Decimal itemsSum = payment.PaymentItems.Sum(x => x.XBaseSum + x.XBaseSum2 + x.XBaseSumNds);
                            totalClosePayment.XPercentSum = graph.Items.Where(x => x.OperationId <= 0L).Sum(x => x.XBaseSum + x.XBaseSum2 + x.XBaseSumNds) - itemsSum;
                        }
                        else
                        {
                            Decimal itemsSum = payment.PaymentItems.Sum(x => x.XBaseSumNds);
                            totalClosePayment.XPercentSum = graph.Items.Where(x => x.OperationId <= 0L).Sum(x => x.XBaseSumNds) - itemsSum;
                        }
                    }
                    // With the upper-Nds switch on and a positive rate, Nds is computed from the
                    // option's total through double and rounded to whole units when kop are not
                    // used.
                    if (Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1" && ndsValue > 0)
                    {
                        double nds = DRADELIN.Base.FinTech.Nds.CalcNdsUpper((double)payment.TotalPaymentSumm, ndsValue);
                        if (!graph.GraphSettings.CalculateWithKop)
                            nds = Math.Round(nds, 0);
                        payment.Nds = (Decimal)nds;
                    }
                }
                // The list can be empty when no branch built an option and the sums show no
                // calculated amount.
                return payments;
            }
        }
    }
}
