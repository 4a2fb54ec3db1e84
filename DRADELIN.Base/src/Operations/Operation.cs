using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Newtonsoft.Json;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Dal;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Money;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Base.Operations.View;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Base.Invoices;

namespace DRADELIN.Base.Operations
{
    /// <summary>
    /// Класс Операций (логика и описание)
    /// </summary>
    public class Operation : SmartTask, IMoneyPaymentResult, IBaseObject, IFilialHolder, IClientHolder
    {
        /// <summary>
        /// Backing fields that LoadAdditionalFields reads and that AddAdditionalFields and
        /// UpdateAdditionalFields write; ids start at -1 and dates at DateTime2.MinSystemDate until
        /// a load or a setter replaces them.
        /// </summary>
        protected decimal _amount;
        protected long _companyId;
        protected long _dogorClientId;
        protected MoneyDirection _direction;
        /// <summary>
        /// Amount without sign; most recalculation paths in RecalcOperation and UpdateCalculations
        /// store the absolute value of a signed net here and move the sign into _direction, so the
        /// sign has to be taken from _direction.
        /// </summary>
        protected double _sum;
        protected string _amountTitle = "";
        /// <summary>
        /// Interval bounds default to MinSystemDate, the value the interval matching in
        /// UpdateCalculations treats as "no interval" for charges.
        /// </summary>
        private DateTime _amountIntervalBegin = DateTime2.MinSystemDate;
        private DateTime _amountIntervalEnd = DateTime2.MinSystemDate;
        protected string _categoryTitle = "";
        protected string _subCategory = "";
        protected string _clientFio = "";
        protected string _externalCode = "";
        protected long _documentsUserId = -1;
        protected DateTime _accountingDate = DateTime2.MinSystemDate;
        /// <summary>
        /// Contract state before the operation; CancelOperation casts it to DogovorState and hands
        /// it to RollBackLastState.
        /// </summary>
        protected int _dogovorPreviousState = -1;
        /// <summary>
        /// Source of the money: -1 together with OperationTypes.MoneyMove selects the
        /// single-payment branch of RecalcOperation, SourcesManager.InnerSourceCode selects the
        /// inner-move branch, and any other code selects the external-source branch.
        /// </summary>
        protected long _sourceCode = -1;

        public ClientLegalStatusTypes ClientLegalStatus { get; set; } = ClientLegalStatusTypes.None;

        public ClientLoyaltyStatusTypes ClientLoyaltyStatus { get; set; } = ClientLoyaltyStatusTypes.None;

        /// <summary>
        /// Exchange links, -1 until set; in this class they are only stored and reloaded, through
        /// the operationsExchangeId and cachExchangeId columns.
        /// </summary>
        protected long _operationsExchangeId = -1;
        protected long _cachExchangeId = -1;

        /// <summary>
        /// Stored family code; ContractFamily maps the known codes to DogovorFamily and returns
        /// None for any other value, including the empty default.
        /// </summary>
        public string ContractFamilyTypeCode { get; set; } = "";
        public string ContractDocPackTypeCode { get; set; } = "";

        /// <summary>
        /// CancelOperation cancels together all operations that share a non-empty
        /// OperationGroupCode.
        /// </summary>
        public string OperationGroupCode { get; set; } = "";

        public string AdditionalInfo { get; set; } = "";
        /// <summary>
        /// Serialized detail snapshots; CancelOperation passes _prevData to the contract rollback
        /// unless BigDataId points to a big-data record that holds the previous snapshot.
        /// </summary>
        protected string _currentData = "";
        protected string _prevData = "";

        public Operation()
        {
        }

        public Operation(long id) : base(id)
        {
        }

