/*
 * Builds, stores and recalculates a loan repayment schedule: a list of PaymentGraphItem entries,
 * the settings that produced them, the cash-desk payments made against it and the totals at
 * opening. CreateGraph turns PaymentGraphSettings into dated items for each graph type. It then
 * rounds kopecks, balances the body sums through CorrectBaseSumPayments, adds extra-service and
 * NDS amounts, and fills the opening totals and PSK. RecalcGraph applies the pending KassaPayment
 * to a clone, marks the covered items with the operation id and rebuilds the unpaid tail by
 * calling CreateGraph on the remaining saldo; MergeGraph, ChangeGraph and ChangePaymentsSum
 * produce other new versions. BuildCurrentPaymentGraph reads saved versions from contract
 * operations, and CombineGraph stitches their paid items in front of the newest one. Throughout,
 * an item whose OperationId is 0 or below counts as unpaid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

using LANBEREX.Fields;

using Newtonsoft.Json;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Dogovors;

using DRADELIN.Base.FinTech.PDN;

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Methods read Items in list order as if it were date order: CombineGraph takes the first item
    /// as the earliest, NearestPayment takes the first unpaid one and LastPayment the last one. Any
    /// insertion therefore has to keep the items sorted by PaymentDate.
    /// </summary>
    public class PaymentGraphInfo : JsonObject
    {
        #region Properties

        /// <summary>
        /// дата последнего изменения графика, вызванное внешними процессами
        /// </summary>
        public DateTime LastChangeDate = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// RecalcGraph and MergeGraph append the applied cash-desk payment here and clear
        /// KassaPayment on the new version. PaidPercentSum, PaidBaseSum and PaidOtherSum add up
        /// only entries whose IsPreviousVersionPayment is false, and MergeGraph sets that flag on
        /// every payment it brings into a new version.
        /// </summary>
        public List<KassaPaymentInfo> FactPayments = new List<KassaPaymentInfo>();

        /// <summary>
        /// информация об оплате с кассы
        /// </summary>
        public KassaPaymentInfo KassaPayment;

        /// <summary>
        /// пдн клиента на момент создания платежного графика
        /// </summary>
        public DRADELIN.Base.FinTech.PDN.TotalPdn Pdn { get; set; }

        /// <summary>
        /// список платежей
        /// </summary>
        public List<PaymentGraphItem> Items = new List<PaymentGraphItem>();

        /// <summary>
        /// параметры платежного графика
        /// </summary>
        public PaymentGraphSettings GraphSettings;

        /// <summary>
        /// In this class I, Bp and Cbp, together with QK and EK below, are written only as out
        /// arguments of PSK.CalculatePSK at the end of CreateGraph, when GraphSettings.UseCBRPSK is
        /// set. In a graph built by CreateGraph with UseCBRPSK off they stay at their defaults.
        /// </summary>
        public decimal I;//разница, необходимая, чтобы кол-во дней в месяце всегда было пропорционально (30 или 31)
        public int Bp;// = N = день субъекта
        public decimal Cbp;// = TBp = количество дней в году, с корректировкой разницы (I)
        public int[] QK;
        public decimal[] EK;

        /// <summary>
        /// Set at the end of CreateGraph by one of three formulas, chosen by period type and
        /// UseCBRPSK, then rounded to three decimals away from zero. Clear resets it to 0, while
        /// ChangePaymentsSum and RecalcGraph keep the value carried over in the clone of the source
        /// graph.
        /// </summary>
        public decimal PSK;

        /// <summary>
        /// текст-буфер
        /// </summary>
        [JsonIgnore]
        public string ValuesBuffer { get; set; } = "";

        /// <summary>
        /// сумма всех процентов на момент открытия договора
        /// </summary>
        public decimal BeginTotalPercentSumm;

        /// <summary>
        /// сумма всех плоских процентов на момент открытия договора
        /// </summary>
        public decimal BeginTotalFlatPercentSumm;

        /// <summary>
        /// сумма всех списаний на момент открытия договора
        /// </summary>
        public decimal BeginTotalSumm;

        /// <summary>
        /// сумма всех списаний на момент открытия договора после округления 
        /// </summary>
        public decimal BeginTotalRoundedSumm;

        /// <summary>
        /// состояние графика выплат
        /// </summary>
        public override ObjectWarningState WarningState
        {
            // Returns Normal whatever the items hold, so overdue payments are not reported through
            // this property; GetOverduePaymentsByDate is where they are found.
            get { return ObjectWarningState.Normal; }
        }

        /// <summary>
        /// Sums the percent still due (ToPaymentPercentSum) over unpaid items. With currentItem
        /// null every unpaid item counts; otherwise only unpaid items placed after currentItem in
        /// the list count, matched by PaymentId, and currentItem itself is left out. For items A
        /// paid, B current, C unpaid with 100 due and D unpaid with 50 due, the result is 150. An
        /// id not present in Items gives 0.
        /// </summary>
        public decimal GetNextTotalPercentSum(PaymentGraphItem currentItem)
        {
            bool processed = false;
            decimal summ = 0;
            foreach(var it in Items)
            {
                // Finding the current item switches counting on for all later items, and continue
                // keeps the current item's own percent out of the sum.
                if (currentItem != null && it.PaymentId == currentItem.PaymentId)
                {
                    processed = true;
                    continue;
                }

                // Without a current item the flag is raised on the first pass, so the method
                // becomes a total over all unpaid items.
                if (currentItem == null)
                    processed = true;

                if(processed && it.OperationId <= 0)
                {
                    summ += it.ToPaymentPercentSum;
                }
            }

            return summ;
        }

        /// <summary>
        /// Same walk as GetNextTotalPercentSum, but adds ToPaymentBaseSum, the body still due. With
        /// currentItem null it gives the whole unpaid body; an id missing from Items gives 0.
        /// </summary>
        public decimal GetNextTotalBaseSum(PaymentGraphItem currentItem)
        {
            bool processed = false;
            decimal summ = 0;
            foreach (var it in Items)
            {
                if (currentItem != null && it.PaymentId == currentItem.PaymentId)
                {
                    processed = true;
                    continue;
                }

                if (currentItem == null)
                    processed = true;

                if (processed && it.OperationId <= 0)
                {
                    summ += it.ToPaymentBaseSum;
                }
            }

            return summ;
        }

        public bool GraphIsManual { get; set; }

        /// <summary>
        /// инициализированный график для печати
        /// </summary>
        [JsonIgnore]
        public PaymentGraphInfo PrintedGraphVersion
        {
            get
            {
                // For a constant-saldo graph the printed copy folds the last item's Saldo into its
                // BaseSumm, sets that Saldo to 0 and raises BeginTotalRoundedSumm by the same
                // amount. For example, a last item with BaseSumm 0 and Saldo 10000 prints with
                // BaseSumm 10000 and Saldo 0. Each access calls Clone again. Other graph types get
                // this very instance, so writing to the result changes the live schedule.
                if (GraphSettings.IsContantSaldoGraph)
                {
                    //для графика со считающимся сальдо - при печати, все сальдо выставленное в последний платеж необходимо исключить (вычесть), т.к. платежа не будет
                    var newGraph = this.Clone() as PaymentGraphInfo;
                    // If Clone does not produce a PaymentGraphInfo the property returns null, and
                    // GetCashFlow, which reads this property repeatedly, depends on that not
                    // happening.
                    if (newGraph != null)
                    {
                        if (newGraph.LastPayment != null)
                        {
                            newGraph.BeginTotalRoundedSumm += newGraph.LastPayment.Saldo;
                            newGraph.LastPayment.BaseSumm += newGraph.LastPayment.Saldo;
                            newGraph.LastPayment.Saldo = 0;
                        }
                        return newGraph;
                    }
                    return null;
                }
                return this;
            }
        }

        public override bool IsFullyCompleted
        {
            get { return true; }
        }

        /// <summary>
        /// полные ли введены оплаты по графику
        /// </summary>
        [JsonIgnore]
        public bool FullPayment
        {
            // An item with OperationId 0 or below is still open, as in the sums above. A null Items
            // list counts as fully paid.
            get
            {
                bool fullFill = false;
                if (Items != null)
                {
                    if (Items.Count(x => x.OperationId <= 0) == 0)
                        fullFill = true;
                }
                else
                    fullFill = true;
                return fullFill;
            }
        }
        #endregion

        /// <summary>
        /// Builds a new PaymentGraphInfo from this object's Json through
        /// ClonnableJsonObject.RestoreObject. Any exception is swallowed and null is returned, so
        /// CombineGraph, ChangePaymentsSum, MergeGraph and RecalcGraph get null rather than an
        /// exception when copying fails.
        /// </summary>
        public PaymentGraphInfo CloneGraph()
        {
            PaymentGraphInfo obj = null;
            
            try
            {
                obj = (PaymentGraphInfo)ClonnableJsonObject.RestoreObject(this.Json, typeof(PaymentGraphInfo), false);
            }
            catch
            {
                obj = null;
            }

            return obj;
        }        

        /// <summary>
        /// Reconstructs the schedule as it stood on accountDate from the contract's operation
        /// history. The newest OpenContract, PeriodPay, CloseContract or ChangeContract operation
        /// up to that day supplies the current version. The PreviousData of each ChangeContract
        /// operation up to that day supplies an older version, and CombineGraph fills the current
        /// version's past with paid items from the older ones. bigDataItemsBuffer lets the caller
        /// pass OperationBigDataItem records that are already loaded, so they are not read again
        /// through transaction t.
        /// </summary>
        public static PaymentGraphInfo BuildCurrentPaymentGraph(BaseDogovor contract, DateTime accountDate, List<Operation> allOperations, IDbTransaction t, List<OperationBigDataItem> bigDataItemsBuffer = null)
        {
            //считывание из операций
            if (bigDataItemsBuffer == null)
                bigDataItemsBuffer = new List<OperationBigDataItem>();

            var allGraphVersions = new List<PaymentGraphInfo>();

            // Operations are sorted newest first before filtering, so FirstOrDefault picks the
            // latest schedule-changing operation whose AccountingDate falls before midnight after
            // accountDate; any time on accountDate's own day still counts. When no such operation
            // exists, firstVersion stays null.
            var currentOperation = allOperations.OrderByDescending(x => x.AccountingDate).Where(x => (x.OperationType == OperationTypes.OpenContract ||
                                                                                                 x.OperationType == OperationTypes.PeriodPay ||
                                                                                                 x.OperationType == OperationTypes.CloseContract ||
                                                                                                 x.OperationType == OperationTypes.ChangeContract)).FirstOrDefault(x => x.AccountingDate < accountDate.Date.AddDays(1));
            PaymentGraphInfo firstVersion = null;
            if(currentOperation != null)
            {
                // A closed contract takes contract.CurrentPaymentGraph as it is, without reading
                // the operation's stored JSON.
                if(currentOperation.OperationType == OperationTypes.CloseContract) //если договор закрыт - текущей версией гарфика может быть только РГП
                {
                    firstVersion = contract.CurrentPaymentGraph;
                }
                else
                {
                    string graphJson = currentOperation.CurrentData;
                    // When BigDataId is positive the JSON lives in a separate
                    // OperationBigDataItem, and its CurrentData replaces the operation's inline
                    // CurrentData. The buffer is searched first, and the factory reads the record
                    // by id within t only when the buffer has no match.
                    if (currentOperation.BigDataId > 0)
                    {
                        OperationBigDataItem item = bigDataItemsBuffer.FirstOrDefault(x => x.Id == currentOperation.BigDataId);
                        if (item == null)
                        {
                            var factory = new OperationBigDataFactory();
                            item = factory.GetById(currentOperation.BigDataId, t);
                        }
                        graphJson = item.CurrentData;
                    }
                    if (!string.IsNullOrEmpty(graphJson))
                    {
                        firstVersion = Newtonsoft.Json.JsonConvert.DeserializeObject(graphJson, typeof(PaymentGraphInfo), Config.JsonDateFormatSettings) as PaymentGraphInfo;
                    }
                    else if (currentOperation.OperationType == OperationTypes.OpenContract)
                    {
                        // An opening operation without stored schedule JSON falls back to the
                        // contract's current graph, the same source used for a closed contract.
                        firstVersion = contract.CurrentPaymentGraph;
                    }
                    else if (currentOperation.OperationType != OperationTypes.ChangeContract)
                    {
                        // Reached only for PeriodPay, the one type left here: with no CurrentData,
                        // the version before that payment (PreviousData, or PrevData of the
                        // big-data record) is used instead. A ChangeContract without CurrentData
                        // leaves firstVersion null, and the pre-change versions gathered below
                        // then supply the base.
                        graphJson = currentOperation.PreviousData;
                        if (currentOperation.BigDataId > 0)
                        {
                            OperationBigDataItem item = bigDataItemsBuffer.FirstOrDefault(x => x.Id == currentOperation.BigDataId);
                            if (item == null)
                            {
                                var factory = new OperationBigDataFactory();
                                item = factory.GetById(currentOperation.BigDataId, t);
                            }
                            graphJson = item.PrevData;
                        }
                        if (!string.IsNullOrEmpty(graphJson))
                        {
                            firstVersion = Newtonsoft.Json.JsonConvert.DeserializeObject(graphJson, typeof(PaymentGraphInfo), Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                    }
                }
            }
            
            //получение всех предыдущих версий графика, начиная с самой новой
            var changeRecords = allOperations.Where(x => x.AccountingDate < accountDate.Date.AddDays(1) && x.OperationType == OperationTypes.ChangeContract).OrderByDescending(x => x.AccountingDate);
            // ChangeContract operations are walked newest first, so allGraphVersions runs from the
            // most recent older version down to the oldest. Each operation's PreviousData is the
            // schedule that was in force before that change; empty JSON and failed casts are
            // skipped.
            foreach (var oper in changeRecords)
            {
                var graphJson = oper.PreviousData;
                if (oper.BigDataId > 0)
                {
                    OperationBigDataItem item = bigDataItemsBuffer.FirstOrDefault(x => x.Id == oper.BigDataId);
                    if (item == null)
                    {
                        var factory = new OperationBigDataFactory();
                        item = factory.GetById(oper.BigDataId, t);
                    }
                    graphJson = item.PrevData;
                }
                if (!string.IsNullOrEmpty(graphJson))
                {
                    var tempGraph = Newtonsoft.Json.JsonConvert.DeserializeObject(graphJson, typeof(PaymentGraphInfo), Config.JsonDateFormatSettings) as PaymentGraphInfo;
                    if (tempGraph != null)
                    {
                        allGraphVersions.Add(tempGraph);
                    }
                }
            }

            // firstVersion goes to index 0 because CombineGraph treats graphs[0] as the version
            // whose unpaid items are kept. Both branches give the same list when no older versions
            // exist.
            if (firstVersion != null)
            {
                if (allGraphVersions.Count > 0)
                {
                    allGraphVersions.Insert(0, firstVersion);
                }
                else
                    allGraphVersions.Add(firstVersion);
            }

            // With no current version and no ChangeContract history the list is empty, and the
            // method returns null.
            return CombineGraph(allGraphVersions); //объединение графика (актуальные платежи из CurrentPaymentGraph договора)
        }

        /// <summary>
        /// Returns a copy of graphs[0] enriched with paid history from the other graphs, which must
        /// be ordered from newer to older. Null or empty input gives null. A single graph, or a
        /// base whose Items is empty, comes back as a clone with nothing added.
        /// </summary>
        public static PaymentGraphInfo CombineGraph(List<PaymentGraphInfo> graphs)
        {
            if (graphs == null)
                return null;

            if (graphs.Count == 0)
                return null;

            if (graphs.Count == 1)
                return graphs[0].CloneGraph();

            var currentGraph = graphs[0].CloneGraph();
            var firstPayment = currentGraph.Items.FirstOrDefault();

            if (firstPayment == null)
                return currentGraph;

            // Each older graph adds only paid items (OperationId above 0) dated before the base's
            // current first item, skipping PaymentIds already present. They are taken latest first
            // and each is inserted at index 0, so the list stays in date order. For example, with
            // the base starting at period 4 and an older graph holding paid periods 1 to 5,
            // periods 3, 2 and 1 are inserted in turn, giving 1, 2, 3, 4 and so on.
            for (int i = 1; i < graphs.Count; i++)
            {
                //добавим в график платежи, которые перед первым по дате текущего графика, таким образом последний график будет дополнен всеми старыми платежами
                foreach (var item in graphs[i].Items.Where(x => x.PaymentDate < firstPayment.PaymentDate && x.OperationId > 0).OrderByDescending(x => x.PaymentDate).ToList())
                {
                    if (currentGraph.Items.Count(x => x.PaymentId == item.PaymentId) == 0)
                        currentGraph.Items.Insert(0, item);
                }
                // Moving firstPayment back to the new head means the next, older graph can only
                // add items dated before everything gathered so far.
                firstPayment = currentGraph.Items.FirstOrDefault();
            }

            return currentGraph;
        }

        /// <summary>
        /// изменяет график платежей выбранной даты + докуривает оставшуюся сумму аннуитетными платежами кол-ва периодов, которые указал пользователь
        /// </summary>
        /// <param name="graphType">тип графика платежей для всех нижестоящих графиков</param>
        public static PaymentGraphInfo ChangeGraph(PaymentGraphTypes graphType, PaymentGraphInfo current, KassaPaymentInfo kassaPayment, decimal periodPercent, decimal yStatPercent, decimal newSum, int countPeriods, DateTime nextPaymentDate, bool fixFirstPercentPayment, bool fixFirstPercentPaymentOnlyMinusDays, int fullCloseMinMonth, bool calcWithKop, bool roundTotalPayment, bool changePaymentDateToWorkingDay, bool useCustomNdsValue, int customNdsValue, bool useCustomNdsInSumValue, int customNdsInSumValue, decimal xvalue1, decimal xvalue2, string formula, out string error)
        {            
            // Builds a fresh schedule for the remaining debt newSum, opening the day after
            // kassaPayment and first due on nextPaymentDate. Interval type, period type, interval
            // length, daily-percent type, peny, part-payment, UseCBRPSK and over-saldo settings
            // come from current; everything else comes from the arguments. Returns null with error
            // set when the period count cannot be found or CreateGraph fails.
            error = "";
            PaymentGraphInfo result = null;

            // A countPeriods of -1 asks for the number of items in current that follow the last
            // item of kassaPayment.PaymentItems, matched by PaymentId. If kassaPayment has no
            // items, the count stays -1, and the error set here is then replaced by the general
            // period-count error below.
            if(countPeriods == -1)
            {
                var lastPaymentItem = kassaPayment.PaymentItems.LastOrDefault();
                if (lastPaymentItem != null)
                {
                    countPeriods = current.GetLeftPeriods(kassaPayment.PaymentItems.LastOrDefault());
                }
                else
                {
                    error = "не найден последний платежный период";
                }
            }

            // CreateGraph receives no explicit periods, so GetPaymentPeriods generates the dates
            // from nextPaymentDate, and no fixed flat percent or body sums are passed.
            if (countPeriods > 0)
            {
                result = CreateGraph(new PaymentGraphSettings()
                {
                    GraphType = graphType,
                    Summ = newSum,
                    PeriodPercent = periodPercent,
                    OpenedDate = kassaPayment.PaymentDate.AddDays(1),
                    FirstPaymentDate = nextPaymentDate,
                    PaymentIntervalType = current.GraphSettings.PaymentIntervalType,
                    CountPeriods = countPeriods,
                    PeriodType = current.GraphSettings.PeriodType,
                    ChangePaymentDateToWorkingDay = changePaymentDateToWorkingDay,

                    UseCustomNDSValue = useCustomNdsValue,
                    CustomNDSValue = customNdsValue,
                    UseCustomNDSInSumValue = useCustomNdsInSumValue,
                    CustomNDSInSumValue = customNdsInSumValue,

                    CalcSecondDay = false,
                    IntervalLength = current.GraphSettings.IntervalLength,
                    DayPercentType = current.GraphSettings.DayPercentType,

                    PenyPercentPerDay = current.GraphSettings.PenyPercentPerDay,
                    PenyPercentCountDays = current.GraphSettings.PenyPercentCountDays,
                    PenyPercentCountDays_Second = current.GraphSettings.PenyPercentCountDays_Second,
                    PenyPercentPerDay_Second = current.GraphSettings.PenyPercentPerDay_Second,

                    EnablePartPayment = current.GraphSettings.EnablePartPayment,
                    CalculateWithKop = calcWithKop,
                    RoundTotalPayment = roundTotalPayment,

                    FullCloseMinMonth = fullCloseMinMonth,

                    UseCBRPSK = current.GraphSettings.UseCBRPSK,

                    XValue1 = xvalue1,
                    XValue2 = xvalue2,
                    Formula = formula,                    
                    YStatPercent = yStatPercent,
                    AviableOverSaldoForSymmtricGraph = current.GraphSettings.AviableOverSaldoForSymmtricGraph,

                    DateDisablePeny = current.GraphSettings.DateDisablePeny,
                    DatePenyCorrection = current.GraphSettings.DatePenyCorrection,
                    PenyCorrectionSum = current.GraphSettings.PenyCorrectionSum,
                }, null, fixFirstPercentPayment, fixFirstPercentPaymentOnlyMinusDays, 0M, 0M, out error);
            }
            else
            {
                error = "ошибка определения кол-ва платежных периодов";
            }

            // Any error, from this method or from CreateGraph, discards the schedule, so a
            // non-null result always comes with an empty error.
            if (!string.IsNullOrEmpty(error))
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Applies user-edited dates and amounts to a clone of currentGraph, copies the listed
        /// settings, and recomputes days, saldo and opening totals; currentGraph itself is only
        /// read. Values whose PaymentId is not in the graph are ignored, and items without a value
        /// keep their amounts.
        /// </summary>
        public static PaymentGraphInfo ChangePaymentsSum(PaymentGraphInfo currentGraph, List<PaymentGraphItemDefaultValues> vals, PaymentGraphSettings settings)
        {
            var newGraph = currentGraph.CloneGraph();
            newGraph.GraphSettings.XValue1 = settings.XValue1;
            newGraph.GraphSettings.XValue2 = settings.XValue2;
            newGraph.GraphSettings.DateDisablePeny = settings.DateDisablePeny;
            newGraph.GraphSettings.DatePenyCorrection = settings.DatePenyCorrection;
            newGraph.GraphSettings.PenyCorrectionSum = settings.PenyCorrectionSum;
            newGraph.GraphSettings.FullCloseMinMonth = settings.FullCloseMinMonth;
            newGraph.GraphSettings.PenyPercentPerDay = settings.PenyPercentPerDay;
            newGraph.GraphSettings.PenyPercentCountDays = settings.PenyPercentCountDays;
            newGraph.GraphSettings.PenyPercentPerDay_Second = settings.PenyPercentPerDay_Second;
            newGraph.GraphSettings.PenyPercentCountDays_Second = settings.PenyPercentCountDays_Second;
            newGraph.GraphSettings.UseCustomNDSValue = settings.UseCustomNDSValue;
            newGraph.GraphSettings.CustomNDSValue = settings.CustomNDSValue;
            newGraph.GraphSettings.UseCustomNDSInSumValue = settings.UseCustomNDSInSumValue;
            newGraph.GraphSettings.CustomNDSInSumValue = settings.CustomNDSInSumValue;


            foreach (var val in vals)
            {
                var payItem = newGraph.GetPayment(val.PaymentId);
                if (payItem != null)
                {
                    payItem.PaymentDate = val.PaymentDate;
                    payItem.XBaseSumNds = val.NdsBaseSumm;
                    payItem.XPercentSumNds = val.NdsPercentSumm;

                    // PercentSumm carries both NDS parts on top of the plain percent: PercentSumm
                    // 1000 with NdsBaseSumm 20 and NdsPercentSumm 200 becomes 1220. CreateGraph
                    // folds NDS into PercentSumm the same way.
                    payItem.PercentSumm = val.PercentSumm + val.NdsBaseSumm + val.NdsPercentSumm;

                    // In a constant-saldo graph the body amounts stay as they were, and the saldo
                    // chain below is not rebuilt from them.
                    if (!newGraph.GraphSettings.IsContantSaldoGraph)
                    {
                        payItem.BaseSumm = val.BaseSumm;                        
                    }
                }
            }

            var nextSumm = newGraph.GraphSettings.Summ;
            var openDate = newGraph.GraphSettings.OpenedDate;
            
            // Days are counted from OpenedDate for the first item and from the day after the
            // previous payment for each later one, so a changed date also changes the next item's
            // CountDays.
            for (int i = 0; i < newGraph.Items.Count; i++)
            {
                newGraph.Items[i].CountDays = DateTools.GetCountDaysBeetwenDates(openDate, newGraph.Items[i].PaymentDate);
                openDate = newGraph.Items[i].PaymentDate.AddDays(1);

                if (!newGraph.GraphSettings.IsContantSaldoGraph)
                {
                    newGraph.Items[i].PreviousSaldo = nextSumm;
                    // Saldo runs down from GraphSettings.Summ and is reduced by both BaseSumm and
                    // RecalSaldoSum. PreviousSaldo 10000, BaseSumm 2000 and RecalSaldoSum 500 give
                    // Saldo 7500, which becomes the next item's PreviousSaldo.
                    newGraph.Items[i].Saldo = nextSumm - newGraph.Items[i].BaseSumm - newGraph.Items[i].RecalSaldoSum;
                    nextSumm = newGraph.Items[i].Saldo;
                }
            }

            // The flat and rounded totals are set to the same sums as the plain ones, so no
            // rounding difference between them survives an edit.
            newGraph.BeginTotalPercentSumm = newGraph.Items.Sum(x => x.PercentSumm);
            newGraph.BeginTotalFlatPercentSumm = newGraph.Items.Sum(x => x.PercentSumm);
            newGraph.BeginTotalSumm = newGraph.Items.Sum(x => x.TotalSumm);
            newGraph.BeginTotalRoundedSumm = newGraph.Items.Sum(x => x.TotalSumm);

            return newGraph;
        }

        /// <summary>
        /// Объединение графиков с целью сохранения оплаченных оплат, но изменения будущих элементов графика, логика:
        /// 1. устанавливается OperationId и KassaPaymentId для платежей из KassaPaymentInfo и платежей, которые привязаны к текущему графику
        /// 2. объединение графиков, тех элементов, с которыми привязан OperationId
        /// </summary>
        public static PaymentGraphInfo MergeGraph(long operationId, PaymentGraphInfo currentGraph, PaymentGraphInfo newGraph, KassaPaymentInfo kassaPayment, out string error)
        {
            // Returns a copy of newGraph whose FactPayments also hold currentGraph's fact payments
            // and kassaPayment, all added with IsPreviousVersionPayment set. The items come from
            // newGraph alone; none of currentGraph's items are copied. Any failure, including an
            // exception, gives null and a message in error.
            error = "";
            PaymentGraphInfo result = null;

            try
            {
                if (kassaPayment != null)
                {
                    // The caller's kassaPayment object is changed here, before the clone is made,
                    // so it carries operationId even if cloning then fails.
                    kassaPayment.OperationId = operationId;
                    kassaPayment.IsPreviousVersionPayment = true;

                    result = newGraph.CloneGraph();
                    if (result != null)
                    {                        
                        foreach (var previousFactPayment in currentGraph.FactPayments)
                        {
                            var previousVersionPay = previousFactPayment.Clone();
                            previousVersionPay.IsPreviousVersionPayment = true;
                            result.FactPayments.Add(previousVersionPay);                            
                        }

                        //удаляем ссылку на платежи из KassaPayment
                        result.KassaPayment = null;
                        // kassaPayment itself is added rather than a copy, and KassaPayment is
                        // cleared on the result, so the applied payment is stored only in
                        // FactPayments.
                        result.FactPayments.Add(kassaPayment);                        
                    }
                    else
                    {
                        error = "ошибка клонирования графика платежей";
                    }
                }
                else
                {
                    error = "информация о планируемом платеже отсутствует";
                } 
            }
            catch(Exception exc)
            {
                error = exc.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                result = null;
            }

            return result;

        }
        
        /// <summary>
        /// корректировка суммы платежей по кредитному телу (распределение ненулевых сумм выплат по кредитному телу, чтобы итоговая сумма была равна сумме займа, изменение saldo после корректировки элементов графика)
        /// </summary>
        public static bool CorrectBaseSumPayments(PaymentGraphInfo graph)
        {
            // Makes the body amounts add up to GraphSettings.Summ and rebuilds the saldo chain; it
            // returns true only when that chain ends at exactly 0. An empty Items list returns
            // false. A constant-saldo graph returns true without changes. CreateGraph rejects the
            // whole schedule on false.
            var result = false;

            if(graph.Items.Count > 0)
            {
                if (!graph.GraphSettings.IsContantSaldoGraph)
                {
                    // Negative body amounts are set to 0 first; negativeSumm only decides whether
                    // that pass runs.
                    var negativeSumm = graph.Items.Where(x => x.BaseSumm < 0).Sum(x => Math.Abs(x.BaseSumm));
                    if (negativeSumm > 0)
                    {
                        graph.Items.Where(x => x.BaseSumm < 0).ToList().ForEach(x => x.BaseSumm = 0);
                    }                    

                    var summ = graph.Items.Sum(x => x.BaseSumm);
                    // The whole difference goes into one item: the first one for SymmetricBack,
                    // the last one for every other type. With Summ 10000 and three items of
                    // 3333.33 the sum is 9999.99, so the last item becomes 3333.34.
                    if (summ != graph.GraphSettings.Summ)
                    {
                        if (graph.GraphSettings.GraphType == PaymentGraphTypes.SymmetricBack)
                            graph.Items.First().BaseSumm -= (summ - graph.GraphSettings.Summ);
                        else
                            graph.Items.Last().BaseSumm -= (summ - graph.GraphSettings.Summ);
                    }
  
                    summ = graph.Items.Sum(x => x.BaseSumm);
                    if (summ == graph.GraphSettings.Summ)
                    {
                        // The chain is rebuilt from Summ. In the example above, PreviousSaldo and
                        // Saldo come out as 10000/6666.67, 6666.67/3333.34 and 3333.34/0, so the
                        // method returns true. This replaces whatever saldo values the graph type
                        // produced, including those BuildFlatGraph counts down from 0.
                        decimal saldo = graph.GraphSettings.Summ;
                        foreach (var item in graph.Items)
                        {
                            item.PreviousSaldo = saldo;
                            saldo = saldo - item.BaseSumm;
                            item.Saldo = saldo;
                        }

                        if (graph.Items.Last().Saldo == 0)
                            result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }            

            return result;
        }

        /// <summary>
        /// Picks the item that FullCloseMinMonth points to. For a value N from 2 to Items.Count it
        /// returns Items[N - 2], or Items[N - 1] when usePDPPlus1 is set: N = 3 gives the second
        /// item, or the third with the flag. N above Items.Count gives the last item when there is
        /// one; N of 1 or less, or an empty list, gives null.
        /// </summary>
        public PaymentGraphItem GetFullClosePaymentMinMonth(bool usePDPPlus1)
        {
            if (GraphSettings.FullCloseMinMonth > 1 && GraphSettings.FullCloseMinMonth <= Items.Count)
            {
                var diff = 2;
                if (usePDPPlus1)
                    diff = 1;

                return Items[GraphSettings.FullCloseMinMonth - diff];
            }
            else if (GraphSettings.FullCloseMinMonth > Items.Count && Items.Count > 0)
            {
                return Items.Last();
            }

            return null;
        }

        /// <summary>
        /// пересчитывает график платежей, доступные для пересчета типы платежей от клиента:
        /// 1. oneplc через кассу:
        /// - PartPay - погашение всего ОД и %% в текущем, погашение всего ОД и действующих %% по последующим платежам, при этом %% рассчитываются на оставшуюся сумму в текущем платеже
        /// - DaylyPay - погашение всего ОД и %% в текущем, погашение всего ОД и %% по последующему платежу, при этом %% рассчитываются на остаток сальдо
        /// - DaylyPayPartClose - DaylyPayPartClose - погашение всего ОД и %% в текущем, пересчет остатка следующих платежных периодов исходя из оставшейся суммы + дополнительная сумма для уплаты части (т.е. это DaylyPay + PartPay )
        /// - ByGraph - полное погашения в запланированном платеже
        /// - PartClose - досрочное частичное погашение все существующих ОД и %%; пересчет будущих платежей
        /// - PayCorrection - отмена платежей из графика и пересчет исходя из новой задолженности
        /// - TotalClose - полное погашение
        /// </summary>
        public PaymentGraphInfo RecalcGraph(long operationId, bool penySinglePeriodCalc, bool fixFirstPercentPaymentToCountDays, bool fixFirstPercentPaymentToCountDaysOnlyMinusDays, out string error)
        {
            // Applies the pending KassaPayment to a clone of this graph and returns the new
            // version. This graph's items are only read, but KassaPayment itself is changed and
            // ends up in the result's FactPayments. The branch follows
            // KassaPayment.CurrentPaymentType. After it, peny days are set, and recalculation
            // amounts are spread over the remaining unpaid items. When the type branch fails or
            // throws, the result is null, error holds the message, and KassaPayment.OperationId is
            // set back to 0.
            PaymentGraphInfo result = null;
            error = "";
            try
            {
                if (KassaPayment != null)
                {
                    // AdditionalItems starts empty on every call; the recalculation step at the
                    // end fills it with items this payment touched beyond PaymentItems.
                    KassaPayment.OperationId = operationId;
                    KassaPayment.AdditionalItems = new List<PaymentGraphItem>();

                    result = CloneGraph();
                    
                    // The new version starts without a peny correction, whatever this graph had.
                    result.GraphSettings.PenyCorrectionSum = 0;
                    result.GraphSettings.DatePenyCorrection = OBBELOR.Libs.DateTime2.MinSystemDate;

                    if (result != null)
                    {
                        result.KassaPayment = null;

                        result.FactPayments.Add(KassaPayment);

                        // A total close marks every unpaid item as settled by this operation and
                        // payment without changing any amount, and the peny step below is skipped
                        // for this type.
                        if (KassaPayment.CurrentPaymentType == FactPaymentTypes.TotalClose)
                        {
                            foreach (var it in result.Items.Where(x => x.OperationId <= 0))
                            {
                                it.OperationId = operationId;
                                it.KassaPaymentId = KassaPayment.PaymentId;
                            }
                        }                        

                        else if (KassaPayment.CurrentPaymentType == FactPaymentTypes.PartPay)
                        {
                            foreach (var kassPayItem in KassaPayment.PaymentItems)
                            {
                                var gPaymentItem = result.GetPayment(kassPayItem.PaymentId);
                                if (gPaymentItem != null)
                                {
                                    // An item closes only when both the accumulated body and the
                                    // accumulated percent reach the planned amounts, and closing
                                    // resets its Payd counters to 0. Take BaseSumm 3000,
                                    // PaydBaseSum 1000, PartBaseSum 2000, PercentSumm 500,
                                    // PaydPercentSum 0 and PartPercentSum 300. The body is covered
                                    // but the percent is not, so the item stays open with
                                    // PaydBaseSum 3000 and PaydPercentSum 300.
                                    if (gPaymentItem.PaydBaseSum + kassPayItem.PartBaseSum >= gPaymentItem.BaseSumm && gPaymentItem.PaydPercentSum + kassPayItem.PartPercentSum >= gPaymentItem.PercentSumm)
                                    {
                                        gPaymentItem.PaydBaseSum = 0;
                                        gPaymentItem.PaydPercentSum = 0;
                                        gPaymentItem.OperationId = operationId;
                                        gPaymentItem.KassaPaymentId = KassaPayment.PaymentId;                                        
                                    }
                                    else
                                    {
                                        gPaymentItem.PaydBaseSum += kassPayItem.PartBaseSum;
                                        gPaymentItem.PaydPercentSum += kassPayItem.PartPercentSum;
                                    }
                                }
                            }
                        }
                        
                        else if (KassaPayment.CurrentPaymentType == FactPaymentTypes.DaylyPay || KassaPayment.CurrentPaymentType == FactPaymentTypes.DaylyPayPartClose)
                        {
                            // The day-based types need EnablePayByDays in this graph's settings;
                            // without it the branch only sets an error.
                            if (GraphSettings.EnablePayByDays)
                            {
                                var lastPaymentItem = KassaPayment.PaymentItems.LastOrDefault();
                                if (lastPaymentItem != null)
                                {
                                    foreach (var item in result.Items)
                                    {
                                        // Every item of the payment except its last one is closed
                                        // outright. The last item is split below into a paid part
                                        // dated on the payment day and an open remainder.
                                        if (item.PaymentId != lastPaymentItem.PaymentId && KassaPayment.PaymentItems.Count(x => x.PaymentId == item.PaymentId) > 0)
                                        {
                                            item.OperationId = operationId;
                                            item.KassaPaymentId = KassaPayment.PaymentId;
                                            item.PaydBaseSum = 0;
                                            item.PaydPercentSum = 0;
                                        }                                        
                                    }

                                    var periodIndex = 0;
                                    var countDays = 0;

                                    for(int i=0; i < result.Items.Count; i++)
                                    {
                                        // countDays is the length of the paid part. A payment made
                                        // after the item's date counts the days past that date. A
                                        // payment on or before it takes the item's CountDays minus
                                        // the days left after the payment day; 30 days in the item
                                        // with 10 left gives 20. If the item is not found,
                                        // periodIndex and countDays stay 0.
                                        if (result.Items[i].PaymentId == lastPaymentItem.PaymentId)
                                        {
                                            //новый график состоит из старого графика, где один платеж состоит из 2-х частей: 1-я - pay, 2-я - next pay
                                            if (KassaPayment.PaymentDate > lastPaymentItem.PaymentDate)
                                            {
                                                countDays = DateTools.GetCountDaysBeetwenDates(lastPaymentItem.PaymentDate.AddDays(1), KassaPayment.PaymentDate);
                                            }
                                            else
                                            {
                                                countDays = DateTools.GetCountDaysBeetwenDates(KassaPayment.PaymentDate.AddDays(1), lastPaymentItem.PaymentDate);
                                                countDays = lastPaymentItem.CountDays - countDays;
                                            }
                                            periodIndex = i;
                                            break;
                                        }
                                    }

                                    decimal paymentPercentSum = 0;
                                    // The percent for the paid part is NextPeriodDaylyPaymentSum
                                    // when that is positive. Otherwise it is DaylyPaymentSum plus
                                    // the percent already recorded as paid on the payment's first
                                    // item.
                                    if(KassaPayment.NextPeriodDaylyPaymentSum > 0)
                                    {
                                        paymentPercentSum = KassaPayment.NextPeriodDaylyPaymentSum;
                                    }
                                    else
                                    {
                                        var firstItem = KassaPayment.PaymentItems.FirstOrDefault();
                                        if(firstItem != null)
                                        {
                                            paymentPercentSum = KassaPayment.DaylyPaymentSum + firstItem.PaydPercentSum;
                                        }
                                        else
                                        {
                                            paymentPercentSum = KassaPayment.DaylyPaymentSum;
                                        }                                        
                                    }

                                    // The new item takes the payment's whole TotalBaseSumm and
                                    // that percent, is marked as paid by this operation, and keeps
                                    // the old item's Saldo. Inserting it at periodIndex places it
                                    // just before the item it was split from.
                                    var currentPayInGraph = new PaymentGraphItem()
                                    {
                                        PaymentId = Guid.NewGuid(),
                                        OperationId = operationId,
                                        KassaPaymentId = KassaPayment.PaymentId,
                                        PaymentDate = KassaPayment.PaymentDate,
                                        CountDays = countDays,
                                        BaseSumm = KassaPayment.TotalBaseSumm,
                                        PercentSumm = paymentPercentSum,
                                        Saldo = lastPaymentItem.Saldo                                        
                                    };

                                    // A copy with zero body and PartPercentSum set to that percent
                                    // replaces the payment's last item in
                                    // KassaPayment.PaymentItems, so the stored payment lists the
                                    // paid part instead of the split item.
                                    var baseSummPayment = (PaymentGraphItem)currentPayInGraph.Clone();
                                    baseSummPayment.BaseSumm = 0;
                                    baseSummPayment.PartPercentSum = paymentPercentSum;

                                    if(KassaPayment.PaymentItems.Count > 0)
                                        KassaPayment.PaymentItems.Remove(KassaPayment.PaymentItems[KassaPayment.PaymentItems.Count - 1]);

                                    KassaPayment.PaymentItems.Add(baseSummPayment);

                                    result.Items.Insert(periodIndex, currentPayInGraph);

                                    // The first unpaid item dated after the payment is normally
                                    // the split item itself, and it keeps what is left. For
                                    // example, PercentSumm 900 over 30 days, with 300 paid over 10
                                    // days, becomes 600 over 20 days. Its part and paid counters
                                    // restart at 0.
                                    var nextPaymentItem = result.GetNextPayment(currentPayInGraph);
                                    if(nextPaymentItem != null)
                                    {
                                        nextPaymentItem.PercentSumm = nextPaymentItem.PercentSumm - paymentPercentSum;
                                        nextPaymentItem.CountDays -= currentPayInGraph.CountDays;

                                        nextPaymentItem.PartBaseSum = 0;
                                        nextPaymentItem.PartPercentSum = 0;

                                        nextPaymentItem.PaydPenyCountDays = 0;
                                        nextPaymentItem.PaydPercentSum = 0;
                                        nextPaymentItem.PaydBaseSum = 0;

                                        // A part close, or a positive RecalculationSaldoSum,
                                        // replaces the unpaid tail with a new schedule for
                                        // KassaPayment.TotalResultSaldo. countPeriodsNext counts
                                        // every item listed after the new paid part, paid or not.
                                        // The dates used are the next item's date followed by
                                        // those items' dates.
                                        if (KassaPayment.CurrentPaymentType == FactPaymentTypes.DaylyPayPartClose || KassaPayment.RecalculationSaldoSum > 0)
                                        {
                                            var countPeriodsNext = result.GetLeftPeriods(currentPayInGraph);
                                            if(nextPaymentItem != null && countPeriodsNext > 0)
                                            {
                                                var periodDays = result.GetLeftPeriodsItems(currentPayInGraph).Select(x => x.PaymentDate).ToList();
                                                if (periodDays.Count > 0)
                                                    periodDays.Insert(0, nextPaymentItem.PaymentDate);
                                                else
                                                    periodDays.Add(nextPaymentItem.PaymentDate);

                                                // Distinct drops the next item's date when it is
                                                // also the first remaining date: remaining dates D2
                                                // and D3 with next date D2 give D2, D2, D3 and then
                                                // D2, D3.
                                                periodDays = periodDays.Distinct().ToList();

                                                var nextPaymentGraph = CreateGraph(new PaymentGraphSettings()
                                                {
                                                    GraphType = GraphSettings.GraphType,
                                                    Summ = KassaPayment.TotalResultSaldo,
                                                    PeriodPercent = GraphSettings.PeriodPercent,
                                                    YStatPercent = GraphSettings.YStatPercent,
                                                    OpenedDate = currentPayInGraph.PaymentDate.AddDays(1),
                                                    FirstPaymentDate = nextPaymentItem.PaymentDate,
                                                    PaymentIntervalType = GraphSettings.PaymentIntervalType,
                                                    AviableOverSaldoForSymmtricGraph = GraphSettings.AviableOverSaldoForSymmtricGraph,
                                                    CountPeriods = countPeriodsNext,
                                                    PeriodType = GraphSettings.PeriodType,
                                                    IntervalLength = GraphSettings.IntervalLength,
                                                    ChangePaymentDateToWorkingDay = GraphSettings.ChangePaymentDateToWorkingDay,
                                                    DayPercentType = GraphSettings.DayPercentType,

                                                    DateDisablePeny = GraphSettings.DateDisablePeny,
                                                    PenyPercentPerDay = GraphSettings.PenyPercentPerDay,
                                                    PenyPercentCountDays = GraphSettings.PenyPercentCountDays,
                                                    PenyPercentPerDay_Second = GraphSettings.PenyPercentPerDay_Second,
                                                    PenyPercentCountDays_Second = GraphSettings.PenyPercentCountDays_Second,

                                                    EnablePartPayment = GraphSettings.EnablePartPayment,
                                                    CalculateWithKop = GraphSettings.CalculateWithKop,
                                                    RoundTotalPayment = GraphSettings.RoundTotalPayment
                                                }, periodDays.Select(x => new CashFlowItem() { PaymentDate = x }).ToList(), false, false, 0, 0, out error);

                                                // Paid items, including the new paid part, stay
                                                // where they are. Every unpaid item is removed, and
                                                // the new schedule's items, which carry fresh
                                                // PaymentIds from CreateGraph, are appended after
                                                // them.
                                                if (nextPaymentGraph != null && string.IsNullOrEmpty(error))
                                                {
                                                    //удаляем из result все платежи, которые не оплачены
                                                    foreach (var delItem in result.Items.Where(x => x.OperationId <= 0).ToList())
                                                    {
                                                        result.Items.Remove(delItem);
                                                    }

                                                    //докуриваем хвосты

                                                    foreach (var payGraphItem in nextPaymentGraph.Items)
                                                    {
                                                        result.Items.Add(payGraphItem);
                                                    }

                                                    // The first new item's percent is recomputed on the
                                                    // whole new Summ, with DayPercent times its
                                                    // CountDays as the rate argument; 0.5 and 20 days
                                                    // pass 10. The value is rounded to whole units when
                                                    // CalculateWithKop is off.
                                                    nextPaymentItem = result.GetNextPayment(currentPayInGraph);
                                                    if(nextPaymentItem != null)
                                                    {
                                                        var percentSumm = CommonTools.GetPercentSummWithKop(nextPaymentGraph.GraphSettings.Summ, nextPaymentGraph.GraphSettings.DayPercent * nextPaymentItem.CountDays);
                                                        if (!nextPaymentGraph.GraphSettings.CalculateWithKop)
                                                        {
                                                            percentSumm = Math.Round(percentSumm);
                                                        }

                                                        nextPaymentItem.PercentSumm = percentSumm;
                                                    }
                                                }
                                                else
                                                {
                                                    // A failed rebuild leaves result null while error
                                                    // keeps CreateGraph's message, so the checks after
                                                    // the branch treat it as a failure.
                                                    result = null;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        error = "PartPay: ошибка определения последующего платежа";
                                    }
                                }
                                else
                                {
                                    error = "PartPay: ошибка определения текущего платежно периода";
                                }
                            }
                            else
                            {
                                error = "Тип платежа не поддерживается текущим видом графика платежей";
                            }
                        }

                        else if (KassaPayment.CurrentPaymentType == FactPaymentTypes.ByGraph || KassaPayment.CurrentPaymentType == FactPaymentTypes.PartClose)
                        {
                            // ByGraph and PartClose share one routine that marks the paid items
                            // and, when needed, rebuilds or extends the tail.
                            RecalcByPaymentType_PartCloseAndByGraph(operationId, result, out error);
                        }
                        
                        else if (KassaPayment.CurrentPaymentType == FactPaymentTypes.PayCorrection)
                        {
                            RecalcByPaymentType_Recalculation(operationId, result, fixFirstPercentPaymentToCountDays, fixFirstPercentPaymentToCountDaysOnlyMinusDays, out error);
                        }                        

                        else
                        {
                            error = "тип оплаты клиента не поддерживается: " + KassaPayment.CurrentPaymentType.ToString();
                        }


                        // Peny days are written only when the payment carries overdue items and
                        // the type is not TotalClose. In the default mode every unpaid item gets
                        // the days from its PaymentDate to the payment date when that number is
                        // positive; a payment 5 days after the item's date gives 5. With
                        // penySinglePeriodCalc only the overdue items and their matching graph
                        // items get those days, and the count is stored even when it is not
                        // positive.
                        if(string.IsNullOrEmpty(error) && KassaPayment.CurrentPaymentType != FactPaymentTypes.TotalClose)
                        {
                            //установка пени - устанавливаем пени в полях PaydPenyCountDays только для просроченных - итоговое вычисление будет на базе PaydPenyCountDays для рассчета пени и при печати квитанции пени в копированных кассах
                            if (KassaPayment.OverdueItems != null && KassaPayment.OverdueItems.Count > 0)
                            {
                                if (!penySinglePeriodCalc)
                                {
                                    foreach (var it in result.Items)
                                    {
                                        if (it.OperationId <= 0)
                                        {
                                            var penyDays = (KassaPayment.PaymentDate - it.PaymentDate).Days;
                                            if (penyDays > 0)
                                            {
                                                it.PaydPenyCountDays = penyDays;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    for (int pi = 0; pi < KassaPayment.OverdueItems.Count; pi++)
                                    {
                                        var kassaPayItem = KassaPayment.OverdueItems[pi];
                                        var penyDays = (KassaPayment.PaymentDate - kassaPayItem.PaymentDate).Days;
                                        kassaPayItem.PaydPenyCountDays = penyDays;

                                        var payItem = result.GetPayment(kassaPayItem.PaymentId);
                                        if (payItem != null)
                                        {
                                            payItem.PaydPenyCountDays = penyDays;
                                        }
                                    }
                                }
                            }
                        }
                        

                    }
                    else
                    {
                        error = "ошибка клонирования графика платежей";
                    }
                }
                else
                {
                    error = "информация о планируемом платеже отсутствует";
                }

            }
            catch (Exception exc)
            {
                error = exc.Message;
                result = null;
            }

            // Resetting OperationId undoes the stamp made at the start, so a failed recalculation
            // leaves KassaPayment without an operation id.
            if((result == null || !string.IsNullOrEmpty(error)) && KassaPayment != null)
                KassaPayment.OperationId = 0;

            if (!string.IsNullOrEmpty(error))
            {
                result = null;
            }

            if (string.IsNullOrEmpty(error) && result != null)
            {
                // Static recalculation amounts take priority. When either static amount is
                // positive, both static values are used, even if one of them is 0, and the dynamic
                // values are ignored.
                if (KassaPayment.RecalculationBaseSum > 0 || KassaPayment.RecalculationPercentSum > 0 || KassaPayment.RecalculationBaseSumStatic > 0 || KassaPayment.RecalculationPercentSumStatic > 0)
                {
                    decimal percSumToDelete = 0;
                    decimal bodySumToDelete = 0;

                    if(KassaPayment.RecalculationPercentSumStatic > 0 || KassaPayment.RecalculationBaseSumStatic > 0)
                    {
                        percSumToDelete = KassaPayment.RecalculationPercentSumStatic;
                        bodySumToDelete = KassaPayment.RecalculationBaseSumStatic;
                    }
                    else
                    {
                        percSumToDelete = KassaPayment.RecalculationPercentSum;
                        bodySumToDelete = KassaPayment.RecalculationBaseSum;
                    }

                    List<PaymentGraphItem> recalculatedPayItems = new List<PaymentGraphItem>();
                    // Amounts are spread in list order over items whose OperationId is exactly 0,
                    // percent before body within each item. A percent amount of 700 over items
                    // with 500 and 400 still due adds 500 to the first item's PaydPercentSum and
                    // 200 to the second. Body is only taken from items that still have body due.
                    foreach(var payItem in result.Items)
                    {
                        if(payItem.OperationId == 0)
                        {
                            if(percSumToDelete > 0)
                            {
                                var sumInItem = payItem.ToPaymentPercentSum;
                                if(sumInItem >= percSumToDelete)
                                {
                                    payItem.PaydPercentSum += percSumToDelete;
                                    percSumToDelete = 0;
                                }
                                else
                                {
                                    payItem.PaydPercentSum += payItem.ToPaymentPercentSum;
                                    percSumToDelete = percSumToDelete - sumInItem;
                                }
                                
                                if (recalculatedPayItems.Count(x => x.PaymentId == payItem.PaymentId) == 0)
                                    recalculatedPayItems.Add(payItem);
                            }

                            if(bodySumToDelete > 0)
                            {
                                var sumInItem = payItem.ToPaymentBaseSum;
                                if (sumInItem > 0)
                                {
                                    if (sumInItem >= bodySumToDelete)
                                    {
                                        payItem.PaydBaseSum += bodySumToDelete;
                                        bodySumToDelete = 0;
                                    }
                                    else
                                    {
                                        payItem.PaydBaseSum += payItem.ToPaymentBaseSum;
                                        bodySumToDelete = bodySumToDelete - sumInItem;
                                    }
                                
                                    if (recalculatedPayItems.Count(x => x.PaymentId == payItem.PaymentId) == 0)
                                        recalculatedPayItems.Add(payItem);
                                }
                            }
                        }
                    }

                    // Any amount left after the last item means more was to be written off than
                    // was still due, and the new version is rejected.
                    if(bodySumToDelete > 0 || percSumToDelete > 0)
                    {
                        error = "ошибка списания бОльшей суммы оплачиваемых процентов или тела";
                        result = null;
                    }
                    else
                    {
                        //устанавливаем OperationId для платежей, у которых суммы меньше копейки
                        foreach (var it in result.Items)
                        {
                            // Items whose remaining TotalSumForPayment has reached 0 are closed by
                            // this operation, with their Payd counters reset as in the other
                            // closing branches.
                            if (it.OperationId == 0 && (it.TotalSumForPayment == 0))
                            {
                                it.PaydBaseSum = 0;
                                it.PaydPercentSum = 0;
                                it.OperationId = operationId;
                                it.KassaPaymentId = KassaPayment.PaymentId;
                            }
                        }

                        // Touched items not already in PaymentItems or AdditionalItems are copied
                        // into AdditionalItems. For copies that are still open, the Payd amounts
                        // are moved into the Part fields, so the payment record shows what this
                        // payment covered.
                        foreach (var it in recalculatedPayItems)
                        {
                            if (KassaPayment.PaymentItems.Count(x => x.PaymentId == it.PaymentId) == 0 && KassaPayment.AdditionalItems.Count(x => x.PaymentId == it.PaymentId) == 0)
                            {
                                var addedPayItem = (PaymentGraphItem)it.Clone();
                                if (addedPayItem.OperationId <= 0)
                                {
                                    if (addedPayItem.PaydBaseSum != 0)
                                    {
                                        addedPayItem.PartBaseSum = addedPayItem.PaydBaseSum;
                                        addedPayItem.PaydBaseSum = 0;
                                    }
                                    if (addedPayItem.PaydPercentSum != 0)
                                    {
                                        addedPayItem.PartPercentSum = addedPayItem.PaydPercentSum;
                                        addedPayItem.PaydPercentSum = 0;
                                    }
                                }
                                KassaPayment.AdditionalItems.Add(addedPayItem);
                            }
                        }
                    }

                    // On rejection AdditionalItems becomes null rather than an empty list.
                    if(!string.IsNullOrEmpty(error) || result == null)
                    {
                        if(KassaPayment != null)
                            KassaPayment.AdditionalItems = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// перерасчет платежей для восстановления суммы займа после совершения внутреннего погашения (когда клиент занял у МФО, который передал договор для получения доп. денег, но фактически денег не доставляется)
        /// </summary>
        protected void RecalcByPaymentType_Recalculation(long operationId, PaymentGraphInfo result, bool fixFirstPercentPaymentToCountDays, bool fixFirstPercentPaymentToCountDaysOnlyMinusDays, out string error)
        {
            // Used for PayCorrection: rebuilds all unpaid items for KassaPayment.TotalResultSaldo
            // over their current dates and keeps the paid items. Nothing changes, and no error is
            // set, when there is no unpaid item or RecalculationSaldoSum is not positive.
            error = "";
            var leftPeriods = result.GetLeftPeriods(null);
            var nextPayment = result.GetNextPayment(null);

            if (nextPayment != null && leftPeriods > 0 && KassaPayment.RecalculationSaldoSum > 0)
            {
                decimal flatPercSum2Opeartion = 0;
                decimal flatBaseSum2Operation = 0;
                
                // For Flat graphs the next unpaid item's percent and body are passed as fixed
                // amounts. BuildFlatGraph then repeats them, and the number of new items becomes
                // TotalResultSaldo divided by that body, rounded down; 9000 with a body of 3000
                // gives three items. More items than dates makes CreateGraph fail with an error.
                if (GraphSettings.GraphType == PaymentGraphTypes.Flat)
                {
                    flatPercSum2Opeartion = nextPayment.PercentSumm;
                    flatBaseSum2Operation = nextPayment.BaseSumm;
                }

                var periodDays = result.GetLeftPeriodsItems(null).Select(x => x.PaymentDate).ToList();
                if (periodDays.Count > 0)
                    periodDays.Insert(0, nextPayment.PaymentDate);
                else
                    periodDays.Add(nextPayment.PaymentDate);

                periodDays = periodDays.Distinct().ToList();

                // The new schedule opens the day after the item just before the next unpaid one.
                // When the next unpaid item comes first in the list, it opens on the graph's
                // OpenedDate.
                var openDate = OBBELOR.Libs.DateTime2.MinSystemDate;
                var previousPay = result.GetPreviousPayment(nextPayment);
                if(previousPay != null)
                {
                    openDate = previousPay.PaymentDate.AddDays(1);
                }
                else
                {
                    openDate = result.GraphSettings.OpenedDate;
                }

                var recalculationGraph = CreateGraph(new PaymentGraphSettings()
                {
                    GraphType = GraphSettings.GraphType,
                    Summ = KassaPayment.TotalResultSaldo,
                    PeriodPercent = GraphSettings.PeriodPercent,
                    YStatPercent = GraphSettings.YStatPercent,
                    OpenedDate = openDate,                    
                    FirstPaymentDate = nextPayment.PaymentDate,
                    PaymentIntervalType = GraphSettings.PaymentIntervalType,
                    AviableOverSaldoForSymmtricGraph = GraphSettings.AviableOverSaldoForSymmtricGraph,
                    CountPeriods = leftPeriods,
                    PeriodType = GraphSettings.PeriodType,
                    IntervalLength = GraphSettings.IntervalLength,
                    ChangePaymentDateToWorkingDay = GraphSettings.ChangePaymentDateToWorkingDay,
                    DayPercentType = GraphSettings.DayPercentType,

                    DateDisablePeny = GraphSettings.DateDisablePeny,
                    PenyPercentPerDay = GraphSettings.PenyPercentPerDay,
                    PenyPercentCountDays = GraphSettings.PenyPercentCountDays,
                    PenyPercentPerDay_Second = GraphSettings.PenyPercentPerDay_Second,
                    PenyPercentCountDays_Second = GraphSettings.PenyPercentCountDays_Second,

                    EnablePartPayment = GraphSettings.EnablePartPayment,
                    CalculateWithKop = GraphSettings.CalculateWithKop,
                    RoundTotalPayment = GraphSettings.RoundTotalPayment
                }, periodDays.Select(x => new CashFlowItem() { PaymentDate = x }).ToList(), fixFirstPercentPaymentToCountDays, fixFirstPercentPaymentToCountDaysOnlyMinusDays, flatPercSum2Opeartion, flatBaseSum2Operation, out error);

                if (recalculationGraph != null && string.IsNullOrEmpty(error))
                {
                    // With the Saldo accounting type the first new item carries
                    // RecalculationSaldoSum in RecalSaldoSum, which ChangePaymentsSum subtracts
                    // from Saldo together with BaseSumm.
                    if (recalculationGraph.Items.Count > 0 && KassaPayment.RecalculationSumAccountingType == RecalculationSumAccountingType.Saldo)
                        recalculationGraph.Items[0].RecalSaldoSum = KassaPayment.RecalculationSaldoSum;

                    //удаляем из result все платежи, которые не оплачены
                    foreach (var delItem in result.Items.Where(x => x.OperationId <= 0).ToList())
                    {
                        result.Items.Remove(delItem);
                    }

                    //докуриваем следующий
                    foreach (var payGraphItem in recalculationGraph.Items)
                    {
                        result.Items.Add(payGraphItem);
                    }

                    //если график с постоянным сальдо (как ниже обязательный платеж)
                    //изменить сумму по телу на сумму пересчета
                    //т.е. на данный момент график исходя из суммы договора с рассчитанным процентом, необходимо скорректировать оставшуюся сумму
                    if (GraphSettings.IsContantSaldoGraph && KassaPayment.RecalculationSaldoSum > 0 && nextPayment != null)
                    {
                        // Outside the Saldo accounting type, nextPayment is re-read as the first
                        // unpaid item of the rebuilt list and given the old next item's
                        // outstanding percent. BaseSumm and PaydBaseSum are then both set to
                        // RecalculationSaldoSum.
                        if(KassaPayment.RecalculationSumAccountingType != RecalculationSumAccountingType.Saldo)
                        {
                            var summPerc = nextPayment.ToPaymentPercentSum;
                            nextPayment = result.GetNextPayment(null);
                            nextPayment.PercentSumm = summPerc;
                        }
                        nextPayment.BaseSumm = KassaPayment.RecalculationSaldoSum;
                        nextPayment.PaydBaseSum = KassaPayment.RecalculationSaldoSum;
                    }
                }
                else
                {
                    error = "ошибка пересчета графика платежей";
                }
            }
        }

        /// <summary>
        /// пересчет для PartClose и ByGraph - полностью аналогичны относительно пересчета (поэтому их объединяем)
        /// </summary>
        protected void RecalcByPaymentType_PartCloseAndByGraph(long operationId, PaymentGraphInfo result, out string error)
        {
            // Closes the items listed in KassaPayment.PaymentItems in result. The remaining-period
            // count and the next payment are then read from this graph, whose items are still
            // unmarked. With a positive RecalculationSaldoSum the unpaid tail is rebuilt from the
            // day after the payment's last item. When no tail is left and the graph auto-prolongs,
            // one period is appended instead.
            error = "";
            foreach (var item in result.Items)
            {
                if (KassaPayment.PaymentItems.Count(x => x.PaymentId == item.PaymentId) > 0)
                {
                    item.OperationId = operationId;
                    item.KassaPaymentId = KassaPayment.PaymentId;
                    item.PaydBaseSum = 0;
                    item.PaydPercentSum = 0;
                }
            }

            var lastPaymentItemInGraph = KassaPayment.PaymentItems.LastOrDefault();
            // countPeriods counts every item after the payment's last item, paid or not, and
            // nextGraphPayment is the first unpaid item dated after it. A rebuild needs both.
            var countPeriods = GetLeftPeriods(lastPaymentItemInGraph);
            var nextGraphPayment = GetNextPayment(lastPaymentItemInGraph);
            if (nextGraphPayment != null && countPeriods > 0)
            {
                // Without RecalculationSaldoSum the closed items are the only change, and the
                // planned tail stays as it was.
                if (KassaPayment.RecalculationSaldoSum > 0)
                {
                    decimal flatPercSum2Opeartion = 0;
                    decimal flatBaseSum2Operation = 0;
                
                    if (GraphSettings.GraphType == PaymentGraphTypes.Flat)
                    {
                        flatPercSum2Opeartion = nextGraphPayment.PercentSumm;
                        flatBaseSum2Operation = nextGraphPayment.BaseSumm;
                    }

                    var periodDays = result.GetLeftPeriodsItems(lastPaymentItemInGraph).Select(x => x.PaymentDate).ToList();
                    if (periodDays.Count > 0)
                        periodDays.Insert(0, nextGraphPayment.PaymentDate);
                    else
                        periodDays.Add(nextGraphPayment.PaymentDate);

                    periodDays = periodDays.Distinct().ToList();
                    
                    var recalculationGraph = CreateGraph(new PaymentGraphSettings()
                    {
                        GraphType = GraphSettings.GraphType,
                        Summ = KassaPayment.TotalResultSaldo,
                        PeriodPercent = GraphSettings.PeriodPercent,
                        YStatPercent = GraphSettings.YStatPercent,
                        OpenedDate = lastPaymentItemInGraph.PaymentDate.AddDays(1),
                        FirstPaymentDate = nextGraphPayment.PaymentDate,
                        PaymentIntervalType = GraphSettings.PaymentIntervalType,
                        AviableOverSaldoForSymmtricGraph = GraphSettings.AviableOverSaldoForSymmtricGraph,
                        CountPeriods = countPeriods,
                        PeriodType = GraphSettings.PeriodType,
                        IntervalLength = GraphSettings.IntervalLength,
                        ChangePaymentDateToWorkingDay = GraphSettings.ChangePaymentDateToWorkingDay,
                        DayPercentType = GraphSettings.DayPercentType,

                        DateDisablePeny = GraphSettings.DateDisablePeny,
                        PenyPercentPerDay = GraphSettings.PenyPercentPerDay,
                        PenyPercentCountDays = GraphSettings.PenyPercentCountDays,
                        PenyPercentPerDay_Second = GraphSettings.PenyPercentPerDay_Second,
                        PenyPercentCountDays_Second = GraphSettings.PenyPercentCountDays_Second,

                        EnablePartPayment = GraphSettings.EnablePartPayment,
                        CalculateWithKop = GraphSettings.CalculateWithKop,
                        RoundTotalPayment = GraphSettings.RoundTotalPayment
                    }, periodDays.Select(x => new CashFlowItem() { PaymentDate = x }).ToList(), false, false, flatPercSum2Opeartion, flatBaseSum2Operation, out error);

                    if (recalculationGraph != null && string.IsNullOrEmpty(error))
                    {
                        if (recalculationGraph.Items.Count > 0 && KassaPayment.RecalculationSumAccountingType == RecalculationSumAccountingType.Saldo)
                            recalculationGraph.Items[0].RecalSaldoSum = KassaPayment.RecalculationSaldoSum;

                        //удаляем из result все платежи, которые не оплачены
                        foreach (var delItem in result.Items.Where(x => x.OperationId <= 0).ToList())
                        {
                            result.Items.Remove(delItem);
                        }

                        //докуриваем следующий платеж
                        foreach (var payGraphItem in recalculationGraph.Items)
                        {
                            result.Items.Add(payGraphItem);
                        }

                        //если график с постоянным сальдо (как ниже обязательный платеж)
                        //изменить сумму по телу на сумму пересчета
                        //т.е. на данный момент график исходя из суммы договора с рассчитанным процентом, необходимо скорректировать оставшуюся сумму
                        if (GraphSettings.IsContantSaldoGraph && KassaPayment.RecalculationSaldoSum > 0)
                        {
                            // In a constant-saldo graph the last item this payment covered, looked
                            // up again in result by PaymentId, takes RecalculationSaldoSum as its
                            // body.
                            lastPaymentItemInGraph = result.GetPayment(lastPaymentItemInGraph.PaymentId);
                            if (lastPaymentItemInGraph != null)
                            {
                                lastPaymentItemInGraph.BaseSumm = KassaPayment.RecalculationSaldoSum;                                
                            }                                
                        }
                    }
                    else
                    {
                        error = "ошибка пересчета графика платежей";
                        return;
                    } 
                }
            }
            else if (GraphSettings.IsAutoProlongationGraph && lastPaymentItemInGraph != null) //если настроено автоматическое продление и не осталось платежей (сумма последнего платежа и так равняется сальдо)
            {
                // Reached when no unpaid item follows the payment or none is listed after it. An
                // auto-prolongation graph then gets one more period for TotalResultSaldo, after
                // the same optional body update for constant-saldo graphs.
                lastPaymentItemInGraph = result.GetPayment(lastPaymentItemInGraph.PaymentId);
                if (lastPaymentItemInGraph != null)
                {
                    if(GraphSettings.IsContantSaldoGraph && KassaPayment.RecalculationSaldoSum > 0)
                    {
                        lastPaymentItemInGraph.BaseSumm = KassaPayment.RecalculationSaldoSum;
                    }
                    ExtendConstantSaldoGraph(result, lastPaymentItemInGraph.PaymentDate, KassaPayment.TotalResultSaldo, out error);
                }
                else
                {
                    error = "не найден последний оплаченный платеж в текущем графике";
                }
            }
        }

        /// <summary>
        /// продлевает график на один платежный период после последнего оплаченного платежа
        /// </summary>
        public void ExtendConstantSaldoGraph(PaymentGraphInfo currentGraph, DateTime lastPaymentDate, decimal totalResultSaldo, out string error)
        {
            // Two dates are generated from lastPaymentDate: the first is that date itself, and the
            // second is the next date under the graph's interval rules. The second date becomes
            // the due date of a one-period schedule opened the day after lastPaymentDate. Settings
            // are read from this graph, while the single new item is appended to currentGraph.
            var periods = GetPaymentPeriods(GraphSettings.PeriodType, lastPaymentDate, GraphSettings.PaymentIntervalType, 2, GraphSettings.IntervalLength, GraphSettings.ChangePaymentDateToWorkingDay);
            if(periods.Count == 2)
            {
                var lastGraph = CreateGraph(new PaymentGraphSettings()
                {
                    GraphType = GraphSettings.GraphType,
                    Summ = totalResultSaldo,
                    PeriodPercent = GraphSettings.PeriodPercent,
                    YStatPercent = GraphSettings.YStatPercent,
                    OpenedDate = lastPaymentDate.AddDays(1),
                    FirstPaymentDate = periods[1].PaymentDate,
                    PaymentIntervalType = GraphSettings.PaymentIntervalType,
                    AviableOverSaldoForSymmtricGraph = GraphSettings.AviableOverSaldoForSymmtricGraph,
                    CountPeriods = 1,
                    PeriodType = GraphSettings.PeriodType,
                    IntervalLength = GraphSettings.IntervalLength,
                    ChangePaymentDateToWorkingDay = GraphSettings.ChangePaymentDateToWorkingDay,
                    DayPercentType = GraphSettings.DayPercentType,

                    DateDisablePeny = GraphSettings.DateDisablePeny,
                    DatePenyCorrection = GraphSettings.DatePenyCorrection,
                    PenyCorrectionSum = GraphSettings.PenyCorrectionSum,
                    PenyPercentPerDay = GraphSettings.PenyPercentPerDay,
                    PenyPercentCountDays = GraphSettings.PenyPercentCountDays,
                    PenyPercentPerDay_Second = GraphSettings.PenyPercentPerDay_Second,
                    PenyPercentCountDays_Second = GraphSettings.PenyPercentCountDays_Second,

                    EnablePartPayment = GraphSettings.EnablePartPayment,
                    CalculateWithKop = GraphSettings.CalculateWithKop,
                    RoundTotalPayment = GraphSettings.RoundTotalPayment
                }, null, false, false, 0M, 0M, out error);

                // When CreateGraph fails, its own message is replaced by the general prolongation
                // error.
                if (lastGraph != null)
                {
                    currentGraph.Items.Add(lastGraph.Items[0]);
                }
                else
                {
                    error = "ошибка автоматического продления договора";
                }
            }
            else
            {
                error = "ошибка формирования интервала дат для автоматического продления";
            }
        }

        /// <summary>
        /// Lists countPeriods due dates, starting with firstPaymentDate and deriving each later one
        /// from the previous. Month steps follow intervalType; TwoWeek, Week and Interval add 14, 7
        /// and intervalLength days. Any other period type, Day included, leaves every date equal to
        /// firstPaymentDate. Each item keeps its unshifted date in OriginalPaymentDate, and
        /// holidays are then skipped forwards when changePaymentDateToWorkingDay is set.
        /// </summary>
        public static List<CashFlowItem> GetPaymentPeriods(PayPeriodType periodType, DateTime firstPaymentDate, PaymentIntervalTypes intervalType, int countPeriods, int intervalLength, bool changePaymentDateToWorkingDay)
        {
            var periods = new List<CashFlowItem>();
            var nextDate = firstPaymentDate;

            for (int i = 0; i < countPeriods; i++)
            {
                periods.Add(new CashFlowItem() { PaymentDate = nextDate });

                switch (periodType)
                {
                    case PayPeriodType.Month:
                        {
                            switch (intervalType)
                            {
                                case PaymentIntervalTypes.CountDaysInMonth:
                                    nextDate = nextDate.AddDays(30);
                                    break;
                                // FixedDateInMonth always takes the day number of
                                // firstPaymentDate, not of the previous date. A schedule starting
                                // on the 31st therefore falls back to the month's last day in
                                // shorter months and returns to the 31st afterwards. nextMonth is
                                // moved on by that day number minus 1.
                                case PaymentIntervalTypes.FixedDateInMonth:
                                    var nextMonth = DateTools.GetNextMonth(nextDate);

                                    if (DateTools.DayContainsInMonth(firstPaymentDate.Day, nextMonth))
                                    {
                                        var tempNextDate = nextMonth.AddDays(firstPaymentDate.Day);
                                        nextDate = tempNextDate.AddDays(-1);
                                    }
                                    else
                                        nextDate = OBBELOR.Libs.DateTime2.GetLastDayOfMonth(nextMonth);
                                    break;
                                // Adding 28 days keeps the same day of the week.
                                case PaymentIntervalTypes.FixedDayOfWeek:
                                    nextDate = nextDate.AddDays(28);
                                    break;
                                // GetLastDayOfMonth is applied to the date and then to the day
                                // after that result, so each step moves to the month end after the
                                // current month, whether or not the previous date was itself a
                                // month end.
                                case PaymentIntervalTypes.LastDayInMonth:
                                    var nextMonthDate = DateTools.GetLastDayOfMonth(nextDate);
                                    nextDate = nextMonthDate.Date;
                                    nextDate = DateTools.GetLastDayOfMonth(nextDate.AddDays(1));
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case PayPeriodType.TwoWeek:
                        nextDate = nextDate.AddDays(14);
                        break;
                    case PayPeriodType.Week:
                        nextDate = nextDate.AddDays(7);
                        break;
                    case PayPeriodType.Interval:
                        nextDate = nextDate.AddDays(intervalLength);
                        break;
                    default:
                        break;
                }
            }

            // The unshifted date is stored before the holiday shift, and CreateGraph copies it
            // into EndPaymentPeriodDate of the matching item.
            periods.ForEach(x => x.OriginalPaymentDate = x.PaymentDate);

            //изменяем на рабочий день
            if (changePaymentDateToWorkingDay)
            {
                for (int i=0; i<periods.Count; i++)
                {
                    DateTime modifiedDateTime = periods[i].PaymentDate;
                    // Dates only move forward, one day at a time, until Holydays.IsHoliday returns
                    // false.
                    while(Holydays.IsHoliday(modifiedDateTime))
                    {
                        modifiedDateTime = modifiedDateTime.AddDays(1);
                    }
                    periods[i].PaymentDate = modifiedDateTime;
                }
            }

            return periods;
        }

        /// <summary>
        /// построить график платежей для плоского графика
        /// </summary>
        private static void BuildFlatGraph(PaymentGraphInfo graph, List<CashFlowItem> periods, decimal fixPercents, decimal fixBaseSum)
        {
            // Builds flat items whose percent is charged on the original Summ each period, not on
            // a declining balance. Saldo starts from 0 here. Within CreateGraph,
            // CorrectBaseSumPayments then rebuilds PreviousSaldo and Saldo from Summ for graphs
            // that are not constant-saldo.
            var settings = graph.GraphSettings;
            var result = graph;

            int countDays = 0;
            decimal Percents = 0;

            PaymentGraphItem graphItem = null;

            decimal Saldo = 0;

            if (fixPercents == 0)
            {
                // Equal total per period: Summ 12000 at PeriodPercentForCalc 2 over 12 periods
                // gives (240 × 12 + 12000) / 12 = 1240, split into 240 percent and 1000 body.
                var totalPaymentSumm = Math.Round((settings.Summ * settings.PeriodPercentForCalc / 100 * settings.CountPeriods + settings.Summ) / settings.CountPeriods, 2);

                var openedDate = settings.OpenedDate;
                foreach (var item in periods)
                {
                    countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                    Percents = Math.Round((settings.Summ * settings.PeriodPercentForCalc / 100), 2);

                    openedDate = item.PaymentDate.AddDays(1);

                    graphItem = new PaymentGraphItem();
                    graphItem.PaymentDate = item.PaymentDate;
                    graphItem.CountDays = countDays;

                    graphItem.PreviousSaldo = Saldo;
                    Saldo = Saldo - (totalPaymentSumm - Percents);
                    graphItem.Saldo = Saldo;

                    graphItem.PercentSumm = Percents;
                    graphItem.BaseSumm = totalPaymentSumm - Percents;
                    result.Items.Add(graphItem);
                }
            }
            else
            {
                // With fixed amounts the item count is Summ divided by fixBaseSum, rounded down,
                // and dates beyond that count are ignored. A count above the number of dates
                // throws.
                var countMonths = (int)(settings.Summ / fixBaseSum);

                if (countMonths > periods.Count)
                    throw new Exception("не удается расчитать кол-во периодов оплаты");

                var openedDate = settings.OpenedDate;
                for (int i=0; i < countMonths; i++)
                {
                    var item = periods[i];

                    countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                    Percents = fixPercents;

                    openedDate = item.PaymentDate.AddDays(1);

                    graphItem = new PaymentGraphItem();
                    graphItem.PaymentDate = item.PaymentDate;
                    graphItem.CountDays = countDays;

                    graphItem.PreviousSaldo = Saldo;
                    Saldo = Saldo - fixBaseSum;
                    graphItem.Saldo = Saldo;

                    graphItem.PercentSumm = Percents;
                    graphItem.BaseSumm = fixBaseSum;
                    result.Items.Add(graphItem);
                }

                //последний платеж
                if (result.Items.Count > 0)
                {
                    var lastItem = result.Items.Last();
                    if (lastItem.Saldo != 0)
                    {
                        lastItem.BaseSumm += lastItem.Saldo;
                        lastItem.Saldo = 0;
                    }
                }
            }
        }

        /// <summary>
        /// пересчет сальдо - используется для объявления прототипа метода
        /// </summary>
        private void RebuildSaldo()
        {   }

        /// <summary>
        /// построить график платежей по параметрам
        /// </summary>
        public static PaymentGraphInfo CreateGraph(PaymentGraphSettings settings, List<CashFlowItem> currentPeriods, bool fixFirstPercentPaymentToCountDays, bool fixFirstPercentPaymentToCountDaysOnlyMinusDays, decimal fixPercents, decimal fixBaseSum, out string error)
        {
            // Builds a complete schedule from settings. Dates come from currentPeriods when given,
            // otherwise from GetPaymentPeriods, and the GraphType switch fills Items. The
            // finishing steps add extra-service amounts, set ids and end-of-period dates, round to
            // whole units when CalculateWithKop is off, balance the body through
            // CorrectBaseSumPayments, adjust the first percent, add NDS, and fill the opening
            // totals and PSK. Any exception becomes null with its message in error.
            error = "";
            var result = new PaymentGraphInfo();
            try
            {
                result.GraphSettings = settings;
                PaymentGraphItem graphItem = null;
                int countDays = 0;
                decimal saldo = settings.Summ;
                decimal baseSumm = 0;
                decimal percents = 0;
                decimal dayPercent = settings.DayPercent;

                var periods = new List<CashFlowItem>();
                // A supplied list is used as given, so for most graph types its length, not
                // CountPeriods, sets how many items are built.
                if (currentPeriods == null || currentPeriods.Count == 0)
                {
                    periods = GetPaymentPeriods(settings.PeriodType, settings.FirstPaymentDate, settings.PaymentIntervalType, settings.CountPeriods, settings.IntervalLength, settings.ChangePaymentDateToWorkingDay);
                }
                else
                {
                    periods = currentPeriods;
                }

                // A GraphType without a case leaves Items empty. The finishing steps below run
                // only when there are items, so such a call returns an empty schedule with no
                // error.
                switch (settings.GraphType)
                {
                    case PaymentGraphTypes.SinglePay:
                        graphItem = new PaymentGraphItem();
                        // Only Day and Month give days: CountPeriods itself, or CountPeriods × 30.
                        // With any other period type countDays stays 0 and so does the percent.
                        // Summ 10000, DayPercent 1 and 30 days give 3000. The item's Saldo keeps
                        // its default value.
                        if (settings.PeriodType == PayPeriodType.Day)
                            countDays = settings.CountPeriods;
                        else if (settings.PeriodType == PayPeriodType.Month)
                            countDays = settings.CountPeriods * 30;

                        graphItem.PreviousSaldo = saldo;
                        graphItem.PaymentDate = settings.FirstPaymentDate;
                        graphItem.CountDays = countDays;
                        graphItem.PercentSumm = Math.Round(settings.Summ * dayPercent * countDays / 100, 2);
                        graphItem.BaseSumm = settings.Summ;
                        result.Items.Add(graphItem);
                        break;

                    case PaymentGraphTypes.Differ:
                        {
                            var openedDate = settings.OpenedDate;
                            // Equal body share rounded to 2 places: Summ 10000 over 3 periods
                            // gives 3333.33 each, and CorrectBaseSumPayments later moves the 0.01
                            // shortfall into the last item. The percent is charged on the balance
                            // before each payment, for that payment's days.
                            baseSumm = Math.Round(settings.Summ / settings.CountPeriods, 2);
                            foreach (var item in periods)
                            {
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                percents = CommonTools.GetPercentSummWithKop(saldo, dayPercent * countDays);
                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - baseSumm;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = baseSumm;
                                result.Items.Add(graphItem);
                            }
                        }
                        break;

                    case PaymentGraphTypes.AnnuitetByPeriod:
                        {
                            var openedDate = settings.OpenedDate;
                            int concessionPeriods = 0;

                            //льготные периоды - только проценты
                            if (Convert.ToInt32(settings.XValue1) > 0)
                            {
                                // The first XValue1 periods, taken as a whole number, pay only
                                // percent, and their count must stay below CountPeriods.
                                concessionPeriods = Convert.ToInt32(settings.XValue1);
                                if (concessionPeriods >= settings.CountPeriods)
                                    throw new Exception("кол-во льготных месяцев по телу должно быть меньше кол-ва периодов графика платежей");

                                for (int i = 0; i < concessionPeriods; i++)
                                {
                                    percents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercentForCalc);
                                    var item = periods[i];
                                    countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                    openedDate = item.PaymentDate.AddDays(1);

                                    graphItem = new PaymentGraphItem();
                                    graphItem.PaymentDate = item.PaymentDate;
                                    graphItem.CountDays = countDays;
                                    graphItem.PreviousSaldo = saldo;
                                    graphItem.Saldo = saldo;
                                    graphItem.PercentSumm = percents;
                                    graphItem.BaseSumm = 0;
                                    result.Items.Add(graphItem);
                                }
                            }

                            // Annuity factor r(1+r)^n/((1+r)^n−1), with r the period rate and n
                            // the periods left after the concession, passed on as a percent rate.
                            // r = 1% and n = 12 give a factor of about 0.08885, i.e. a rate
                            // argument of about 8.885. Each period's percent is the period rate on
                            // the balance, whatever the day count.
                            var pow = Math.Pow(1 + (double)settings.PeriodPercentForCalc / 100, settings.CountPeriods - concessionPeriods);
                            var coef = settings.PeriodPercentForCalc / 100 * (decimal)pow / ((decimal)pow - 1);
                            var paymentSumm = CommonTools.GetPercentSummWithKop(settings.Summ, coef * 100);

                            for (int i = concessionPeriods; i < periods.Count; i++)
                            {
                                var item = periods[i];
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                percents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercentForCalc);
                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - (paymentSumm - percents);
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = paymentSumm - percents;
                                result.Items.Add(graphItem);
                            }
                        }
                        break;

                    case PaymentGraphTypes.Annuitet:
                        {
                            // The yearly rate is twelve times the period rate. Each item's percent
                            // uses the actual day count over the length of the payment date's
                            // year.
                            double monthPercent = (double)settings.PeriodPercentForCalc;
                            double yearPercent = monthPercent * 12;
                            double pow = Math.Pow(1 + monthPercent / 100, settings.CountPeriods);
                            decimal coef = (decimal)monthPercent / 100 * (decimal)pow / ((decimal)pow - 1);
                            decimal paymentSumm = CommonTools.GetPercentSummWithKop(settings.Summ, coef * 100);
                            if (settings.RoundTotalPayment)
                            {
                                // Rounding the payment to whole units away from zero shifts the
                                // difference into the body of each item, and
                                // CorrectBaseSumPayments later settles the total on the last one.
                                paymentSumm = Math.Round(paymentSumm, 0, MidpointRounding.AwayFromZero);
                            }

                            var openedDate = settings.OpenedDate;
                            saldo = settings.Summ;
                            foreach (var item in periods)
                            {
                                int daysInYearBegin = DateTools.GetCountDaysInYear(openedDate);
                                int daysInYearEnd = DateTools.GetCountDaysInYear(item.PaymentDate);
                                // The split is chosen by comparing year lengths, not years, so a
                                // period crossing between two years of equal length uses the
                                // single formula. Otherwise the first part runs to the end of the
                                // opening date's month and the second from the first day of the
                                // payment date's month.
                                if (daysInYearBegin == daysInYearEnd)
                                {
                                    countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                    decimal periodPercent = (decimal)yearPercent / DateTools.GetCountDaysInYear(item.PaymentDate) * countDays;
                                    percents = CommonTools.GetPercentSummWithKop(saldo, periodPercent);
                                }
                                else
                                {
                                    //период на стыке лет - проценты считаются по частям
                                    int firstPartDays = DateTools.GetCountDaysBeetwenDates(openedDate, DateTools.GetLastDayOfMonth(openedDate));
                                    decimal firstPartPercent = (decimal)yearPercent / daysInYearBegin * firstPartDays;
                                    decimal firstPartSumm = CommonTools.GetPercentSummWithKop(saldo, firstPartPercent);

                                    int secondPartDays = DateTools.GetCountDaysBeetwenDates(DateTools.GetFirstDayOfMonth(item.PaymentDate), item.PaymentDate);
                                    decimal secondPartPercent = (decimal)yearPercent / daysInYearEnd * secondPartDays;
                                    decimal secondPartSumm = CommonTools.GetPercentSummWithKop(saldo, secondPartPercent);

                                    percents = firstPartSumm + secondPartSumm;
                                    countDays = firstPartDays + secondPartDays;
                                }

                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - (paymentSumm - percents);
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = paymentSumm - percents;
                                result.Items.Add(graphItem);
                            }
                        }
                        break;

                    case PaymentGraphTypes.OnlyBaseSum:
                        {
                            // Days here are counted from FirstPaymentDate rather than OpenedDate;
                            // the items carry body only, with PercentSumm 0.
                            var openedDate = settings.FirstPaymentDate;
                            CashFlowItem item = null;
                            decimal paymentSumm = Math.Round(settings.Summ / settings.CountPeriods, 2);
                            for (int i = 0; i < periods.Count; i++)
                            {
                                item = periods[i];
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - paymentSumm;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = 0;
                                graphItem.BaseSumm = paymentSumm;
                                result.Items.Add(graphItem);

                                openedDate = item.PaymentDate.AddDays(1);
                            }
                        }
                        break;

                    case PaymentGraphTypes.Flat:
                        BuildFlatGraph(result, periods, fixPercents, fixBaseSum);
                        break;

                    case PaymentGraphTypes.FlatGradient:
                        {
                            BuildFlatGraph(result, periods, fixPercents, fixBaseSum);

                            var gradient = new List<int>();
                            // Only 12, 24 or 36 items are supported; any other count throws.
                            if (result.Items.Count == 36)
                            {
                                gradient = new List<int>() { 10, 10, 10, 20, 20, 20, 40, 40, 40, 60, 60, 60, 80, 80, 80, 100, 100, 100, 120, 120, 120, 140, 140, 140, 150, 150, 150, 160, 160, 160, 160, 160, 160, 160, 160, 160 };
                            }
                            else if (result.Items.Count == 24)
                            {
                                gradient = new List<int>() { 10, 10, 10, 20, 20, 20, 50, 50, 50, 100, 100, 100, 120, 120, 120, 140, 140, 140, 160, 160, 160, 200, 200, 200 };
                            }
                            else if (result.Items.Count == 12)
                            {
                                gradient = new List<int>() { 10, 10, 10, 80, 80, 80, 140, 140, 140, 170, 170, 170 };
                            }
                            else
                            {
                                throw new Exception("равномерный градиент может быть рассчитан только для графиков на 12, 24, 36 мес.");
                            }

                            // Each item's body is recomputed with its table entry as the rate
                            // argument. PercentSumm becomes the item's previous TotalSumm minus
                            // the new body, so every payment total stays as BuildFlatGraph made
                            // it.
                            for (int i = 0; i < result.Items.Count; i++)
                            {
                                decimal newBaseSumm = CommonTools.GetPercentSummWithKop(result.Items[i].BaseSumm, gradient[i]);
                                decimal totalSumm = result.Items[i].TotalSumm;
                                result.Items[i].BaseSumm = newBaseSumm;
                                result.Items[i].PercentSumm = totalSumm - result.Items[i].BaseSumm;
                            }
                        }
                        break;

                    case PaymentGraphTypes.Gradient:
                        {
                            var gradientFormula = new GradientFormula(settings.Formula, periods.Count, settings.PeriodPercentForCalc);
                            BuildFlatGraph(result, periods, fixPercents, fixBaseSum);

                            // totalPercentSumm is the interest the whole schedule should carry.
                            // The last item takes whatever makes the bodies add up to Summ and the
                            // percents add up to that total.
                            decimal totalPercentSumm = settings.PeriodPercentForCalc * settings.CountPeriods / 100 * settings.Summ;

                            int periodNumber = 1;
                            foreach (var item in result.Items)
                            {
                                // Each period's body is the GradientFormula interval's percent of
                                // Summ, and the change in body is moved into the percent, so the
                                // item's total does not change.
                                var interval = gradientFormula.GetInterval(periodNumber);
                                decimal newBaseSumm = Math.Round(settings.Summ * interval.PeriodPercent / 100, 2);
                                decimal diff = item.BaseSumm - newBaseSumm;
                                item.PercentSumm = item.PercentSumm + diff;
                                item.BaseSumm = newBaseSumm;
                                periodNumber++;
                            }

                            if (result.Items.Count > 1)
                            {
                                var last = result.Items[result.Items.Count - 1];
                                last.BaseSumm = settings.Summ - result.Items.Where(x => x.PaymentId != last.PaymentId).Sum(x => x.BaseSumm);
                                last.PercentSumm = totalPercentSumm - result.Items.Where(x => x.PaymentId != last.PaymentId).Sum(x => x.PercentSumm);
                                last.Saldo = 0;
                            }
                        }
                        break;

                    case PaymentGraphTypes.Symmetric:
                        {
                            // Equal payments, with the percent share falling in a straight line
                            // from 1.5 times the period rate to half of it, which averages to the
                            // period rate. With a rate of 4 over 5 periods the shares are 6, 5, 4,
                            // 3 and 2, each applied to Summ. Any rounding difference from the
                            // total is added to the first item's percent.
                            decimal totalPercentSumm = Math.Round(settings.Summ * settings.PeriodPercentForCalc / 100 * settings.CountPeriods, 2);
                            decimal paymentSumm = Math.Round((totalPercentSumm + settings.Summ) / settings.CountPeriods, 2);
                            decimal minPercent = settings.PeriodPercentForCalc / 2;
                            decimal maxPercent = (2 * settings.PeriodPercentForCalc * settings.CountPeriods - minPercent * settings.CountPeriods) / settings.CountPeriods;
                            decimal percentStep = settings.CountPeriods > 1 ? (maxPercent - minPercent) / (settings.CountPeriods - 1) : 0;
                            // A single period uses the plain period rate, with a step of 0.
                            if (settings.CountPeriods == 1)
                            {
                                maxPercent = settings.PeriodPercentForCalc;
                            }

                            var openedDate = settings.OpenedDate;
                            foreach (var item in periods)
                            {
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                percents = Math.Round(settings.Summ * maxPercent / 100, 2);
                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - (paymentSumm - percents);
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = paymentSumm - percents;
                                result.Items.Add(graphItem);

                                maxPercent -= percentStep;
                            }

                            var calculatedPercentSumm = result.Items.Sum(x => x.PercentSumm);
                            if (calculatedPercentSumm != totalPercentSumm)
                            {
                                result.Items[0].PercentSumm += totalPercentSumm - calculatedPercentSumm;
                            }
                        }
                        break;

                    case PaymentGraphTypes.SymmetricBack:
                        {
                            // Mirror of Symmetric: the shares rise from half the period rate
                            // upwards, and the total is not rounded. A single period starts at
                            // half the rate, and the correction below adds the other half to the
                            // first item: Summ 10000 at 4 gives 200 plus 200, i.e. 400.
                            decimal totalPercentSumm = settings.Summ * settings.PeriodPercentForCalc / 100 * settings.CountPeriods;
                            decimal paymentSumm = Math.Round((totalPercentSumm + settings.Summ) / settings.CountPeriods, 2);
                            decimal minPercent = settings.PeriodPercentForCalc / 2;
                            decimal maxPercent = (2 * settings.PeriodPercentForCalc * settings.CountPeriods - minPercent * settings.CountPeriods) / settings.CountPeriods;
                            decimal percentStep = settings.CountPeriods > 1 ? (maxPercent - minPercent) / (settings.CountPeriods - 1) : 0;

                            var openedDate = settings.OpenedDate;
                            foreach (var item in periods)
                            {
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                percents = Math.Round(settings.Summ * minPercent / 100, 2);
                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - (paymentSumm - percents);
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = paymentSumm - percents;
                                result.Items.Add(graphItem);

                                minPercent += percentStep;
                            }

                            var calculatedPercentSumm = result.Items.Sum(x => x.PercentSumm);
                            if (calculatedPercentSumm != totalPercentSumm)
                            {
                                result.Items[0].PercentSumm += totalPercentSumm - calculatedPercentSumm;
                            }
                        }
                        break;

                    // Ignores the generated dates and builds 12 percent-only items counted from
                    // OpenedDate. Day 45 carries the half-period rate, and day 60 a full period's
                    // amount less that first part. Every 30 days after that, up to day 360, an
                    // item carries the full period rate.
                    case PaymentGraphTypes.Graph360:
                        {
                            var openedDate = settings.OpenedDate;
                            decimal firstPercents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercent / 2);

                            graphItem = new PaymentGraphItem();
                            graphItem.PaymentDate = openedDate.AddDays(45);
                            graphItem.CountDays = 45;
                            graphItem.PreviousSaldo = saldo;
                            graphItem.Saldo = saldo;
                            graphItem.PercentSumm = firstPercents;
                            graphItem.BaseSumm = 0;
                            result.Items.Add(graphItem);

                            var secondItem = new PaymentGraphItem();
                            secondItem.PaymentDate = openedDate.AddDays(60);
                            secondItem.CountDays = 15;
                            secondItem.PreviousSaldo = saldo;
                            secondItem.Saldo = saldo;
                            secondItem.PercentSumm = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercent) - firstPercents;
                            secondItem.BaseSumm = 0;
                            result.Items.Add(secondItem);

                            for (int i = 3; i <= 12; i++)
                            {
                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = openedDate.AddDays(i * 30);
                                graphItem.CountDays = 30;
                                graphItem.PreviousSaldo = saldo;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercent);
                                graphItem.BaseSumm = 0;
                                result.Items.Add(graphItem);
                            }
                        }
                        break;

                    case PaymentGraphTypes.OnlyPercentsPerMonth:
                    case PaymentGraphTypes.OnlyPercentsPerMonthWithRuble:
                        {
                            // The concession applies only to OnlyPercentsPerMonth with both
                            // XValue1 and XValue2 positive: the first XValue2 periods pay XValue1
                            // percent of Summ, and later ones pay the normal rate.
                            bool useConcession = settings.XValue1 > 0 && settings.XValue2 > 0 && settings.GraphType == PaymentGraphTypes.OnlyPercentsPerMonth;
                            var openedDate = settings.OpenedDate;
                            CashFlowItem item = null;
                            for (int i = 0; i < periods.Count; i++)
                            {
                                item = periods[i];
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);

                                // With fixFirstPercentPaymentToCountDays the first period is
                                // charged by its days unless it is exactly one full interval: 30
                                // days for CountDaysInMonth, 28 for FixedDayOfWeek.
                                if (fixFirstPercentPaymentToCountDays && i == 0)
                                {
                                    if (settings.PaymentIntervalType == PaymentIntervalTypes.CountDaysInMonth)
                                    {
                                        if (countDays == 30)
                                            percents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercentForCalc);
                                        else
                                            percents = CommonTools.GetPercentSummWithKop(saldo, settings.DayPercent * countDays);
                                    }
                                    else if (settings.PaymentIntervalType == PaymentIntervalTypes.FixedDayOfWeek)
                                    {
                                        if (countDays == 28)
                                            percents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercentForCalc);
                                        else
                                            percents = CommonTools.GetPercentSummWithKop(saldo, settings.DayPercent * countDays);
                                    }
                                    else
                                    {
                                        percents = CommonTools.GetPercentSummWithKop(saldo, settings.DayPercent * countDays);
                                    }
                                }
                                else if (!useConcession)
                                {
                                    percents = CommonTools.GetPercentSummWithKop(saldo, settings.PeriodPercentForCalc);
                                }
                                else if (i + 1 <= settings.XValue2)
                                {
                                    percents = Math.Round(settings.Summ * settings.XValue1 / 100, 2);
                                }
                                else
                                {
                                    percents = Math.Round(settings.Summ * settings.PeriodPercentForCalc / 100, 2);
                                }

                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = 0;
                                result.Items.Add(graphItem);
                            }

                            // WithRuble: every item except the last repays 1 of body, and the last
                            // repays the rest. Summ 10000 over 4 items gives bodies 1, 1, 1 and
                            // 9997, with Saldo 9999, 9998, 9997 and 0.
                            if (settings.GraphType == PaymentGraphTypes.OnlyPercentsPerMonthWithRuble)
                            {
                                decimal previousSaldo = saldo;
                                for (int i = 0; i < result.Items.Count; i++)
                                {
                                    if (i == result.Items.Count - 1)
                                    {
                                        result.Items[i].BaseSumm = saldo - (result.Items.Count - 1);
                                        result.Items[i].Saldo = 0;
                                        result.Items[i].PreviousSaldo = previousSaldo;
                                    }
                                    else
                                    {
                                        result.Items[i].BaseSumm = 1;
                                        result.Items[i].Saldo = saldo - (i + 1);
                                        result.Items[i].PreviousSaldo = previousSaldo;
                                        previousSaldo = result.Items[i].Saldo;
                                    }
                                }
                            }
                        }
                        break;

                    case PaymentGraphTypes.OnlyPercentsPerDays:
                        {
                            var openedDate = settings.OpenedDate;
                            CashFlowItem item = null;
                            for (int i = 0; i < periods.Count; i++)
                            {
                                item = periods[i];
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);

                                int daysInFirstMonth = 0;
                                int daysInNextMonth = 0;
                                // Days are split between the opening date's month and all later
                                // days, and each part is charged at YearPercent over the length of
                                // its own year.
                                for (int dayIndex = 0; dayIndex < countDays; dayIndex++)
                                {
                                    if (openedDate.AddDays(dayIndex).Month == openedDate.Month)
                                        daysInFirstMonth++;
                                    else
                                        daysInNextMonth++;
                                }

                                int daysInYearBegin = DateTools.GetCountDaysInYear(openedDate);
                                int daysInYearEnd = DateTools.GetCountDaysInYear(item.PaymentDate);
                                decimal dayPercentBegin = settings.YearPercent / daysInYearBegin;
                                decimal dayPercentEnd = settings.YearPercent / daysInYearEnd;

                                decimal firstPartSumm = CommonTools.GetPercentSummWithKop(saldo, dayPercentBegin * daysInFirstMonth);
                                decimal secondPartSumm = CommonTools.GetPercentSummWithKop(saldo, dayPercentEnd * daysInNextMonth);
                                percents = firstPartSumm + secondPartSumm;

                                if (settings.RoundTotalPayment)
                                {
                                    percents = Math.Round(percents, 0);
                                }

                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                // baseSumm keeps its initial 0 in this case, so these items carry
                                // no body.
                                graphItem.BaseSumm = baseSumm;
                                result.Items.Add(graphItem);
                            }
                        }
                        break;

                    case PaymentGraphTypes.ConcessionSaldo:
                        BuildFlatGraph(result, periods, fixPercents, fixBaseSum);
                        // The first XValue1 items get no body, and the rest share Summ equally,
                        // rounded to 2 places. XValue1 must be below CountPeriods, and the loops
                        // index Items up to CountPeriods.
                        if (settings.XValue1 > 0)
                        {
                            if (settings.XValue1 >= settings.CountPeriods)
                                throw new Exception("кол-во льготных месяцев превышает кол-во месяцев в графике");

                            for (int i = 0; i < settings.XValue1; i++)
                            {
                                result.Items[i].BaseSumm = 0;
                            }

                            decimal concessionBaseSumm = Math.Round(settings.Summ / (settings.CountPeriods - settings.XValue1), 2);
                            for (int i = Convert.ToInt32(settings.XValue1); i < settings.CountPeriods; i++)
                            {
                                result.Items[i].BaseSumm = concessionBaseSumm;
                            }
                        }
                        break;

                    case PaymentGraphTypes.Concession:
                        {
                            decimal periodBaseSumm = Math.Round(settings.Summ / settings.CountPeriods, 2);
                            var openedDate = settings.OpenedDate;
                            int periodNumber = 1;
                            foreach (var item in periods)
                            {
                                countDays = DateTools.GetCountDaysBeetwenDates(openedDate, item.PaymentDate);
                                // Periods 1 to XValue2 pay XValue1 percent of Summ, and later ones
                                // pay the normal period rate; the body share is the same
                                // throughout.
                                if (periodNumber <= settings.XValue2)
                                    percents = Math.Round(settings.Summ * settings.XValue1 / 100, 2);
                                else
                                    percents = Math.Round(settings.Summ * settings.PeriodPercentForCalc / 100, 2);

                                openedDate = item.PaymentDate.AddDays(1);

                                graphItem = new PaymentGraphItem();
                                graphItem.PaymentDate = item.PaymentDate;
                                graphItem.CountDays = countDays;
                                graphItem.PreviousSaldo = saldo;
                                saldo = saldo - periodBaseSumm;
                                graphItem.Saldo = saldo;
                                graphItem.PercentSumm = percents;
                                graphItem.BaseSumm = periodBaseSumm;
                                result.Items.Add(graphItem);

                                periodNumber++;
                            }
                        }
                        break;
                }

                //проценты по доп. услугам
                if (settings.AddedSum > 0 && settings.AddedSumType == 1 && string.IsNullOrEmpty(error))
                {
                    // Extra services paid over time get a schedule of their own, built on a JSON
                    // copy of the settings with AddedSum cleared, which ends the recursion, and
                    // NDS-in-sum forced to 0. Its whole payment is added to each item's
                    // PercentSumm, and its body is noted in XBaseSum. Both schedules must have the
                    // same number of items.
                    var addedSettings = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(settings, Config.JsonDateFormatSettings), typeof(PaymentGraphSettings), Config.JsonDateFormatSettings) as PaymentGraphSettings;
                    addedSettings.Summ = settings.AddedSum;
                    addedSettings.AddedSum = 0;
                    addedSettings.AddedSum2 = 0;
                    addedSettings.AddedSumType = 0;
                    addedSettings.UseCustomNDSInSumValue = true;
                    addedSettings.CustomNDSInSumValue = 0;

                    PaymentGraphInfo addedGraph = null;
                    addedGraph = CreateGraph(addedSettings, currentPeriods, fixFirstPercentPaymentToCountDays, fixFirstPercentPaymentToCountDaysOnlyMinusDays, fixPercents, fixBaseSum, out error);

                    if (result.Items.Count != addedGraph.Items.Count)
                        throw new Exception("не удалось построить график для процентов по доп. услугам");

                    for (int i = 0; i < result.Items.Count; i++)
                    {
                        var item = result.Items[i];
                        item.PercentSumm = item.PercentSumm + (addedGraph.Items[i].BaseSumm + addedGraph.Items[i].PercentSumm);
                        item.XBaseSum = addedGraph.Items[i].BaseSumm;
                    }
                }

                if (result.Items.Count > 0)
                {
                    foreach (var item in result.Items)
                    {
                        // Each item gets a new PaymentId. EndPaymentPeriodDate comes from the
                        // period whose PaymentDate, after any holiday shift, matches the item, and
                        // takes that period's unshifted date.
                        item.PaymentId = Guid.NewGuid();
                        var period = periods.FirstOrDefault(x => x.PaymentDate == item.PaymentDate);
                        if (period != null)
                        {
                            item.EndPaymentPeriodDate = period.OriginalPaymentDate;
                        }
                    }

                    // Rounding runs before the body check, so the kopecks collected into the last
                    // item are included when the body is balanced against Summ.
                    if (!settings.CalculateWithKop)
                    {
                        RoundKopInPayments(result);
                    }

                    if (CorrectBaseSumPayments(result))
                    {
                        //корректировка процентов первого платежа по кол-ву дней
                        if (fixFirstPercentPaymentToCountDays && settings.PeriodType == PayPeriodType.Month && result.Items.Count > 0 &&
                            settings.GraphType != PaymentGraphTypes.OnlyPercentsPerMonth &&
                            settings.GraphType != PaymentGraphTypes.OnlyPercentsPerMonthWithRuble &&
                            settings.GraphType != PaymentGraphTypes.Graph360 &&
                            settings.GraphType != PaymentGraphTypes.Annuitet &&
                            settings.GraphType != PaymentGraphTypes.OnlyPercentsPerDays &&
                            settings.GraphType != PaymentGraphTypes.Differ)
                        {
                            // The correction applies only to monthly schedules of the types not
                            // excluded above. fullPeriodDate is where a full first period would
                            // end; OnlyMinusDays corrects only a shorter first period, otherwise
                            // any difference is corrected. The per-day percent is the first
                            // percent over CountDays plus the day difference, rounded to 2 places,
                            // then multiplied back by CountDays: 3000 with 20 days and a
                            // difference of 10 gives 100 per day, so 2000.
                            var openedDate = settings.OpenedDate.Date;
                            var fullPeriodDate = OBBELOR.Libs.DateTime2.MinSystemDate;
                            switch (settings.PaymentIntervalType)
                            {
                                case PaymentIntervalTypes.FixedDayOfWeek:
                                    fullPeriodDate = openedDate.AddDays(27);
                                    break;
                                case PaymentIntervalTypes.CountDaysInMonth:
                                    fullPeriodDate = openedDate.AddDays(29);
                                    break;
                                default:
                                    fullPeriodDate = openedDate.AddMonths(1);
                                    break;
                            }

                            if ((fixFirstPercentPaymentToCountDaysOnlyMinusDays && settings.FirstPaymentDate < fullPeriodDate) || (!fixFirstPercentPaymentToCountDaysOnlyMinusDays && settings.FirstPaymentDate != fullPeriodDate))
                            {
                                int diffDays = DateTools.GetCountDaysBeetwenDates(settings.FirstPaymentDate, fullPeriodDate) - 1;
                                int fullCountDays = result.Items[0].CountDays + diffDays;
                                decimal dayPercentSumm = Math.Round(result.Items[0].PercentSumm / fullCountDays, 2);
                                result.Items[0].PercentSumm = result.Items[0].CountDays * dayPercentSumm;
                                if (!settings.CalculateWithKop)
                                {
                                    result.Items[0].PercentSumm = Math.Round(result.Items[0].PercentSumm, 0);
                                }
                            }
                        }

                        //сглаживание графика с доп. услугами
                        if (settings.AddedSum > 0 && settings.AddedSumType == 1)
                        {
                            // Annuities with extra services are smoothed: every payment is set to
                            // the average total, with the percent taking up the difference from
                            // the body. The last item takes the rounding gap, so the percent total
                            // does not change, and a mismatch throws.
                            if (settings.GraphType == PaymentGraphTypes.Annuitet || settings.GraphType == PaymentGraphTypes.AnnuitetByPeriod)
                            {
                                decimal paymentSumm = Math.Round(result.Items.Sum(x => x.TotalSumm) / periods.Count, 2);
                                if (!settings.CalculateWithKop)
                                {
                                    paymentSumm = Math.Round(paymentSumm, 0);
                                }

                                decimal totalPercentSumm = result.Items.Sum(x => x.PercentSumm);
                                foreach (var item in result.Items)
                                {
                                    item.PercentSumm = paymentSumm - item.BaseSumm;
                                }

                                decimal newTotalPercentSumm = result.Items.Sum(x => x.PercentSumm);
                                result.Items.Last().PercentSumm -= newTotalPercentSumm - totalPercentSumm;

                                if (result.Items.Sum(x => x.PercentSumm) != totalPercentSumm)
                                    throw new Exception("итоговая сумма процентов после сглаживания графика не совпадает");
                            }
                        }

                        // A second extra amount goes entirely into the last payment's percent and
                        // is noted in XBaseSum2.
                        if (settings.AddedSum2 > 0)
                        {
                            var lastItem = result.Items.Last();
                            lastItem.XBaseSum2 = settings.AddedSum2;
                            lastItem.PercentSumm = lastItem.PercentSumm + settings.AddedSum2;
                        }

                        if (settings.CalcNdsInGraph)
                        {
                            // NDS uses the company rate unless UseCustomNDSInSumValue supplies
                            // another one. The body NDS, on BaseSumm plus XBaseSum, and the
                            // percent NDS, on PercentSumm less XBaseSum, are both added to
                            // PercentSumm and kept separately in XBaseSumNds and XPercentSumNds. A
                            // rate of 0 adds nothing.
                            int nds = settings.CompanyNds;
                            if (settings.UseCustomNDSInSumValue)
                            {
                                nds = settings.CustomNDSInSumValue;
                            }

                            if (nds > 0)
                            {
                                for (int i = 0; i < result.Items.Count; i++)
                                {
                                    var item = result.Items[i];

                                    double baseNds = Nds.CalcNdsUpper(Convert.ToDouble(item.BaseSumm + item.XBaseSum), nds);
                                    if (!settings.CalculateWithKop)
                                    {
                                        baseNds = Math.Round(baseNds, 0);
                                    }
                                    item.XBaseSumNds = Convert.ToDecimal(baseNds);

                                    double percentNds = Nds.CalcNdsUpper(Convert.ToDouble(item.PercentSumm - item.XBaseSum), nds);
                                    if (!settings.CalculateWithKop)
                                    {
                                        percentNds = Math.Round(percentNds, 0);
                                    }
                                    item.PercentSumm = item.PercentSumm + Convert.ToDecimal(percentNds) + Convert.ToDecimal(baseNds);
                                    item.XPercentSumNds = Convert.ToDecimal(percentNds);
                                }
                            }
                        }

                        // The opening totals are taken after all adjustments, so they include
                        // extra services and NDS.
                        result.BeginTotalPercentSumm = result.Items.Sum(x => x.PercentSumm);
                        result.BeginTotalFlatPercentSumm = result.Items.Sum(x => x.PercentSumm);
                        result.BeginTotalSumm = result.Items.Sum(x => x.TotalSumm);
                        result.BeginTotalRoundedSumm = result.Items.Sum(x => x.TotalSumm);

                        // For daily schedules, PSK is the period percent spread over the term and
                        // scaled to 365 days: 30 over 30 periods gives 365. Other schedules use
                        // the simple formula on the period length or, with UseCBRPSK, the
                        // cash-flow calculation, which also fills I, Bp, Cbp, QK and EK.
                        if (settings.PeriodType == PayPeriodType.Day)
                        {
                            result.PSK = settings.PeriodPercent / settings.CountPeriods * 365;
                        }
                        else if (!settings.UseCBRPSK)
                        {
                            result.PSK = DRADELIN.Base.FinTech.PSK.CalculateSimplePSK(CommonTools.GetPeriodDaysCount(settings.PeriodType, settings.IntervalLength), settings.PeriodPercent);
                        }
                        else
                        {
                            result.PSK = DRADELIN.Base.FinTech.PSK.CalculatePSK(result.GetCashFlow(null), out result.I, out result.Bp, out result.Cbp, out result.QK, out result.EK);
                        }

                        result.PSK = Math.Round(result.PSK, 3, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // A body that cannot be balanced rejects the whole schedule.
                        error = "не удалось расчитать сумму оплат по кредитному телу";
                        result = null;
                    }
                }
            }
            catch (Exception exc)
            {
                result = null;
                error = exc.Message;
            }

            return result;
        }

        /// <summary>
        /// округление платежей до рублей, копейки переносятся в последний платеж
        /// </summary>
        protected static void RoundKopInPayments(PaymentGraphInfo result)
        {
            // Truncates each amount toward zero, collects the cut fractions into the last item and
            // rounds that item to whole units. Bodies 3333.33, 3333.33 and 3333.34 become 3333,
            // 3333 and 3334. Math.Round here uses its default rounding to even at midpoints.
            decimal baseKop = Math.Round(result.Items.Sum(x => Convert.ToDecimal(x.BaseSumm - (int)x.BaseSumm)), 2);
            decimal percentKop = Math.Round(result.Items.Sum(x => Convert.ToDecimal(x.PercentSumm - (int)x.PercentSumm)), 2);

            var roundedItems = new List<PaymentGraphItem>();
            foreach (var item in result.Items)
            {
                var roundedItem = (PaymentGraphItem)item.Clone();
                roundedItem.BaseSumm = (int)item.BaseSumm;
                roundedItem.PercentSumm = (int)item.PercentSumm;
                roundedItems.Add(roundedItem);
            }

            var lastItem = roundedItems.LastOrDefault();
            if (lastItem != null)
            {
                lastItem.BaseSumm = Convert.ToInt32(Math.Round(lastItem.BaseSumm + baseKop, 0));
                lastItem.PercentSumm = Convert.ToInt32(Math.Round(lastItem.PercentSumm + percentKop, 0));
            }

            result.Items = roundedItems;
        }

        /// <summary>
        /// определить не полные (не проведенные) платежи в графике
        /// </summary>
        public int GetLeftPeriods(PaymentGraphItem lastPayment)
        {
            // Counts the items after lastPayment in list order, or all unpaid items when
            // lastPayment is null.
            return GetLeftPeriodsItems(lastPayment).Count;
        }


        public List<PaymentGraphItem> GetLeftPeriodsItems(PaymentGraphItem lastPayment)
        {
            bool startAdd = false;
            var result = new List<PaymentGraphItem>();
            if (Items != null)
            {
                // With a given payment, every later item counts whether it is paid or not, and an
                // id not in Items gives an empty list. With null, only items whose OperationId is
                // 0 or below count.
                if (lastPayment != null)
                {
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (startAdd)
                        {
                            result.Add(Items[i]);
                        }
                        else if (Items[i].PaymentId == lastPayment.PaymentId)
                        {
                            startAdd = true;
                        }
                    }
                }
                else
                {
                    result.AddRange(Items.Where(x => x.OperationId <= 0));
                }
            }

            return result;
        }

        /// <summary>
        /// получить платеж по ID
        /// </summary>
        public PaymentGraphItem GetPayment(Guid paymentId)
        {
            return Items.Where(x => x.PaymentId == paymentId).FirstOrDefault();
        }

        /// <summary>
        /// получить следующий платеж
        /// </summary>
        public PaymentGraphItem GetNextPayment(PaymentGraphItem currentPayment)
        {
            PaymentGraphItem graphItem = null;

            if (Items != null)
            {
                if (currentPayment != null)
                {
                    // The next payment must be unpaid and strictly later than currentPayment's
                    // date, so an unpaid item on the same date is not returned.
                    graphItem = Items.Where(x => x.OperationId <= 0 && x.PaymentDate > currentPayment.PaymentDate).FirstOrDefault();
                }
                else
                {
                    graphItem = Items.Where(x => x.OperationId <= 0).FirstOrDefault();
                }
                
            }

            return graphItem;
        }

        public PaymentGraphItem GetNextPaymentFromList(PaymentGraphItem currentPayment)
        {
            PaymentGraphItem graphItem = null;

            if (Items != null)
            {
                if (currentPayment != null)
                {
                    // Unlike GetNextPayment, paid items are returned as well.
                    graphItem = Items.Where(x => x.PaymentDate > currentPayment.PaymentDate).FirstOrDefault();
                }
                else
                {
                    graphItem = Items.FirstOrDefault();
                }

            }

            return graphItem;
        }

        public PaymentGraphItem GetPreviousPayment(PaymentGraphItem currentPayment)
        {
            PaymentGraphItem graphItem = null;

            if (Items != null)
            {
                // Returns the item just before the one with currentPayment's id; the first item,
                // or an id that is not found, gives null.
                bool find = false;
                foreach(var it in Items)
                {
                    if(it.PaymentId == currentPayment.PaymentId)
                    {
                        find = true;
                        break;
                    }
                    graphItem = it;
                }

                if (!find)
                    graphItem = null;
            }

            return graphItem;
        }
        /// <summary>
        /// получить все платежи которые необходимо было провести по графику на дату
        /// </summary>
        public List<PaymentGraphItem> GetRequiredPaymentsByDate(DateTime? factPaymentDate)
        {
            List<PaymentGraphItem> result = new List<PaymentGraphItem>();

            if (Items != null)
            {
                var firstDate = OBBELOR.Libs.DateTime2.MinSystemDate;

                // With no date the current local day is used; a supplied date is used together
                // with its time part.
                if (factPaymentDate == null)
                {
                    firstDate = DateTime.Now.Date;
                }
                else
                {
                    firstDate = factPaymentDate.Value;
                }

                // Returns the unpaid items due on or before the date. When there are none, the
                // nearest unpaid item is returned alone, so the list is empty only when nothing is
                // left to pay or Items is null.
                result = Items.Where(x =>
                    x.OperationId <= 0 &&
                    x.PaymentDate <= firstDate).ToList();

                if(result.Count == 0 && NearestPayment != null)
                {
                    result = new List<PaymentGraphItem>();
                    result.Add(NearestPayment);
                }
            }

            return result;
        }

        /// <summary>
        /// получить все просроченные платежи на дату
        /// </summary>
        public List<PaymentGraphItem> GetOverduePaymentsByDate(DateTime? factPaymentDate)
        {
            List<PaymentGraphItem> result = new List<PaymentGraphItem>();

            var requiredPayments = GetRequiredPaymentsByDate(factPaymentDate);
            if (requiredPayments.Count > 0)
            {
                var date = OBBELOR.Libs.DateTime2.MinSystemDate;

                if (factPaymentDate == null)
                {
                    date = DateTime.Now.Date;
                }
                else
                {
                    date = factPaymentDate.Value;
                }

                // Overdue means strictly earlier than the date: an item due on the date itself, or
                // a future item added as the fallback, is required but not overdue.
                result = requiredPayments.Where(x => x.PaymentDate < date).ToList();
            }

            return result;
        }
        #region Properties
        /// <summary>
        /// ближайший не проведенный платеж
        /// </summary>
        [JsonIgnore]
        public PaymentGraphItem NearestPayment
        {
            get
            {
                PaymentGraphItem graphItem = null;

                if (Items != null && Items.Count > 0)
                {
                    // The first unpaid item in list order, wherever paid items sit around it.
                    graphItem = Items.Where(x => x.OperationId <= 0).FirstOrDefault();
                }

                return graphItem;
            }
        }

        /// <summary>
        /// получить последний проведенный платеж по договору
        /// </summary>
        [JsonIgnore]
        public PaymentGraphItem LastClosedPayment
        {
            get
            {
                PaymentGraphItem graphItem = null;

                if (Items != null && Items.Count > 0)
                {
                    // The last paid item in list order, even when unpaid items come before it.
                    graphItem = Items.Where(x => x.OperationId > 0).LastOrDefault();
                }

                return graphItem;
            }
        }

        /// <summary>
        /// получить последний платеж в графике - для определения сальдо и срока действия договора
        /// </summary>
        [JsonIgnore]
        public PaymentGraphItem LastPayment
        {
            get
            {
                PaymentGraphItem graphItem = null;

                if (Items != null && Items.Count > 0)
                {
                    graphItem = Items.LastOrDefault();
                }

                return graphItem;
            }
        }

        /// <summary>
        /// оставшаяся к оплате сумма процентов
        /// </summary>
        [JsonIgnore]
        public decimal PercentSumBalance
        {
            get
            {
                decimal balanceSumm = 0;
                if (Items != null)
                {
                    balanceSumm = Items.Where(x => x.OperationId <= 0).Sum(x => x.ToPaymentPercentSum);
                }
                return balanceSumm;
            }
        }

        /// <summary>
        /// оставшаяся к оплате основная сумма
        /// </summary>
        [JsonIgnore]
        public decimal BaseSummBalance
        {
            get
            {
                decimal balanceSumm = 0;
                if (Items != null && Items.Count > 0)
                {
                    // A constant-saldo graph carries its body in the last item's Saldo, so that
                    // value is the body still owed. Other graphs add up the body still due on
                    // their unpaid items.
                    if (!GraphSettings.IsContantSaldoGraph)
                    {
                        balanceSumm = Items.Where(x => x.OperationId <= 0).Sum(x => x.ToPaymentBaseSum);
                    }
                    else if (LastPayment != null)
                    {
                        balanceSumm = LastPayment.Saldo;
                    }
                }
                return balanceSumm;
            }
        }

        [JsonIgnore]
        public decimal RealPercent
        {
            get
            {
                return Math.Round(CommonTools.GetPercent(GraphSettings.Summ, BeginTotalPercentSumm), 3);
            }
        }

        /// <summary>
        /// все оплаченные платежи
        /// </summary>
        [JsonIgnore]
        public List<PaymentGraphItem> PaidPays
        {
            get
            {
                if(Items != null)
                    return Items.Where(x => x.OperationId > 0).ToList();

                return new List<PaymentGraphItem>();
            }
        }

        /// <summary>
        /// сумма всех уплаченных процентов
        /// </summary>
        [JsonIgnore]
        public decimal PaidPercentSum
        {
            // These sums read FactPayments only, so partial amounts recorded on items themselves
            // are not included.
            get { return FactPayments.Where(x => !x.IsPreviousVersionPayment).Sum(x => x.TotalPercentSum); }
        }

        /// <summary>
        /// все оплаченные в счет основного долга
        /// </summary>
        [JsonIgnore]
        public decimal PaidBaseSum
        {
            get { return FactPayments.Where(x => !x.IsPreviousVersionPayment).Sum(x => x.TotalBaseSumm); }
        }

        /// <summary>
        /// все оплаченные доп суммы
        /// </summary>
        [JsonIgnore]
        public decimal PaidOtherSum
        {
            get { return FactPayments.Where(x => !x.IsPreviousVersionPayment).Sum(x => x.InputSumms.TotalSum); }
        }
        #endregion

        #region overrried
        /// <summary>
        /// описание класса
        /// </summary>
        public override string ClassDescription
        {
            get { return "График платежей"; }
        }

        /// <summary>
        /// пустой объект или нет
        /// </summary>
        public override bool IsEmpty
        {
            get { return false; }
        }

        /// <summary>
        /// корректный объект или нет
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// короткое значение
        /// </summary>
        public override string ShortValue
        {
            // Empty when no unpaid item is left.
            get { return NearestPayment == null ? "" : NearestPayment.ShortValue; }
        }


        /// <summary>
        /// получение всех значений
        /// </summary>
        public override FieldGroup GetFieldsValues()
        {
            return null;
        }

        /// <summary>
        /// установка значений полей из группы полей
        /// </summary>
        public override void SetFieldsValues(FieldGroup group)
        {

        }
        #endregion

        #region дополнительные функции

        public PaymentGraphItem GetNearestPaymentItem(DateTime date)
        {
            // Returns the first item due on or after the start of date's day, paid or not.
            return Items.Where(x => x.PaymentDate >= date.Date).FirstOrDefault();
        }

        /// <summary>
        /// Adds the full percent of every item due on or before date. For the first later item, it
        /// adds a part when that item's interval began before date, and then stops. The part is the
        /// per-day percent, rounded to 2 places, times the days since IntervalBeginDate, rounded to
        /// whole days: 3000 over 30 days with 10 days passed gives 1000. With calByPeriod the
        /// started item counts in full.
        /// </summary>
        public decimal CalculatePercentsForDate(DateTime date, bool calByPeriod = false)
        {
            decimal result = 0;

            foreach(var it in Items)
            {
                if (it.PaymentDate <= date)
                {
                    result += it.PercentSumm;
                }
                else if (it.IntervalBeginDate < date)
                {
                    if(!calByPeriod)
                    {
                        var dayPercent = Math.Round(it.PercentSumm / it.CountDays, 2);
                        result += dayPercent * Convert.ToInt32((date - it.IntervalBeginDate).TotalDays);
                    }
                    else
                    {
                        result += it.PercentSumm;
                    }

                    break;
                }
                else
                    break;
            }

            return Math.Round(result, 2);
        }

        /// <summary>
        /// посчитать проценты за период дат пени
        /// </summary>
        /// <param name="beginDate">дата начала расчета пени, входит в расчет</param>
        /// <param name="endDate">дата окончания расчета пени, не входит в расчет</param>
        public decimal GetPercentSumForPeriod(DateTime beginDate, DateTime endDate, out DateTime periodDate)
        {
            // For each item, adds the part of its percent that falls between beginDate and
            // endDate, using the per-day percent rounded to 2 places, or the whole percent when
            // CountDays is 0. Four overlaps are handled: the item wholly inside the range, the
            // range inside the item, the item ending inside the range and the item starting inside
            // it. periodDate becomes the end of the last overlap found. The result is rounded to 2
            // places, then to whole units when CalculateWithKop is off.
            periodDate = OBBELOR.Libs.DateTime2.MinSystemDate;
            decimal result = 0;

            foreach (var it in Items)
            {
                decimal DayPercent = 0;
                if (it.CountDays > 0)
                {
                    DayPercent = Math.Round(it.PercentSumm / it.CountDays, 2);
                }
                else
                {
                    DayPercent = it.PercentSumm;
                }

                if ((it.IntervalBeginDate >= beginDate && it.PaymentDate <= endDate))
                {
                    periodDate = it.PaymentDate;
                    result += it.PercentSumm;
                }
                else if (it.IntervalBeginDate <= beginDate && it.PaymentDate >= endDate)
                {
                    result += DayPercent * Convert.ToInt32(((endDate - beginDate).TotalDays));
                    periodDate = endDate;
                }
                else if (it.IntervalBeginDate <= beginDate && it.PaymentDate <= endDate && it.PaymentDate >= beginDate)
                {
                    result += DayPercent * Convert.ToInt32(((it.PaymentDate - beginDate).TotalDays));
                    periodDate = it.PaymentDate;
                }
                else if(it.IntervalBeginDate >= beginDate && it.IntervalBeginDate <= endDate && it.PaymentDate >= endDate)
                {
                    result += DayPercent * Convert.ToInt32(((endDate - it.IntervalBeginDate).TotalDays));
                    periodDate = endDate;
                }
            }

            result = Math.Round(result, 2);

            if (!GraphSettings.CalculateWithKop)
            {
                result = Math.Round(result, 0);
            }

            return result;
        }

        #endregion

        #region  методы для расчета УРСВ

        public double DiscountRate { get; set; }

        /// <summary>
        /// Turns the cash flow into discounting items. The opening outflow is replaced by the
        /// negative collateralCost and the items are sorted by date. For a closed contract, items
        /// after the closing day are removed and their sums added to the last remaining item when
        /// more than one remains. Year-end items with a zero sum are then inserted where a payment
        /// is followed by one in the next calendar year, unless that payment falls on its month's
        /// last day.
        /// </summary>
        public List<DiscountFlowItem> GetDicountFlow(Operation closedOperation, decimal collateralCost)
        {
            var result = GetCashFlow(closedOperation).Select(x => new DiscountFlowItem() { PaymentDate = x.PaymentDate, Sum = x.Sum, BeginPeriodDate = x.BeginPeriodDate }).ToList();
            if (result != null && result.Count > 0)
            {
                result[0].Sum = collateralCost * -1;
                result = result.OrderBy(x => x.PaymentDate).ToList();

                if (closedOperation != null)
                {
                    decimal summForAdd = 0;
                    List<DiscountFlowItem> closeItems = new List<DiscountFlowItem>();
                    foreach (var it in result)
                    {
                        if (it.PaymentDate > closedOperation.AccountingDate.Date)
                        {
                            closeItems.Add(it);
                        }
                    }

                    if (closeItems.Count > 0)
                    {
                        foreach (var it in closeItems)
                        {
                            summForAdd += it.Sum;
                            result.Remove(it);
                        }

                        if (result.Count > 1)
                        {
                            result.Last().Sum += summForAdd;
                        }
                    }
                }

                //вставляем 31 декабря после каждого платежа, если его нет
                int i = 0;
                // The loop reads result[0] before its first check, so it relies on the count check
                // above. An insertion also advances i past the new item.
                do
                {
                    var it = result[i];
                    if (i + 1 < result.Count)
                    {
                        var nextIt = result[i + 1];
                        if (it.PaymentDate.Year + 1 == nextIt.PaymentDate.Year && it.PaymentDate != DateTools.GetLastDayOfMonth(it.PaymentDate))
                        {
                            var newDiscIt = new DiscountFlowItem();
                            newDiscIt.PaymentDate = new DateTime(it.PaymentDate.Year, 12, 31);
                            newDiscIt.BeginPeriodDate = it.PaymentDate.AddDays(1);
                            newDiscIt.Sum = 0;
                            result.Insert(i + 1, newDiscIt);
                            i++;

                            if (i+1 < result.Count)
                            {
                                result[i + 1].BeginPeriodDate = newDiscIt.PaymentDate.AddDays(1);
                            }

                        }
                    }
                    i++;
                }
                while (i < (result.Count - 1));
            }

            //исправляем даты начала нового периода
            if (result != null && result.Count > 1)
            {
                // Items from index 2 on begin the day after the previous item. Index 1 begins on
                // the opening item's date itself.
                DiscountFlowItem prevItem = null;
                for (int i = 1; i < result.Count; i++)
                {
                    if (i == 1)
                    {
                        prevItem = result[i];
                    }
                    else
                    {
                        result[i].BeginPeriodDate = prevItem.PaymentDate.AddDays(1);
                        prevItem = result[i];
                    }
                }

                if (result.Count > 1)
                {
                    result[1].BeginPeriodDate = result[0].PaymentDate;
                }
            }

            return result;
        }

        /// <summary>
        /// получить cash flow
        /// </summary>
        public List<CashFlowItem> GetCashFlow(Operation contractClosedOperation)
        {
            // Starts with the loan as a negative amount on OpenedDate, then adds each printed
            // item's TotalSumm, with EndPaymentPeriodDate as the original date unless it is still
            // MinSystemDate. PrintedGraphVersion is read on each use, which for constant-saldo
            // graphs means a new clone on every access.
            var result = new List<CashFlowItem>();

            result.Add(new CashFlowItem() { PaymentDate = GraphSettings.OpenedDate, Sum = -1 * GraphSettings.Summ });

            if (contractClosedOperation == null)
            {
                foreach (var it in PrintedGraphVersion.Items)
                {
                    var item = new CashFlowItem() { PaymentDate = it.PaymentDate, Sum = it.TotalSumm };
                    item.OriginalPaymentDate = it.EndPaymentPeriodDate;
                    item.BeginPeriodDate = it.IntervalBeginDate;

                    if (item.OriginalPaymentDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                        item.OriginalPaymentDate = item.PaymentDate;

                    result.Add(item);
                }
            }
            else
            {
                // For a closed contract the flow stops at the graph item matching the last payment
                // item of the latest fact payment that has items. That entry carries the payment
                // item's TotalSumm plus the remaining saldo, plus its BaseSumm for constant-saldo
                // graphs, and is dated on the last fact payment's date. Without fact payments, the
                // whole repayment is one entry of the closing operation's Sum on its day.
                if(PrintedGraphVersion.FactPayments != null && PrintedGraphVersion.FactPayments.Count > 0)
                {
                    var lastFactPayment = PrintedGraphVersion.FactPayments.Last();
                    PaymentGraphItem lastItemInGraph = null;

                    for (int pi = PrintedGraphVersion.FactPayments.Count - 1; pi >= 0; pi--)
                    {
                        var fp = PrintedGraphVersion.FactPayments[pi];
                        if (fp.PaymentItems != null && fp.PaymentItems.Count > 0)
                        {
                            lastItemInGraph = fp.PaymentItems.Last();
                            break;
                        }
                    }

                    // Fact payments exist, but none of them lists a payment item, so the closing
                    // point cannot be placed in the flow and the method throws.
                    if (lastItemInGraph != null)
                    {
                        foreach (var it in PrintedGraphVersion.Items)
                        {
                            var item = new CashFlowItem() { PaymentDate = it.PaymentDate, Sum = it.TotalSumm };
                            item.OriginalPaymentDate = it.EndPaymentPeriodDate;
                            item.BeginPeriodDate = it.IntervalBeginDate;

                            if (item.OriginalPaymentDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                                item.OriginalPaymentDate = item.PaymentDate;

                            result.Add(item);

                            if (it.PaymentId == lastItemInGraph.PaymentId)
                            {
                                //последний оплаченный платеж включает остаток сальдо
                                var saldo = it.Saldo;
                                if (GraphSettings.IsContantSaldoGraph)
                                {
                                    saldo += it.BaseSumm;
                                }

                                item.Sum = lastItemInGraph.TotalSumm + saldo;
                                item.PaymentDate = lastFactPayment.PaymentDate;
                                break;
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("ошибка получения денежного потока для графика платежей: не удалось получить элемент lastItemInGraph");
                    }
                }
                else
                {
                    var item = new CashFlowItem() { PaymentDate = contractClosedOperation.AccountingDate.Date, Sum = Convert.ToDecimal(contractClosedOperation.Sum) };
                    item.OriginalPaymentDate = contractClosedOperation.AccountingDate.Date;
                    item.BeginPeriodDate = contractClosedOperation.AccountingDate.Date;
                    result.Add(item);
                }
            }

            return result;
        }


        #endregion

        #region methods

        /// <summary>
        /// удалить всю информацию об объекте
        /// </summary>
        public override void Clear()
        {
            // Drops the settings and items and zeroes PSK. FactPayments, KassaPayment and the
            // opening totals keep their values, and any later call that reads GraphSettings needs
            // new settings first.
            GraphSettings = null;
            Items = new List<PaymentGraphItem>();
            PSK = 0;
        }

        /// <summary>
        /// удаление информации об объекте
        /// </summary>
        public override bool Remove(SqlTransaction tran = null)
        {
            // Removal only clears the in-memory object and reports success; nothing here touches
            // the database.
            Clear();
            return true;
        }

        #endregion
    }
}
