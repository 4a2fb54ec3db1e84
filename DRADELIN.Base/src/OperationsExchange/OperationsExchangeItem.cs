/*
 * Models a working shift (an "operations exchange") for one branch, records its open/close times
 * and lock state, and keeps a per-source breakdown of money as a JSON list in the inherited
 * _description field. RecalcExchange is the central path. It calls CalculateExchangeValues, which
 * clones the stored breakdown, drops sources the branch can no longer use, adds sources found in
 * the shift's payments and sums their movements. It then sets opening balances, persists through
 * UpdateTask and clears the recalc flag on linked tasks. Payments, calculations and operations are
 * loaded lazily through factory classes and cached until RecalcExchange or RefreshValues resets
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.WPF.Utils.Annotations;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;

namespace DRADELIN.Base.OperationsExchange
{
    public class OperationsExchangeItem : SmartTask, IBaseObject, IBaseObject<long>
    {
        //поля 

        protected List<SumInfo> _exchangeValues;

        /// <summary>
        /// Persisted with the other lock fields; MinSystemDate is the "not set" value used
        /// throughout this class.
        /// </summary>
        public DateTime LockedTime { get; set; } = DateTime2.MinSystemDate;

        public String LockedUser { get; set; } = "";

        private string _filialTitle;

        /// <summary>
        /// Persisted as 1/0; RecalcExchange sets it to false before saving.
        /// </summary>
        private bool _needRecalcOperationsExchange;

        /// <summary>
        /// Lazy caches behind Payments, Calculations and Operations; null forces a reload on next
        /// access.
        /// </summary>
        protected List<PayTask> _payments;

        protected List<CalculationInfo> _calculations;

        protected List<Operations.Operation> _operations;

        /// <summary>
        /// MinSystemDate in these three means "not set"; ItemState and RecalcExchange test against
        /// it, so other defaults would change the derived state.
        /// </summary>
        protected DateTime _previousClosedTime = DateTime2.MinSystemDate;
        protected DateTime _openedTime = DateTime2.MinSystemDate;
        protected DateTime _closedTime = DateTime2.MinSystemDate;

        //конструкторы

        public OperationsExchangeItem()
        {
        }

        public OperationsExchangeItem(long id) : base(id)
        {
           
        }

        public OperationsExchangeItem(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public OperationsExchangeItem(OBBELOR.Libs.Services.Tasks.Task task) : base(task)
        {
        }

        //публичные методы

        public void ReopenExchange(IDbTransaction transaction)
        {
            // The change runs through TransactionHelper.InTransaction with the caller's
            // transaction passed along, and UpdateTask gets the SqlTransaction it supplies.
            TransactionHelper.InTransaction((IDbTransaction t) =>
            {
                // Resetting ClosedTime to MinSystemDate is what turns ItemState back to Opened,
                // provided OpenedTime is set.
                ClosedTime = DateTime2.MinSystemDate;
                if (!UpdateTask((SqlTransaction)t))
                {
                    throw new Exception("ошибка фиксации изменений в оъекте операционной смены");
                }
            }, transaction);
        }

        /// <summary>
        /// Persisted as an int; in RecalcExchange it selects which link column on a2_tasks is
        /// cleared, and only Operations and CashPoint are accepted there.
        /// </summary>
        public OperationsExchangeTypes ExchangeType { get; set; }

        /// <summary>
        /// пересчитывает состав суммы смены
        /// </summary>
        public void RecalcExchange(OperationsExchangeItem previous, [NotNull] IDbTransaction transaction)
        {
            // A transaction is required because the balance queries, UpdateTask and the link
            // update below all cast and use it.
            if (transaction == null)
            {
                throw new ArgumentNullException("не задана транзакция");
            }

            // No filter is passed, so opening sums from the clone are kept here and then
            // overwritten in the loop below.
            var newExchangeValues = CalculateExchangeValues(null, transaction); // получаем значения по движениям за смену

            foreach (var sumInfo in newExchangeValues) // разносим баланс
            {
                SourceObject source = SourcesManager.GetSourceByCode(sumInfo.SourceCode);

                // A shift with a real previous close opens with each source's balance as of that
                // moment; a first-ever shift opens at zero.
                if (PreviousClosedTime > DateTime2.MinSystemDate) // если это не первоначальное открытие
                {
                    String msg;
                    // GetBalance is called once per source, for this branch only and with no
                    // company filter.
                    sumInfo.OpenedSum =
                    Convert.ToDecimal(
                            new PaymentItemsFactory().GetBalance(
                            PreviousClosedTime,
                            new List<long>() { FilialId },
                            null,
                            source,
                            MoneyDirection.Undefined,
                            -1,
                            null,
                            transaction,
                            out msg));
                }
                else
                {
                    sumInfo.OpenedSum = decimal.Zero;
                }

                // Reset for every source, so a source that is missing from the previous shift
                // keeps a difference of zero.
                sumInfo.DifferenceOpenedSum = decimal.Zero;
                
            }

            if (previous !=
                null) // проходим по значениям прошлой смены, чтобы получить разницу каждого источника между завершением предыдущей смены и окончанием текущей
            {
                // Example: if this shift opens a source at 1000 and the previous shift's Balance
                // for the same code was 950, DifferenceOpenedSum becomes 50, which shows a
                // movement recorded between the two shifts.
                foreach (var prevSum in previous.ExchangeValues)
                {
                    SumInfo newSum = newExchangeValues.FirstOrDefault(x => x.SourceCode == prevSum.SourceCode);
                    if (newSum != null)
                    {
                        newSum.DifferenceOpenedSum = newSum.OpenedSum - prevSum.Balance;
                    }
                }
            }

            // Assigning through the property rather than the field also rewrites _description as
            // JSON, so the serialized text matches the new list before UpdateTask runs.
            ExchangeValues = newExchangeValues;

            NeedRecalcOperationsExchange = false;

            // UpdateTask runs before the link update below. If the exchange type is unsupported,
            // the exception comes after this write, so the caller's transaction decides whether
            // the write is kept.
            if (!UpdateTask((SqlTransaction)transaction))
            {
                throw new Exception("ошибка обновления операционной смены");
            }
            
            string sqlUpdLinks = "";
            // Linked tasks (objectType 0) point at a shift through a different column for each
            // exchange type, so the column is picked here.
            switch (ExchangeType)
            {
                case OperationsExchangeTypes.Operations:
                    sqlUpdLinks =
                        @"update a2_tasks set needRecalcOperationsExchange = 0 where objectType = 0 and operationsExchangeId = @id";
                    break;
                case OperationsExchangeTypes.CashPoint:
                    sqlUpdLinks =
                        @"update a2_tasks set needRecalcOperationsExchange = 0 where objectType = 0 and cachExchangeId = @id";
                    break;
                default:
                    throw new Exception("тип операционной смены не поддерживается");
            }

            // Runs on the caller's connection and transaction, so it commits or rolls back
            // together with the shift update.
            new SqlCommand(sqlUpdLinks)
            {
                Connection = (SqlConnection)transaction.Connection,
                Transaction = (SqlTransaction)transaction,
                Parameters = { new SqlParameter("@id", Id) }
            }.ExecuteNonQuery();

            // Cached lists are dropped so the next read of Payments, Calculations or Operations
            // reloads data that matches the recalculated values.
            _payments = null;
            _calculations = null;
            _operations = null;
        }

      
        public List<SourceObject> Sources
        {
            get
            {
                // Order follows ExchangeValues, which the getter sorts by SourceOrder. Codes that
                // SourcesManager no longer resolves are dropped.
                if (ExchangeValues != null)
                {
                    return ExchangeValues.Select(
                        x => SourcesManager.GetSourceByCode(x.SourceCode)).Where(x=> x!=null).ToList();
                }
                return new List<SourceObject>();
            }
        }

        public List<PayTask> GetOverExchangePayments(OperationsExchangeFilter filter, IDbTransaction tran)
        {
            // Keeps only payments of the shift whose accounting date is earlier than the shift's
            // opening time.
            return GetPayments(filter, tran).Where(x => x.AccountingDate < OpenedTime).ToList();
        }

    /// <summary>
    /// получает состав суммы смены (есля не передан объект фильтр)
    /// </summary>
        public List<SumInfo> CalculateExchangeValues(OperationsExchangeFilter filter, IDbTransaction tran)
        {
            // When ExchangeValues is null the method returns this empty list without querying
            // payments; the getter itself supplies an empty list when no JSON is stored.
            var newExchangeValues = new List<SumInfo>();

            if (ExchangeValues != null) // для актуальных значений значений
            {
                // Cloning leaves the stored list untouched, so the caller can compare or discard
                // the result before assigning it back.
                newExchangeValues = ExchangeValues.Select(x => x.Clone()).ToList(); // только открытый баланс переносим без изменений, движения корректируем по движениям


                // Removals are collected first and applied afterwards, because removing from
                // newExchangeValues while iterating it would throw.
                var removeSources = new List<SumInfo>();
                foreach (var info in newExchangeValues) // проверяем, что источник доступен для филиала по маршруту или по источнику. На случай, если изменили маршрут, движения допроводятся в источник по маршруту, а несколько строк остается
                {
                    SourceObject source = SourcesManager.GetSourceByCode(info.SourceCode);
                    if (source == null)
                    {
                        removeSources.Add(info);
                    }
                    else if (!source.IsEnableForFilial(FilialId))
                    {
                        removeSources.Add(info);
                    }
                }

                foreach (var sumInfo in
                    removeSources) // удаляем значения по источникам, по которым нет доступа  (на случай изменения маршрутов проведения платежей)
                {
                    newExchangeValues.Remove(sumInfo);
                }

                // A null result from the payment factory is treated as a failure and raises the
                // exception in the else branch, instead of yielding zero sums.
                List<PayTask> exchangePayments = GetPayments(filter, tran);
                if (exchangePayments != null)
                {
                    // Each source code that has payments but no entry gets one appended. For
                    // example, with existing entries at orders 0 and 1, a new source receives
                    // SourceOrder 2, which keeps it last after the getter's sort.
                    foreach (var sourceCode in exchangePayments.GroupBy(x => x.SourceTypeId)) // проверяем, все ли источники есть
                    {
                        if (newExchangeValues.Count(x => x.SourceCode == sourceCode.Key) == 0)
                        {
                            SourceObject source = SourcesManager.GetSourceByCode(sourceCode.Key);
                            if (source != null)
                            {
                                if (source.IsEnableForFilial(FilialId)) // только если источник доступен филиалу
                                {
                                    newExchangeValues.Add(new SumInfo()
                                    {
                                        SourceCode = source.Code,
                                        SourceName = source.Title,
                                        SourceOrder = newExchangeValues.Count
                                    });
                                }
                            }
                        }
                    }

                    // All three sums are recomputed from the payments for every entry, so old
                    // movement figures from the clone never survive. OperationsSum covers all
                    // directions, while In and Out cover only their own direction.
                    foreach (var si in newExchangeValues) // разносим движения по источникам
                    {
                        si.OperationsSum =
                            Convert.ToDecimal(
                                exchangePayments.Where(x => x.SourceTypeId == si.SourceCode).PaymentsSum());
                        si.OperationsSumIn = Convert.ToDecimal(exchangePayments.Where(x => x.SourceTypeId == si.SourceCode && x.Direction == MoneyDirection.In).PaymentsSum());
                        si.OperationsSumOut = Convert.ToDecimal(exchangePayments.Where(x => x.SourceTypeId == si.SourceCode && x.Direction == MoneyDirection.Out).PaymentsSum());
                    }

                    // One entry, the last one, is removed for each duplicated source code, so
                    // earlier rows keep their place in the order.
                    List<long> additionalSources = new List<long>();
                    foreach (
                        var sumInfos in
                        newExchangeValues.GroupBy(x =>
                            x.SourceCode)) // собираем ключи содержщие дубликаты (для безопасности при удалении дублей значений по источникам)
                    {
                        if (sumInfos.Count() > 1)
                        {
                            additionalSources.Add(sumInfos.First().SourceCode);
                        }
                    }

                    foreach (var key in
                        additionalSources) // начинаем удлаять дубли по ключу с начала (для сохранения порядка)
                    {
                        SumInfo last = newExchangeValues.Last(x => x.SourceCode == key);
                        newExchangeValues.Remove(last);
                    }

                    if (filter != null)
                    {
                        // With a company filter, opening sums are replaced by that company's
                        // balance at this shift's opening time, for this branch only. Without the
                        // filter the cloned opening sums stand.
                        if (filter.CompanyId > 0)
                        {
                            foreach (var exchangeValue in newExchangeValues)
                            {
                                String msg;
                                exchangeValue.OpenedSum = 
                                Convert.ToDecimal(
                                new PaymentItemsFactory().GetBalance(
                                    OpenedTime,
                                    new List<long>() { FilialId },
                                    new List<long>() {filter.CompanyId},
                                    SourcesManager.GetSourceByCode(exchangeValue.SourceCode),
                                    MoneyDirection.Undefined,
                                    -1,
                                    null,
                                    tran,
                                    out msg));
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("ошибка получения платежей операционной смены");
                }
            }
            return newExchangeValues;
        }

        public bool IsLocked { get; set; }

        public List<SumInfo> GetCurrentExchangeValues(IDbTransaction tran)
        {
            var newExchangeValues = new List<SumInfo>();
            // Both an open shift and one never opened (state None) are recalculated live; only a
            // closed shift returns its stored snapshot.
            if (ItemState != OperationsExchangeStates.Closed) // если смена не закрыта
            {
                 newExchangeValues = CalculateExchangeValues(null, tran);
            }
           else
            {
                newExchangeValues = ExchangeValues;
            }

           
            return newExchangeValues;
        }

        public SumInfo GetExchangeSumInfo(SourceObject source, IDbTransaction tran)
        {
            SumInfo newSumInfo = null;
            // Returns null when nothing is stored or no entry matches the source's code. source
            // itself must not be null, since its Code is read.
            if (ExchangeValues != null)
            {
                newSumInfo = GetCurrentExchangeValues(tran).FirstOrDefault(x => x.SourceCode == source.Code);
            }
            return newSumInfo;
        }

        public List<SumInfo> ExchangeValues
        {
            get
            {
                // Parsed at most once until the cache is reset. The result is sorted by
                // SourceOrder, so consumers see a stable order whatever the order in the JSON.
                if (_exchangeValues == null)
                {
                    if (!String.IsNullOrWhiteSpace(_description))
                    {
                        _exchangeValues =
                            JsonConvert.DeserializeObject(_description, typeof (List<SumInfo>)) as List<SumInfo>;
                        _exchangeValues = _exchangeValues.OrderBy(x => x.SourceOrder).ToList();
                    }
                    else
                    {
                        _exchangeValues = new List<SumInfo>();
                    }
                }
                return _exchangeValues;
            }
            set
            {
                _exchangeValues = value;
                // Setting null stores an empty string, so the next read finds no JSON and returns
                // a fresh empty list instead of null.
                if (_exchangeValues == null)
                {
                    _description = "";
                }
                else
                {
                    _description = JsonConvert.SerializeObject(_exchangeValues);
                }
            }
        }

        /// <summary>
        /// This parameter set must stay in step with LoadAdditionalFields and
        /// UpdateAdditionalFields. Booleans go out as 1/0, and LoadAdditionalFields maps back to
        /// true only the value 1.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@previousClosedTime", _previousClosedTime);
            cmd.Parameters.AddWithValue("@openedTime", _openedTime);
            cmd.Parameters.AddWithValue("@closedTime", _closedTime);
            cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange?1:0);
            cmd.Parameters.AddWithValue("@ExchangeType", (int)ExchangeType);
            cmd.Parameters.AddWithValue("@IsLocked", IsLocked ? 1 : 0);
            cmd.Parameters.AddWithValue("@LockedUser", LockedUser);
            cmd.Parameters.AddWithValue("@LockedTime", LockedTime);
        }

        protected override string GetTableName()
        {
            // The table name comes from configuration rather than from the base class.
            return Config.TableName;
        }

        /// <summary>
        /// Reads the same columns that AddAdditionalFields and UpdateAdditionalFields write. The
        /// flags become true only for the value 1, and ExchangeType is cast straight from the
        /// stored int.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            _previousClosedTime = Convert.ToDateTime(reader["previousClosedTime"]);
            _openedTime = Convert.ToDateTime(reader["openedTime"]);
            _closedTime = Convert.ToDateTime(reader["closedTime"]);
            _needRecalcOperationsExchange = Convert.ToInt16(reader["needRecalcOperationsExchange"]) == 1;
            ExchangeType = (OperationsExchangeTypes)Convert.ToInt32(reader["ExchangeType"]);
            IsLocked = Convert.ToInt16(reader["IsLocked"]) == 1;
            LockedUser = reader["LockedUser"].ToString();
            LockedTime = Convert.ToDateTime(reader["LockedTime"]);
        }

        protected override void PostUpdate()
        {
            base.PostUpdate();
        }

        protected override void PreAdd()
        {
            base.PreAdd();
        }

        protected override void PreUpdate()
        {
            base.PreUpdate();
        }

        /// <summary>
        /// Same parameter list as AddAdditionalFields; any new persisted field has to be added to
        /// both and to LoadAdditionalFields.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@previousClosedTime", _previousClosedTime);
            cmd.Parameters.AddWithValue("@openedTime", _openedTime);
            cmd.Parameters.AddWithValue("@closedTime", _closedTime);
            cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange ? 1 : 0);
            cmd.Parameters.AddWithValue("@ExchangeType", (int)ExchangeType);
            cmd.Parameters.AddWithValue("@IsLocked", IsLocked ? 1 : 0);
            cmd.Parameters.AddWithValue("@LockedUser", LockedUser);
            cmd.Parameters.AddWithValue("@LockedTime", LockedTime);
        }

        //свойства

        public OperationsExchangeStates ItemState
        {
            // State comes only from the two timestamps: no opening time gives None, an opening
            // time with no closing time gives Opened, and anything else gives Closed.
            get
            {
                if (OpenedTime == DateTime2.MinSystemDate)
                {
                    return OperationsExchangeStates.None;
                }
                return ClosedTime == DateTime2.MinSystemDate
                    ? OperationsExchangeStates.Opened
                    : OperationsExchangeStates.Closed;
            }
        }

        public string FilialTitle
        {
            get
            {
                // Looked up once and cached; a later change of FilialId does not refresh the
                // title.
                if (_filialTitle == null)
                {
                    _filialTitle = FilialsFactory.GetFilialTitleFromBuffer(FilialId);
                }
                return _filialTitle;
            }
        }

        /// <summary>
        /// The branch id lives in the inherited _object1 field rather than in a field of its own;
        /// likewise the opener uses _ownerId/_ownerTitle and the closer uses
        /// _employeeId/_employeeTitle.
        /// </summary>
        public long FilialId
        {
            get { return _object1; }
            set { _object1 = value; }
        }

        public long OpenedUserId
        {
            get { return _ownerId; }
            set { _ownerId = value; }
        }

        public string OpenedUserName
        {
            get { return _ownerTitle; }
            set { _ownerTitle = value; }
        }

        public DateTime PreviousClosedTime
        {
            get { return _previousClosedTime; }
            set { _previousClosedTime = value; }
        }

        public DateTime OpenedTime
        {
            get { return _openedTime; }
            set { _openedTime = value; }
        }

        public long ClosedUserId
        {
            get { return _employeeId; }
            set { _employeeId = value; }
        }

        public string ClosedUserName
        {
            get { return _employeeTitle; }
            set { _employeeTitle = value; }
        }

        public DateTime ClosedTime
        {
            get { return _closedTime; }
            set { _closedTime = value; }
        }

        public bool NeedRecalcOperationsExchange
        {
            get => _needRecalcOperationsExchange;
            set { _needRecalcOperationsExchange = value; }
        }

        public List<PayTask> Payments
        {
            get
            {
                // Loaded on first read with no filter and no transaction; RecalcExchange clears
                // this cache and RefreshValues reloads it.
                if (_payments == null)
                {
                    _payments = GetPayments(null, null);
                }

                return _payments;
            }
        }

        /// <summary>
        /// Each call queries the factory again and does not touch the cached Payments list.
        /// </summary>
        public List<PayTask> GetPayments(OperationsExchangeFilter filter, IDbTransaction transaction)
        {
            return (new PaymentItemsFactory().GetOperationExchangePayments(this, filter, transaction));
        }

        public List<CalculationInfo> GetCalculations(IDbTransaction transaction)
        {
            return new CalculationItemsFactory().GetCalculationsOperationExchange(this, transaction);
        }

        public List<CalculationInfo> Calculations
        {
            get
            {
                // Same lazy pattern as Payments: loaded outside any transaction on first access.
                if (_calculations == null)
                {
                    _calculations = GetCalculations(null);
                }
                return _calculations;
            }
        }

      

        public List<Operations.Operation> Operations
        {
            get
            {
                // Same lazy pattern as Payments; GetOperations always queries anew.
                if (_operations == null)
                {
                    _operations = GetOperations(null, null);
                }
                return _operations;
            }
        }

        public List<Operations.Operation> GetOperations(OperationsExchangeFilter filter, IDbTransaction transaction)
        {
            return new OperationItemsFactory().GetForOperationExchange(this, filter, transaction);
        }

        #region интерфейсные 

        public long BaseObjectId => Id;

        public DateTime BaseObjectDate => CreationTime;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.OperationsExchange;

        /// <summary>
        /// Built from the id, the word " от " and OpenedTime formatted with
        /// Base.Config.DefaultTimeMediumFormat.
        /// </summary>
        public string BaseObjectName => Id + " от " +  OpenedTime.ToString(Base.Config.DefaultTimeMediumFormat);

        #endregion

        /// <summary>
        /// Reloads the three lists at once inside the given transaction. It clears the parsed
        /// breakdown so the next ExchangeValues read parses _description again.
        /// </summary>
        public void RefreshValues(IDbTransaction transaction)
        {
            _payments = GetPayments(null, transaction);
            _calculations = GetCalculations(transaction);
            _operations = GetOperations(null, transaction);
            _exchangeValues = null;
        }
    }
}