        public Operation(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        public Operation(Task task) : base(task)
        {
        }

        #region Интерфейс IMoneyPaymentResult

        /// <summary>
        /// состояние обработки операции/оплаты
        /// </summary>
        private PaymentResultStates _paymentResultState;

        /// <summary>
        /// Builds a new PayTask on every read that represents the whole operation as one aggregate
        /// payment. It copies owner, dates, client, titles, description, filial and company, and
        /// takes SourceCode and Sum as the source and amount. Nothing here saves it.
        /// </summary>
        public PayTask AggregatePayment
        {
            get
            {
                var mT = new PayTask
                         {
                             PaymentOperationId = Id,
                             IsAggregatePayment = true,
                             Direction = Direction,
                             OwnerId = OwnerId,
                             OwnerTitle = OwnerTitle,
                             AccountingDate = AccountingDate,
                             CreationTime = CreationTime,
                             PaymentClientId = DogovorClientId,
                             PaymentClientFio = DogovorClientFio,
                             CategoryId = -1,
                             CategoryTitle = CategoryTitle,
                             SubCategory = SubCategory,
                             MoneyDescription = MoneyDescription,
                             FilialId = FilialId,
                             CompanyId = CompanyId                         
                         };


                // The partner arguments are -1, an empty name and 0 percent, in the same order
                // CancelOperation uses for rP.SetPaymentSum, so the aggregate carries no partner
                // share.
                mT.SetPaymentSum(SourceCode , Sum , -1, "", 0);

                // The slave object is a proxy for the end contract (DogovorIdEnd), labelled with
                // DogovorNumbers; the second object is left null.
                var objPs = new BaseObjectProxy(DogovorIdEnd, BaseObjectTypes.Contract, DogovorNumbers);
                mT.SetSlaveObjects(objPs, null);
                // The id becomes the negated operation id, so operation 42 yields an aggregate
                // payment with id -42. This keeps it apart from positive ids.
                mT.ForceSetId(-Id);
                return mT;
            }
        }

        public double CalculatedPartnerSum { get; set; }

        public long MoneyClientId
        {
            get { return DogovorClientId; }
            set { DogovorClientId = value; }
        }

        /// <summary>
        /// Builds a plain-text summary with one "label: value" entry per line, each line ended by
        /// lineSeparator. Id, owner, date, signed sum and description lines are always present.
        /// Contract, client, category and source lines appear only when their text is non-empty,
        /// and the money list appears only for a non-empty moneyHolders list.
        /// </summary>
        public string GetOperationParams(string lineSeparator, List<Tuple<double, string>> moneyHolders)
        {
            var res = "";
            res += "Код: " + Id + lineSeparator;
            res += "Сотрудник: " + OwnerTitle + lineSeparator;
            res += "Дата: " + AccountingDate.ToString(DRADELIN.Base.Config.DefaultTimeMediumFormat) + lineSeparator;
            res += "Сумма: " + CommonTools.FormatSumm(DirectionSum) + lineSeparator;
            if (!string.IsNullOrEmpty(DogovorNumbers))
            {
                res += "Договор: " + DogovorNumbers + lineSeparator;
            }
            if (!string.IsNullOrEmpty(DogovorClientFio))
            {
                res += "Клиент: " + DogovorClientFio + lineSeparator;
            }

            if (!string.IsNullOrEmpty(_categoryTitle))
            {
                // The subcategory is appended right after the title with no separator, so title
                // "Rent" and subcategory "March" print as "Категория: RentMarch".
                res += "Категория: " + _categoryTitle + (!string.IsNullOrEmpty(_subCategory) ? _subCategory : "") +
                       lineSeparator;
            }
            if (!string.IsNullOrEmpty(SourceTitle))
            {
                res += "Источник: " + SourceTitle + lineSeparator;
            }
            res += "Основание операции: " + MoneyDescription + lineSeparator;
            // The header wording follows IsPaymentOperation: the holders are called payments for
            // payment operations and charges otherwise. Each tuple prints as formatted sum, " : ",
            // then its text.
            if (moneyHolders != null && moneyHolders.Count > 0)
            {
                if (IsPaymentOperation)
                {
                    res += "Платежи, входившие в операцию (сумма:основание)";
                    res += lineSeparator;
                }
                else
                {
                    res += "Начисления, входившие в операцию (сумма:основание)";
                    res += lineSeparator;
                }

                foreach (var method in moneyHolders)
                {
                    res += CommonTools.FormatSumm(method.Item1) + " : " + method.Item2 + lineSeparator;
                }
            }
            return res;
        }

        /// <summary>
        /// Derives _paymentResultState from NotNeedPay, the operation kind, _sum, Direction and
        /// PaydSum, so it has to run after those are final, as RecalcOperation does. NotNeedPay
        /// gives NotNeedPay, and otherwise a payment operation gets Payd.
        /// </summary>
        public void FixPaymentResultState()
        {
            if (!NotNeedPay)
            {
                if (!IsPaymentOperation)
                {
                    // The target is signed: +_sum for In and -_sum for other directions. With In
                    // and _sum 100, PaydSum 100 gives Payd, 0 gives NotPayd, 40 gives PartPayd and
                    // 120 gives Over. With Out the target is -100: PaydSum -40 is greater, which
                    // gives PartPayd, and -120 is smaller, which gives Over.
                    var dirsum = Direction == MoneyDirection.In ? _sum : _sum*-1.0;
                    if (PaydSum == dirsum) _paymentResultState = PaymentResultStates.Payd;
                    else
                    {
                        if (PaydSum == 0.0) _paymentResultState = PaymentResultStates.NotPayd;
                        else
                        {
                            if (PaydSum < dirsum)
                            {
                                if (Direction == MoneyDirection.In) _paymentResultState = PaymentResultStates.PartPayd;
                                else _paymentResultState = PaymentResultStates.Over;
                            }
                            else if (PaydSum > dirsum)
                            {
                                if (Direction == MoneyDirection.In) _paymentResultState = PaymentResultStates.Over;
                                else _paymentResultState = PaymentResultStates.PartPayd;
                            }
                        }
                    }
                }
                else _paymentResultState = PaymentResultStates.Payd;
            }
            else _paymentResultState = PaymentResultStates.NotNeedPay;
        }

        public MoneyTransferTypes TransferMoneyType { get; set; }

        /// <summary>
        /// Returns the charges that still have a non-zero ToPaymentSum, oldest AccountingDate
        /// first; the rule that GetCalculations needs a positive Id applies here too.
        /// </summary>
        public List<CalculationInfo> GetCalculationsToPayment(IDbTransaction transaction)
        {
            return GetCalculations(transaction)
                .Where(x => x.ToPaymentSum != 0)
                .OrderBy(x => x.AccountingDate)
                .ToList();
        }

        /// <summary>
        /// без квитанций, без платежей/начислений (Е) 
        /// </summary>
        public bool NotNeedPay { get; set; }

        /// <summary>
        /// сумма прохода по счетам (расчитана по свойству PaySum всех объектов во всех начислениях в рамках этой операции)
        /// </summary>
        public double PaydSum { get; private set; }

        public bool IsPayment => IsPaymentOperation;

        /// <summary>
        /// код номера счета на оплату
        /// </summary>
        public long InvoceIndex { get; set; }

        /// <summary>
        /// номер счета на оплату
        /// </summary>
        public string InvoceNumber
        {
            // Builds the invoice label from AccountingDate and InvoceIndex.
            get
            {
                var resNum = "Счет №";
                switch (InvoiceNumberGeneratorType.ByDay)
                {
                    case InvoiceNumberGeneratorType.ByDay:
                        // ByDay format: for 5 March with index 7 this gives "Счет №0503/7 от ",
                        // then the date in Config.DefaultDateFormat, then " г.".
                        resNum += AccountingDate.ToString("ddMM") + @"/" + InvoceIndex + @" от " +
                                  AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.";
                        break;

                    case InvoiceNumberGeneratorType.ByMonth:
                        resNum += AccountingDate.ToString("MM") + @"/" + InvoceIndex + @" от " +
                                  AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.";
                        break;

                    case InvoiceNumberGeneratorType.ByYear:
                        resNum += InvoceIndex + @" от " + AccountingDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.";
                        break;
                }
                return resNum;
            }
        }

        /// <summary>
        /// NotNeedPay takes precedence, so such an operation reads NotNeedPay even when another
        /// state was loaded into _paymentResultState.
        /// </summary>
        public PaymentResultStates PaymentResultState
        {
            get
            {
                if (NotNeedPay)
                {
                    return PaymentResultStates.NotNeedPay;
                }
                return _paymentResultState;
            }
        }

        public double ToPaymentSum
        {
            // Outstanding amount: 0 for payment operations, otherwise DirectionSum minus PaydSum
            // rounded to 2 decimals; GetCalculationsToPayment applies the same non-zero test to
            // charges.
            get
            {
                if (IsPaymentOperation)
                {
                    return 0;
                }
                return Math.Round(DirectionSum - PaydSum, 2); 
            }
        }

        /// <summary>
        /// примечание к операции 
        /// </summary>
        public string MoneyDescription
        {
            // The description reads and writes the base ResultComment.
            get { return ResultComment; }
            set { ResultComment = value; }
        }

        /// <summary>
        /// внутренний комментарий к операции 
        /// </summary>
        public string OperationComment { get; set; }

        /// <summary>
        /// был ли напечатан кассовый чек и отправлен в ОФД
        /// </summary>
        public bool CashCheckIsPrinted { get; set; }

        /// <summary>
        /// Recomputes the operation's totals from the rows linked to it and saves the operation,
        /// running through TransactionHelper.InTransaction with the given transaction. Payment
        /// operations aggregate their payments and set PaydSum equal to the new _sum. Charge
        /// operations aggregate their charges and sum the charges' own PaydSum. It throws on an
        /// unbalanced inner move or when Update fails.
        /// </summary>
        public void RecalcOperation(IDbTransaction transaction)
        {
            TransactionHelper.InTransaction(t =>
            {
                List<IMoney> linkedMoney = null;
                if (IsPaymentOperation)
                {
                    var ps = GetPayments(t);
                    // linkedMoney keeps Id order, so the category title built at the end sees the
                    // rows in a stable order.
                    linkedMoney = ps.OrderBy(x => x.Id).OfType<IMoney>().ToList();
                    // Inner-source payments have to cancel out, counting In as positive and Out as
                    // negative. In 300 with Out 300 passes, while In 300 with Out 250 leaves a net
                    // of 50 and throws.
                    if (Math.Round(ps.Where(x => x.SourceTypeId == SourcesManager.InnerSourceCode).Sum(x => x.Direction == MoneyDirection.In ? x.Sum : x.Sum*-1), 2) != 0)
                        throw new Exception("сумма внутренних перемещений в платежной операции должна быть равна 0");

                    // A money move without a source takes its amount from the lowest-Id payment
                    // not flagged DontSumToOperation and is marked Internal; when every payment is
                    // flagged, _sum and _direction keep their previous values.
                    if (SourceCode == -1 && OperationType == OperationTypes.MoneyMove)
                    {
                        var pm = ps.Where(x => !x.DontSumToOperation).OrderBy(x => x.Id).FirstOrDefault();
                        if (pm != null)
                        {
                            _sum = pm.Sum;
                            _direction = MoneyDirection.Internal;
                        }
                    }
                    else if (SourceCode != SourcesManager.InnerSourceCode)
                    {
                        // External source: signed net of the payments, leaving out
                        // DontSumToOperation rows and the acquiring commission category. In 500,
                        // Out 200 and an In commission of 15 give 300, so the direction comes from
                        // the positive sign and _sum is 300.
                        _sum = Math.Round(ps.Where(x => !x.DontSumToOperation).Where(x => x.CategoryId != PaymentCategories.Config.PaysCategoryAcquiringCommission).Sum(x => x.Direction == MoneyDirection.In ? x.Sum : x.Sum*-1), 2);
                        _direction = MoneyHelpers.GetDirectionBySum(_sum);
                        _sum = Math.Abs(_sum);
                    }
                    else
                    {
                        // Inner source: net DirectionSum of payments in the inner-source
                        // categories, minus the incoming contract-deposit payments.
                        var innerPaymentCategories = MoneyHelpers.GetPaymentCategoriesForInnerSources();
                        var dirSum = Math.Round(ps.Where(x => !x.DontSumToOperation).Where(x => innerPaymentCategories.Contains(x.CategoryId)).Sum(x => x.DirectionSum), 2);
                        dirSum -= ps.Where(x => !x.DontSumToOperation).Where(x=> x.Direction == MoneyDirection.In && x.CategoryId == PaymentCategories.PaysStandartCategories.DogovorDeposit).PaymentsSum();
                        if (dirSum != 0)
                        {
                            // A non-zero net takes its direction from GetDirectionBySum applied to
                            // the negated net, and _sum becomes the absolute net.
                            _direction = MoneyHelpers.GetDirectionBySum(dirSum*-1);
                            _sum = Math.Abs(dirSum);
                        }
                        else
                        {
                            // A zero net marks the move Internal and takes the total of incoming
                            // payments; when that total is 0 it takes the outgoing total instead,
                            // so In 0 and Out 150 give 150.
                            _direction = MoneyDirection.Internal;
                            _sum = Math.Round(Math.Abs(ps.Where(x => !x.DontSumToOperation).Where(x => x.Direction == MoneyDirection.In).Sum(x => x.Sum)), 2);
                            if (_sum == 0) _sum = Math.Round(Math.Abs(ps.Where(x => !x.DontSumToOperation).Where(x => x.Direction == MoneyDirection.Out).Sum(x => x.Sum)), 2);
                        }
                    }
                    // Each distinct charge touched by these payments is recalculated once, before
                    // PaydSum is set.
                    new CalculationItemsFactory().RecalcCalculations(ps.Where(x => x.CalculationId > 0).Select(x => x.CalculationId).Distinct().ToList(), t);
                    // A payment operation counts as fully passed through: PaydSum equals _sum, so
                    // FixPaymentResultState gives Payd unless NotNeedPay is set.
                    PaydSum = _sum;
                }
                else
                {
                    var cis = GetCalculations(t);
                    linkedMoney = cis.OrderBy(x => x.Id).OfType<IMoney>().ToList();
                    // Charge operations: the signed net of the charges, In positive and Out
                    // negative, rounded to 2 places. In 1000 with Out 250 gives 750 with the
                    // direction of a positive net; PaydSum is the rounded total of the charges'
                    // own PaydSum.
                    _sum = Math.Round(cis.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : x.Sum*-1), 2);
                    _direction = MoneyHelpers.GetDirectionBySum(_sum);
                    _sum = Math.Abs(_sum);
                    PaydSum = Math.Round(cis.Sum(x => x.PaydSum), 2);
                }
                // Title and state are derived only once _sum, _direction and PaydSum are final,
                // because FixPaymentResultState reads them; Update then writes all of them
                // together.
                CategoryTitle = OperationsHelpers.BuildCategoriesTitle(linkedMoney);
                FixPaymentResultState();
                //сохранение операции происходит на этом уровне (так что часто не нужно будет сохранять индивидуально операцию)
                if (!Update(t))
                {
                    throw new Exception("ошибка сохранения операции: " + LastError);
                }
            }, transaction);
        }

