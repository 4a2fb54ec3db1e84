/*
 * Keeps one payment record and moves it to and from a database row through the SmartTask base
 * class. LoadAdditionalFields maps reader columns onto fields, and AddAdditionalFields and
 * UpdateAdditionalFields bind the same values back as SQL parameters, so the three must list the
 * same columns. SetDirectionSum and SetPaymentSum set the amount and then derive direction,
 * bonuses and partner accrual from it. Assigning Direction or CategoryId re-derives the profit
 * classification from the cached category. UpdatePayment and DeletePayment wrap the base save and
 * delete with bookkeeping on the payment's operations exchange, all inside the caller's
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using OBBELOR.Libs.Text;
using Newtonsoft.Json;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Money;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Images.Dom;

namespace DRADELIN.Base.Payments
{
    public class PayTask : SmartTask, IMoney, IBaseObject, IBaseObject<long>, IFlags, IFilialHolder, IUpdateable
    {
        #region Поля
        /// <summary>
        /// Parsed copy of the flags, built on first read of Flags from FlagsString. While it is
        /// null the list has not been parsed yet.
        /// </summary>
        protected List<FlagInfo> _flags;
        protected string FlagsString { get; set; } = "";

        public string Annotation { get; set; } = "";

        /// <summary>
        /// Defaults to -1 until a row is loaded or a caller assigns it; the value is persisted
        /// as-is in LinkedWorkerId.
        /// </summary>
        public long LinkedWorkerId { get; set; } = -1;
        public string LinkedWorkerName { get; set; } = "";
        public string PartnerName { get; set; } = "";
        /// <summary>
        /// Date properties here start at DateTime2.MinSystemDate rather than DateTime.MinValue.
        /// That is the same floor the parameter writers clamp the slave-object dates to.
        /// </summary>
        public DateTime BonusBeforeDate { get; set; } = DateTime2.MinSystemDate;
        public DateTime BonusCancelationDate { get; set; } = DateTime2.MinSystemDate;
        public string KpiManagerName { get; set; } = "";
        public string KpiManagerName_2 { get; set; } = "";
        public string KpiManagerName_3 { get; set; } = "";
        public string OpenedContractManagerName { get; set; } = "";
        public string SignContractManagerName { get; set; } = "";
        public string RequestCreatorManagerName { get; set; } = "";
        public string FirstPaymentManagerName { get; set; } = "";

        public ClientLegalStatusTypes ClientLegalStatus { get; set; } = ClientLegalStatusTypes.None;
        public ClientLoyaltyStatusTypes ClientLoyaltyStatus { get; set; } = ClientLoyaltyStatusTypes.None;

        /// <summary>
        /// Quantity stored in the itemsCount column and exposed through Amount, with _amountTitle
        /// (itemsCountTitle) as its label.
        /// </summary>
        protected decimal _amount;
        protected string _amountTitle = "";

        /// <summary>
        /// Stored in the cachExchangeId column and exposed as CashExchangeId; -1 is the unset
        /// default.
        /// </summary>
        protected long _cachExchangeId = -1;
        protected long _companyId;
        /// <summary>
        /// Id of the operations exchange the payment is attached to. UpdatePayment compares it with
        /// the currently opened exchange, and DeletePayment uses it to mark that exchange for
        /// recalculation. Values of zero or less are treated as "no exchange" by both.
        /// </summary>
        protected long _operationsExchangeId = -1;

        public DateTime CalculationAccountDate { get; set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// Persisted in the docNumber column; PaymentOperationId reads and writes it.
        /// </summary>
        protected long _paymentOperationId;
        protected long _payOrderId;
        protected long _calculationId;

        protected string _imprestUserName = "";

        public DateTime AccountingDate { get; set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// Opaque string round-tripped through the someObjectId column; nothing in this class
        /// interprets it.
        /// </summary>
        public string SomeObjectId { get; set; } = "";
        /// <summary>
        /// The FirstSlaveObject* members hold a flattened copy of the first linked object. They are
        /// filled by SetFirstObject or by loading, and FirstSlaveObject rebuilds a proxy from them
        /// on each read. In the row they map to dogId, baseObjectType, dogovorStringNumber,
        /// SlaveObjectCode1/2, familyTypeCode and docPackTypeCode.
        /// </summary>
        public string FirstSlaveObjectName { get; private set; } = "";
        public string FirstSlaveObjectCode1 { get; private set; } = "";
        public string FirstSlaveObjectCode2 { get; private set; } = "";
        public string FirstSlaveObjectDescriptor1 { get; set; } = "";
        public string FirstSlaveObjectDescriptor2 { get; set; } = "";

        public DateTime FirstSlaveObjectDate { get; private set; } = DateTime2.MinSystemDate;
        /// <summary>
        /// Loaded from LinkedObjectName and written back unchanged; LinkedObjectId and
        /// LinkedObjectType are handled the same way.
        /// </summary>
        public string LinkedObjectName { get; private set; } = "";
        /// <summary>
        /// Flattened copy of the second linked object, filled by SetSecondObject or by loading from
        /// the Secondary* columns.
        /// </summary>
        public string SecondSlaveObjectName { get; private set; } = "";
        public string SecondSlaveObjectCode1 { get; private set; } = "";
        public string SecondSlaveObjectCode2 { get; private set; } = "";
        public string SecondSlaveObjectDescriptor1 { get; private set; } = "";
        public string SecondSlaveObjectDescriptor2 { get; private set; } = "";
        public DateTime SecondSlaveObjectDate { get; private set; } = DateTime2.MinSystemDate;
        public string ExternalCode { get; set; } = "";

        /// <summary>
        /// JSON of an XImagesContainer, stored in the linkedImages column. An empty string means no
        /// photos, and Photos then returns null.
        /// </summary>
        string _photos = "";

        /// <summary>
        /// Backing field for PaymentClientFio, stored in the dogovorClientFio column.
        /// </summary>
        protected string _dogovorClientFio = "";
        protected string _moneyDescription = "";
        protected string _subCategory = "";

        /// <summary>
        /// Period the amount refers to, stored in amountIntervalBegin and amountIntervalEnd;
        /// nothing here checks that begin precedes end.
        /// </summary>
        public DateTime AmountIntervalBegin { get; set; } = DateTime2.MinSystemDate;
        public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;

        public DateTime DiscountDate { get; set; } = DateTime2.MinSystemDate;

        protected string _categoryTitle = "";
        #endregion

        #region Конструкторы
        /// <summary>
        /// Creates an unsaved instance holding only the field defaults above. The other
        /// constructors pass an id, a transaction or a Task on to SmartTask.
        /// </summary>
        public PayTask() { }
        #endregion

        /// <summary>
        /// Plain switches persisted as DontSumToOperation and CashCheckIsPrinted; this class only
        /// loads and saves them.
        /// </summary>
        public bool DontSumToOperation { get; set; }
        public bool CashCheckIsPrinted { get; set; }

        /// <summary>
        /// Exposes the flags as a list that is parsed lazily from FlagsString and kept in sync with
        /// it when assigned.
        /// </summary>
        public IEnumerable<FlagInfo> Flags
        {
            get
            {
                // On first read the JSON is deserialized. A null result becomes an empty list, so
                // callers never get null. The list is then cached in _flags, and a later change to
                // FlagsString alone does not refresh it.
                return _flags ??
                       (_flags =
                           (FlagsString.Deserialize<List<FlagInfo>>() ??
                            new List<FlagInfo>()));
            }
            set
            {
                // ToList copies the assigned sequence, so later changes to the caller's collection
                // do not reach the stored flags.
                _flags = value.ToList();
                if (_flags != null)
                {
                    // Serializing here means the next insert or update writes the current list as
                    // @Flags without any further step.
                    FlagsString = JsonConvert.SerializeObject(_flags);
                }
                else
                {
                    FlagsString = "";
                }
            }
        }

        public MoneyTransferTypes TransferMoneyType { get; set; }
        
        /// <summary>
        /// Overwrites the id directly and clears the loaded marker held by the base class. Use it
        /// when an existing object must be treated as a different record.
        /// </summary>
        public void ForceSetId(long id)
        {
            _id = id;
            _loaded = false;
        }

        /// <summary>
        /// Passes the id to SmartTask, which handles locating the record.
        /// </summary>
        public PayTask(long id) : base(id)
        {
        }

        /// <summary>
        /// Same as the id constructor, but passes the caller's transaction so the read takes part
        /// in it.
        /// </summary>
        public PayTask(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public PayTask(Task task) : base(task)
        {
        }

        /// <summary>
        /// Partner accrual values are set together by SetPartnerValues and cleared together by
        /// ClearPartnerInfo. PartnerCalculationId is only loaded and saved here.
        /// </summary>
        public long PartnerCalculationId { get; set; }

        public double CalculatedPartnerSum { get; set; }

        public double PartnerPercent { get; set; }

        public long PartnerId { get; set; }

        public bool BonusCanceled { get; set; }

        /// <summary>
        /// ProfitType and NonProfitInBaseObjects are derived by FixProfitType whenever Direction or
        /// CategoryId is assigned, and are then overwritten by stored values when a row is loaded.
        /// </summary>
        public ProfitTypes ProfitType { get; private set; }
        public bool NonProfitInBaseObjects { get; private set; }
        public bool IsAggregatePayment { get; set; }

        /// <summary>
        /// Saves the payment and keeps its operations exchange in step. It looks up the exchange
        /// currently open for the filial and AccountingDate. If that exchange differs from the
        /// stored one, each closed exchange involved (old and new) must be unlocked and is flagged
        /// for recalculation before the payment is moved. A locked closed exchange aborts with an
        /// exception. Every write uses the caller's transaction, so the caller must roll back when
        /// an exception escapes.
        /// </summary>
        public void UpdatePayment(bool ignoreCurrentOpened, IDbTransaction transaction)
        {
            var currentOpenedId = -1L;
            var needRecalcCurrentOpen = false;

            // The factory takes the filial, the exchange kind, AccountingDate and
            // ignoreCurrentOpened, returns the exchange to use or null, and reports through
            // needRecalcCurrentOpen whether this payment should carry the recalculation flag.
            var currentOpened =
                new OperationsExchangeItemsFactory().GetCurrentOperationsExchange(FilialId,
                    OperationsExchangeTypes.Operations, AccountingDate, ignoreCurrentOpened, transaction,
                    out needRecalcCurrentOpen);

            // No open exchange found is represented as -1, so a payment moving to "no exchange"
            // still counts as a change when it had one before.
            currentOpenedId = currentOpened?.Id ?? -1;

            if (currentOpenedId != OperationsExchangeId)
            {
                // Only a real previous exchange (id above zero) is inspected. If it was already
                // closed, its totals included this payment, so it is flagged for recalculation. An
                // opened one is left untouched.
                if (OperationsExchangeId > 0)
                {
                    var currentExchange =
                        new OperationsExchangeItemsFactory().GetById(OperationsExchangeId, transaction);
                    if (currentExchange == null)
                        throw new Exception("элемент операционной смены не найден");
                    if (currentExchange.ItemState == OperationsExchangeStates.Closed)
                    {
                        if (currentExchange.IsLocked)
                            throw new Exception("операционная смена " + currentExchange.Id +
                                                " заблокирована для изменений, операция отменена");
                        currentExchange.NeedRecalcOperationsExchange = true;
                        if (!currentExchange.UpdateTask((SqlTransaction) transaction))
                            throw new Exception($"ошибка обновления операционной смены {currentExchange.Id}");
                    }
                }

                // The destination exchange gets the same treatment. For example, moving a payment
                // from closed exchange 10 to closed exchange 12 updates both with
                // NeedRecalcOperationsExchange set, provided neither is locked.
                if (currentOpenedId > 0)
                {
                    var newExchange =
                        new OperationsExchangeItemsFactory().GetById(currentOpenedId, transaction);
                    if (newExchange == null)
                        throw new Exception("элемент операционной смены не найден");
                    if (newExchange.ItemState == OperationsExchangeStates.Closed)
                    {
                        if (newExchange.IsLocked)
                            throw new Exception("операционная смена " + newExchange.Id +
                                                " заблокирована для изменений, операция отменена");
                        newExchange.NeedRecalcOperationsExchange = true;
                        if (!newExchange.UpdateTask((SqlTransaction) transaction))
                            throw new Exception($"ошибка обновления операционной смены {newExchange.Id}");
                    }
                }

                // The payment's own flag comes from the factory's out value, and only when the
                // exchange actually changes.
                NeedRecalcOperationsExchange = needRecalcCurrentOpen;

                OperationsExchangeId = currentOpenedId;
            }
            else if (currentOpened != null && currentOpened.IsLocked)
            {
                throw new Exception("операционная смена " + currentOpened.Id +
                                    " заблокирована для изменений, операция отменена");
            }

            // The payment row is written last, after the exchange updates, and a false result from
            // UpdateTask becomes an exception.
            if (!UpdateTask((SqlTransaction) transaction)) throw new Exception("ошибка обновления платежа");
        }

        /// <summary>
        /// Deletes the payment after checks and side updates inside the given transaction. It flags
        /// its exchange for recalculation, releases a linked imprest payment, and refuses to
        /// continue while payment operations reference it. Any exception leaves earlier writes in
        /// the transaction for the caller to roll back.
        /// </summary>
        public void DeletePayment(IDbTransaction transaction)
        {
            var errorMessage = "";

            // A transaction is required because the count query below uses its connection and must
            // see the same uncommitted state.
            if (transaction == null)
                throw new Exception("transaction is null");

            if (OperationsExchangeId > 0)
            {
                var operationsExchange =
                    new OperationsExchangeItemsFactory().GetById(OperationsExchangeId, transaction);

                if (operationsExchange == null)
                {
                    errorMessage = "элемент операционной смены не найден";
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage = "ошибка получения объекта операционной смены";
                    throw new Exception(errorMessage);
                }

                // Unlike UpdatePayment, any state other than Opened triggers the lock check and
                // the recalculation flag, not just Closed.
                if (operationsExchange.ItemState != OperationsExchangeStates.Opened)
                {
                    if (operationsExchange.IsLocked)
                        throw new Exception("операционная смена " + operationsExchange.Id +
                                            " заблокирована для изменений, операция отменена");
                    operationsExchange.NeedRecalcOperationsExchange = true;
                    if (!operationsExchange.UpdateTask((SqlTransaction) transaction))
                        throw new Exception("ошибка обновления объекта операционной смены");
                }
            }

            // State 3 is the one titled "проведен" in ImprestStateTitle. Deleting such a payment
            // returns the linked payment to state 1 ("открыт") and clears its link. A linked
            // payment that cannot be found is skipped without error.
            if (LinkedPayId > 0 && ImprestState == 3)
            {
                var linkedPay = new PaymentItemsFactory().GetById(LinkedPayId, transaction);

                if (linkedPay != null)
                {
                    linkedPay.LinkedPayId = 0;
                    linkedPay.ImprestState = 1;

                    if (!linkedPay.Update(transaction))
                        throw new Exception("ошибка сброса статуса подотчета");
                }
            }

            // Counts dog_operations rows whose ExternalPaymentId is this payment's id, within the
            // same transaction. Any count above zero blocks the delete, so those operations must
            // be deleted first.
            var cmd = new SqlCommand("select count(0) from dog_operations where ExternalPaymentId = " + Id,
                (SqlConnection) transaction.Connection) {Transaction = transaction as SqlTransaction};
            var cnt = Convert.ToInt64(cmd.ExecuteScalar());

            if (cnt > 0)
                throw new Exception(
                    "нельзя удалить платеж, так как он использовался для преобразоваия в платежные операции. необходимо удалить все созданные платежные операции и после этого повторить попытку удаления данного платежа.");

            // The base delete runs only after every check has passed; a false result becomes an
            // exception.
            if (!DeleteTask((SqlTransaction) transaction)) throw new Exception("ошибка удаления платежа");
        }

        /// <summary>
        /// Builds a readable summary of id, owner, date, signed sum, category, source and
        /// description. lineSeparator is appended after every line, including the last.
        /// SubCategory, when present, is appended directly after the category title with no
        /// separator.
        /// </summary>
        public string GetPaymentParams(string lineSeparator)
        {
            var strPayParams = "";
            strPayParams += @"Код: " + Id + lineSeparator;
            strPayParams += @"Сотрудник: " + OwnerTitle + lineSeparator;
            strPayParams += @"Дата: " + AccountingDate.ToString(Base.Config.DefaultTimeMediumFormat) + lineSeparator;
            // DirectionSum is used here rather than Sum, so the shown amount carries the sign
            // chosen by MoneyHelpers for the direction.
            strPayParams += @"Сумма: " + CommonTools.FormatSumm(DirectionSum, null) + lineSeparator;
            strPayParams += @"Категория: " + CategoryTitle + (!string.IsNullOrEmpty(SubCategory) ? SubCategory : "") +
                            lineSeparator;
            strPayParams += @"Источник: " + SourceTypeTitle + lineSeparator;
            strPayParams += @"Описание: " + MoneyDescription + lineSeparator;
            return strPayParams;
        }

        /// <summary>
        /// Builds a new proxy on each access from the id, type and display name below, tagged as a
        /// payment.
        /// </summary>
        public BaseObjectProxy BaseObject => new BaseObjectProxy(BaseObjectId, BaseObjectType, BaseObjectName);

        public long BaseObjectId => Id;

        public DateTime BaseObjectDate => AccountingDate;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.Payment;

        /// <summary>
        /// Math.Abs makes negative ids display as positive. For example, id -42 on some date with
        /// Sum 1500 reads as "№42 от &lt;date&gt;, &lt;formatted 1500&gt; руб."; Sum itself is
        /// unsigned here.
        /// </summary>
        public string BaseObjectName
            => $"№{Math.Abs(Id)} от {AccountingDate.ToString(Base.Config.DefaultDateFormat)}, {CommonTools.FormatSumm(Sum, null)} руб.";

        public long BaseObjectFilialId => FilialId;
        public long BaseObjectCompanyId => CompanyId;

        /// <summary>
        /// Saves through UpdateTask without the exchange bookkeeping of UpdatePayment. Errors are
        /// not thrown: ExceptionsEater captures them, their message and full text go into
        /// _lastError and _errorTrace, and the call's result is returned. DeletePayment relies on a
        /// false result to detect failure on the linked payment.
        /// </summary>
        public bool Update(IDbTransaction transaction = null)
        {
            Exception ex = null;

            var result = ExceptionsEater.TryCallDefault(() => { (this).UpdateTask((SqlTransaction) transaction); }, out ex);

            if(ex != null)
            {
                _lastError = ex.Message;
                _errorTrace = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Only loaded from calcOperationId; this class never writes it back.
        /// </summary>
        public long CalcOperationId { get; private set; }

        /// <summary>
        /// Each manager role is stored as an id and name pair (KpiManagerName, KpiManagerName_2 and
        /// so on), loaded and saved side by side.
        /// </summary>
        public long KpiManagerId { get; set; }
        public long KpiManagerId_2 { get; set; }
        public long KpiManagerId_3 { get; set; }

        public long OpenedContractManagerId { get; set; }
        public long SignContractManagerId { get; set; }
        public long RequestCreatorManagerId { get; set; }
        public long FirstPaymentManagerId { get; set; }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            CalculationOperationType = (OperationTypes) (Convert.ToInt32(reader["CalculationOperationType"]));
            FlagsString = reader["Flags"].ToString();

            Annotation = reader["Annotation"].ToString();

            CashCheckIsPrinted = Convert.ToBoolean(reader["CashCheckIsPrinted"]);

            DontSumToOperation = Convert.ToBoolean(reader["DontSumToOperation"]);

            LinkedWorkerId = Convert.ToInt64(reader["LinkedWorkerId"]);
            LinkedWorkerName = reader["LinkedWorkerName"].ToString();

            // InvariantCulture only matters when the provider returns the value as text; numeric
            // columns convert directly.
            PartnerPercent = Convert.ToDouble(reader["PartnerPercent"], CultureInfo.InvariantCulture);
            CalculatedPartnerSum = Convert.ToDouble(reader["CalculatedPartnerSum"], CultureInfo.InvariantCulture);
            PartnerId = Convert.ToInt64(reader["PartnerId"]);
            PartnerName = reader["PartnerName"].ToString();
            PartnerCalculationId = Convert.ToInt64(reader["PartnerCalculationId"]);

            KpiManagerId = Convert.ToInt64(reader["kpiManagerId"]);
            KpiManagerName = reader["kpiManagerName"].ToString();
            KpiManagerId_2 = Convert.ToInt64(reader["kpiManagerId_2"]);
            KpiManagerName_2 = reader["kpiManagerName_2"].ToString();
            KpiManagerId_3 = Convert.ToInt64(reader["kpiManagerId_3"]);
            KpiManagerName_3 = reader["kpiManagerName_3"].ToString();

            OpenedContractManagerId = Convert.ToInt64(reader["openedContractManagerId"]);
            OpenedContractManagerName = reader["openedContractManagerName"].ToString();

            RequestCreatorManagerId = Convert.ToInt64(reader["RequestCreatorManagerId"]);
            RequestCreatorManagerName = reader["RequestCreatorManagerName"].ToString();
            FirstPaymentManagerId = Convert.ToInt64(reader["FirstPaymentManagerId"]);
            FirstPaymentManagerName = reader["FirstPaymentManagerName"].ToString();
            SignContractManagerId = Convert.ToInt64(reader["SignContractManagerId"]);
            SignContractManagerName = reader["SignContractManagerName"].ToString();

            // FilialId is the filial UpdatePayment uses to find the current operations exchange.
            FilialId = Convert.ToInt64(reader["filialId"]);
            ReportsFilialId = Convert.ToInt64(reader["reportsFilialId"]);
            _cachExchangeId = Convert.ToInt64(reader["cachExchangeId"]);
            _operationsExchangeId = Convert.ToInt64(reader["operationsExchangeId"]);
            PaymentClientId = Convert.ToInt64(reader["dogovorClientId"]);
            _dogovorClientFio = reader["dogovorClientFio"].ToString();
            ExternalCode = reader["externalCode"].ToString();
            _photos = reader["linkedImages"].ToString();
            FirstSlaveObjectId = Convert.ToInt64(reader["dogId"]);
            FirstSlaveObjectType = (BaseObjectTypes) (Convert.ToInt16(reader["baseObjectType"]));
            FirstSlaveObjectName = reader["dogovorStringNumber"].ToString();
            FirstSlaveObjectCode1 = reader["SlaveObjectCode1"].ToString();
            FirstSlaveObjectCode2 = reader["SlaveObjectCode2"].ToString();
            FirstSlaveObjectDescriptor1 = reader["familyTypeCode"].ToString();
            FirstSlaveObjectDescriptor2 = reader["docPackTypeCode"].ToString();
            FirstSlaveObjectDate = Convert.ToDateTime(reader["FirstSlaveObjectDate"]);
            SomeObjectId = reader["someObjectId"].ToString();
            // The recalculation flag is stored as a small integer, and only the value 1 counts as
            // set.
            _needRecalcOperationsExchange = Convert.ToInt16(reader["needRecalcOperationsExchange"]) == 1;
            // Sum is assigned directly instead of through SetPaymentSum, so bonuses and partner
            // amounts are taken from their stored columns rather than recomputed.
            Sum = Convert.ToDouble(reader["floatSumm"], CultureInfo.InvariantCulture);
            AccountingDate = Convert.ToDateTime(reader["factCreationDate"]);
            AmountIntervalBegin = Convert.ToDateTime(reader["amountIntervalBegin"]);
            AmountIntervalEnd = Convert.ToDateTime(reader["amountIntervalEnd"]);
            // Assigning through the Direction setter runs FixProfitType with the category loaded
            // by the base class. Its result is then replaced at profitType and
            // nonProfitInBaseObjects below, so the stored classification wins on load.
            Direction = (MoneyDirection) Convert.ToInt16(reader["payDirection"]);
            _imprestState = Convert.ToInt16(reader["imprestFlag"]);
            _imprestUserName = reader["imprestUserName"].ToString();
            // docNumber holds the payment operation id and payOrderId holds the pay order id.
            _paymentOperationId = Convert.ToInt64(reader["docNumber"]);
            _payOrderId = Convert.ToInt64(reader["payOrderId"]);
            _companyId = Convert.ToInt64(reader["companyId"]);
            _amount = Convert.ToDecimal(reader["itemsCount"]);
            _amountTitle = reader["itemsCountTitle"].ToString();
            _subCategory = reader["subCategory"].ToString();
            _calculationId = Convert.ToInt32(reader["calculationId"]);
            CalculationAccountDate = Convert.ToDateTime(reader["calculationAccountDate"]);
            CalculationPaydSum = Convert.ToDouble(reader["paydSum"], CultureInfo.InvariantCulture);
            CalculationSum = Convert.ToDouble(reader["CalculationSum"], CultureInfo.InvariantCulture);
            ClientLegalStatus = (ClientLegalStatusTypes) Convert.ToInt64(reader["ClientLegalStatus"]);
            ClientLoyaltyStatus = (ClientLoyaltyStatusTypes) Convert.ToInt64(reader["ClientLoyaltyStatus"]);
            ClientBonusPercentForCalculation =
                Convert.ToDouble(reader["ClientBonusPercentForCalculation"], CultureInfo.InvariantCulture);

            // These are the position types from SetSlaveObjects, which PrimaryObject and
            // SecondaryObject use to pick the matching slave.
            PrimaryObjectType = (BaseObjectTypes) (Convert.ToInt16(reader["FirstPositionObjectType"]));
            SecondaryObjectType = (BaseObjectTypes) (Convert.ToInt16(reader["SecondPositionObjectType"]));

            SecondSlaveObjectId = Convert.ToInt64(reader["SecondaryObjectId"]);
            SecondSlaveObjectType = (BaseObjectTypes) (Convert.ToInt16(reader["SecondaryObjectType"]));
            SecondSlaveObjectName = reader["SecondaryObjectName"].ToString();
            SecondSlaveObjectCode1 = reader["SecondaryObjectCode1"].ToString();
            SecondSlaveObjectCode2 = reader["SecondaryObjectCode2"].ToString();
            SecondSlaveObjectDescriptor1 = reader["SecondaryObjectDescriptor1"].ToString();
            SecondSlaveObjectDescriptor2 = reader["SecondaryObjectDescriptor2"].ToString();
            SecondSlaveObjectDate = Convert.ToDateTime(reader["SecondSlaveObjectDate"]);

            LinkedObjectId = Convert.ToInt64(reader["LinkedObjectId"]);
            LinkedObjectType = (BaseObjectTypes) (Convert.ToInt16(reader["LinkedObjectType"]));
            LinkedObjectName = reader["LinkedObjectName"].ToString();

            CalcOperationId = Convert.ToInt64(reader["calcOperationId"]);
            _moneyDescription = reader["moneyDescription"].ToString();
            _categoryTitle = reader["categoryTitle"].ToString();
            // Overrides the values FixProfitType produced when Direction was assigned above.
            ProfitType = (ProfitTypes) Convert.ToInt32(reader["profitType"]);
            NonProfitInBaseObjects = Convert.ToBoolean(reader["nonProfitInBaseObjects"]);
            TransferMoneyType = (MoneyTransferTypes) Convert.ToInt64(reader["TransferMoneyType"]);
            CalculatedBonuses = Convert.ToDouble(reader["CalculatedBonuses"], CultureInfo.InvariantCulture);
            OriginalSum = Convert.ToDouble(reader["OriginalSum"], CultureInfo.InvariantCulture);
            DiscountSum = Convert.ToDouble(reader["DiscountSum"], CultureInfo.InvariantCulture);
            DiscountValue = Convert.ToDouble(reader["DiscountValue"], CultureInfo.InvariantCulture);
            DiscountDate = Convert.ToDateTime(reader["DiscountDate"]);
            BonusCanceled = Convert.ToBoolean(reader["BonusCanceled"]);
            BonusCancelationDate = Convert.ToDateTime(reader["BonusCancelationDate"]);
            BonusBeforeDate = Convert.ToDateTime(reader["BonusBeforeDate"]);
        }

        /// <summary>
        /// Called by SetPaymentSum after Sum and SourceTypeId are set. The percent is applied to
        /// DirectionSum, so the bonus sign follows the direction. When rounding is on,
        /// Math.Round(x, 0) uses banker's rounding: 12.5 becomes 12 and 13.5 becomes 14.
        /// </summary>
        void SetBonusesValue()
        {
            // Bonuses are skipped only when the inner-source switch is on and the source is 101;
            // with the switch off every source is considered. If no branch runs, CalculatedBonuses
            // is reset to zero.
            CalculatedBonuses = 0;
            if (!Money.Config.DisableInnerSourcesBonuses || SourceTypeId != SourcesManager.InnerSourceCode)
            {
                // MoneyHelpers decides from direction, category, client legal status and the
                // client percent whether this payment earns bonuses at all.
                if (MoneyHelpers.NeedCalculateBonuses(Direction, CategoryId, ClientLegalStatus,
                    ClientBonusPercentForCalculation))
                {
                    var percent = ClientBonusPercentForCalculation;
                    CalculatedBonuses = CommonTools.GetFloatPercentSumm(DirectionSum, percent);
                    // Rounding depends on the configuration string being exactly "1"; any other
                    // value keeps the fractional bonus.
                    if (Money.Config.RoundMoneyBonuses == "1")
                        CalculatedBonuses = Math.Round(CalculatedBonuses, 0);
                }
            }
        }

        /// <summary>
        /// Must be assigned before SetPaymentSum or SetDirectionSum, because SetBonusesValue reads
        /// it then; changing it later does not recompute CalculatedBonuses.
        /// </summary>
        public double ClientBonusPercentForCalculation { get; set; }

        /// <summary>
        /// Set only by SetBonusesValue and by loading, and persisted as CalculatedBonuses.
        /// </summary>
        public double CalculatedBonuses { get; private set; }

        public string AmountTitle
        {
            get { return _amountTitle; }
            set { _amountTitle = value; }
        }

        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        public long CashExchangeId
        {
            get { return _cachExchangeId; }
            set { _cachExchangeId = value; }
        }

        public long OperationsExchangeId
        {
            get { return _operationsExchangeId; }
            set { _operationsExchangeId = value; }
        }

        public long CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        public long PaymentOperationId
        {
            get { return _paymentOperationId; }
            set { _paymentOperationId = value; }
        }

        public long PayOrderId
        {
            get { return _payOrderId; }
            set { _payOrderId = value; }
        }

        public long CalculationId
        {
            get { return _calculationId; }
            set { _calculationId = value; }
        }

        public double CalculationSum { get; set; }

        public OperationTypes CalculationOperationType { get; set; }

        public double CalculationPaydSum { get; set; }

        public PayTypes PaymentObjectType { get; protected set; }

        /// <summary>
        /// Gives the absolute id and a width of 5 to Format.AppendZeroToNumber, so negative ids
        /// produce the same number as positive ones.
        /// </summary>
        public string Number => Format.AppendZeroToNumber(Math.Abs(Id), 5);

        /// <summary>
        /// Stored in the base Object2 slot. DeletePayment follows this link when ImprestState is 3.
        /// </summary>
        public long LinkedPayId
        {
            get { return Object2; }
            set { Object2 = value; }
        }

        protected int _imprestState;

        /// <summary>
        /// Values 1 to 3 have titles in ImprestStateTitle; the value is persisted in the
        /// imprestFlag column.
        /// </summary>
        public int ImprestState
        {
            get { return _imprestState; }
            set { _imprestState = value; }
        }

        /// <summary>
        /// Maps 1 to "открыт", 2 to "закрыт" and 3 to "проведен". Zero and any other value give an
        /// empty string.
        /// </summary>
        public string ImprestStateTitle
        {
            get
            {
                var val = "";
                switch (_imprestState)
                {
                    case 1:
                        val = "открыт";
                        break;
                    case 2:
                        val = "закрыт";
                        break;
                    case 3:
                        val = "проведен";
                        break;
                    default:
                        break;
                }

                return val;
            }
        }


        public string ImprestUserName
        {
            get { return _imprestUserName; }
            set { _imprestUserName = value; }
        }

        public string DirectionTitle => Direction.ToBaseViewRepresentation();

        MoneyDirection _direction;

        /// <summary>
        /// Every assignment re-runs FixProfitType. For a category marked ProfitAndExpense, setting
        /// In yields Profit, setting Out yields Expense, and Internal yields None.
        /// </summary>
        public MoneyDirection Direction
        {
            get { return _direction; }
            set
            {
                _direction = value;
                FixProfitType();
            }
        }

        public BaseObjectTypes FirstSlaveObjectType { get; private set; }
        public long FirstSlaveObjectId { get; private set; }

        public BaseObjectTypes LinkedObjectType { get; private set; }
        public long LinkedObjectId { get; private set; }

        /// <summary>
        /// Records the position types in the caller's order, then lets MoneyHelpers sort the two
        /// objects into first and second slave. PrimaryObject and SecondaryObject later find them
        /// again by matching types. A null argument gives type 0 and clears the matching slave.
        /// </summary>
        public void SetSlaveObjects(IBaseObject primary, IBaseObject secondary)
        {
            IBaseObject primaryTemp = null;
            IBaseObject secondaryTemp = null;
            PrimaryObjectType = primary?.BaseObjectType ?? 0;
            SecondaryObjectType = secondary?.BaseObjectType ?? 0;
            MoneyHelpers.GetSortedBaseObjectsInMoney(primary, secondary, out primaryTemp, out secondaryTemp);
            SetFirstObject(primaryTemp);
            SetSecondObject(secondaryTemp);
        }

        /// <summary>
        /// Prefers the first slave over the second and returns -1 when neither is a contract with a
        /// positive id.
        /// </summary>
        public long ContractId
        {
            get
            {
                var result = -1L;
                if (FirstSlaveObjectType == BaseObjectTypes.Contract && FirstSlaveObjectId > 0)
                    return FirstSlaveObjectId;
                if (SecondSlaveObjectType == BaseObjectTypes.Contract && SecondSlaveObjectId > 0)
                    return SecondSlaveObjectId;
                return result;
            }
        }

        /// <summary>
        /// Uses the same preference as ContractId, but returns a freshly built proxy, or null when
        /// neither slave is a contract.
        /// </summary>
        public IBaseObject ContractObject
        {
            get
            {
                if (FirstSlaveObjectType == BaseObjectTypes.Contract && FirstSlaveObjectId > 0)
                    return FirstSlaveObject;
                if (SecondSlaveObjectType == BaseObjectTypes.Contract && SecondSlaveObjectId > 0)
                    return SecondSlaveObject;
                return null;
            }
        }

        /// <summary>
        /// Copies a linked object into the FirstSlaveObject* fields. Codes and descriptors come
        /// only from an IDescriptionsHolder, with nulls turned into empty strings; otherwise they
        /// are cleared. A null argument resets type, id, name, codes and date, so FirstSlaveObject
        /// then returns null.
        /// </summary>
        private void SetFirstObject(IBaseObject primary)
        {
            if (primary != null)
            {
                FirstSlaveObjectType = primary.BaseObjectType;
                FirstSlaveObjectId = primary.BaseObjectId;
                FirstSlaveObjectName = primary.BaseObjectName;
                FirstSlaveObjectDate = primary.BaseObjectDate;

                var descriptionsHolder = primary as IDescriptionsHolder;
                if (descriptionsHolder != null)
                {
                    FirstSlaveObjectDescriptor1 = descriptionsHolder.BaseObjectDescriptor1 ?? "";
                    FirstSlaveObjectDescriptor2 = descriptionsHolder.BaseObjectDescriptor2 ?? "";

                    FirstSlaveObjectCode1 = descriptionsHolder.BaseObjectCode1 ?? "";
                    FirstSlaveObjectCode2 = descriptionsHolder.BaseObjectCode2 ?? "";
                }
                else
                {
                    FirstSlaveObjectDescriptor1 = "";
                    FirstSlaveObjectDescriptor2 = "";

                    FirstSlaveObjectCode1 = "";
                    FirstSlaveObjectCode2 = "";
                }
            }
            else
            {
                FirstSlaveObjectType = BaseObjectTypes.None;
                FirstSlaveObjectId = -1L;
                FirstSlaveObjectName = "";

                FirstSlaveObjectDescriptor1 = "";
                FirstSlaveObjectDescriptor2 = "";

                FirstSlaveObjectCode1 = "";
                FirstSlaveObjectCode2 = "";

                FirstSlaveObjectDate = DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Mirror of SetFirstObject for the SecondSlaveObject* fields, with the same null and
        /// IDescriptionsHolder handling.
        /// </summary>
        private void SetSecondObject(IBaseObject secondary)
        {
            if (secondary != null)
            {
                SecondSlaveObjectId = secondary.BaseObjectId;
                SecondSlaveObjectType = secondary.BaseObjectType;
                SecondSlaveObjectName = secondary.BaseObjectName;
                SecondSlaveObjectDate = secondary.BaseObjectDate;

                var descriptionsHolder = secondary as IDescriptionsHolder;
                if (descriptionsHolder != null)
                {
                    SecondSlaveObjectDescriptor1 = descriptionsHolder.BaseObjectDescriptor1 ?? "";
                    SecondSlaveObjectDescriptor2 = descriptionsHolder.BaseObjectDescriptor2 ?? "";

                    SecondSlaveObjectCode1 = descriptionsHolder.BaseObjectCode1 ?? "";
                    SecondSlaveObjectCode2 = descriptionsHolder.BaseObjectCode2 ?? "";
                }
                else
                {
                    SecondSlaveObjectDescriptor1 = "";
                    SecondSlaveObjectDescriptor2 = "";

                    SecondSlaveObjectCode1 = "";
                    SecondSlaveObjectCode2 = "";
                }
            }
            else
            {
                SecondSlaveObjectId = -1L;
                SecondSlaveObjectType = BaseObjectTypes.None;
                SecondSlaveObjectName = "";

                SecondSlaveObjectDescriptor1 = "";
                SecondSlaveObjectDescriptor2 = "";

                SecondSlaveObjectCode1 = "";
                SecondSlaveObjectCode2 = "";
                SecondSlaveObjectDate = DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Maps the family code in FirstSlaveObjectDescriptor1 to a DogovorFamily, for example
        /// "prokat" to Lease. The match is exact and case-sensitive, and an unknown or empty code
        /// gives None.
        /// </summary>
        public DogovorFamily ContractFamily
        {
            get
            {
                var temp = DogovorFamily.None;

                switch (FirstSlaveObjectDescriptor1)
                {
                    case "plainLeasing":
                        temp = DogovorFamily.PlainLeasing;
                        break;
                    case "zalog":
                        temp = DogovorFamily.Loan;
                        break;
                    case "komissia":
                        temp = DogovorFamily.Commission;
                        break;
                    case "buyauto":
                        temp = DogovorFamily.Purchase;
                        break;
                    case "prokat":
                        temp = DogovorFamily.Lease;
                        break;
                    case "inst":
                        temp = DogovorFamily.Installment;
                        break;
                    case "sale":
                        temp = DogovorFamily.Sale;
                        break;
                }

                return temp;
            }
        }

        public string ContractFamilyTitle => ContractFamily.ToBaseViewRepresentation();

        /// <summary>
        /// Looks up a document pack by the alias in FirstSlaveObjectDescriptor2. It falls back to
        /// the family title when no pack is found or the pack has no title.
        /// </summary>
        public string ContractDocPackTitle
        {
            get
            {
                var t = DocumentsFactory.GetPackByAlias(FirstSlaveObjectDescriptor2);

                return t != null ? (t.Title ?? ContractFamilyTitle) : ContractFamilyTitle;
            }
        }

        public BaseObjectTypes SecondSlaveObjectType { get; private set; }
        public long SecondSlaveObjectId { get; private set; }

        public BaseObjectTypes PrimaryObjectType { get; set; }
        public BaseObjectTypes SecondaryObjectType { get; set; }

        /// <summary>
        /// Returns a proxy only when both type and id are positive, and builds a new instance on
        /// each call, so comparing results by reference is meaningless.
        /// </summary>
        public IBaseObject FirstSlaveObject
        {
            get
            {
                if (FirstSlaveObjectType > 0 && FirstSlaveObjectId > 0)
                {
                    return new BaseObjectProxyWithDescriptor(
                        new BaseObjectProxy(FirstSlaveObjectId, FirstSlaveObjectType, FirstSlaveObjectName,
                            FirstSlaveObjectDate),
                        FirstSlaveObjectCode1, FirstSlaveObjectCode2, FirstSlaveObjectDescriptor1,
                        FirstSlaveObjectDescriptor2);
                }

                return null;
            }
        }

        public IBaseObject SecondSlaveObject
        {
            get
            {
                if (SecondSlaveObjectType > 0 && SecondSlaveObjectId > 0)
                {
                    return new BaseObjectProxyWithDescriptor(
                        new BaseObjectProxy(SecondSlaveObjectId, SecondSlaveObjectType, SecondSlaveObjectName,
                            SecondSlaveObjectDate),
                        SecondSlaveObjectCode1, SecondSlaveObjectCode2, SecondSlaveObjectDescriptor1,
                        SecondSlaveObjectDescriptor2);
                }

                return null;
            }
        }

        /// <summary>
        /// Matches PrimaryObjectType against the first slave before the second. If both slaves
        /// share a type, the first slave is returned for both PrimaryObject and SecondaryObject.
        /// </summary>
        public IBaseObject PrimaryObject
        {
            get
            {
                if (PrimaryObjectType > 0)
                {
                    if (PrimaryObjectType == FirstSlaveObjectType)
                        return FirstSlaveObject;
                    if (PrimaryObjectType == SecondSlaveObjectType)
                        return SecondSlaveObject;
                    return null;
                }

                return null;
            }
        }

        public IBaseObject SecondaryObject
        {
            get
            {
                if (SecondaryObjectType > 0)
                {
                    if (SecondaryObjectType == FirstSlaveObjectType)
                        return FirstSlaveObject;
                    if (SecondaryObjectType == SecondSlaveObjectType)
                        return SecondSlaveObject;
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Deserializes the JSON on every read, so changes to the returned container are kept only
        /// if it is assigned back. Assigning null stores an empty string.
        /// </summary>
        public XImagesContainer Photos
        {
            get
            {
                if (!string.IsNullOrEmpty(_photos))
                {
                    return JsonConvert.DeserializeObject<XImagesContainer>(_photos);
                }

                return null;
            }
            set { _photos = value == null ? "" : JsonConvert.SerializeObject(value); }
        }
        
        public long FilialId { get; set; }

        public long ReportsFilialId { get; set; }

        public long PaymentClientId { get; set; }

        public string PaymentClientFio
        {
            get { return _dogovorClientFio; }
            set { _dogovorClientFio = value; }
        }

        public string MoneyDescription
        {
            get { return _moneyDescription; }
            set { _moneyDescription = value; }
        }

        /// <summary>
        /// Looks up the title in SourcesManager.SourcesBuffer by SourceTypeId, with an empty string
        /// when the id is not cached.
        /// </summary>
        public string SourceTypeTitle
        {
            get
            {
                var temp = "";

                if (SourcesManager.SourcesBuffer.ContainsKey(SourceTypeId))
                {
                    temp = SourcesManager.SourcesBuffer[SourceTypeId].Title;
                }

                return temp;
            }
        }

        /// <summary>
        /// Stored in the base Object3 slot; SetPaymentSum assigns it before bonuses are calculated,
        /// because the bonus check reads it.
        /// </summary>
        public long SourceTypeId
        {
            get { return Object3; }
            set { Object3 = value; }
        }

        /// <summary>
        /// Derives ProfitType and NonProfitInBaseObjects from the cached category and the
        /// direction. A category id of zero or less clears both. A category missing from the buffer
        /// yields None and false. An Internal direction always yields None, but still takes
        /// NonProfitInBaseObjects from the category. A ProfitAndExpense category splits by
        /// direction: In gives Profit, Out gives Expense, anything else gives None.
        /// </summary>
        void FixProfitType()
        {
            if (CategoryId > 0)
            {
                var cat = CategoriesFactory.GetCategoryByIdFromBuffer(CategoryId);

                var t = cat?.ProfitType ?? ProfitTypes.None;

                NonProfitInBaseObjects = cat?.NonProfitInBaseObjects ?? false;

                if (Direction == MoneyDirection.Internal)
                {
                    ProfitType = ProfitTypes.None;
                }
                else
                {
                    switch (t)
                    {
                        case ProfitTypes.Undefined:
                        case ProfitTypes.None:
                            ProfitType = ProfitTypes.None;
                            break;

                        case ProfitTypes.Profit:
                        case ProfitTypes.Expense:
                            ProfitType = t;
                            break;

                        case ProfitTypes.ProfitAndExpense:
                            switch (Direction)
                            {
                                case MoneyDirection.In:
                                    ProfitType = ProfitTypes.Profit;
                                    break;

                                case MoneyDirection.Out:
                                    ProfitType = ProfitTypes.Expense;
                                    break;

                                default:
                                    ProfitType = ProfitTypes.None;
                                    break;
                            }

                            break;
                    }
                }
            }
            else
            {
                ProfitType = ProfitTypes.None;
                NonProfitInBaseObjects = false;
            }
        }

        /// <summary>
        /// Stored in the base Object1 slot, and the setter re-runs FixProfitType. Assign it before
        /// SetPaymentSum, because the bonus and partner rules read CategoryId.
        /// </summary>
        public long CategoryId
        {
            get { return Object1; }
            set
            {
                Object1 = value;
            
                FixProfitType();
            }
        }

        public string SubCategory
        {
            get { return _subCategory; }
            set { _subCategory = value; }
        }


        bool _needRecalcOperationsExchange;

        /// <summary>
        /// Persisted as 1 or 0 in needRecalcOperationsExchange. UpdatePayment sets it from the
        /// exchange factory when the payment changes exchange.
        /// </summary>
        public bool NeedRecalcOperationsExchange
        {
            get { return _needRecalcOperationsExchange; }
            set { _needRecalcOperationsExchange = value; }
        }

        /// <summary>
        /// Signed amount derived by MoneyHelpers from Sum and Direction. Bonus, partner sum and
        /// summary text all use it.
        /// </summary>
        public double DirectionSum => MoneyHelpers.GetDirectionSum(Sum, Direction);

        /// <summary>
        /// Takes a snapshot of the payment's money fields at call time. MoneyType is always Pay,
        /// whatever PaymentObjectType holds, and the primary and secondary objects are new proxies.
        /// </summary>
        public MoneyHolder GetMoneyHolder()
        {
            var moneyInfo = new MoneyHolder
            {
                Id = Id,
                AccountingDate = AccountingDate,
                Direction = Direction,
                Sum = Sum,
                DirectionSum = DirectionSum,
                MoneyDescription = MoneyDescription,
                CategoryId = CategoryId,
                CategoryTitle = CategoryTitle,
                SubCategory = SubCategory,
                Amount = Amount,
                AmountTitle = AmountTitle,
                AmountIntervalBegin = AmountIntervalBegin,
                AmountIntervalEnd = AmountIntervalEnd,
                TransferMoneyType = TransferMoneyType,
                ProfitType = ProfitType,
                MoneyType = PayTypes.Pay,
                Holder = this,
                PrimaryObject = PrimaryObject,
                SecondaryObject = SecondaryObject,
                MoneyClientId = PaymentClientId,
                FilialId = FilialId
            };

            return moneyInfo;
        }

        /// <summary>
        /// Alias for PaymentClientId, so both names read and write the same value.
        /// </summary>
        public long MoneyClientId
        {
            set { PaymentClientId = value; }
            get { return PaymentClientId; }
        }

        /// <summary>
        /// Lets the sign of sum choose the direction through MoneyHelpers, then stores the absolute
        /// value. For example, -500 stores Sum 500 with the direction GetDirectionBySum gives for a
        /// negative amount. Direction is set first so that bonuses and partner amounts use it.
        /// </summary>
        public void SetDirectionSum(long sourceCode, double sum, long partnerId, string partnerName,
            double partnerPercent)
        {
            Direction = MoneyHelpers.GetDirectionBySum(sum);
            SetPaymentSum(sourceCode, Math.Abs(sum), partnerId, partnerName, partnerPercent);
        }

        /// <summary>
        /// Changed only by loading, SetPaymentSum and SetDirectionSum. SetDirectionSum always
        /// passes a non-negative value.
        /// </summary>
        public double Sum { get; private set; }

        /// <summary>
        /// The order matters: Sum and SourceTypeId must be in place before SetBonusesValue reads
        /// them, and partner values are computed last from the same DirectionSum.
        /// </summary>
        public void SetPaymentSum(long sourceCode, double sum, long partnerId, string partnerName, double partnerPercent)
        {
            Sum = sum;
            SourceTypeId = sourceCode;
            SetBonusesValue();
            SetPartnerValues(partnerId, partnerName, partnerPercent);
        }

        /// <summary>
        /// Fills partner accrual only when the partner id and percent are both positive, CategoryId
        /// is in the configured partner categories, and the matching add-service does not forbid
        /// it. In every other case all partner fields are cleared.
        /// </summary>
        public void SetPartnerValues(long partnerId, string partnerName, double partnerPercent)
        {
            if (partnerId > 0 && partnerPercent > 0)
            {
                if (Money.Config.PartnerCategoriesIds.Contains(CategoryId))
                {
                    var createPartnerCalculations = true;
                    //Для категории добавленных услуг можно добавить возможность блокировки формирования начислений партнеру
                    if (CategoryId == PaymentCategories.Config.PaysCategoryAddServices &&
                        !string.IsNullOrEmpty(SubCategory))
                    {
                        // The add-service is found by exact title match against SubCategory, and
                        // the first match wins. When no add-service matches, partner accrual is
                        // kept.
                        var addServiceInfo = AddServices.Config.AddServicesCache.Values.FirstOrDefault(
                           x => x.Title == SubCategory);
                        if (addServiceInfo != null && addServiceInfo.AdditionalInfo.DontCreatePartnerCalculations)
                        {
                            createPartnerCalculations = false;
                        }
                    }

                    if (createPartnerCalculations)
                    {
                        // Uses DirectionSum, so the partner sum carries the same sign as the
                        // payment's direction.
                        CalculatedPartnerSum = CommonTools.GetFloatPercentSumm(DirectionSum, partnerPercent);
                        PartnerPercent = partnerPercent;
                        PartnerId = partnerId;
                        PartnerName = partnerName;
                    }
                    else
                        ClearPartnerInfo();
                }
                else
                    ClearPartnerInfo();
            }
            else
                ClearPartnerInfo();
        }

        /// <summary>
        /// Resets all four partner fields together, so a saved row never keeps a partner id without
        /// its percent, or the reverse.
        /// </summary>
        protected void ClearPartnerInfo()
        {
            CalculatedPartnerSum = 0;
            PartnerPercent = 0;
            PartnerId = 0;
            PartnerName = "";
        }

        public double OriginalSum { get; set; }
        public double DiscountSum { get; set; }
        public double DiscountValue { get; set; }

        public string CategoryTitle
        {
            get { return _categoryTitle; }
            set { _categoryTitle = value; }
        }

        protected override void PreUpdate()
        {
        }


        /// <summary>
        /// Insert parameters are added only when IsEmptyValue(_systemId) is false; otherwise only
        /// the base parameters are bound. The list must keep the same names as
        /// UpdateAdditionalFields and the columns read in LoadAdditionalFields when a field is
        /// added.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            if (!IsEmptyValue(_systemId))
            {
                cmd.Parameters.AddWithValue("@Flags", FlagsString);
                cmd.Parameters.AddWithValue("@Annotation", Annotation);

                cmd.Parameters.AddWithValue("@CashCheckIsPrinted", CashCheckIsPrinted);

                cmd.Parameters.AddWithValue("@DontSumToOperation", DontSumToOperation);

                cmd.Parameters.AddWithValue("@LinkedWorkerId", LinkedWorkerId);
                cmd.Parameters.AddWithValue("@LinkedWorkerName", LinkedWorkerName);

                cmd.Parameters.AddWithValue("@CalculationOperationType", (int) CalculationOperationType);

                cmd.Parameters.AddWithValue("@PartnerPercent", PartnerPercent);
                cmd.Parameters.AddWithValue("@CalculatedPartnerSum", CalculatedPartnerSum);
                cmd.Parameters.AddWithValue("@PartnerId", PartnerId);
                cmd.Parameters.AddWithValue("@PartnerName", PartnerName);
                cmd.Parameters.AddWithValue("@PartnerCalculationId", PartnerCalculationId);

                cmd.Parameters.AddWithValue("@filialId", FilialId);
                cmd.Parameters.AddWithValue("@reportsFilialId", ReportsFilialId);
                cmd.Parameters.AddWithValue("@cachExchangeId", _cachExchangeId);
                cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
                cmd.Parameters.AddWithValue("@dogovorClientId", PaymentClientId);
                cmd.Parameters.AddWithValue("@dogovorClientFio", _dogovorClientFio);
                cmd.Parameters.AddWithValue("@externalCode", ExternalCode);
                cmd.Parameters.AddWithValue("@linkedImages", _photos);

                cmd.Parameters.AddWithValue("@baseObjectType", (int) FirstSlaveObjectType);
                cmd.Parameters.AddWithValue("@dogId", FirstSlaveObjectId);
                cmd.Parameters.AddWithValue("@dogovorStringNumber", FirstSlaveObjectName);
                cmd.Parameters.AddWithValue("@SlaveObjectCode1", FirstSlaveObjectCode1);
                cmd.Parameters.AddWithValue("@SlaveObjectCode2", FirstSlaveObjectCode2);
                cmd.Parameters.AddWithValue("@familyTypeCode", FirstSlaveObjectDescriptor1);
                cmd.Parameters.AddWithValue("@docPackTypeCode", FirstSlaveObjectDescriptor2);
                // Clamps the date up to MinSystemDate before binding and keeps the clamped value
                // in the property, so a default DateTime is never written.
                if (FirstSlaveObjectDate < DateTime2.MinSystemDate)
                    FirstSlaveObjectDate = DateTime2.MinSystemDate;
                cmd.Parameters.AddWithValue("@FirstSlaveObjectDate", FirstSlaveObjectDate);

                cmd.Parameters.AddWithValue("@someObjectId", SomeObjectId);
                cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange ? 1 : 0);

                cmd.Parameters.AddWithValue("@floatSumm", Sum);
                cmd.Parameters.AddWithValue("@factCreationDate", AccountingDate);

                cmd.Parameters.AddWithValue("@amountIntervalBegin", AmountIntervalBegin);
                cmd.Parameters.AddWithValue("@amountIntervalEnd", AmountIntervalEnd);

                cmd.Parameters.AddWithValue("@payDirection", (int) Direction);

                cmd.Parameters.AddWithValue("@imprestFlag", _imprestState);
                cmd.Parameters.AddWithValue("@imprestUserName", _imprestUserName);

                cmd.Parameters.AddWithValue("@objectType", (int) PaymentObjectType);

                cmd.Parameters.AddWithValue("@docNumber", _paymentOperationId);
                cmd.Parameters.AddWithValue("@payOrderId", _payOrderId);
                cmd.Parameters.AddWithValue("@companyId", _companyId);

                cmd.Parameters.AddWithValue("@itemsCount", _amount);
                cmd.Parameters.AddWithValue("@itemsCountTitle", _amountTitle);
                cmd.Parameters.AddWithValue("@subCategory", _subCategory);

                cmd.Parameters.AddWithValue("@calculationId", _calculationId);
                cmd.Parameters.AddWithValue("@calculationAccountDate", CalculationAccountDate);
                cmd.Parameters.AddWithValue("@paydSum", CalculationPaydSum);
                cmd.Parameters.AddWithValue("@CalculationSum", CalculationSum);

                cmd.Parameters.AddWithValue("@ClientLegalStatus", (int) ClientLegalStatus);
                cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (int) ClientLoyaltyStatus);

                cmd.Parameters.AddWithValue("@ClientBonusPercentForCalculation", ClientBonusPercentForCalculation);

                cmd.Parameters.AddWithValue("@SecondaryObjectId", SecondSlaveObjectId);
                cmd.Parameters.AddWithValue("@SecondaryObjectType", (int) SecondSlaveObjectType);
                cmd.Parameters.AddWithValue("@SecondaryObjectName", SecondSlaveObjectName);
                cmd.Parameters.AddWithValue("@SecondaryObjectCode1", SecondSlaveObjectCode1);
                cmd.Parameters.AddWithValue("@SecondaryObjectCode2", SecondSlaveObjectCode2);
                cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor1", SecondSlaveObjectDescriptor1);
                cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor2", SecondSlaveObjectDescriptor2);
                if (SecondSlaveObjectDate < DateTime2.MinSystemDate)
                    SecondSlaveObjectDate = DateTime2.MinSystemDate;
                cmd.Parameters.AddWithValue("@SecondSlaveObjectDate", SecondSlaveObjectDate);

                cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
                cmd.Parameters.AddWithValue("@LinkedObjectType", (int) LinkedObjectType);
                cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);

                cmd.Parameters.AddWithValue("@FirstPositionObjectType", (int) PrimaryObjectType);
                cmd.Parameters.AddWithValue("@SecondPositionObjectType", (int) SecondaryObjectType);

                cmd.Parameters.AddWithValue("@moneyDescription", _moneyDescription);

                cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);

                cmd.Parameters.AddWithValue("@profitType", ProfitType);
                cmd.Parameters.AddWithValue("@nonProfitInBaseObjects", NonProfitInBaseObjects ? 1 : 0);

                cmd.Parameters.AddWithValue("@TransferMoneyType", (int) TransferMoneyType);

                cmd.Parameters.AddWithValue("@CalculatedBonuses", CalculatedBonuses);

                cmd.Parameters.AddWithValue("@OriginalSum", OriginalSum);
                cmd.Parameters.AddWithValue("@DiscountSum", DiscountSum);
                cmd.Parameters.AddWithValue("@DiscountValue", DiscountValue);
                cmd.Parameters.AddWithValue("@DiscountDate", DiscountDate);

                cmd.Parameters.AddWithValue("@kpiManagerId", KpiManagerId);
                cmd.Parameters.AddWithValue("@kpiManagerName", KpiManagerName);

                cmd.Parameters.AddWithValue("@openedContractManagerId", OpenedContractManagerId);
                cmd.Parameters.AddWithValue("@openedContractManagerName", OpenedContractManagerName);


                cmd.Parameters.AddWithValue("@RequestCreatorManagerId", RequestCreatorManagerId);
                cmd.Parameters.AddWithValue("@RequestCreatorManagerName", RequestCreatorManagerName);

                cmd.Parameters.AddWithValue("@SignContractManagerId", SignContractManagerId);
                cmd.Parameters.AddWithValue("@SignContractManagerName", SignContractManagerName);

                cmd.Parameters.AddWithValue("@FirstPaymentManagerId", FirstPaymentManagerId);
                cmd.Parameters.AddWithValue("@FirstPaymentManagerName", FirstPaymentManagerName);

                cmd.Parameters.AddWithValue("@kpiManagerId_2", KpiManagerId_2);
                cmd.Parameters.AddWithValue("@kpiManagerName_2", KpiManagerName_2);
                cmd.Parameters.AddWithValue("@kpiManagerId_3", KpiManagerId_3);
                cmd.Parameters.AddWithValue("@kpiManagerName_3", KpiManagerName_3);

                cmd.Parameters.AddWithValue("@BonusBeforeDate", BonusBeforeDate);
                cmd.Parameters.AddWithValue("@BonusCancelationDate", BonusCancelationDate);
                cmd.Parameters.AddWithValue("@BonusCanceled", BonusCanceled ? 1 : 0);
            }
        }

        /// <summary>
        /// Unlike the insert path, update parameters are always added, without the _systemId check.
        /// </summary>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@Flags", FlagsString);
            cmd.Parameters.AddWithValue("@Annotation", Annotation);

            cmd.Parameters.AddWithValue("@CashCheckIsPrinted", CashCheckIsPrinted);

            cmd.Parameters.AddWithValue("@DontSumToOperation", DontSumToOperation);

            cmd.Parameters.AddWithValue("@LinkedWorkerId", LinkedWorkerId);
            cmd.Parameters.AddWithValue("@LinkedWorkerName", LinkedWorkerName);

            cmd.Parameters.AddWithValue("@CalculationOperationType", (int) CalculationOperationType);

            cmd.Parameters.AddWithValue("@PartnerPercent", PartnerPercent);
            cmd.Parameters.AddWithValue("@CalculatedPartnerSum", CalculatedPartnerSum);
            cmd.Parameters.AddWithValue("@PartnerId", PartnerId);
            cmd.Parameters.AddWithValue("@PartnerName", PartnerName);
            cmd.Parameters.AddWithValue("@PartnerCalculationId", PartnerCalculationId);

            cmd.Parameters.AddWithValue("@filialId", FilialId);
            cmd.Parameters.AddWithValue("@reportsFilialId", ReportsFilialId);
            cmd.Parameters.AddWithValue("@cachExchangeId", _cachExchangeId);
            cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
            cmd.Parameters.AddWithValue("@dogovorClientId", PaymentClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _dogovorClientFio);

            cmd.Parameters.AddWithValue("@dogId", FirstSlaveObjectId);
            cmd.Parameters.AddWithValue("@baseObjectType", (int) FirstSlaveObjectType);
            cmd.Parameters.AddWithValue("@externalCode", ExternalCode);
            cmd.Parameters.AddWithValue("@linkedImages", _photos);
            cmd.Parameters.AddWithValue("@dogovorStringNumber", FirstSlaveObjectName);
            cmd.Parameters.AddWithValue("@SlaveObjectCode1", FirstSlaveObjectCode1);
            cmd.Parameters.AddWithValue("@SlaveObjectCode2", FirstSlaveObjectCode2);
            cmd.Parameters.AddWithValue("@familyTypeCode", FirstSlaveObjectDescriptor1);
            cmd.Parameters.AddWithValue("@docPackTypeCode", FirstSlaveObjectDescriptor2);
            // Same clamp as in AddAdditionalFields, so both save paths write the same floor date.
            if (FirstSlaveObjectDate < DateTime2.MinSystemDate)
                FirstSlaveObjectDate = DateTime2.MinSystemDate;
            cmd.Parameters.AddWithValue("@FirstSlaveObjectDate", FirstSlaveObjectDate);

            cmd.Parameters.AddWithValue("@someObjectId", SomeObjectId);
            cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange ? 1 : 0);

            cmd.Parameters.AddWithValue("@floatSumm", Sum);
            cmd.Parameters.AddWithValue("@factCreationDate", AccountingDate);

            cmd.Parameters.AddWithValue("@amountIntervalBegin", AmountIntervalBegin);
            cmd.Parameters.AddWithValue("@amountIntervalEnd", AmountIntervalEnd);

            cmd.Parameters.AddWithValue("@payDirection", (int) Direction);

            cmd.Parameters.AddWithValue("@imprestFlag", _imprestState);
            cmd.Parameters.AddWithValue("@imprestUserName", _imprestUserName);

            cmd.Parameters.AddWithValue("@objectType", (int) PaymentObjectType);

            cmd.Parameters.AddWithValue("@docNumber", _paymentOperationId);
            cmd.Parameters.AddWithValue("@payOrderId", _payOrderId);
            cmd.Parameters.AddWithValue("@companyId", _companyId);

            cmd.Parameters.AddWithValue("@itemsCount", _amount);
            cmd.Parameters.AddWithValue("@itemsCountTitle", _amountTitle);
            cmd.Parameters.AddWithValue("@subCategory", _subCategory);

            cmd.Parameters.AddWithValue("@calculationId", _calculationId);
            cmd.Parameters.AddWithValue("@calculationAccountDate", CalculationAccountDate);
            cmd.Parameters.AddWithValue("@CalculationSum", CalculationSum);
            cmd.Parameters.AddWithValue("@paydSum", CalculationPaydSum);

            cmd.Parameters.AddWithValue("@ClientLegalStatus", (int) ClientLegalStatus);
            cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (int) ClientLoyaltyStatus);

            cmd.Parameters.AddWithValue("@ClientBonusPercentForCalculation", ClientBonusPercentForCalculation);

            cmd.Parameters.AddWithValue("@SecondaryObjectId", SecondSlaveObjectId);
            cmd.Parameters.AddWithValue("@SecondaryObjectType", (int) SecondSlaveObjectType);
            cmd.Parameters.AddWithValue("@SecondaryObjectName", SecondSlaveObjectName);
            cmd.Parameters.AddWithValue("@SecondaryObjectCode1", SecondSlaveObjectCode1);
            cmd.Parameters.AddWithValue("@SecondaryObjectCode2", SecondSlaveObjectCode2);
            cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor1", SecondSlaveObjectDescriptor1);
            cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor2", SecondSlaveObjectDescriptor2);
            if (SecondSlaveObjectDate < DateTime2.MinSystemDate)
                SecondSlaveObjectDate = DateTime2.MinSystemDate;
            cmd.Parameters.AddWithValue("@SecondSlaveObjectDate", SecondSlaveObjectDate);

            cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
            cmd.Parameters.AddWithValue("@LinkedObjectType", (int) LinkedObjectType);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);

            cmd.Parameters.AddWithValue("@FirstPositionObjectType", (int) PrimaryObjectType);
            cmd.Parameters.AddWithValue("@SecondPositionObjectType", (int) SecondaryObjectType);

            cmd.Parameters.AddWithValue("@moneyDescription", _moneyDescription);

            cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);

            cmd.Parameters.AddWithValue("@profitType", ProfitType);
            cmd.Parameters.AddWithValue("@nonProfitInBaseObjects", NonProfitInBaseObjects ? 1 : 0);

            cmd.Parameters.AddWithValue("@TransferMoneyType", (int) TransferMoneyType);

            cmd.Parameters.AddWithValue("@CalculatedBonuses", CalculatedBonuses);

            cmd.Parameters.AddWithValue("@OriginalSum", OriginalSum);
            cmd.Parameters.AddWithValue("@DiscountSum", DiscountSum);
            cmd.Parameters.AddWithValue("@DiscountValue", DiscountValue);
            cmd.Parameters.AddWithValue("@DiscountDate", DiscountDate);

            cmd.Parameters.AddWithValue("@kpiManagerId", KpiManagerId);
            cmd.Parameters.AddWithValue("@kpiManagerName", KpiManagerName);

            cmd.Parameters.AddWithValue("@openedContractManagerId", OpenedContractManagerId);
            cmd.Parameters.AddWithValue("@openedContractManagerName", OpenedContractManagerName);

            cmd.Parameters.AddWithValue("@RequestCreatorManagerId", RequestCreatorManagerId);
            cmd.Parameters.AddWithValue("@RequestCreatorManagerName", RequestCreatorManagerName);

            cmd.Parameters.AddWithValue("@SignContractManagerId", SignContractManagerId);
            cmd.Parameters.AddWithValue("@SignContractManagerName", SignContractManagerName);

            cmd.Parameters.AddWithValue("@FirstPaymentManagerId", FirstPaymentManagerId);
            cmd.Parameters.AddWithValue("@FirstPaymentManagerName", FirstPaymentManagerName);
            
            cmd.Parameters.AddWithValue("@kpiManagerId_2", KpiManagerId_2);
            cmd.Parameters.AddWithValue("@kpiManagerName_2", KpiManagerName_2);
            cmd.Parameters.AddWithValue("@kpiManagerId_3", KpiManagerId_3);
            cmd.Parameters.AddWithValue("@kpiManagerName_3", KpiManagerName_3);

            cmd.Parameters.AddWithValue("@BonusBeforeDate", BonusBeforeDate);
            cmd.Parameters.AddWithValue("@BonusCancelationDate", BonusCancelationDate);
            cmd.Parameters.AddWithValue("@BonusCanceled", BonusCanceled ? 1 : 0);
        }

        protected override void PreAdd()
        {
        }

        /// <summary>
        /// Implements IMoney.Id explicitly by returning the task id.
        /// </summary>
        long IMoney.Id => Id;
    }
}
