/*
 * Holds one money charge that lives as a row in the shared task table. LoadAdditionalFields reads
 * its columns, and AddAdditionalFields and UpdateAdditionalFields write the same set back as SQL
 * parameters. FixPaymentResultState derives the payment state in _paymentResultState from Sum,
 * Direction, NotNeedPay and the paid sum in _paydSum, and it runs again whenever the sum, the paid
 * sum or the flag changes. RecalcCalculation re-sums the linked payment rows, stores the new paid
 * sum and state, saves the row and then pushes the result onto a linked vehicle fine or violation
 * record. Two related objects sit in two slave slots, while PrimaryObjectType and
 * SecondaryObjectType remember which slot the caller named first. DeleteCalculation removes only
 * unpaid charges and then recalculates the linked contract or client balance inside the caller's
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
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Geovisor;
using DRADELIN.Base.Money;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Images.Dom;
using Newtonsoft.Json;

namespace DRADELIN.Base.Calculations
{
    /// <summary>
    /// Extends SmartTask, so the id, saving and deleting come from the base task and this class
    /// adds the money columns. CategoryId is kept in the inherited Object1 field.
    /// </summary>
    public class CalculationInfo : DRADELIN.Base.Common.OldTasks.SmartTask, IMoneyPaymentResult, IBaseObject, IFilialHolder, IUpdateable
    {
        #region from old Calculations

        /// <summary>
        /// Creates an unsaved charge whose fields keep the initializers declared below, with Sum
        /// and the paid sum at zero.
        /// </summary>
        public CalculationInfo()
        {
        }

        public CalculationInfo(long id)
            : base(id)
        {
        }

        public CalculationInfo(long id, IDbTransaction transaction)
            : base(id, transaction)
        {
        }

        public CalculationInfo(OBBELOR.Libs.Services.Tasks.Task task)
            : base(task)
        {
        }

        #endregion

        #region Поля объектов

        /// <summary>
        /// Stored in the Annotation column and read back with ToString, so a NULL column loads as
        /// an empty string.
        /// </summary>
        public string Annotation { get; set; } = "";

        /// <summary>
        /// Kept in the factCreationDate column. It also serves as BaseObjectDate and appears in
        /// BaseObjectName and GetPaymentParams. SetPaydSum copies it into calculationAccountDate on
        /// every task row linked to this charge.
        /// </summary>
        public DateTime AccountingDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Only read from and written to the LastAccrualPenyDate column; no member of this class
        /// derives or checks it.
        /// </summary>
        public DateTime LastAccrualPenyDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Stored as an integer in TransferMoneyType and copied into both the CalculationData and
        /// the MoneyHolder snapshots.
        /// </summary>
        public MoneyTransferTypes TransferMoneyType { get; set; }

        /// <summary>
        /// Backing field for CalculationOperationType, saved as an Int32 column and cast back from
        /// it on load.
        /// </summary>
        private DRADELIN.Base.Operations.OperationTypes _calculationOperationType;
        public DRADELIN.Base.Operations.OperationTypes CalculationOperationType
        {
            get { return _calculationOperationType; }
            set { _calculationOperationType = value; }
        }

        /// <summary>
        /// Holds the id of the linked fine or violation record as text. ClearLinkedObjects and
        /// UpdateLinkedObjects skip it when it is empty and parse it with CommonTools.GetLong using
        /// 0 as the default, so text that does not give a positive number links to nothing.
        /// </summary>
        public string SomeObjectId { get; set; } = "";

        /// <summary>
        /// Containner for storing images
        /// </summary>
        private string _photos = "";

        /// <summary>
        /// Signed view of the charge, made from the unsigned Sum and Direction. The setter splits a
        /// value into a direction chosen by GetDirectionBySum and its absolute value, so setting
        /// -250 stores Sum 250. Unlike SetCalculationSum, it does not recompute the payment state,
        /// bonuses or partner share.
        /// </summary>
        public double DirectionSum
        {
            get { return MoneyHelpers.GetDirectionSum(Sum, Direction); }
            set
            {
                Direction = MoneyHelpers.GetDirectionBySum(value);
                Sum = Math.Abs(value);
            }
        }

        /// <summary>
        /// In this class it is changed only through DirectionSum, SetCalculationSum and the loader.
        /// It is saved as floatSumm next to payDirection.
        /// </summary>
        public double Sum { get; private set; }

        /// <summary>
        /// Filled from the objectType column on load, but saving writes PaymentObjectType into that
        /// same column, so a value placed here is never stored.
        /// </summary>
        public PayTypes RealObjectPaymentType { get; set; } = PayTypes.Calculation;

        /// <summary>
        /// The value written to objectType on every insert and update; only this class or a
        /// subclass can change it.
        /// </summary>
        public PayTypes PaymentObjectType { get; protected set; } = PayTypes.Calculation;

        /// <summary>
        /// Display name used by the LinkedObject proxy and stored in the LinkedObjectName column.
        /// </summary>
        public string LinkedObjectName { get; set; } = "";

        /// <summary>
        /// Set by SetPartnerValues and cleared by ClearPartnerInfo together with the other partner
        /// fields.
        /// </summary>
        public string PartnerName { get; set; } = "";

        /// <summary>
        /// One of the inputs MoneyHelpers.NeedCalculateBonuses uses to decide whether
        /// SetBonusesValue computes any bonus.
        /// </summary>
        public ClientLegalStatusTypes ClientLegalStatus { get; set; } = ClientLegalStatusTypes.None;

        /// <summary>
        /// Loaded and saved as an integer; no logic in this class depends on it.
        /// </summary>
        public ClientLoyaltyStatusTypes ClientLoyaltyStatus { get; set; } = ClientLoyaltyStatusTypes.None;

        /// <summary>
        /// The first slot's fields are filled together, either by SetFirstObject or by
        /// LoadAdditionalFields. FirstSlaveObject rebuilds them into a proxy.
        /// </summary>
        public string FirstSlaveObjectName { get; private set; } = "";

        public string FirstSlaveObjectCode1 { get; private set; } = "";

        public string FirstSlaveObjectCode2 { get; private set; } = "";

        public string FirstSlaveObjectDescriptor1 { get; private set; } = "";

        public string FirstSlaveObjectDescriptor2 { get; private set; } = "";

        /// <summary>
        /// The save methods raise it to MinSystemDate when it is earlier, so a date below that
        /// value never goes to the database.
        /// </summary>
        public DateTime FirstSlaveObjectDate { get; private set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Mirror of the first slot for the second object, filled by SetSecondObject or from the
        /// Secondary* columns on load.
        /// </summary>
        public string SecondSlaveObjectName { get; private set; } = "";

        public string SecondSlaveObjectCode1 { get; private set; } = "";

        public string SecondSlaveObjectCode2 { get; private set; } = "";

        public string SecondSlaveObjectDescriptor1 { get; private set; } = "";

        public string SecondSlaveObjectDescriptor2 { get; private set; } = "";

        public DateTime SecondSlaveObjectDate { get; private set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Stored in externalCode; no logic here uses it.
        /// </summary>
        public string ExternalCode { get; set; } = "";

        /// <summary>
        /// Кол-во (м3, км, даже ед. товара)
        /// </summary>
        protected decimal _amount;

        /// <summary>
        /// Free text such as "10 м3", saved as itemsCountTitle; AmountUnit takes its last word as
        /// the unit.
        /// </summary>
        protected string _amountTitle = "";

        /// <summary>
        /// Starts at -1 on a new charge and is replaced by the operationsExchangeId column on load.
        /// </summary>
        protected long _operationsExchangeId = -1;

        /// <summary>
        /// Saved and loaded as calcOperationId and exposed as CalculationOperationId.
        /// </summary>
        protected long _calculationOperationId;

        /// <summary>
        /// Exposed as CompanyId and returned as BaseObjectCompanyId.
        /// </summary>
        protected long _companyId;

        /// <summary>
        /// Written only by FixPaymentResultState and the loader, and exposed read-only through
        /// PaymentResultState. It is saved as calculationState.
        /// </summary>
        protected DRADELIN.Base.Money.PaymentResultStates _paymentResultState;

        /// <summary>
        /// Set by SetPaydSum or on load and compared against the signed charge sum. It uses the
        /// same sign convention as the RecalcCalculation query: positive for payments in, negative
        /// for the other directions.
        /// </summary>
        protected double _paydSum;// сумма под отметку об оплате

        /// <summary>
        /// Payer name, saved as dogovorClientFio beside the payer id.
        /// </summary>
        protected string _calculationClientFio = "";

        protected string _moneyDescription = "";

        /// <summary>
        /// GetPaymentParams appends it directly after the category title, and SetPartnerValues
        /// matches it against additional service titles.
        /// </summary>
        protected string _subCategory = "";

        /// <summary>
        /// Together with AmountIntervalEnd, marks the period that Amount covers. Both are stored as
        /// dates and default to MinSystemDate.
        /// </summary>
        public DateTime AmountIntervalBegin { get; set; } = DateTime2.MinSystemDate;

        public DateTime AmountIntervalEnd { get; set; } = DateTime2.MinSystemDate;

        private bool _needRecalcOperationsExchange;

        /// <summary>
        /// Read through NotNeedPay. The loader writes this field directly, so loading does not
        /// trigger FixPaymentResultState.
        /// </summary>
        private bool _notNeedPay;

        /// <summary>
        /// Besides being shown, it is compared by UpdateLinkedObjects with the Geovisor payment
        /// category title to find a violation record.
        /// </summary>
        protected string _categoryTitle = "";

        /// <summary>
        /// Stored as CancelDiscountDate together with DiscountDate below. Both are set by callers
        /// only; nothing here computes them.
        /// </summary>
        public DateTime CancelDiscountDate { get; set; } = DateTime2.MinSystemDate;

        public DateTime DiscountDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Looks in the first slot, then in the second, and returns 0 when neither holds a
        /// contract. For example, a client in the first slot and contract 77 in the second gives
        /// 77.
        /// </summary>
        public long ContractId
        {
            get
            {
                long rez = 0;
                if (FirstSlaveObjectType == BaseObjectTypes.Contract)
                {
                    rez = FirstSlaveObjectId;
                }
                else if (SecondSlaveObjectType == BaseObjectTypes.Contract)
                {
                    rez = SecondSlaveObjectId;
                }
                return rez;
            }
        }

        /// <summary>
        /// Manager names are stored as given beside the matching ids and are not looked up from
        /// those ids.
        /// </summary>
        public string KpiManagerName { get; set; } = "";
        public string KpiManagerName_2 { get; set; } = "";
        public string KpiManagerName_3 { get; set; } = "";
        public string OpenedContractManagerName { get; set; } = "";
        public string SignContractManagerName { get; set; } = "";
        public string RequestCreatorManagerName { get; set; } = "";
        public string FirstPaymentManagerName { get; set; } = "";

        /// <summary>
        /// Builds a detached data object from the current values. Unlike GetMoneyHolder, it leaves
        /// out ProfitType, FilialId and the related objects.
        /// </summary>
        public CalculationData GetCalculationData()
        {
            var data = new CalculationData
                {
                    Id = Id,
                    AccountingDate = AccountingDate,
                    Amount = Amount,
                    AmountIntervalBegin = AmountIntervalBegin,
                    AmountIntervalEnd = AmountIntervalEnd,
                    AmountTitle = AmountTitle,
                    CategoryId = CategoryId,
                    CategoryTitle = CategoryTitle,
                    Direction = Direction,
                    DontChangeAccountDateWithOperation = DontChangeAccountDateWithOperation,
                    MoneyDescription = MoneyDescription,
                    SubCategory = SubCategory,
                    Sum = Sum,
                    MoneyClientId = CalculationClientId,
                    TransferMoneyType = TransferMoneyType
                };
            return data;
        }

        /// <summary>
        /// Unlike GetCalculationData, this snapshot keeps a reference to this charge in Holder and
        /// always reports MoneyType as Calculation. It also builds new proxies for PrimaryObject
        /// and SecondaryObject at the moment of the call.
        /// </summary>
        public MoneyHolder GetMoneyHolder()
        {
            var holder = new MoneyHolder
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
                    MoneyClientId = CalculationClientId,
                    TransferMoneyType = TransferMoneyType,
                    ProfitType = ProfitType,
                    MoneyType = PayTypes.Calculation,
                    Holder = this,
                    PrimaryObject = PrimaryObject,
                    SecondaryObject = SecondaryObject,
                    FilialId = FilialId
                };
            return holder;
        }

        #endregion

        #region IMoneyPaymentResult

        /// <summary>
        /// Another name for CalculationClientId, required by IMoneyPaymentResult; reading or
        /// writing either one works on the same value.
        /// </summary>
        public long MoneyClientId
        {
            get { return CalculationClientId; }
            set { CalculationClientId = value; }
        }

        #endregion

        #region Payments

        /// <summary>
        /// Cache behind Payments; null means the list is not loaded yet.
        /// </summary>
        private List<PayTask> _payments;

        /// <summary>
        /// Queries the payments through PaymentItemsFactory on every call, inside the given
        /// transaction or with none when it is null. It does not touch the Payments cache.
        /// </summary>
        public List<PayTask> GetPayments(IDbTransaction transaction)
        {
            return new PaymentItemsFactory().GetPaymentsForCalculation(Id, transaction);
        }

        /// <summary>
        /// The first read loads the list with no transaction and keeps it, and later reads return
        /// that list even after RecalcCalculation. Assigning any value, including a list, only
        /// clears the cache, so the next read loads again.
        /// </summary>
        public List<PayTask> Payments
        {
            get
            {
                if (_payments == null)
                    _payments = GetPayments(null);
                return _payments;
            }
            set { _payments = null; }
        }

        /// <summary>
        /// Stored and loaded through the PaymentRequestId column.
        /// </summary>
        public long PaymentRequestId { get; set; }

        #endregion

        // пересчет начисления
        public void RecalcCalculation(IDbTransaction tran)
        {
            // Sums every payment row linked to this charge; incoming payments count as positive
            // and all other directions as negative, so the result is signed the same way as
            // calcSum in FixPaymentResultState.
            object rez = new SqlCommand(String.Format(@"select sum(case payDirection when {0} then floatSumm else floatSumm*(-1) end) from {1} where ",
                                        (Int32)DRADELIN.Base.Money.MoneyDirection.In, TaskFactory.DefaultTableName) +
                    String.Format(" objectType = {0} and calculationId = {1}", (Int32)PayTypes.Pay, Id)) { Connection = (SqlConnection)tran.Connection, Transaction = (SqlTransaction)tran }.ExecuteScalar();

            double sum = 0;
            // SUM over no rows returns NULL, which arrives as DBNull when no payment is linked
            // yet; it is treated as a paid sum of zero.
            if (rez is DBNull)
            {
                sum = 0;
            }
            else
            {
                // Rounded to 2 places so the equality tests in FixPaymentResultState compare whole
                // cents, e.g. 0.1+0.2 summed as 0.30000000000000004 becomes 0.3.
                sum = Math.Round(Convert.ToDouble(rez), 2);
            }

            // The paid sum and state are set in memory first and only persisted by the UpdateTask
            // call that follows; UpdateLinkedObjects runs last so the fine or violation record
            // sees the new state.
            SetPaydSum(sum, tran);

            // A failed save throws so the caller's transaction can roll back the payment change
            // together with this charge.
            if (!UpdateTask((SqlTransaction)tran))
                throw new Exception("ошибка обновления статуса начисления");

            // Errors here throw from inside UpdateLinkedObjects after the charge row has already
            // been saved, so the caller has to roll back the transaction to undo both.
            UpdateLinkedObjects(tran);
        }

        /// <summary>
        /// Проставить сумму платежей для начисления.
        /// </summary>
        /// <param name="sum"></param>
        /// <param name="tran"></param>
        public void SetPaydSum(double sum, IDbTransaction tran)
        {
            // The state is derived from this value, so it must be assigned before
            // FixPaymentResultState runs.
            _paydSum = sum;
            FixPaymentResultState();

            // When any payment exists, every task row linked to this charge gets its accounting
            // date; with a zero paid sum the linked rows are left untouched.
            if (_paydSum != 0)
            {
                // Runs on the caller's transaction, so tran must not be null.
                SqlCommand cmd = new SqlCommand(String.Format("update a2_tasks set calculationAccountDate = @calculationAccountDate where calculationId = {0}",
                    Id)) { Connection = (SqlConnection)tran.Connection, Transaction = (SqlTransaction)tran };

                // AccountingDate goes in as a parameter, while the integer id is written into the
                // SQL text.
                cmd.Parameters.AddWithValue("@calculationAccountDate", AccountingDate);
                // The number of changed rows is not checked, so having no linked rows is not an
                // error.
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Undoes the link to a traffic fine or paid-travel record: its charge and charge sum are
        /// cleared and the auto-bind flag is set from the parameter. Does nothing for other
        /// categories or when SomeObjectId does not parse to a positive id.
        /// </summary>
        public void ClearLinkedObjects(bool dontAutoBindDontAutoBind, IDbTransaction tran)
        {
            // An empty SomeObjectId ends the method at once. For the lookup, the id text is parsed
            // again with the same default of 0.
            if (SomeObjectId != "")
            {
                // Only the two vehicle fine categories are handled; this method never clears a
                // Geovisor violation link.
                if ((CategoryId == VehicleFinesConfig.Instance.CalculationCategoryId || CategoryId == VehicleFinesConfig.Instance.PaidTravelsCalculationCategoryId))
                {
                    if (CommonTools.GetLong(SomeObjectId, 0) > 0)
                    {
                        // Fetched inside the same transaction so the change rolls back together
                        // with the charge.
                        VehicleFine vf = new VehicleFineItemsFactory().GetById(CommonTools.GetLong(SomeObjectId, 0), tran);
                        // A fine that is not found is skipped without an error.
                        if (vf != null)
                        {
                            // The charge reference and the charge sum are cleared on the fine, and
                            // the caller's dontAutoBindDontAutoBind value is copied into
                            // DontAutoBind.
                            vf.Calculation = null;
                            vf.CalculationSum = 0;
                            vf.DontAutoBind = dontAutoBindDontAutoBind;
                            // A failed save of the fine throws so the whole operation rolls back.
                            if (!new VehicleFineItemsFactory().TryModify(vf, tran))
                                throw new Exception("ошибка обновления связанного штрафа");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes this charge's sum and payment state onto the linked record. Fines and paid
        /// travels are matched by category id; the Geovisor violation record is matched by category
        /// title.
        /// </summary>
        public void UpdateLinkedObjects(IDbTransaction tran)
        {
            // для ШАХов и платных Проездов:
            if (SomeObjectId != "")
            {
                // Only the two vehicle fine categories set in VehicleFinesConfig link to a
                // VehicleFine; for any other category SomeObjectId is read as something else.
                if ((CategoryId == VehicleFinesConfig.Instance.CalculationCategoryId || CategoryId == VehicleFinesConfig.Instance.PaidTravelsCalculationCategoryId))
                {
                    if (CommonTools.GetLong(SomeObjectId, 0) > 0)
                    {
                        VehicleFine vf = new VehicleFineItemsFactory().GetById(CommonTools.GetLong(SomeObjectId, 0), tran);
                        if (vf != null)
                        {
                            // The fine gets the unsigned Sum; unlike the Geovisor record, it
                            // receives no outstanding amount.
                            vf.CalculationSum = Sum;
                            // The charge states map to the fine's status as follows: paid or
                            // overpaid becomes Paid, unpaid or not-needing-payment becomes None,
                            // and partly paid becomes Accured.
                            switch (PaymentResultState)
                            {
                                case DRADELIN.Base.Money.PaymentResultStates.Payd:
                                case DRADELIN.Base.Money.PaymentResultStates.Over:
                                    vf.PaymentInternalStatus = PaymentInternalStatuses.Paid;
                                    break;
                                case DRADELIN.Base.Money.PaymentResultStates.NotPayd:
                                case DRADELIN.Base.Money.PaymentResultStates.NotNeedPay:
                                    vf.PaymentInternalStatus = PaymentInternalStatuses.None;
                                    break;
                                case DRADELIN.Base.Money.PaymentResultStates.PartPayd:
                                    vf.PaymentInternalStatus = PaymentInternalStatuses.Accured;
                                    break;
                            }
                            // A failed save throws, and undoing the charge and the fine together
                            // is left to the caller's transaction.
                            if (!new VehicleFineItemsFactory().TryModify(vf, tran))
                                throw new Exception("ошибка обновления связанного штрафа");
                        }
                        // A vehicle fine category with a positive id returns here even when no
                        // fine was found, so the Geovisor branch below is never reached for it.
                        return;
                    }
                }
            }

            // The category is matched by title here, not by id, so renaming the category would
            // break this link.
            if (SomeObjectId != "" && CategoryTitle == Geovisor.Config.PaymentCategoryTitle)
            {
                // The same positive-id rule as for fines applies: text that parses to 0 or less is
                // ignored.
                if (CommonTools.GetLong(SomeObjectId, 0) > 0)
                {
                    // Read inside the caller's transaction, so this change commits or rolls back
                    // with the charge.
                    var kenejda = new GeovisorFactory().GetById(CommonTools.GetLong(SomeObjectId, 0), tran);
                    if (kenejda != null)
                    {
                        // Example: an incoming charge of 1500 with 500 paid is PartPayd, so the
                        // record gets CalculationSum 1500, PaymentSum 1000 and status Accured.
                        kenejda.CalculationSum = Convert.ToDecimal(Sum);
                        // ToPaymentSum is the amount still owed, signed by direction and zero when
                        // payment is not needed.
                        kenejda.PaymentSum = Convert.ToDecimal(ToPaymentSum);
                        switch (PaymentResultState)
                        {
                            case DRADELIN.Base.Money.PaymentResultStates.Payd:
                            case DRADELIN.Base.Money.PaymentResultStates.Over:
                                kenejda.PaymentInternalStatus = PaymentInternalStatuses.Paid;
                                break;
                            case DRADELIN.Base.Money.PaymentResultStates.NotPayd:
                            case DRADELIN.Base.Money.PaymentResultStates.NotNeedPay:
                                kenejda.PaymentInternalStatus = PaymentInternalStatuses.None;
                                break;
                            case DRADELIN.Base.Money.PaymentResultStates.PartPayd:
                                kenejda.PaymentInternalStatus = PaymentInternalStatuses.Accured;
                                break;
                        }
                        // A failed save of the record throws, which stops RecalcCalculation after
                        // the charge row was already updated.
                        if (!new GeovisorFactory().TryModify(kenejda, tran))
                            throw new Exception("ошибка обновления связанного правонарушения в геовизоре");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a plain-text summary of the charge with one field on each line, joined by the
        /// given separator; the subcategory is appended straight after the category title with
        /// nothing between them.
        /// </summary>
        public string GetPaymentParams(string lineSeparator)
        {
            // Builds the text by plain concatenation with the fields in a fixed order: code,
            // employee, date, amount, category and description.
            var rez = "";
            rez += "Код: " + Id + lineSeparator;
            rez += "Сотрудник: " + OwnerTitle + lineSeparator;
            // Uses DefaultTimeMediumFormat, while BaseObjectName uses DefaultDateFormat.
            rez += "Дата: " + AccountingDate.ToString(Config.DefaultTimeMediumFormat) + lineSeparator;
            // Shows DirectionSum, which carries the direction, whereas BaseObjectName shows the
            // plain Sum.
            rez += "Сумма: " + DirectionSum.FormatSumm() + lineSeparator;
            rez += "Категория: " + CategoryTitle + (!string.IsNullOrEmpty(SubCategory) ? SubCategory : "") + lineSeparator;
            rez += "Описание: " + MoneyDescription + lineSeparator;
            return rez;
        }

        /// <summary>
        /// Builds a new proxy on every read from the id, type and name below.
        /// </summary>
        public DRADELIN.Base.Common.BaseObjects.BaseObjectProxy BaseObject
        {
            get
            {
                return new DRADELIN.Base.Common.BaseObjects.BaseObjectProxy(BaseObjectId, BaseObjectType, BaseObjectName);
            }
        }

        #region IBaseObject members

        public long BaseObjectId
        {
            get { return Id; }
        }
        /// <summary>
        /// Virtual, so a subclass may report another type; ContractId and the slot checks do not
        /// use it.
        /// </summary>
        public virtual BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.Calculation; }
        }

        /// <summary>
        /// For example, Id 42 and Sum 1500 give "№42 от ", the date in DefaultDateFormat, ", ", the
        /// sum from FormatSumm and " руб.". Sum is unsigned here, so the direction does not show.
        /// </summary>
        public string BaseObjectName
        {
            get { return String.Format("№{0} от {1}, {2} руб.", Id, AccountingDate.ToString(Config.DefaultDateFormat), Sum.FormatSumm()); }
        }

        public long BaseObjectFilialId
        {
            get { return FilialId; }
        }

        public long BaseObjectCompanyId
        {
            get { return CompanyId; }
        }

        public DateTime BaseObjectDate
        {
            get { return AccountingDate; }
        }

        /// <summary>
        /// Exceptions from UpdateTask are swallowed and reported only as a false return value; the
        /// exception is discarded.
        /// </summary>
        public bool Update(IDbTransaction transaction = null)
        {
            Exception exc = null;
            // A null transaction is cast to a null SqlTransaction and passed to UpdateTask as it
            // is.
            return ExceptionsEater.TryCallDefault(() => { this.UpdateTask((SqlTransaction)transaction); }, out exc);
        }

        #endregion

        //флаг, что при операции с начислением не надо менять Дату учета
        public bool DontChangeAccountDateWithOperation { get; set; }

        public BaseObjectTypes LinkedObjectType { get; set; }

        public long LinkedObjectId { get; set; }

        /// <summary>
        /// Returns a new proxy only for a positive LinkedObjectId. The type is not checked, so an
        /// id with type None still yields a proxy.
        /// </summary>
        public BaseObjectProxy LinkedObject
        {
            get
            {
                if (LinkedObjectId > 0)
                {
                    return new BaseObjectProxy(LinkedObjectId, LinkedObjectType, LinkedObjectName);
                }
                return null;
            }
        }

        /// <summary>
        /// SetPartnerValues and ClearPartnerInfo set or clear the partner fields as a group; their
        /// public setters bypass those rules.
        /// </summary>
        public long PartnerCalculationId { get; set; }

        public double CalculatedPartnerSum { get; set; }

        public double PartnerPercent { get; set; }

        public long PartnerId { get; set; }

        /// <summary>
        /// Column names have to match the names the table query returns; any missing column throws
        /// when it is read. Numeric columns are read with the invariant culture.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // The base class reads its own columns first, then this method fills the money fields.
            base.LoadAdditionalFields(reader);

            // Convert.To* on a NULL column throws InvalidCastException, while ToString on a NULL
            // gives an empty string, so every numeric, boolean and date column here must come back
            // non-null.
            Annotation = reader["Annotation"].ToString();
            PaymentRequestId = Convert.ToInt64(reader["PaymentRequestId"]);
            // Kept apart from PaymentObjectType, which is the value written back to objectType.
            RealObjectPaymentType = (PayTypes)Convert.ToInt64(reader["objectType"]);

            // Only the value 1 turns the flag on; 0 or any other number leaves it off.
            DontChangeAccountDateWithOperation = Convert.ToInt16(reader["DontChangeAccountDateWithOperation"]) == 1;

            // Integer columns are cast to enums without any range check, so an unknown number
            // loads as an undefined enum value.
            CalculationOperationType = (DRADELIN.Base.Operations.OperationTypes)Convert.ToInt32(reader["CalculationOperationType"]);
            PartnerPercent = Convert.ToDouble(reader["PartnerPercent"], CultureInfo.InvariantCulture);
            CalculatedPartnerSum = Convert.ToDouble(reader["CalculatedPartnerSum"], CultureInfo.InvariantCulture);
            PartnerId = Convert.ToInt64(reader["PartnerId"]);
            PartnerName = reader["PartnerName"].ToString();
            PartnerCalculationId = Convert.ToInt64(reader["PartnerCalculationId"]);

            KpiManagerId = Convert.ToInt64(reader["kpiManagerId"]);
            KpiManagerName = reader["kpiManagerName"].ToString();

            OpenedContractManagerId = Convert.ToInt64(reader["openedContractManagerId"]);
            OpenedContractManagerName = reader["openedContractManagerName"].ToString();

            RequestCreatorManagerId = Convert.ToInt64(reader["RequestCreatorManagerId"]);
            RequestCreatorManagerName = reader["RequestCreatorManagerName"].ToString();

            SignContractManagerId = Convert.ToInt64(reader["SignContractManagerId"]);
            SignContractManagerName = reader["SignContractManagerName"].ToString();

            FirstPaymentManagerId = Convert.ToInt64(reader["FirstPaymentManagerId"]);
            FirstPaymentManagerName = reader["FirstPaymentManagerName"].ToString();

            KpiManagerId_2 = Convert.ToInt64(reader["kpiManagerId_2"]);
            KpiManagerName_2 = reader["kpiManagerName_2"].ToString();

            KpiManagerId_3 = Convert.ToInt64(reader["kpiManagerId_3"]);
            KpiManagerName_3 = reader["kpiManagerName_3"].ToString();

            // Loaded directly into FilialId, which is also what BaseObjectFilialId and MoneyHolder
            // return.
            this.FilialId = Convert.ToInt64(reader["filialId"]);

            _operationsExchangeId = Convert.ToInt64(reader["operationsExchangeId"]);

            CalculationClientId = Convert.ToInt64(reader["dogovorClientId"]);
            _calculationClientFio = reader["dogovorClientFio"].ToString();

            // The dogId column holds the first slave object of any type, not only a contract; its
            // type comes from baseObjectType.
            FirstSlaveObjectId = Convert.ToInt64(reader["dogId"]);
            FirstSlaveObjectType = (BaseObjectTypes)Convert.ToInt16(reader["baseObjectType"]);
            // familyTypeCode feeds ContractFamily, and docPackTypeCode below feeds
            // ContractDocPackTitle.
            FirstSlaveObjectDescriptor1 = reader["familyTypeCode"].ToString();
            ExternalCode = reader["externalCode"].ToString();
            // Kept as raw JSON; Photos parses it only when it is read.
            _photos = reader["linkedImages"].ToString();

            FirstSlaveObjectName = reader["dogovorStringNumber"].ToString();
            FirstSlaveObjectCode1 = reader["SlaveObjectCode1"].ToString();
            FirstSlaveObjectCode2 = reader["SlaveObjectCode2"].ToString();
            FirstSlaveObjectDescriptor2 = reader["docPackTypeCode"].ToString();
            FirstSlaveObjectDate = Convert.ToDateTime(reader["FirstSlaveObjectDate"]);

            // Read as text; an empty value makes both linked-record methods do nothing.
            SomeObjectId = reader["someObjectId"].ToString();
            SomeObjectType = (BaseObjectTypes)Convert.ToInt16(reader["SomeObjectType"]);

            LinkedObjectId = Convert.ToInt64(reader["LinkedObjectId"]);
            LinkedObjectType = (BaseObjectTypes)Convert.ToInt16(reader["LinkedObjectType"]);
            LinkedObjectName = reader["LinkedObjectName"].ToString();

            // Both flags count as set only for the value 1.
            _notNeedPay = Convert.ToInt16(reader["notNeedPay"]) == 1;
            _needRecalcOperationsExchange = Convert.ToInt16(reader["needRecalcOperationsExchange"]) == 1;

            // Sum and the paid sum are loaded together with the stored state, and the state is not
            // recalculated here, so it stays as it was last saved.
            Sum = Convert.ToDouble(reader["floatSumm"], CultureInfo.InvariantCulture);
            _paydSum = Convert.ToDouble(reader["paydSum"], CultureInfo.InvariantCulture);
            // The state is taken exactly as saved; FixPaymentResultState is not called on load.
            _paymentResultState = (PaymentResultStates)Convert.ToInt16(reader["calculationState"]);
            AccountingDate = Convert.ToDateTime(reader["factCreationDate"]);
            LastAccrualPenyDate = Convert.ToDateTime(reader["LastAccrualPenyDate"]);
            AmountIntervalBegin = Convert.ToDateTime(reader["amountIntervalBegin"]);
            AmountIntervalEnd = Convert.ToDateTime(reader["amountIntervalEnd"]);
            // Direction is assigned after the sum and state. The property has no side effects, so
            // this order does not change the loaded state.
            Direction = (MoneyDirection)Convert.ToInt16(reader["payDirection"]);
            _calculationOperationId = Convert.ToInt64(reader["calcOperationId"]);
            _companyId = Convert.ToInt64(reader["companyId"]);
            // itemsCount is read as a decimal, so fractional amounts stay exact.
            _amount = Convert.ToDecimal(reader["itemsCount"]);
            _amountTitle = reader["itemsCountTitle"].ToString();
            _subCategory = reader["subCategory"].ToString();

            ClientLegalStatus = (ClientLegalStatusTypes)Convert.ToInt64(reader["ClientLegalStatus"]);
            ClientLoyaltyStatus = (ClientLoyaltyStatusTypes)Convert.ToInt64(reader["ClientLoyaltyStatus"]);
            ClientBonusPercentForCalculation = Convert.ToDouble(reader["ClientBonusPercentForCalculation"], CultureInfo.InvariantCulture);

            // The second slot is read from the Secondary* columns. Despite the name, these hold
            // the second slot and not SecondaryObject; the caller's order comes from the position
            // columns below.
            SecondSlaveObjectId = Convert.ToInt64(reader["SecondaryObjectId"]);
            SecondSlaveObjectType = (BaseObjectTypes)Convert.ToInt16(reader["SecondaryObjectType"]);
            SecondSlaveObjectName = reader["SecondaryObjectName"].ToString();
            SecondSlaveObjectCode1 = reader["SecondaryObjectCode1"].ToString();
            SecondSlaveObjectCode2 = reader["SecondaryObjectCode2"].ToString();
            SecondSlaveObjectDescriptor1 = reader["SecondaryObjectDescriptor1"].ToString();
            SecondSlaveObjectDescriptor2 = reader["SecondaryObjectDescriptor2"].ToString();
            SecondSlaveObjectDate = Convert.ToDateTime(reader["SecondSlaveObjectDate"]);

            // FirstPositionObjectType and SecondPositionObjectType restore which slot
            // PrimaryObject and SecondaryObject point at.
            PrimaryObjectType = (BaseObjectTypes)Convert.ToInt16(reader["FirstPositionObjectType"]);
            SecondaryObjectType = (BaseObjectTypes)Convert.ToInt16(reader["SecondPositionObjectType"]);

            _moneyDescription = reader["moneyDescription"].ToString();
            _categoryTitle = reader["categoryTitle"].ToString();

            // The stored profit type is used as it is. FixProfitType runs only when CategoryId is
            // set, so loading does not consult the category buffer.
            ProfitType = (ProfitTypes)Convert.ToInt32(reader["profitType"]);
            // Convert.ToBoolean treats any non-zero number as true.
            NonProfitInBaseObjects = Convert.ToBoolean(reader["nonProfitInBaseObjects"]);

            TransferMoneyType = (MoneyTransferTypes)Convert.ToInt64(reader["TransferMoneyType"]);
            CalculatedBonuses = Convert.ToDouble(reader["CalculatedBonuses"], CultureInfo.InvariantCulture);

            OriginalSum = Convert.ToDouble(reader["OriginalSum"], CultureInfo.InvariantCulture);
            DiscountSum = Convert.ToDouble(reader["DiscountSum"], CultureInfo.InvariantCulture);
            DiscountValue = Convert.ToDouble(reader["DiscountValue"], CultureInfo.InvariantCulture);
            DiscountDate = Convert.ToDateTime(reader["DiscountDate"]);
            DiscountCanceled = Convert.ToBoolean(reader["DiscountCanceled"]);
            CancelDiscountDate = Convert.ToDateTime(reader["CancelDiscountDate"]);
        }

        public string AmountTitle
        {
            get { return _amountTitle; }
            set { _amountTitle = value; }
        }

        /// <summary>
        /// Takes the last space-separated word of the title as the unit, e.g. "10 м3" gives "м3";
        /// an empty title gives "".
        /// </summary>
        public string AmountUnit
        {
            get
            {
                string unit = "";
                if (!string.IsNullOrEmpty(_amountTitle))
                {
                    // RemoveEmptyEntries drops repeated spaces, so "5  т" still gives "т".
                    unit = _amountTitle.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                }
                // LastOrDefault gives null when the title holds only spaces, and this turns it
                // into an empty string.
                return unit ?? "";
            }
        }

        //кол-во вид=(10 м3, 5 т, 1 ед.)
        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        //оцифровка цеха выполнения
        public long OperationsExchangeId
        {
            get { return _operationsExchangeId; }
            set { _operationsExchangeId = value; }
        }

        //компания в которой это начисление
        public long CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }


        /// <summary>
        /// id операции по созданию данной операции
        /// </summary>
        public long CalculationOperationId
        {
            get { return _calculationOperationId; }
            set { _calculationOperationId = value; }
        }

        /// <summary>
        /// Read-only. It changes through SetPaydSum, SetCalculationSum and the NotNeedPay setter,
        /// which all call FixPaymentResultState.
        /// </summary>
        public DRADELIN.Base.Money.PaymentResultStates PaymentResultState
        {
            get { return _paymentResultState; }
        }

        /// <summary>
        /// Определение состояния начисления
        /// </summary>
        protected void FixPaymentResultState()
        {
            if (NotNeedPay == false)
            {
                // Получаем сумму начисления для сравнения. Проверку при NotNeedPay = true выполять не надо - это особые начисления
                double calcSum = Math.Round((Direction == MoneyDirection.In) ? Sum : Sum * (-1), 2);

                // A zero charge with nothing paid needs no payment. A zero charge with a non-zero
                // paid sum falls through to the Over or PartPayd branches.
                if (calcSum == 0 && _paydSum == 0)
                {
                    _paymentResultState = DRADELIN.Base.Money.PaymentResultStates.NotNeedPay;
                }
                else if (_paydSum == calcSum)
                {
                    _paymentResultState = DRADELIN.Base.Money.PaymentResultStates.Payd;
                }
                else if (_paydSum == 0)
                {
                    _paymentResultState = DRADELIN.Base.Money.PaymentResultStates.NotPayd;
                }
                else if (_paydSum < calcSum)
                {
                    // в зависимости от направления платежа:
                    // Если доход - еще не все оплатил, если любые иные - то перевыполняем 
                    _paymentResultState = ((Direction == MoneyDirection.In) ? DRADELIN.Base.Money.PaymentResultStates.PartPayd : DRADELIN.Base.Money.PaymentResultStates.Over);
                }
                else if (_paydSum > calcSum)
                {
                    // Examples: an incoming 100 with 150 paid is Over. An outgoing 100 (calcSum
                    // -100) with -40 paid lands here as PartPayd, while -150 paid is below calcSum
                    // and is handled by the branch above as Over.
                    _paymentResultState = ((Direction == MoneyDirection.In) ? DRADELIN.Base.Money.PaymentResultStates.Over : DRADELIN.Base.Money.PaymentResultStates.PartPayd);
                }
            }
            else
            {
                // A flagged charge with payments still reads NotNeedPay, and UpdateLinkedObjects
                // then marks its linked record None.
                _paymentResultState = DRADELIN.Base.Money.PaymentResultStates.NotNeedPay;
            }
        }

        /// <summary>
        /// Сумма платежа под отметку об оплате.
        /// </summary>
        public double PaydSum
        {
            get { return _paydSum; }
        }

        public string Number
        {
            get { return Format.AppendZeroToNumber(Id, 5); }
        }

        public string DirectionTitle
        {
            get { return Direction.ToBaseViewRepresentation(); }
        }

        /// <summary>
        /// Направление
        /// </summary>
        public DRADELIN.Base.Money.MoneyDirection Direction { get; set; }

        /// <summary>
        /// Type stored beside SomeObjectId; the linked-record methods choose by category, not by
        /// this value.
        /// </summary>
        public BaseObjectTypes SomeObjectType { get; set; }

        /// <summary>
        /// Together with FirstSlaveObjectId, decides whether FirstSlaveObject and ContractId see an
        /// object; the proxy needs both to be positive.
        /// </summary>
        public BaseObjectTypes FirstSlaveObjectType { get; private set; }

        public long FirstSlaveObjectId { get; private set; }

        /// <summary>
        /// The primary and secondary objects keep their given order in the two type fields; the
        /// slave slots are filled in the order returned by
        /// MoneyHelpers.GetSortedBaseObjectsInMoney, which can differ. A null object leaves type 0.
        /// </summary>
        public void SetSlaveObjects(IBaseObject primary, IBaseObject secondary)
        {
            IBaseObject firstSlaveObject = null;
            IBaseObject secondSlaveObject = null;

            PrimaryObjectType = primary != null ? primary.BaseObjectType : 0;
            SecondaryObjectType = secondary != null ? secondary.BaseObjectType : 0;

            MoneyHelpers.GetSortedBaseObjectsInMoney(primary, secondary, out firstSlaveObject, out secondSlaveObject);

            // Both slots are always rewritten, so objects from an earlier call never stay behind.
            SetFirstObject(firstSlaveObject);
            SetSecondObject(secondSlaveObject);
        }

        /// <summary>
        /// With no object, the id becomes -1 and the type becomes None, so FirstSlaveObject and
        /// ContractId later report nothing.
        /// </summary>
        private void SetFirstObject(IBaseObject primary)
        {
            if (primary != null)
            {
                FirstSlaveObjectType = primary.BaseObjectType;
                FirstSlaveObjectId = primary.BaseObjectId;
                FirstSlaveObjectName = primary.BaseObjectName;
                FirstSlaveObjectDate = primary.BaseObjectDate;

                // Objects without IDescriptionsHolder get empty codes, which makes ContractFamily
                // report None.
                var descHolder = primary as IDescriptionsHolder;
                if (descHolder != null)
                {
                    FirstSlaveObjectDescriptor1 = descHolder.BaseObjectDescriptor1;
                    FirstSlaveObjectDescriptor2 = descHolder.BaseObjectDescriptor2;
                    FirstSlaveObjectCode1 = descHolder.BaseObjectCode1;
                    FirstSlaveObjectCode2 = descHolder.BaseObjectCode2;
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
                FirstSlaveObjectId = -1;
                FirstSlaveObjectName = "";
                FirstSlaveObjectDescriptor1 = "";
                FirstSlaveObjectDescriptor2 = "";
                FirstSlaveObjectCode1 = "";
                FirstSlaveObjectCode2 = "";
                FirstSlaveObjectDate = DateTime2.MinSystemDate;
            }
        }

        private void SetSecondObject(IBaseObject secondary)
        {
            if (secondary != null)
            {
                SecondSlaveObjectId = secondary.BaseObjectId;
                SecondSlaveObjectType = secondary.BaseObjectType;
                SecondSlaveObjectName = secondary.BaseObjectName;
                SecondSlaveObjectDate = secondary.BaseObjectDate;

                var descHolder = secondary as IDescriptionsHolder;
                if (descHolder != null)
                {
                    // The second slot turns null descriptors into empty strings; the first slot
                    // copies them as they are.
                    SecondSlaveObjectDescriptor1 = descHolder.BaseObjectDescriptor1 ?? "";
                    SecondSlaveObjectDescriptor2 = descHolder.BaseObjectDescriptor2 ?? "";
                    SecondSlaveObjectCode1 = descHolder.BaseObjectCode1 ?? "";
                    SecondSlaveObjectCode2 = descHolder.BaseObjectCode2 ?? "";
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
                SecondSlaveObjectId = -1;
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
        /// Maps the stored family code string to the enum; any other code, or an empty one, gives
        /// DogovorFamily.None.
        /// </summary>
        public DogovorFamily ContractFamily
        {
            get
            {
                var family = DogovorFamily.None;
                // The switch compares strings exactly and case-sensitively, so "Prokat" gives
                // None.
                switch (FirstSlaveObjectDescriptor1)
                {
                    case "plainLeasing":
                        family = DogovorFamily.PlainLeasing;
                        break;
                    case "zalog":
                        family = DogovorFamily.Loan;
                        break;
                    case "komissia":
                        family = DogovorFamily.Commission;
                        break;
                    case "buyauto":
                        family = DogovorFamily.Purchase;
                        break;
                    case "prokat":
                        family = DogovorFamily.Lease;
                        break;
                    case "inst":
                        family = DogovorFamily.Installment;
                        break;
                    case "sale":
                        family = DogovorFamily.Sale;
                        break;
                }

                return family;
            }
        }

        public string ContractFamilyTitle
        {
            get
            {
                return ContractFamily.ToBaseViewRepresentation();
            }
        }

        public string ContractDocPackTitle
        {
            get
            {
                // The alias is FirstSlaveObjectDescriptor2, which comes from the docPackTypeCode
                // column.
                var fin = DocumentsFactory.GetPackByAlias(FirstSlaveObjectDescriptor2);
                // Falls back to the family title when the alias has no document pack.
                return fin?.Title ?? this.ContractFamilyTitle;
            }
        }

        public BaseObjectTypes SecondSlaveObjectType { get; private set; }

        public long SecondSlaveObjectId { get; private set; }

        /// <summary>
        /// Records the type the caller passed as primary; PrimaryObject uses it to pick one of the
        /// two slots.
        /// </summary>
        public BaseObjectTypes PrimaryObjectType { get; set; }

        public BaseObjectTypes SecondaryObjectType { get; set; }

        /// <summary>
        /// Returns a new proxy on each read. A slot cleared by SetFirstObject has id -1 and type
        /// None, so it gives null.
        /// </summary>
        public IBaseObject FirstSlaveObject
        {
            get
            {
                if (FirstSlaveObjectType > 0 && FirstSlaveObjectId > 0)
                {
                    return new BaseObjectProxyWithDescriptor(new BaseObjectProxy(FirstSlaveObjectId, FirstSlaveObjectType, FirstSlaveObjectName, FirstSlaveObjectDate),
                                                             FirstSlaveObjectCode1, FirstSlaveObjectCode2, FirstSlaveObjectDescriptor1, FirstSlaveObjectDescriptor2);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same rule as FirstSlaveObject, applied to the second slot.
        /// </summary>
        public IBaseObject SecondSlaveObject
        {
            get
            {
                if (SecondSlaveObjectType > 0 && SecondSlaveObjectId > 0)
                {
                    return new BaseObjectProxyWithDescriptor(new BaseObjectProxy(SecondSlaveObjectId, SecondSlaveObjectType, SecondSlaveObjectName, SecondSlaveObjectDate),
                                                             SecondSlaveObjectCode1, SecondSlaveObjectCode2, SecondSlaveObjectDescriptor1, SecondSlaveObjectDescriptor2);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Example: the primary object is a contract and the secondary a client. If the sort puts
        /// the client first, PrimaryObject still finds the contract in the second slot by its type.
        /// </summary>
        public IBaseObject PrimaryObject
        {
            get
            {
                // Matches only by type against the two slave slots, so when both slots hold the
                // same type the first slot always wins.
                if (PrimaryObjectType > 0)
                {
                    if (PrimaryObjectType == FirstSlaveObjectType)
                    {
                        return FirstSlaveObject;
                    }
                    else if (PrimaryObjectType == SecondSlaveObjectType)
                    {
                        return SecondSlaveObject;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// When both position types match the first slot, PrimaryObject and SecondaryObject return
        /// the same object.
        /// </summary>
        public IBaseObject SecondaryObject
        {
            get
            {
                if (SecondaryObjectType > 0)
                {
                    if (SecondaryObjectType == FirstSlaveObjectType)
                    {
                        return FirstSlaveObject;
                    }
                    else if (SecondaryObjectType == SecondSlaveObjectType)
                    {
                        return SecondSlaveObject;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only unpaid charges, or charges that need no payment, can be deleted; any other state
        /// throws before anything changes. A transaction is required because the linked fine, the
        /// delete and the balance recalculation all have to commit or roll back together.
        /// </summary>
        public void DeleteCalculation(bool clearLinkedObjects, bool recalcSlaveObjectsBalances, bool dontAutoBindDontAutoBind, IDbTransaction transaction)
        {
            // Checked before anything else, so no work starts outside a transaction.
            if (transaction == null)
                throw new Exception("transaction is null");
            // NotNeedPay counts as deletable even when payments exist, because
            // FixPaymentResultState gives that state whenever the flag is on.
            if (PaymentResultState == PaymentResultStates.NotPayd || PaymentResultState == PaymentResultStates.NotNeedPay)
            {
                // разрешено удаление не-оплаченных и не требующих оплаты

                if (clearLinkedObjects)
                {
                    // The link is cleared before the row is deleted, so a failure in either step
                    // throws and the caller rolls back both.
                    ClearLinkedObjects(dontAutoBindDontAutoBind, transaction);
                }

                // A false result from DeleteTask throws, so the transaction is not committed with
                // a half-done delete.
                if (!DeleteTask((SqlTransaction)transaction))
                    throw new Exception("ошибка удаления платежа");

                if (recalcSlaveObjectsBalances)
                {
                    // These objects are read before the delete and kept in memory, so they still
                    // hold the link to the contract afterwards.
                    BaseDogovor dog = null;
                    // The primary position is checked before the secondary one, so a contract
                    // named first wins when both positions are contracts.
                    if (PrimaryObjectType == BaseObjectTypes.Contract && PrimaryObject != null)
                    {
                        dog = new ContractItemsFactory().GetById(PrimaryObject.BaseObjectId, transaction);
                    }
                    else if (SecondaryObjectType == BaseObjectTypes.Contract && SecondaryObject != null)
                    {
                        dog = new ContractItemsFactory().GetById(SecondaryObject.BaseObjectId, transaction);
                    }

                    // A contract's balance takes priority; the client's balance is recalculated
                    // only when no contract is linked.
                    if (dog != null)
                    {
                        dog.RecalcCurrentBalance(transaction, true, false);
                    }
                    else if (CalculationClientId > 0)
                    {
                        // A client id of 0 or less skips the balance recalculation entirely.
                        var cl = new ClientItemsFactory().GetById(CalculationClientId, transaction);
                        cl.RecalcMoneyBalance(transaction, false);
                    }
                }
            }
            else
            {
                // Reached for PartPayd, Payd and Over charges, before anything has changed.
                throw new Exception("невозможно удалить уже оплаченное начисление");
            }
        }

        /// <summary>
        /// Containner for storing images
        /// </summary>
        public XImagesContainer Photos
        {
            // Each read parses a new container, so changes made to the returned object are kept
            // only when it is assigned back to Photos.
            get
            {
                // Images are stored as JSON in a string; an empty string reads back as null, and
                // setting null stores "".
                return !string.IsNullOrEmpty(_photos) ? JsonConvert.DeserializeObject<XImagesContainer>(_photos) : null;
            }
            set { _photos = value == null ? "" : JsonConvert.SerializeObject(value); }
        }

        // Филиал выполнения
        public long FilialId { get; set; }

        // Идентификатор плательщика
        public long CalculationClientId { get; set; }

        /// <summary>
        /// Ф.И., если привязали контрагента, то меняется
        /// </summary>
        public string CalculationClientFio
        {
            get { return _calculationClientFio; }
            set { _calculationClientFio = value; }
        }

        // Описание начисления
        public string MoneyDescription
        {
            get { return _moneyDescription; }
            set { _moneyDescription = value; }
        }


        /// <summary>
        /// Derives the profit type from the cached category. Internal transfers are never profit or
        /// expense, and a category that is both profit and expense resolves by direction: incoming
        /// is Profit, outgoing is Expense.
        /// </summary>
        private void FixProfitType()
        {
            // A category id of 0 or less resets both values without reading the category buffer.
            if (CategoryId > 0)
            {
                // The category is read through the CategoriesFactory buffer, not with a query in a
                // transaction.
                var cat = CategoriesFactory.GetCategoryByIdFromBuffer(CategoryId);
                var catProfitType = cat.ProfitType;
                // NonProfitInBaseObjects is copied from the category before the direction is
                // checked, so it is set even for internal transfers.
                NonProfitInBaseObjects = cat.NonProfitInBaseObjects;

                // Internal transfers are tested first and always get None, whatever the category
                // says.
                if (Direction == DRADELIN.Base.Money.MoneyDirection.Internal)
                {
                    ProfitType = ProfitTypes.None;
                }
                else
                {
                    switch (catProfitType)
                    {
                        // Undefined is folded into None, so this method never leaves ProfitType as
                        // Undefined.
                        case ProfitTypes.Undefined:
                        case ProfitTypes.None:
                            ProfitType = ProfitTypes.None;
                            break;
                        // Profit and Expense categories pass through unchanged for every direction
                        // apart from Internal.
                        case ProfitTypes.Profit:
                        case ProfitTypes.Expense:
                            ProfitType = catProfitType;
                            break;
                        // Example: a ProfitAndExpense category with an outgoing charge gives
                        // Expense; any direction other than In or Out gives None.
                        case ProfitTypes.ProfitAndExpense:
                            {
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

        public bool NonProfitInBaseObjects { get; private set; }

        /// <summary>
        /// Тип прибыли/расхода
        /// </summary>
        public ProfitTypes ProfitType { get; private set; }

        public long CategoryId
        {
            get { return Object1; }
            // Setting the category recalculates ProfitType, so assign Direction before CategoryId
            // or the profit type will be based on the old direction.
            set
            {
                // Object1 is assigned before FixProfitType runs, because that method reads
                // CategoryId back.
                Object1 = value;
                FixProfitType();
            }
        }

        // Наименование подКатегории
        public string SubCategory
        {
            get { return _subCategory; }
            set { _subCategory = value; }
        }

        public bool IsPayment => false;

        public double ToPaymentSum
        {
            get
            {
                // Signed amount still owed, e.g. an incoming 100 with 40 paid gives 60; when
                // NotNeedPay is set, the result is minus the paid sum.
                double rez = (Direction == MoneyDirection.In ? Sum : Sum * -1);
                if (NotNeedPay)
                    rez = 0;
                // Examples: an outgoing 100 with -40 paid gives -100 - (-40) = -60, and an
                // incoming 100 that is fully paid gives 0.
                return Math.Round(rez - PaydSum, 2);
            }
        }

        /// <summary>
        /// Only stored as 0 or 1 in needRecalcOperationsExchange; the getter and setter do nothing
        /// else.
        /// </summary>
        public bool NeedRecalcOperationsExchange
        {
            get { return _needRecalcOperationsExchange; }
            set { _needRecalcOperationsExchange = value; }
        }

        public bool NotNeedPay
        {
            get { return _notNeedPay; }
            // Changing this flag recalculates the payment state right away.
            set
            {
                _notNeedPay = value;
                FixPaymentResultState();
            }
        }

        /// <summary>
        /// Set by SetBonusesValue or on load; the private setter means no other code can write it.
        /// </summary>
        public double CalculatedBonuses { get; private set; }

        // может быть задан абсолютный процент (который задали при таком отчислении в поле клиента)
        public double ClientBonusPercentForCalculation { get; set; }

        /// <summary>
        /// Changing the title does not change CategoryId, but it does change which record
        /// UpdateLinkedObjects matches.
        /// </summary>
        public string CategoryTitle
        {
            get { return _categoryTitle; }
            set { _categoryTitle = value; }
        }

        /// <summary>
        /// OriginalSum, DiscountSum and DiscountValue are stored and loaded as given; none of them
        /// is applied to Sum here.
        /// </summary>
        public double OriginalSum { get; set; }
        public double DiscountSum { get; set; }
        public double DiscountValue { get; set; }

        /// <summary>
        /// Saved as 0 or 1 and read back with Convert.ToBoolean.
        /// </summary>
        public bool DiscountCanceled { get; set; }

        /// <summary>
        /// Does nothing before an update, so the state, profit type and bonuses are saved exactly
        /// as the object holds them at that moment.
        /// </summary>
        protected override void PreUpdate()
        {

        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            // The parameter set matches UpdateAdditionalFields one for one, so a new column has to
            // be added to both methods and to LoadAdditionalFields.
            base.AddAdditionalFields(cmd);
            // Insert parameters are added only when _systemId is not empty; the update path always
            // adds them.
            if (!IsEmptyValue(_systemId))
            {
                cmd.Parameters.AddWithValue("@PaymentRequestId", PaymentRequestId);
                cmd.Parameters.AddWithValue("@Annotation", Annotation);
                cmd.Parameters.AddWithValue("@DontChangeAccountDateWithOperation", DontChangeAccountDateWithOperation ? 1 : 0);
                cmd.Parameters.AddWithValue("@CalculationOperationType", (Int32)CalculationOperationType);
                cmd.Parameters.AddWithValue("@PartnerPercent", PartnerPercent);
                cmd.Parameters.AddWithValue("@CalculatedPartnerSum", CalculatedPartnerSum);
                cmd.Parameters.AddWithValue("@PartnerId", PartnerId);
                cmd.Parameters.AddWithValue("@PartnerName", PartnerName);
                cmd.Parameters.AddWithValue("@PartnerCalculationId", PartnerCalculationId);
                cmd.Parameters.AddWithValue("@filialId", FilialId);
                cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
                cmd.Parameters.AddWithValue("@dogovorClientId", CalculationClientId);
                cmd.Parameters.AddWithValue("@dogovorClientFio", _calculationClientFio);
                cmd.Parameters.AddWithValue("@dogId", FirstSlaveObjectId);
                // The first slot goes into the dogId and baseObjectType columns, which the loader
                // reads back into FirstSlaveObjectId and FirstSlaveObjectType.
                cmd.Parameters.AddWithValue("@baseObjectType", (Int32)FirstSlaveObjectType);
                cmd.Parameters.AddWithValue("@dogovorStringNumber", FirstSlaveObjectName);
                cmd.Parameters.AddWithValue("@SlaveObjectCode1", FirstSlaveObjectCode1);
                cmd.Parameters.AddWithValue("@SlaveObjectCode2", FirstSlaveObjectCode2);
                cmd.Parameters.AddWithValue("@familyTypeCode", FirstSlaveObjectDescriptor1);
                cmd.Parameters.AddWithValue("@docPackTypeCode", FirstSlaveObjectDescriptor2);
                // Dates earlier than the system minimum are raised to it before they are saved, so
                // defaults such as DateTime.MinValue never reach the database.
                if (FirstSlaveObjectDate < DateTime2.MinSystemDate)
                {
                    // This assignment changes the property itself, so the object keeps the raised
                    // date after the save.
                    FirstSlaveObjectDate = DateTime2.MinSystemDate;
                }
                cmd.Parameters.AddWithValue("@FirstSlaveObjectDate", FirstSlaveObjectDate);
                cmd.Parameters.AddWithValue("@externalCode", ExternalCode);
                cmd.Parameters.AddWithValue("@linkedImages", _photos);
                cmd.Parameters.AddWithValue("@someObjectId", SomeObjectId);
                cmd.Parameters.AddWithValue("@SomeObjectType", (Int32)SomeObjectType);
                cmd.Parameters.AddWithValue("@notNeedPay", _notNeedPay ? 1 : 0);
                cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange ? 1 : 0);
                // Sum is saved unsigned, with the direction in payDirection; the RecalcCalculation
                // query reads the same pair of columns for payment rows.
                cmd.Parameters.AddWithValue("@floatSumm", Sum);
                cmd.Parameters.AddWithValue("@paydSum", _paydSum);
                // The state is saved as last computed; nothing here calls FixPaymentResultState
                // first.
                cmd.Parameters.AddWithValue("@calculationState", (Int32)_paymentResultState);
                cmd.Parameters.AddWithValue("@factCreationDate", AccountingDate);
                cmd.Parameters.AddWithValue("@LastAccrualPenyDate", LastAccrualPenyDate);
                cmd.Parameters.AddWithValue("@amountIntervalBegin", AmountIntervalBegin);
                cmd.Parameters.AddWithValue("@amountIntervalEnd", AmountIntervalEnd);
                cmd.Parameters.AddWithValue("@payDirection", (Int32)Direction);
                // PaymentObjectType, not RealObjectPaymentType, goes into objectType.
                cmd.Parameters.AddWithValue("@objectType", (Int32)PaymentObjectType);
                cmd.Parameters.AddWithValue("@calcOperationId", _calculationOperationId);
                cmd.Parameters.AddWithValue("@companyId", _companyId);
                cmd.Parameters.AddWithValue("@itemsCount", _amount);
                cmd.Parameters.AddWithValue("@itemsCountTitle", _amountTitle);
                cmd.Parameters.AddWithValue("@subCategory", _subCategory);

                cmd.Parameters.AddWithValue("@ClientLegalStatus", (Int32)ClientLegalStatus);
                cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (Int32)ClientLoyaltyStatus);
                cmd.Parameters.AddWithValue("@ClientBonusPercentForCalculation", ClientBonusPercentForCalculation);

                // The second slot goes into the Secondary* columns, even though SecondaryObject
                // may point at the first slot.
                cmd.Parameters.AddWithValue("@SecondaryObjectId", SecondSlaveObjectId);
                cmd.Parameters.AddWithValue("@SecondaryObjectType", (Int32)SecondSlaveObjectType);
                cmd.Parameters.AddWithValue("@SecondaryObjectName", SecondSlaveObjectName);
                cmd.Parameters.AddWithValue("@SecondaryObjectCode1", SecondSlaveObjectCode1);
                cmd.Parameters.AddWithValue("@SecondaryObjectCode2", SecondSlaveObjectCode2);
                cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor1", SecondSlaveObjectDescriptor1);
                cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor2", SecondSlaveObjectDescriptor2);
                if (SecondSlaveObjectDate < DateTime2.MinSystemDate)
                {
                    SecondSlaveObjectDate = DateTime2.MinSystemDate;
                }
                cmd.Parameters.AddWithValue("@SecondSlaveObjectDate", SecondSlaveObjectDate);

                cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
                cmd.Parameters.AddWithValue("@LinkedObjectType", (Int32)LinkedObjectType);
                cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);

                // The position types are saved separately, so PrimaryObject and SecondaryObject
                // can find their slots again after a load.
                cmd.Parameters.AddWithValue("@FirstPositionObjectType", (Int32)PrimaryObjectType);
                cmd.Parameters.AddWithValue("@SecondPositionObjectType", (Int32)SecondaryObjectType);
                cmd.Parameters.AddWithValue("@moneyDescription", _moneyDescription);
                cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);


                // Passed as the enum value rather than cast to Int32, unlike the other enum
                // parameters.
                cmd.Parameters.AddWithValue("@profitType", ProfitType);
                cmd.Parameters.AddWithValue("@nonProfitInBaseObjects", NonProfitInBaseObjects ? 1 : 0);
                cmd.Parameters.AddWithValue("@TransferMoneyType", (int)TransferMoneyType);
                cmd.Parameters.AddWithValue("@CalculatedBonuses", CalculatedBonuses);
                cmd.Parameters.AddWithValue("@OriginalSum", OriginalSum);
                cmd.Parameters.AddWithValue("@DiscountSum", DiscountSum);
                cmd.Parameters.AddWithValue("@DiscountValue", DiscountValue);
                cmd.Parameters.AddWithValue("@DiscountDate", DiscountDate);
                cmd.Parameters.AddWithValue("@CancelDiscountDate", CancelDiscountDate);
                cmd.Parameters.AddWithValue("@DiscountCanceled", DiscountCanceled ? 1 : 0);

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
            }
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Unlike the insert path, these parameters are added without any condition.
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@PaymentRequestId", PaymentRequestId);
            cmd.Parameters.AddWithValue("@Annotation", Annotation);
            cmd.Parameters.AddWithValue("@DontChangeAccountDateWithOperation", DontChangeAccountDateWithOperation ? 1 : 0);
            cmd.Parameters.AddWithValue("@CalculationOperationType", (Int32)CalculationOperationType);
            cmd.Parameters.AddWithValue("@PartnerPercent", PartnerPercent);
            cmd.Parameters.AddWithValue("@CalculatedPartnerSum", CalculatedPartnerSum);
            cmd.Parameters.AddWithValue("@PartnerId", PartnerId);
            cmd.Parameters.AddWithValue("@PartnerName", PartnerName);
            cmd.Parameters.AddWithValue("@PartnerCalculationId", PartnerCalculationId);

            cmd.Parameters.AddWithValue("@filialId", FilialId);
            cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
            cmd.Parameters.AddWithValue("@dogovorClientId", CalculationClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _calculationClientFio);
            cmd.Parameters.AddWithValue("@dogId", FirstSlaveObjectId);
            cmd.Parameters.AddWithValue("@baseObjectType", (Int32)FirstSlaveObjectType);
            cmd.Parameters.AddWithValue("@externalCode", ExternalCode);
            cmd.Parameters.AddWithValue("@linkedImages", _photos);
            cmd.Parameters.AddWithValue("@dogovorStringNumber", FirstSlaveObjectName);
            cmd.Parameters.AddWithValue("@SlaveObjectCode1", FirstSlaveObjectCode1);
            cmd.Parameters.AddWithValue("@SlaveObjectCode2", FirstSlaveObjectCode2);
            cmd.Parameters.AddWithValue("@familyTypeCode", FirstSlaveObjectDescriptor1);
            cmd.Parameters.AddWithValue("@docPackTypeCode", FirstSlaveObjectDescriptor2);
            // As in the insert path, raising the date writes back to the property.
            if (FirstSlaveObjectDate < DateTime2.MinSystemDate)
            {
                FirstSlaveObjectDate = DateTime2.MinSystemDate;
            }
            cmd.Parameters.AddWithValue("@FirstSlaveObjectDate", FirstSlaveObjectDate);
            cmd.Parameters.AddWithValue("@someObjectId", SomeObjectId);
            cmd.Parameters.AddWithValue("@SomeObjectType", (Int32)SomeObjectType);
            cmd.Parameters.AddWithValue("@notNeedPay", _notNeedPay ? 1 : 0);
            cmd.Parameters.AddWithValue("@needRecalcOperationsExchange", _needRecalcOperationsExchange ? 1 : 0);
            // Sum, paid sum and state are saved together, so a reload shows the values that
            // FixPaymentResultState last produced.
            cmd.Parameters.AddWithValue("@floatSumm", Sum);
            cmd.Parameters.AddWithValue("@paydSum", _paydSum);
            cmd.Parameters.AddWithValue("@calculationState", (Int32)_paymentResultState);
            cmd.Parameters.AddWithValue("@factCreationDate", AccountingDate);
            cmd.Parameters.AddWithValue("@LastAccrualPenyDate", LastAccrualPenyDate);
            cmd.Parameters.AddWithValue("@amountIntervalBegin", AmountIntervalBegin);
            cmd.Parameters.AddWithValue("@amountIntervalEnd", AmountIntervalEnd);
            cmd.Parameters.AddWithValue("@payDirection", (Int32)Direction);
            cmd.Parameters.AddWithValue("@objectType", (Int32)PaymentObjectType);
            cmd.Parameters.AddWithValue("@calcOperationId", _calculationOperationId);
            cmd.Parameters.AddWithValue("@companyId", _companyId);
            cmd.Parameters.AddWithValue("@itemsCount", _amount);
            cmd.Parameters.AddWithValue("@itemsCountTitle", _amountTitle);
            cmd.Parameters.AddWithValue("@subCategory", _subCategory);

            cmd.Parameters.AddWithValue("@ClientLegalStatus", (Int32)ClientLegalStatus);
            cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (Int32)ClientLoyaltyStatus);
            cmd.Parameters.AddWithValue("@ClientBonusPercentForCalculation", ClientBonusPercentForCalculation);

            cmd.Parameters.AddWithValue("@SecondaryObjectId", SecondSlaveObjectId);
            cmd.Parameters.AddWithValue("@SecondaryObjectType", (Int32)SecondSlaveObjectType);
            cmd.Parameters.AddWithValue("@SecondaryObjectName", SecondSlaveObjectName);
            cmd.Parameters.AddWithValue("@SecondaryObjectCode1", SecondSlaveObjectCode1);
            cmd.Parameters.AddWithValue("@SecondaryObjectCode2", SecondSlaveObjectCode2);
            cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor1", SecondSlaveObjectDescriptor1);
            cmd.Parameters.AddWithValue("@SecondaryObjectDescriptor2", SecondSlaveObjectDescriptor2);
            if (SecondSlaveObjectDate < DateTime2.MinSystemDate)
            {
                SecondSlaveObjectDate = DateTime2.MinSystemDate;
            }
            cmd.Parameters.AddWithValue("@SecondSlaveObjectDate", SecondSlaveObjectDate);

            cmd.Parameters.AddWithValue("@LinkedObjectId", LinkedObjectId);
            cmd.Parameters.AddWithValue("@LinkedObjectType", (Int32)LinkedObjectType);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName);

            cmd.Parameters.AddWithValue("@FirstPositionObjectType", (Int32)PrimaryObjectType);
            cmd.Parameters.AddWithValue("@SecondPositionObjectType", (Int32)SecondaryObjectType);
            cmd.Parameters.AddWithValue("@moneyDescription", _moneyDescription);
            cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);


            // Passed as the enum value, as in the insert path.
            cmd.Parameters.AddWithValue("@profitType", ProfitType);
            cmd.Parameters.AddWithValue("@nonProfitInBaseObjects", NonProfitInBaseObjects ? 1 : 0);
            cmd.Parameters.AddWithValue("@TransferMoneyType", (int)TransferMoneyType);
            cmd.Parameters.AddWithValue("@CalculatedBonuses", CalculatedBonuses);

            cmd.Parameters.AddWithValue("@OriginalSum", OriginalSum);
            cmd.Parameters.AddWithValue("@DiscountSum", DiscountSum);
            cmd.Parameters.AddWithValue("@DiscountValue", DiscountValue);
            cmd.Parameters.AddWithValue("@DiscountDate", DiscountDate);
            cmd.Parameters.AddWithValue("@CancelDiscountDate", CancelDiscountDate);
            cmd.Parameters.AddWithValue("@DiscountCanceled", DiscountCanceled ? 1 : 0);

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
        }

        /// <summary>
        /// Manager ids are loaded and saved beside the names above; nothing here checks that an id
        /// and its name agree.
        /// </summary>
        public long KpiManagerId { get; set; }
        public long KpiManagerId_2 { get; set; }
        public long KpiManagerId_3 { get; set; }

        public long OpenedContractManagerId { get; set; }
        public long SignContractManagerId { get; set; }

        public long RequestCreatorManagerId { get; set; }
        public long FirstPaymentManagerId { get; set; }

        /// <summary>
        /// Does nothing before an insert, so the sum, category and slots have to be set beforehand.
        /// </summary>
        protected override void PreAdd()
        {
        }

        /// <summary>
        /// The order matters here: the state uses the new Sum, and the bonuses and partner share
        /// are worked out from the new DirectionSum. CategoryId, Direction and the client bonus
        /// percent must already be set.
        /// </summary>
        public void SetCalculationSum(double sum, long partnerId, string partnerName, double partnerPercent)
        {
            Sum = sum;
            FixPaymentResultState();
            // Bonuses depend on the client percent and legal status as well as on the new
            // DirectionSum.
            SetBonusesValue();
            // Runs last, so the partner share is taken from the same DirectionSum the bonuses
            // used.
            SetPartnerValues(partnerId, partnerName, partnerPercent);
        }

        /// <summary>
        /// A partner share is kept only when there is a partner, the percent is positive, the
        /// category is in the partner category list, and the matching additional service does not
        /// turn partner charges off; in every other case the partner fields are cleared. Example: a
        /// DirectionSum of 1000 at 10% gives a partner share worked out by GetFloatPercentSumm.
        /// </summary>
        public void SetPartnerValues(long partnerId, string partnerName, double partnerPercent)
        {
            // A zero or negative partner id or percent clears the partner fields at once.
            if (partnerId > 0 && partnerPercent > 0)
            {
                // есть партнер, нужно обработать сумму партнера
                if (Money.Config.PartnerCategoriesIds.Contains(CategoryId))
                {
                    bool needCreatePartnerCalc = true;

                    // Only the additional-services category with a non-empty SubCategory checks
                    // the service flag; every other listed category gets a share.
                    if (CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices &&
                        !string.IsNullOrEmpty(SubCategory))
                    {
                        // The additional service is matched by its title against SubCategory; the
                        // first match in the cache is used.
                        var serv = AddServices.Config.AddServicesCache.Values.FirstOrDefault(x => x.Title == SubCategory);
                        if (serv != null)
                        {
                            // A service not found by title keeps needCreatePartnerCalc true, so
                            // the share is still computed.
                            if (serv.AdditionalInfo.DontCreatePartnerCalculations)
                            {
                                needCreatePartnerCalc = false;
                            }
                        }
                    }

                    if (needCreatePartnerCalc)
                    {
                        // The share is taken from DirectionSum rather than Sum; the percent, id
                        // and name are stored as given.
                        CalculatedPartnerSum = DirectionSum.GetFloatPercentSumm(partnerPercent);
                        PartnerPercent = partnerPercent;
                        PartnerId = partnerId;
                        PartnerName = partnerName;
                    }
                    else
                    {
                        ClearPartnerInfo();
                    }
                }
                else
                {
                    ClearPartnerInfo();
                }
            }
            else
            {
                ClearPartnerInfo();
            }
        }

        /// <summary>
        /// Resets all four partner fields at once, so no partial partner data stays behind.
        /// </summary>
        protected void ClearPartnerInfo()
        {
            CalculatedPartnerSum = 0;
            PartnerPercent = 0;
            PartnerId = 0;
            PartnerName = "";
        }

        /// <summary>
        /// When no bonus applies, CalculatedBonuses is reset to zero.
        /// </summary>
        private void SetBonusesValue()
        {
            // MoneyHelpers.NeedCalculateBonuses decides from the direction, category, legal status
            // and percent whether any bonus applies.
            if (MoneyHelpers.NeedCalculateBonuses(Direction, CategoryId, ClientLegalStatus, ClientBonusPercentForCalculation))
            {
                var bonusesForPay = ClientBonusPercentForCalculation;
                // The bonus is taken from DirectionSum at the client's percent for this charge.
                CalculatedBonuses = DirectionSum.GetFloatPercentSumm(bonusesForPay);
                // When the config setting is "1", bonuses are rounded to whole units, e.g. 12.6
                // becomes 13.
                if (Money.Config.RoundMoneyBonuses == "1")
                {
                    // Math.Round with no mode rounds halves to even, so 12.5 gives 12 and 13.5
                    // gives 14.
                    CalculatedBonuses = Math.Round(CalculatedBonuses, 0);
                }
            }
            else
            {
                CalculatedBonuses = 0;
            }
        }

        /// <summary>
        /// Explicit IMoney implementation that returns the same task Id.
        /// </summary>
        long IMoney.Id
        {
            get { return Id; }
        }
    }
}