        /// <summary>
        /// схлопнутая строка представляющая информацию об услуге (как минимум/максимум, мясо авто, ПВТ и т.д.) 
        /// </summary>
        public string AmountTitle
        {
            get { return _amountTitle; }
            set { _amountTitle = value; }
        }

        /// <summary>
        /// количество предмета услуги 
        /// </summary>
        public decimal Amount
        {
            get { return _amount; }
            set { _amount = value; }
        }

        /// <summary>
        /// начало интервала начисления услуги 
        /// </summary>
        public DateTime AmountIntervalBegin
        {
            get { return _amountIntervalBegin; }
            set { _amountIntervalBegin = value; }
        }

        /// <summary>
        /// окончание интервала начисления услуги 
        /// </summary>
        public DateTime AmountIntervalEnd
        {
            get { return _amountIntervalEnd; }
            set { _amountIntervalEnd = value; }
        }

        /// <summary>
        /// id категории (accline или пины) 
        /// </summary>
        public long CategoryId
        {
            get
            {
                return -1;
            }
            set { }
        }

        /// <summary>
        /// название категории (выводится пользователю на формах и отчетах) 
        /// </summary>
        public string CategoryTitle
        {
            get { return _categoryTitle; }
            set { _categoryTitle = value; }
        }

        /// <summary>
        /// Id of an OperationBigDataFactory record; when it is above 0, CancelOperation reads the
        /// previous snapshot from it instead of PreviousData.
        /// </summary>
        public long BigDataId { get; set; }

        public string SubCategory
        {
            get { return _subCategory; }
            set { _subCategory = value; }
        }

        /// <summary>
        /// True for types listed in MoneyHelpers.PaymentsOperationTypes, or when the flag loaded
        /// from IsReallyPaymentOperation is set. It switches GetOperationParams,
        /// FixPaymentResultState, ToPaymentSum, RecalcOperation, GetRelatedOperations,
        /// CancelOperation and CanCanceled between payment and charge logic.
        /// </summary>
        public bool IsPaymentOperation
        {
            get
            {
                return MoneyHelpers.PaymentsOperationTypes.Contains(OperationType) || СonsiderAsPaymentOperation;
            }
        }

        public List<PayTask> GetPayments(IDbTransaction tran)
        {
            // Loads this operation's payments through PaymentItemsFactory on each call, within
            // tran.
            return new PaymentItemsFactory().GetPaymentsForOperation(Id, tran);
        }

        protected List<PayTask> _payments;

        /// <summary>
        /// информация о платежах, входящих в эту операцию
        /// </summary>
        public List<PayTask> Payments
        {
            get
            {
                // The first read loads the list without a transaction and caches it; later
                // database changes stay unseen until the setter replaces the list.
                if (_payments == null)
                {
                    _payments = GetPayments(null);
                }
                return _payments;
            }
            set { _payments = value; }
        }

        public List<CalculationInfo> GetCalculations(IDbTransaction tran)
        {
            // Only an operation with a positive Id can list its charges, and an Id of 0 or less
            // throws. The factory call passes this Id among its filter arguments.
            if (Id > 0) return new CalculationItemsFactory().GetCalculations(MoneyDirection.Undefined, null, DateTime2.MinSystemDate, DateTime2.MinSystemDate, -1, null, -1, 1, "", null, Id, -1, tran);

            throw new Exception("код операции меньше либо равен 0, получение списка начислений невозможно");
        }

        /// <summary>
        /// Collects the parent operation when ParentOperationId is above 0, then the operations
        /// linked through money rows, then the children, all in one transaction. The result is
        /// sorted newest AccountingDate first.
        /// </summary>
        public List<Operation> GetAllRelatedOperations(IDbTransaction tran = null)
        {
            var result = new List<Operation>();
            TransactionHelper.InTransaction(t =>
            {
                if (ParentOperationId > 0)
                {
                    result.Add(new OperationItemsFactory().GetById(ParentOperationId, t));
                }
                result.AddRange(GetRelatedOperations(t));
                result.AddRange(GetChildOperations(t));
            },tran);
            result = result.OrderByDescending(x => x.AccountingDate).ToList();
            return result;
        }

        /// <summary>
        /// Finds operations linked through rows of a2_tasks, where a payment's docNumber holds its
        /// operation id and a charge's calcOperationId holds its own. For a payment operation it
        /// returns the operations that own the charges its payments covered. For a charge operation
        /// it returns the operations holding payments made against its charges.
        /// </summary>
        public List<Operation> GetRelatedOperations(IDbTransaction tran = null)
        {
            var query = "";
            return TransactionHelper.InTransaction(t =>
            {
                var cmd = new SqlCommand
                {
                    Connection = t.Connection as SqlConnection,
                    Transaction = t as SqlTransaction
                };
                if (IsPaymentOperation)
                {
                    // Only positive charge-operation ids are taken, with DISTINCT.
                    query = string.Format("select distinct calc.calcOperationId from a2_tasks pays left join a2_tasks calc on (pays.calculationId = calc.id) where pays.objectType = {0} and pays.docNumber = @operationId and calc.objectType = {1} and calc.calcOperationId > 0", (int)BaseObjectTypes.Payment, (int) BaseObjectTypes.Calculation);
                }
                else
                {
                    // Returns the docNumber of each payment row joined to this operation's
                    // charges.
                    query = string.Format("select pays.docNumber from a2_tasks calc left join a2_tasks pays on (calc.id = pays.calculationId) where calc.objectType = {0} and calc.calcOperationId = @operationId and pays.objectType = {1}", (int) BaseObjectTypes.Calculation, (int)BaseObjectTypes.Payment);
                }
                cmd.CommandText = query;
                cmd.Parameters.AddWithValue("@operationId", Id);
                var opids = new List<long>();
                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var operId = Convert.ToInt64(reader[0]);
                        opids.Add(operId);
                    }
                }
                // The reader is closed before GetByIdsList runs on the same connection, since a
                // SqlConnection without multiple active result sets allows only one open reader at
                // a time.
                reader.Close();
                return new OperationItemsFactory().GetByIdsList(opids, t);
            }, tran);
        }

        public long ParentOperationId { get; set; }

        public List<Operation> GetChildOperations(IDbTransaction tran = null)
        {
            // Selects operations whose ParentOperationId equals this Id; the condition is joined
            // with " and " when the factory's default filter already has text.
            var f = new OperationItemsFactory().CreateFilter();
            if (!string.IsNullOrEmpty(f.AdditionalFilter)) f.AdditionalFilter += " and ";
            f.AdditionalFilter += " ParentOperationId = " + Id;
            return new OperationItemsFactory().GetByFilter(f, tran).ToList();
        }

        protected List<CalculationInfo> _calculations;

        /// <summary>
        /// информация о начислениях, входящих в эту операцию (сработает только при получении одного объекта, при мультигете список будет пустой) 
        /// </summary>
        public List<CalculationInfo> Calculations
        {
            get
            {
                // The first read loads and caches the list without a transaction; GetCalculations
                // throws for an Id of 0 or less, so reading this on an unsaved operation raises.
                if (_calculations == null)
                {
                    _calculations = GetCalculations(null);
                }
                return _calculations;
            }
            set { _calculations = value; }
        }

        /// <summary>
        /// Reconciles this operation's charges with the requested list inside tran. Each requested
        /// item updates a matching existing charge or is added as a new one. Existing charges that
        /// no requested item matches are deleted: unpaid ones at once, paid ones after the payment
        /// operations that covered them have been cancelled and re-created. Sum, direction and
        /// title are then rebuilt and the operation is saved.
        /// </summary>
        public void UpdateCalculations(long userId, string userName, BaseDogovor contract, IBaseObject secondaryObject,
            long filialId, long companyId, List<CalculationData> calculations, long partnerId, string partnerName,
            double partnerPercent, long setPartnerOnlyForCategoryId, SqlTransaction tran)
        {
            var currentCalculations = GetCalculations(tran);
            ClientInfo client = null;
            var clientId = -1L;
            // The client comes from the contract when one is given and from DogovorClientId
            // otherwise; a positive id that does not resolve throws ObjectNotFoundException.
            if (contract == null) clientId = DogovorClientId;
            else clientId = contract.ClientId;

            if (clientId > 0)
            {
                client = new ClientItemsFactory().GetById(clientId, tran);
                if (client == null)
                {
                    throw new ObjectNotFoundException(BaseObjectTypes.Client.ToString(), clientId.ToString());
                }
            }

            // Matching mode read from configuration: 0 needs exact intervals and 1 also accepts
            // intervals of equal length. For any other value nothing matches, so every requested
            // charge is added as new and every current charge goes to deletion.
            var cancelType = CommonTools.GetInt(Money.Config.PaymentOperationCancelTypeAfterChangeContrcact, 0);
            foreach (var ci in calculations)
            {
                CalculationInfo newCi = null;
                if (cancelType == 0)
                {
                    // Mode 0: same direction, category and exact interval, and either the same
                    // subcategory or the same description; the first hit is used.
                    newCi = currentCalculations.Where(x =>
                        x.Direction == ci.Direction
                        && x.CategoryId == ci.CategoryId
                        && x.AmountIntervalBegin == ci.AmountIntervalBegin
                        && x.AmountIntervalEnd == ci.AmountIntervalEnd
                        && (x.SubCategory == ci.SubCategory || x.Description == ci.MoneyDescription)
                    ).FirstOrDefault();
                }
                else if (cancelType == 1)
                {
                    // Mode 1 also matches when both intervals are set (after MinSystemDate) and
                    // equally long. An existing charge for 1 to 31 January then matches a
                    // requested 1 to 31 March, since both span 30 days.
                    newCi = currentCalculations.Where(x =>
                        x.Direction == ci.Direction
                        && x.CategoryId == ci.CategoryId
                        &&
                        (
                            (x.AmountIntervalBegin == ci.AmountIntervalBegin && x.AmountIntervalEnd == ci.AmountIntervalEnd)
                            ||
                            (
                                x.AmountIntervalBegin > DateTime2.MinSystemDate && x.AmountIntervalEnd > DateTime2.MinSystemDate &&
                                ci.AmountIntervalBegin > DateTime2.MinSystemDate && ci.AmountIntervalEnd > DateTime2.MinSystemDate &&
                                (x.AmountIntervalEnd - x.AmountIntervalBegin) == (ci.AmountIntervalEnd - ci.AmountIntervalBegin)
                            )
                        )
                        && (x.SubCategory == ci.SubCategory || x.Description == ci.MoneyDescription)
                    ).FirstOrDefault();
                }
                var pId = partnerId;
                var pName = partnerName;
                var perc = partnerPercent;
                // Partner data applies only to the category setPartnerOnlyForCategoryId when that
                // id is above 0; other categories get partner 0, an empty name and 0 percent.
                if (setPartnerOnlyForCategoryId > 0 && ci.CategoryId != setPartnerOnlyForCategoryId)
                {
                    pId = 0;
                    pName = "";
                    perc = 0;
                }
                if (newCi == null)
                {
                    // New charge: AccountingDate falls back to DateTime.Now when the item has
                    // none, user types come from the contract when one is present, and the charge
                    // is tied to this operation's Id and OperationType.
                    var calc = new CalculationItemsFactory().AddCalculation(filialId,
                        companyId,
                        ci.Direction,
                        "",
                        contract,
                        secondaryObject,
                        client,
                        ci.AccountingDate > DateTime2.MinSystemDate ? ci.AccountingDate : DateTime.Now,
                        ci.DontChangeAccountDateWithOperation,
                        contract != null ? contract.GetUserTypes(tran) : null,
                        ci.CategoryId,
                        ci.SubCategory,
                        userId,
                        userName,
                        ci.MoneyDescription,
                        "",
                        ci.Sum,
                        ci.Amount,
                        ci.AmountTitle,
                        ci.AmountIntervalBegin,
                        ci.AmountIntervalEnd, pId, pName, perc, Id, OperationType, tran);
                    if (calc == null)
                    {
                        throw new Exception("ошибка создания начисления: " + ci.MoneyDescription);
                    }
                }
                else
                {
                    //обновление
                    newCi.SetSlaveObjects(contract, secondaryObject);
                    // The matched charge is updated in place with the new contract links, filial,
                    // client, sum with partner share, description, amount, interval and transfer
                    // type, and its NotNeedPay is cleared.
                    newCi.FilialId = filialId;
                    newCi.CalculationClientId = client.ID;
                    newCi.CalculationClientFio = client.DisplayName;
                    var ccPerc = 0.0;
                    // The bonus percent is the larger of the client's percent and the contract's
                    // current percent, and the contract value counts only when its
                    // CurrentCalculatedBonusPercentBeforeDate is on or after the charge date.
                    // Client 2 with contract 5 gives 5; when the result is 0 or less,
                    // Money.Config.CalculatedBonusesPercent is used.
                    if (contract != null && contract.CurrentCalculatedBonusPercentBeforeDate >= ci.AccountingDate)
                        ccPerc = Convert.ToDouble(contract.CurrentCalculatedBonusPercent);
                    var clientPerc = client.BonusPercent;
                    if (ccPerc > clientPerc) clientPerc = ccPerc;

                    //вставляем по умолчанию только для того, чтобы у клиента не вычесть бонусы, которых у него нет...
                    if (clientPerc <= 0)
                        clientPerc = Money.Config.CalculatedBonusesPercent;
                    newCi.ClientBonusPercentForCalculation = clientPerc;
                    newCi.SetCalculationSum(ci.Sum, pId, pName, perc);

                    newCi.MoneyDescription = ci.MoneyDescription;
                    newCi.Amount = ci.Amount;
                    newCi.AmountTitle = ci.AmountTitle;
                    newCi.AmountIntervalBegin = ci.AmountIntervalBegin;
                    newCi.AmountIntervalEnd = ci.AmountIntervalEnd;
                    newCi.NotNeedPay = false;
                    // The charge date is replaced only when the request carries a date after
                    // MinSystemDate.
                    if (ci.AccountingDate > DateTime2.MinSystemDate) newCi.AccountingDate = ci.AccountingDate;
                    newCi.DontChangeAccountDateWithOperation = ci.DontChangeAccountDateWithOperation;
                    newCi.TransferMoneyType = ci.TransferMoneyType;
                    if (!newCi.Update(tran))
                    {
                        throw new Exception("ошибка обновления начисления");
                    }
                }
            }
            // Second pass: each current charge is looked up in the request by direction, interval
            // rule, category and subcategory; description plays no part in this direction of the
            // match.
            var calcsForDelete = new List<CalculationInfo>();
            foreach (var currentCalc in currentCalculations)
            {
                CalculationData newCi = null;
                if (cancelType == 0)
                {
                    newCi = calculations.Where(x =>
                        x.Direction == currentCalc.Direction
                        && x.AmountIntervalBegin == currentCalc.AmountIntervalBegin
                        && x.AmountIntervalEnd == currentCalc.AmountIntervalEnd
                        && x.CategoryId == currentCalc.CategoryId && x.SubCategory == currentCalc.SubCategory
                    ).FirstOrDefault();
                }
                else if (cancelType == 1)
                {
                    newCi = calculations.Where(x =>
                        x.Direction == currentCalc.Direction
                        &&
                        (
                            (x.AmountIntervalBegin == currentCalc.AmountIntervalBegin && x.AmountIntervalEnd == currentCalc.AmountIntervalEnd)
                            ||
                            (
                                x.AmountIntervalBegin > DateTime2.MinSystemDate && x.AmountIntervalEnd > DateTime2.MinSystemDate &&
                                currentCalc.AmountIntervalBegin > DateTime2.MinSystemDate && currentCalc.AmountIntervalEnd > DateTime2.MinSystemDate &&
                                (x.AmountIntervalEnd - x.AmountIntervalBegin) == (currentCalc.AmountIntervalEnd - currentCalc.AmountIntervalBegin)
                            )
                        )
                        && x.CategoryId == currentCalc.CategoryId && x.SubCategory == currentCalc.SubCategory
                    ).FirstOrDefault();
                }
                if (newCi == null)
                {
                    // Unmatched charges in state NotPayd are deleted right away; charges in any
                    // other state are queued in calcsForDelete.
                    if (currentCalc.PaymentResultState == PaymentResultStates.NotPayd)
                    {
                        if (!currentCalc.DeleteTask(tran))
                        {
                            throw new Exception("ошибка удаления начисления");
                        }
                    }
                    else
                    {
                        calcsForDelete.Add(currentCalc);
                    }
                }
            }
            //1 - платежи, которые создали эти начисления, удаляем
            var paysForDelete = new List<PayTask>();
            var calcsRealDelete = new List<CalculationInfo>();
            var operationIds = new List<long>();
            // Queued charges without payments are deleted now and remembered in calcsRealDelete;
            // for the others, the operation ids of their payments are gathered.
            foreach (var calcDelete in calcsForDelete)
            {
                var cDpayments = calcDelete.GetPayments(tran);
                paysForDelete.AddRange(cDpayments);
                var opIds = cDpayments.Select(x => x.PaymentOperationId).ToList();
                if (opIds.Count == 0)
                {
                    if (!calcDelete.DeleteTask(tran))
                    {
                        throw new Exception("ошибка удаления начисления");
                    }
                    calcsRealDelete.Add(calcDelete);
                }
                else
                {
                    operationIds.AddRange(opIds);
                }
            }
            // Duplicates are removed, so each affected payment operation is cancelled and
            // re-created once.
            operationIds = operationIds.Distinct().ToList();
            //2 - пересчитать операции - начислять повтороно оплаты, которые были сдвинуты на удаленные начисления
            var opsForRecalc = new OperationItemsFactory().GetByIdsList(operationIds, tran);
            foreach (var opr in opsForRecalc)
            {
                var opToRCs = opr.GetPayments(tran);
                // Before the cancel, the code records the net of the payments, leaving out
                // acquiring commission and inner-source rows, together with the distinct non-inner
                // sources.
                var opToRCsum = opToRCs.Where(x=>x.CategoryId != PaymentCategories.Config.PaysCategoryAcquiringCommission && x.SourceTypeId != SourcesManager.InnerSourceCode).PaymentsSum();
                var srcIds = opToRCs.Where(x=>x.SourceTypeId != SourcesManager.InnerSourceCode).Select(x => x.SourceTypeId).Distinct().ToList();
                // The cancel runs with aviableAnywayCancel false, so CanCanceled has to allow it
                // or the whole update throws.
                opr.CancelOperation(tran, false);
                if (opToRCsum!=0)
                {
                    // When an amount remains to re-pay, exactly one source is required. The
                    // payment is added again through AddPaymentOperation.Execute with the old
                    // owner, filial, company, description, comment and date, against the new
                    // contract and client.
                    if (srcIds.Count != 1)
                    {
                        throw new Exception("обнаружены множественные источники оплаты в одной операции");
                    }
                    var srcTo = SourcesManager.GetSourceByCode(srcIds[0]);
                    string errDescr;
                    AddPaymentOperation.Execute(opr.OwnerId, opr.OwnerTitle, new List<long>(), opr.FilialId, opr.CompanyId, contract,
                        client, opr.MoneyDescription, opr.OperationComment, srcTo, opToRCsum, opr.AccountingDate, null,
                        true, -1, null, tran, out errDescr, false);
                }
            }

            // Queued charges are deleted once their payments are gone; those already removed in
            // the earlier loop are skipped.
            foreach (var currentCalc in calcsForDelete)
            {
                if (!calcsRealDelete.Contains(currentCalc) && !currentCalc.DeleteTask(tran))
                {
                    throw new Exception("ошибка удаления начисления");
                }
            }
            // The signed net of the requested charges gives the direction by its sign, and Sum
            // keeps its absolute value.
            Sum = calculations.Sum(x => x.Direction == MoneyDirection.In ? x.Sum : -1 * x.Sum);
            _direction = MoneyHelpers.GetDirectionBySum(Sum);
            Sum = Math.Abs(Sum);
            // The title is built from the charges as now stored, re-read in Id order; the
            // operation is then saved, and a failed Update throws.
            CategoryTitle =
                OperationsHelpers.BuildCategoriesTitle(GetCalculations(tran).OrderBy(x => x.Id).OfType<IMoney>().ToList());
            if (!Update(tran))
            {
                throw new Exception("ошибка сохранения операции");
            }
        }

        public List<PayOrder> OperationOrders { get; private set; }

        public void InitOperationOrders(IEnumerable<BaseDogovor> contracts, List<PayOrder> orders, IDbTransaction transaction)
        {
            // Keeps only the supplied orders whose OperationId equals this Id and prepares their
            // print arguments from contracts; a null or empty list leaves OperationOrders empty.
            if (orders != null && orders.Count > 0)
            {
                OperationOrders = orders.Where(x => x.OperationId == Id).ToList();
                foreach (var p in OperationOrders)
                {
                    p.InitPrintArgs(contracts);                }
            }
            else OperationOrders = new List<PayOrder>();
        }

        public void InitOperationOrders(IEnumerable<BaseDogovor> contracts, IDbTransaction transaction)
        {
            // Loads this operation's orders from the database and prepares their print arguments.
            OperationOrders = GetOrders(transaction);
                foreach (var p in OperationOrders)
                {
                    p.InitPrintArgs(contracts);
                }
        }

        public List<PayOrder> GetOrders(IDbTransaction transaction)
        {
            // Asks PayOrderItemsFactory for orders with this Id as the only operation id.
            return new PayOrderItemsFactory().GetPayOrders(-1, -1, DateTime2.MinSystemDate, DateTime2.MinSystemDate, new List<long> { Id }, transaction);
        }

        protected override string GetTableName()
        {
            // Table the SmartTask persistence uses for operations.
            return Config.OperaitionsTableName;
        }

        /// <summary>
        /// номера договоров, участвующих в операции 
        /// </summary>
        public string DogovorNumbers
        {
            // Contract numbers are kept in the base _title field; AggregatePayment uses them as
            // the label of its contract proxy.
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// наименование филиала, в котором была проведена операция 
        /// </summary>
        public string FilialTitle
        {
            // Filial title is kept in the base _description field.
            get { return _description; }
            set { _description = value; }
        }

        [JsonIgnore()]
        public bool IsProcessed { get; set; }

        /// <summary>
        /// тип операции (залог/оплата договора или т.д.) 
        /// </summary>
        public OperationTypes OperationType
        {
            // The operation type is stored as an int in the base _systemId field.
            get { return (OperationTypes) _systemId; }
            set { _systemId = (int) value; }
        }

        public string OperationTypeTitle
        {
            get
            {
                return OperationExtensions.ToBaseViewRepresentation(OperationType);
            }
        }

        /// <summary>
        /// компания, в которой была проведена операция 
        /// </summary>
        public long CompanyId
        {
            get { return _companyId; }
            set { _companyId = value; }
        }

        /// <summary>
        /// id клиента, с которым была проведена операция 
        /// </summary>
        public long DogovorClientId
        {
            get { return _dogorClientId; }
            set { _dogorClientId = value; }
        }

        /// <summary>
        /// ФИО клиента, с котором была проведена операция 
        /// </summary>
        public string DogovorClientFio
        {
            get { return _clientFio; }
            set { _clientFio = value; }
        }

        public string ExternalCode
        {
            get { return _externalCode; }
            set { _externalCode = value; }
        }

        /// <summary>
        /// id сотрудника, который занимался оформлением документов/операции (для финколлов) 
        /// </summary>
        public long DocumentsUserId
        {
            get { return _documentsUserId; }
            set { _documentsUserId = value; }
        }

        /// <summary>
        /// дата учета операции (выручка) 
        /// </summary>
        public DateTime AccountingDate
        {
            get { return _accountingDate; }
            set { _accountingDate = value; }
        }

        /// <summary>
        /// состояние договора, до проведения операции 
        /// </summary>
        public int DogovorPreviousState
        {
            get { return _dogovorPreviousState; }
            set { _dogovorPreviousState = value; }
        }

        /// <summary>
        /// id филиала, в котором была проведена операция 
        /// </summary>
        public long FilialId
        {
            // The filial id lives in base _object1, while DogovorIdBegin and DogovorIdEnd use
            // _object2 and _object3.
            get { return _object1; }
            set { _object1 = value; }
        }

        public BaseDogovor BeginContractInfo { get; private set; }
        public BaseDogovor EndContractInfo { get; private set; }

        /// <summary>
        /// Fills BeginContractInfo and EndContractInfo for positive contract ids, first from
        /// conractsCache and otherwise from ContractItemsFactory. Loaded contracts are appended to
        /// the caller's list, so one list reused across many operations loads each contract once. A
        /// null list is replaced by a local one, and a contract that cannot be found leaves its
        /// property null.
        /// </summary>
        public void InitOperationContracts(List<BaseDogovor> conractsCache, IDbTransaction transaction = null)
        {
            if (conractsCache == null) conractsCache = new List<BaseDogovor>();
            if (DogovorIdBegin > 0)
            {
                BeginContractInfo = conractsCache.FirstOrDefault(x => x.ItemID == DogovorIdBegin);
                if (BeginContractInfo == null)
                {
                    BeginContractInfo = new ContractItemsFactory().GetById(DogovorIdBegin, transaction);
                    if(BeginContractInfo!=null)
                        conractsCache.Add(BeginContractInfo);
                }
            }
            if (DogovorIdEnd > 0)
            {
                EndContractInfo = conractsCache.FirstOrDefault(x => x.ItemID == DogovorIdEnd);
                if (EndContractInfo == null)
                {
                    EndContractInfo = new ContractItemsFactory().GetById(DogovorIdEnd, transaction);
                    if(EndContractInfo!=null)
                        conractsCache.Add(EndContractInfo);
                }
            }
        }

        /// <summary>
        /// id договора, с которого началась операция (может быть мягче на 1, при заключении) 
        /// </summary>
        public long DogovorIdBegin
        {
            get { return _object2; }
            set { _object2 = value; }
        }

        /// <summary>
        /// id договора, которым закончилась операция (может быть мягче на 1, при заключении) 
        /// </summary>
        public long DogovorIdEnd
        {
            get { return _object3; }
            set { _object3 = value; }
        }

        /// <summary>
        /// принадлежность операции (по отношению к учетной системе) 
        /// </summary>
        public MoneyDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public long ExternalPaymentId { get; set; }

        /// <summary>
        /// сумма операции - на данном уровне на нее нельно ориентироваться (суммы платежей и начислений могут отличаться) 
        /// </summary>
        public double Sum
        {
            get { return _sum; }
            set { _sum = value; }
        }

        public double AccouningSum
        {
            get { return MoneyHelpers.GetAccountingSum(Sum, Direction); }
        }

        public double DirectionSum
        {
            // Signed view of Sum and Direction through MoneyHelpers. Setting it splits the value
            // back: -250 stores Sum 250 with the direction GetDirectionBySum gives for -250.
            get { return MoneyHelpers.GetDirectionSum(Sum, Direction ); }
            set
            {
                Direction = MoneyHelpers.GetDirectionBySum(value);
                Sum = Math.Abs(value);
            }
        }

        /// <summary>
        /// id источника платежа/зачисления (только для операций с оплатой) 
        /// </summary>
        public long SourceCode { 
            get { return _sourceCode; }
            set { _sourceCode = value;}
        }

        /// <summary>
        /// название источника платежа (только для финальных форм и отчетов) 
        /// </summary>
        public string SourceTitle
        {
            get
            {
                // Title from SourcesManager.SourcesBuffer; a code missing from the buffer gives an
                // empty string.
                if (SourcesManager.SourcesBuffer.ContainsKey(_sourceCode))
                {
                    return SourcesManager.SourcesBuffer[_sourceCode].Title;
                }
                return "";
            }
        }

        /// <summary>
        /// id связанной операции (может быть 0)
        /// направление всегда такое же... сумма может меняться в связи с курсом обмена
        /// </summary>
        public long OperationsExchangeId
        {
            get { return _operationsExchangeId; }
            set {  _operationsExchangeId = value; }
        }

        /// <summary>
        /// id связанной операции (может быть 0)... важно на форме для наличных, которые находятся в очереди, чтобы внести, или списать с кассы 
        /// </summary>
        public long CashExchangeId
        {
            get { return _cachExchangeId; }
            set { _cachExchangeId = value;}
        }

        /// <summary>
        /// Persisted in the needPay column.
        /// </summary>
        public bool NeedKassaProcessing { get; set; }

        /// <summary>
        /// нужно ли убрать средства с кассы или закинуть в кассу, при изменении и отмене операции
        /// </summary>
        public bool RemoveFromCashPoint { get; set; }

        public object AdditionalDataObject
        {
            // Built on each read by Config.OperationsCurrentDataFactory from this operation, as is
            // CurrentDataObject below.
            get { return DRADELIN.Base.Config.OperationsCurrentDataFactory.GetAdditionalObject(this);}
        }

        /// <summary>
        /// объект, содержащий основные параметры деталей объекта 
        /// </summary>
        public object CurrentDataObject
        {
            get { return DRADELIN.Base.Config.OperationsCurrentDataFactory.GetCurrentObject(this);}
        }

        /// <summary>
        /// строка после сериализации объекта с основными параметрами деталей объекта (новое состояние) 
        /// </summary>
        public string CurrentData
        {
            get { return _currentData; }
            set { _currentData = value; }
        }

        /// <summary>
        /// строка после сериализации объекта с основными параметрами деталей объекта (предыдущее состояние) 
        /// </summary>
        public string PreviousData
        {
            get { return _prevData; }
            set { _prevData = value; }
        }

        public DogovorFamily ContractFamily { 
            get
            {
                var r = DogovorFamily.None;
                // Maps the stored family code to DogovorFamily; the string comparison is
                // case-sensitive, and an unlisted code yields None.
                switch (ContractFamilyTypeCode)
                {
                    case "plainLeasing":
                        r = DogovorFamily.PlainLeasing;
                        break;

                    case "zalog":
                        r = DogovorFamily.Loan;
                        break;

                    case "komissia":
                        r = DogovorFamily.Commission;
                        break;

                    case "buyauto":
                        r = DogovorFamily.Purchase;
                        break;

                    case "prokat":
                        r = DogovorFamily.Lease;
                        break;

                    case "inst":
                        r = DogovorFamily.Installment;
                        break;

                    case "sale":
                        r = DogovorFamily.Sale;
                        break;
                }
                return r;
            }
        }

        public string ContractFamilyTitle
        {
            get
            {
                return ContractExtensions.ToBaseViewRepresentation(ContractFamily);
            }
        }

        public string ContractDocPackTitle
        {
            get
            {
                // Uses the title of the document pack found for ContractDocPackTypeCode; when no
                // pack or no title is found it falls back to ContractFamilyTitle.
                return DocumentsFactory.GetPackByAlias(ContractDocPackTypeCode)?.Title ?? ContractFamilyTitle;
            }
        }

        #endregion

        #region Implementation of IBaseObject

        public long BaseObjectId
        {
            get
            {
                return Id;
            }
        }

        public BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.Operation; }
        }

        public string BaseObjectName
        {
            get
            {
                // Id 42, for example, gives "Операция 42".
                return "Операция " + Id;
            }
        }

        public DateTime BaseObjectDate
        {
            get
            {
                return AccountingDate;
            }
        }

        public long ClientSlaveId
        {
            get
            {
                return DogovorClientId;
            }
        }

        public string ClientSlaveName
        {
            get
            {
                return DogovorClientFio;
            }
        }

        public long BaseObjectFilialId
        {
            get
            {
                return FilialId;
            }
        }

        public long BaseObjectCompanyId { get
            {
                return CompanyId;
            }
        }

        #endregion

        /// <summary>
        /// Reads the operation columns after the base fields. Several column names differ from the
        /// members: summ goes to _sum, operationDate to AccountingDate, calculationState to the
        /// stored payment state, needPay to NeedKassaProcessing, addInfo to AdditionalInfo, and
        /// IsReallyPaymentOperation to СonsiderAsPaymentOperation. A column added here needs a
        /// matching parameter in both AddAdditionalFields and UpdateAdditionalFields.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            BigDataId = Convert.ToInt64(reader["BigDataId"]);
            InvoceIndex = Convert.ToInt64(reader["InvoceIndex"]);
            OperationComment = reader["OperationComment"].ToString();
            CashCheckIsPrinted = Convert.ToBoolean(reader["CashCheckIsPrinted"]);
            _sum = Convert.ToDouble(reader["summ"]);

            ParentOperationId = Convert.ToInt64(reader["ParentOperationId"]);
            _cachExchangeId = Convert.ToInt64(reader["cachExchangeId"]);
            _sourceCode = Convert.ToInt64(reader["sourceCode"]);
            _operationsExchangeId = Convert.ToInt64(reader["operationsExchangeId"]);
            _direction = (MoneyDirection)Convert.ToInt32(reader["direction"]);

            _companyId = Convert.ToInt64(reader["companyId"]);
            _dogorClientId = Convert.ToInt64(reader["dogovorClientId"]);
            _documentsUserId = Convert.ToInt64(reader["documentsUserId"]);
            _clientFio = reader["dogovorClientFio"].ToString();
            _dogovorPreviousState = Convert.ToInt32(reader["dogovorPreviousState"]);
            ExternalPaymentId = Convert.ToInt64(reader["ExternalPaymentId"]);
            _prevData = reader["prevData"].ToString();
            _currentData = reader["currentData"].ToString();
            AdditionalInfo = reader["addInfo"].ToString();
            OperationGroupCode = reader["OperationGroupCode"].ToString();
            NeedKassaProcessing = Convert.ToBoolean(reader["needPay"]);
            RemoveFromCashPoint = Convert.ToBoolean(reader["RemoveFromCashPoint"]);


            _accountingDate = Convert.ToDateTime(reader["operationDate"]);
            _externalCode = reader["externalCode"].ToString();
            _amount = Convert.ToDecimal(reader["amount"]);
            _amountTitle = reader["amountTitle"].ToString();
            _subCategory = reader["subCategory"].ToString();
            _amountIntervalBegin = Convert.ToDateTime(reader["amountIntervalBegin"]);
            _amountIntervalEnd = Convert.ToDateTime(reader["amountIntervalEnd"]);
            _categoryTitle = reader["categoryTitle"].ToString();

            // PaydSum and the state are restored as saved rather than recomputed; RecalcOperation
            // is what refreshes them.
            PaydSum = Convert.ToDouble(reader["paydSum"]);

            _paymentResultState = (PaymentResultStates)Convert.ToInt32(reader["calculationState"]);
            NotNeedPay = Convert.ToBoolean(reader["notNeedPay"]);

            ClientLegalStatus = (ClientLegalStatusTypes)(int)Convert.ToInt64(reader["ClientLegalStatus"]);
            ClientLoyaltyStatus = (ClientLoyaltyStatusTypes)(int)Convert.ToInt64(reader["ClientLoyaltyStatus"]);

            TransferMoneyType = (MoneyTransferTypes)(int)Convert.ToInt64(reader["TransferMoneyType"]);
            СonsiderAsPaymentOperation = Convert.ToBoolean(reader["IsReallyPaymentOperation"]);

            ContractFamilyTypeCode = reader["ContractFamilyTypeCode"].ToString();
            ContractDocPackTypeCode = reader["ContractDocPackTypeCode"].ToString();
        }

        protected override void PreUpdate()
        {
            
        }

        protected override void PreAdd()
        {
            
        }

        /// <summary>
        /// Supplies the insert parameters. The list matches UpdateAdditionalFields one for one and
        /// uses the column names LoadAdditionalFields reads.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@summ", _sum);

            cmd.Parameters.AddWithValue("@ParentOperationId", ParentOperationId);
            cmd.Parameters.AddWithValue("@BigDataId", BigDataId);
            cmd.Parameters.AddWithValue("@InvoceIndex", InvoceIndex);
            cmd.Parameters.AddWithValue("@OperationComment", OperationComment);
            cmd.Parameters.AddWithValue("@CashCheckIsPrinted", CashCheckIsPrinted);
            cmd.Parameters.AddWithValue("@sourceCode", _sourceCode);
            cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
            cmd.Parameters.AddWithValue("@cachExchangeId", _cachExchangeId);
            cmd.Parameters.AddWithValue("@direction", (int)_direction);
            cmd.Parameters.AddWithValue("@companyId", (int)_companyId);
            cmd.Parameters.AddWithValue("@documentsUserId", (int)_documentsUserId);
            cmd.Parameters.AddWithValue("@dogovorClientId", (int)_dogorClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _clientFio);
            cmd.Parameters.AddWithValue("@dogovorPreviousState", _dogovorPreviousState);
            cmd.Parameters.AddWithValue("@ExternalPaymentId", ExternalPaymentId);
            cmd.Parameters.AddWithValue("@prevData", _prevData);
            cmd.Parameters.AddWithValue("@currentData", _currentData);
            cmd.Parameters.AddWithValue("@addInfo", AdditionalInfo);
            cmd.Parameters.AddWithValue("@OperationGroupCode", OperationGroupCode);
            cmd.Parameters.AddWithValue("@needPay", NeedKassaProcessing);
            cmd.Parameters.AddWithValue("@RemoveFromCashPoint", RemoveFromCashPoint);

            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);
            cmd.Parameters.AddWithValue("@externalCode", _externalCode);
            cmd.Parameters.AddWithValue("@amount", _amount);
            cmd.Parameters.AddWithValue("@amountTitle", _amountTitle);
            cmd.Parameters.AddWithValue("@subCategory", _subCategory);
            cmd.Parameters.AddWithValue("@amountIntervalBegin", _amountIntervalBegin);
            cmd.Parameters.AddWithValue("@amountIntervalEnd", _amountIntervalEnd);
            cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);
            cmd.Parameters.AddWithValue("@paydSum", PaydSum);
            cmd.Parameters.AddWithValue("@calculationState", (int) _paymentResultState);
            // notNeedPay and IsReallyPaymentOperation are sent as 1 or 0, while the other flags
            // are passed as bool values.
            cmd.Parameters.AddWithValue("@notNeedPay", (NotNeedPay ? 1 : 0));
            cmd.Parameters.AddWithValue("@ClientLegalStatus", (int)ClientLegalStatus);
            cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (int)ClientLoyaltyStatus);
            cmd.Parameters.AddWithValue("@TransferMoneyType", (int)TransferMoneyType);

            cmd.Parameters.AddWithValue("@IsReallyPaymentOperation", (СonsiderAsPaymentOperation ? 1 : 0));
            cmd.Parameters.AddWithValue("@ContractFamilyTypeCode", ContractFamilyTypeCode);
            cmd.Parameters.AddWithValue("@ContractDocPackTypeCode", ContractDocPackTypeCode);

        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Same parameter set as AddAdditionalFields, used when an existing row is updated.
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@summ", _sum);
            cmd.Parameters.AddWithValue("@ParentOperationId", ParentOperationId);
            cmd.Parameters.AddWithValue("@BigDataId", BigDataId);
            cmd.Parameters.AddWithValue("@InvoceIndex", InvoceIndex);
            cmd.Parameters.AddWithValue("@OperationComment", OperationComment);
            cmd.Parameters.AddWithValue("@CashCheckIsPrinted", CashCheckIsPrinted);
            cmd.Parameters.AddWithValue("@sourceCode", _sourceCode);
            cmd.Parameters.AddWithValue("@operationsExchangeId", _operationsExchangeId);
            cmd.Parameters.AddWithValue("@cachExchangeId", _cachExchangeId);
            cmd.Parameters.AddWithValue("@direction", (int)_direction);
            cmd.Parameters.AddWithValue("@companyId", (int)_companyId);
            cmd.Parameters.AddWithValue("@documentsUserId", (int)_documentsUserId);
            cmd.Parameters.AddWithValue("@dogovorClientId", (int)_dogorClientId);
            cmd.Parameters.AddWithValue("@dogovorClientFio", _clientFio);
            cmd.Parameters.AddWithValue("@dogovorPreviousState", _dogovorPreviousState);
            cmd.Parameters.AddWithValue("@ExternalPaymentId", ExternalPaymentId);
            cmd.Parameters.AddWithValue("@prevData", _prevData);
            cmd.Parameters.AddWithValue("@currentData", _currentData);
            cmd.Parameters.AddWithValue("@addInfo", AdditionalInfo);
            cmd.Parameters.AddWithValue("@OperationGroupCode", OperationGroupCode);
            cmd.Parameters.AddWithValue("@needPay", NeedKassaProcessing);
            cmd.Parameters.AddWithValue("@RemoveFromCashPoint", RemoveFromCashPoint);

            cmd.Parameters.AddWithValue("@operationDate", _accountingDate);
            cmd.Parameters.AddWithValue("@externalCode", _externalCode);
            cmd.Parameters.AddWithValue("@amount", _amount);
            cmd.Parameters.AddWithValue("@amountTitle", _amountTitle);
            cmd.Parameters.AddWithValue("@subCategory", _subCategory);
            cmd.Parameters.AddWithValue("@amountIntervalBegin", _amountIntervalBegin);
            cmd.Parameters.AddWithValue("@amountIntervalEnd", _amountIntervalEnd);
            cmd.Parameters.AddWithValue("@categoryTitle", _categoryTitle);
            cmd.Parameters.AddWithValue("@paydSum", PaydSum);
            cmd.Parameters.AddWithValue("@calculationState", (int)_paymentResultState);
            cmd.Parameters.AddWithValue("@notNeedPay", (NotNeedPay ? 1 : 0));
            cmd.Parameters.AddWithValue("@ClientLegalStatus", (int)ClientLegalStatus);
            cmd.Parameters.AddWithValue("@ClientLoyaltyStatus", (int)ClientLoyaltyStatus);
            cmd.Parameters.AddWithValue("@TransferMoneyType", (int)TransferMoneyType);

            cmd.Parameters.AddWithValue("@IsReallyPaymentOperation", (СonsiderAsPaymentOperation ? 1 : 0));
            cmd.Parameters.AddWithValue("@ContractFamilyTypeCode", ContractFamilyTypeCode);
            cmd.Parameters.AddWithValue("@ContractDocPackTypeCode", ContractDocPackTypeCode);
        }

        /// <summary>
        /// Makes IsPaymentOperation true whatever the type; persisted as IsReallyPaymentOperation.
        /// </summary>
        public bool СonsiderAsPaymentOperation { get; set; }
       
        /// <summary>
        /// отмена операции...
        /// </summary>
        /// <param name="transaction"></param>
        public void CancelOperation([NotNull] IDbTransaction transaction, bool aviableAnywayCancel, bool ignoreOperationGroupId = false)
        {
            // Undoes this operation inside the caller's transaction, which is required. The row is
            // re-read only to confirm it still exists and to get its group code; the rest of the
            // work uses this instance's own fields. Unless aviableAnywayCancel is set, CanCanceled
            // has to approve. The operation's group, charges, payments, dependent charges and
            // requests, pay orders, the row itself, contract or client state, child operations and
            // any external payment are then handled in that order, and any failure throws.
            if (transaction == null) throw new ArgumentNullException("transaction");
            var tOp = new OperationItemsFactory().GetById(Id, transaction);
            if (tOp != null && tOp.Loaded)
            {
                if (!aviableAnywayCancel && !CanCanceled(transaction)) throw new Exception("операция не может быть отменена, т.к. является не последней в списке операций текущего договора");

                // Other operations with the same non-empty group code are cancelled with both
                // flags true, so they skip the CanCanceled check and do not start another group
                // cancel.
                if (!string.IsNullOrEmpty(tOp.OperationGroupCode) && !ignoreOperationGroupId)
                {
                    var relatedOperations = new OperationItemsFactory().GetByOperationGroupCode(tOp.OperationGroupCode, transaction);
                    foreach (var opRel in relatedOperations)
                    {
                        if (opRel.Id != tOp.Id) opRel.CancelOperation(transaction, true, true);
                    }
                }

                //сбрасываем зависимости всех платежей текущей операции (независимо от того платежи-ли эта операция, или операция начислений(это платежи по начислениям))...
                var calcBuildr = new CalculationItemsFactory();
                List<long> penyCalcIds = null;
                // For payment operations, the peny charge ids of this operation are read before
                // any payments are deleted and are passed to
                // UpdateAccrualPenyDateAfterCancelOperation after the recalculation.
                if (IsPaymentOperation)
                {
                    penyCalcIds = calcBuildr.GetCalculationIdsByPenyOperation(Id, transaction);
                }
                var currentCalculations = GetCalculations((SqlTransaction) transaction);
                // Partner-calculation operations first clear PartnerCalculationId on rows that
                // point at this operation's charges, sending at most 100 ids per UPDATE.
                if (OperationType == OperationTypes.PartnerCalculations)
                {
                    foreach (
                        var calcUp in
                            CommonTools.SplitArray(currentCalculations.Select(x => x.Id).ToList(), 100))
                    {
                        var sql = "update a2_tasks set PartnerCalculationId = 0 where PartnerCalculationId in (" +
                                  String.Join(",", calcUp) + ")";
                        new SqlCommand(sql, transaction.Connection as SqlConnection)
                        {
                            Transaction = transaction as SqlTransaction
                        }.ExecuteNonQuery();
                    }
                }
                foreach (var currentCalc in currentCalculations)
                {
                    // A charge may be deleted only when it is NotPayd, or NotNeedPay with PaydSum
                    // 0; a charge in any other state aborts the cancellation, so paid charges have
                    // to be removed first.
                    if (currentCalc.PaymentResultState == PaymentResultStates.NotPayd || (currentCalc.PaymentResultState == PaymentResultStates.NotNeedPay && currentCalc.PaydSum == 0))
                    {
                        if (!currentCalc.DeleteTask((SqlTransaction)transaction))
                        {
                            throw new Exception("ошибка удаления начисления"+currentCalc.Description);
                        }
                    }
                    else
                    {
                        throw new Exception("операция содержит оплаченные начисления, которые необходимо предварительно удалить: " + currentCalc.Description);
                    }
                }
                

                // The dictionary serves as a set of the charge ids covered by this operation's
                // payments, and each payment is deleted as it is visited.
                var calcsIds = new Dictionary<long, long>();
                var cPays = GetPayments(transaction);
                foreach (var cPay in cPays)
                {
                    if (cPay.CalculationId > 0 && !calcsIds.ContainsKey(cPay.CalculationId))
                        calcsIds.Add(cPay.CalculationId, cPay.CalculationId);
                    cPay.DeletePayment((SqlTransaction) transaction);
                }

                // Charges that lost payments are recalculated, their peny dates updated, and the
                // operations that own them recalculated.
                if (calcsIds.Count > 0)
                {
                    var calcs = calcBuildr.RecalcCalculations(calcsIds, transaction);
                    calcBuildr.UpdateAccrualPenyDateAfterCancelOperation(penyCalcIds, transaction);

                    //вычленим операции начисления, которые нужно пересчитать
                    var calcsForOp = calcBuildr.GetCalculations(calcsIds.Values.ToList(), transaction);
                    new OperationItemsFactory().RecalcOperations(calcsForOp.Where(x => x.CalculationOperationId > 0)
                        .Select(x => x.CalculationOperationId).ToArray(), transaction);
                    // Payment requests linked to the recalculated charges get a paid sum equal to
                    // the total PaydSum of their charges; charges paid 300 and 0 give 300.
                    if (calcs != null && calcs.Count > 0)
                    {
                        var prIds = calcs.Where(x => x.PaymentRequestId > 0).Select(x => x.PaymentRequestId).Distinct().ToList();
                        var prFact = new PaymentRequestItemsFactory();
                        var prs = prFact.GetByIdsList(prIds,transaction);
                        var prsCalcs = prFact.GetCalculationsForPaymentRequestIds(prIds, transaction);
                        foreach (var pR in prs)
                        {
                            var prSum = prsCalcs.Where(x => x.PaymentRequestId == pR.Id).Sum(x => x.PaydSum);
                            pR.SetPaydSum(prSum, transaction);
                            if (!prFact.TryModify(pR, transaction))
                            {
                                throw new Exception("не удалось обновить заявку на оплату");
                            }
                        }
                    }
                }

                // Pay orders whose objectid_1 equals this Id are removed before the operation row
                // itself.
                var deleteOrders = new SqlCommand("delete from " + Config.PayOrdersTableName + " where objectid_1 = @operationId");
                deleteOrders.Parameters.AddWithValue("@operationId", Id);
                deleteOrders.Connection = (SqlConnection) transaction.Connection;
                deleteOrders.Transaction = (SqlTransaction) transaction;
                deleteOrders.ExecuteNonQuery();
                if (!DeleteTask((SqlTransaction) transaction))
                {
                    throw new Exception("ошибка удаления операции");
                }

                // With an end contract, operation types listed in PaymentsOperationTypes
                // recalculate its balance and other types roll it back to DogovorPreviousState
                // with the previous snapshot; the СonsiderAsPaymentOperation flag plays no part in
                // this choice. With no contract but a client, that client is recalculated;
                // otherwise each client referenced by the deleted charges and payments is
                // recalculated once.
                if (DogovorIdEnd > 0)
                {
                    var currentDogovor = new ContractItemsFactory().GetById(DogovorIdEnd, (SqlTransaction) transaction);
                    if (currentDogovor == null)
                    {
                        throw new Exception("ошибка получения связанного с операцией договора");
                    }
                    if (MoneyHelpers.PaymentsOperationTypes.Contains(OperationType))
                    {
                        currentDogovor.RecalcCurrentBalance(transaction);
                    }
                    else
                    {
                        var prevData = PreviousData;
                        // A positive BigDataId makes the rollback use the big-data record's
                        // PrevData instead of PreviousData.
                        if (BigDataId > 0)
                        {
                            prevData = new OperationBigDataFactory().GetById(BigDataId, transaction).PrevData;
                        }
                        currentDogovor.RollBackLastState(transaction, (DogovorState)DogovorPreviousState, prevData, OperationType);
                    }
                    
                }
                else if (DogovorClientId > 0)
                {
                    var clientInfo = new ClientItemsFactory().GetById(DogovorClientId, transaction);
                    if (clientInfo == null)
                    {
                        throw new Exception("ошибка выборки клиента");
                    }
                    clientInfo.RecalcClientValues(transaction);
                }
                else
                {
                    var forRecalcClientsIds = currentCalculations.Where(x => x.CalculationClientId > 0)
                        .Select(x => x.CalculationClientId).ToList();
                    forRecalcClientsIds.AddRange(
                        cPays.Where(x => x.PaymentClientId > 0).Select(x => x.PaymentClientId).ToList());

                    foreach (var cId in forRecalcClientsIds.Distinct())
                    {
                        var clientToRecalc = new ClientItemsFactory().GetById(cId, transaction);
                        if (clientToRecalc == null)
                        {
                            throw new Exception("ошибка выборки клиента");
                        }
                        clientToRecalc.RecalcClientValues(transaction);
                    }
                }

                // Child operations, those with ParentOperationId equal to this Id, are removed by
                // a direct DELETE on dog_operations.
                new SqlCommand("delete from dog_operations where ParentOperationId = " + Id,
                    transaction.Connection as SqlConnection)
                {
                    Transaction = transaction as SqlTransaction
                }.ExecuteNonQuery();


                // When the operation was made from an external payment, its Sum is added back to
                // that payment: a payment left at 200 after 800 was taken returns to 1000. The
                // payment has to exist and save, or the call throws.
                if (ExternalPaymentId > 0)
                {
                    //возвращаем в платеж, с которого создалась операция вычтенную сумму...
                    var rP = new PaymentItemsFactory().GetById(ExternalPaymentId, transaction);
                    if (rP == null)
                    {
                        throw new Exception("не получить внешний платеж, который использовался для преобразования в платежную операцию: " + ExternalPaymentId);
                    }

                    rP.SetPaymentSum(rP.SourceTypeId, rP.Sum + Sum, rP.PartnerId, rP.PartnerName, rP.PartnerPercent);
                    if (!rP.Update(transaction))
                    {
                        throw new Exception("не удалось обновить внешний платеж, который использовался для преобразования в платежную операцию: " + ExternalPaymentId);
                    }
                }


                // Finally the payment statistic strategy is invoked with this operation and the
                // deleted payments.
                StrategyHelper.Instance.UpdatePaymentStatisticStrategy.Invoke(this, cPays.Cast<IBaseObject>().ToList(), DateTime2.MinSystemDate, transaction);
            }
            else
            {
                throw new Exception("операция уже была удалена");
            }
        }

        public bool CanCanceled(IDbTransaction transaction)
        {
            // A charge operation has to be the newest by Id on its contract. A payment operation
            // is refused only when one of its peny charge lists holds an entry from this operation
            // without ending with one. The check runs through TransactionHelper.InTransaction.
            var canCanceled = TransactionHelper.InTransaction(t =>
            {
                bool result = false;
                if (!IsPaymentOperation)
                {
                    List<Operation> relatedOperations = null;
                    // When the start and end contracts differ, the end contract must have no
                    // operations and this operation must be the newest on the start contract; if
                    // the end contract has any operation, the result stays false.
                    if (DogovorIdBegin != DogovorIdEnd) //если операция закончилась не на договоре, на котором началась
                    {
                        relatedOperations = new OperationItemsFactory().GetContractOperations(DogovorIdEnd, true, t).OrderByDescending(x => x.Id).ToList();
                        if (relatedOperations != null && relatedOperations.Count == 0) //смотрим в каком договоре есть операции, последняя?
                        {
                            relatedOperations = new OperationItemsFactory().GetContractOperations(DogovorIdBegin, true, t).OrderByDescending(x => x.Id).ToList();
                            if (relatedOperations != null && relatedOperations.Count > 0 && relatedOperations[0].Id == Id)
                            {
                                result = true;
                            }
                        }
                    }
                    else if(DogovorIdEnd>0)
                    {
                        // Same contract at both ends: this operation must have the highest Id
                        // among that contract's operations.
                        relatedOperations = new OperationItemsFactory().GetContractOperations(DogovorIdEnd, true, t).OrderByDescending(x => x.Id).ToList();
                        if (relatedOperations != null && relatedOperations.Count > 0 && relatedOperations[0].Id == Id)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        // Both contract ids are equal and not positive, so no contract constrains
                        // the cancel.
                        result = true;
                    }
                }
                else
                {
                    result = true;
                    //могут ли создаться операции по пени в результате возврата пени - в таком случае, операцию нельзя отменить, так как последующие будут содержать пересчитанную сумму
                    var cFactiory = new CalculationItemsFactory();
                    var penyCalcIds = cFactiory.GetCalculationIdsByPenyOperation(Id, t);
                    if (penyCalcIds != null && penyCalcIds.Count > 0)
                    {
                        var penyCalcsDict = cFactiory.GetPenyLstByCalculationIds(penyCalcIds, t);
                        foreach (var kvPair in penyCalcsDict)
                        {
                            var penyC = kvPair.Value;
                            if(penyC!=null && penyC.Count>0)
                            {
                                // If a list's entries come from operations 10, 12 and 15,
                                // cancelling operation 12 is refused, because it appears in the
                                // list but the last entry belongs to 15; operation 15 itself may
                                // be cancelled.
                                if (penyC.Count(x => x.CalculationOperationId == Id) > 0 && penyC.Last().CalculationOperationId != Id)
                                {
                                    result = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                return result;
            }, transaction);
            return canCanceled;
        }

        long IMoney.Id
        {
            // The explicit IMoney.Id returns the task Id.
            get { return Id; }
        }
    }
}
