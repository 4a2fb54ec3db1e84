/*
 * Creates, changes and queries operation records on top of a filter-driven base factory. Query
 * methods build a TaskFilter with an SQL condition and order clause and pass it through Select,
 * which turns a failed query into an exception. AddOperation and ChangeOperationParams run inside
 * TransactionHelper.InTransaction, bind the operation to the current operations exchange for its
 * filial and date, save it and return a fresh copy read back in the same transaction. Long id
 * lists are queried in chunks of 300. The pay order number lookup queries a separate table with
 * its own command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.CashExchange;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Operations;
using DRADELIN.Base.Money;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Operations
{
    /// <summary>
    /// Операции таблицы dog_operations: создание, выборки по договорам, сменам, клиентам, группам и номера кассовых документов
    /// </summary>
    public class OperationItemsFactory : TaskBaseObjectFactory<Operation>
    {
        /// <summary>
        /// Binds the base factory, its filters and GetById to the operations table named in Config.
        /// </summary>
        public OperationItemsFactory() : base(Config.OperaitionsTableName)
        {
        }

        public override BaseDtoFactory GetDtoFactory()
        {
            return new OperationDtoFactory();
        }

        private List<Operation> Select(TaskFilter filter, IDbTransaction tran)
        {
            // null - ошибка запроса, а не пустая выборка
            var result = GetByFilter(filter, tran)?.ToList();
            if (result == null)
            {
                // The filter's own error text is preferred; the generic message is used only when
                // that text is null or empty. An empty but successful result is returned as an
                // empty list.
                var errorMessage = filter.LastError;
                if (string.IsNullOrEmpty(errorMessage)) errorMessage = "ошибка получения списка операций";
                throw new SimpleErrorMessageException(errorMessage);
            }
            return result;
        }

        /// <summary>
        /// Создает операцию и возвращает ее, перечитанной из базы. Смена операций - текущая для филиала и даты операции
        /// (isContinueOperation - вернуть только открытую последнюю смену).
        /// </summary>
        public Operation AddOperation(long userId, string userName, DateTime operationDate, MoneyDirection moneyDirection, SourceObject source,
            OperationTypes operationType, long filialId, string filialTitle, long companyId, long dogovorId, long carId, long tripId,
            string dogovorNumber, string carNumber, string tripNumber, ClientInfo objectReference, double sum, string title, string description,
            int status, string source_name, string source2, long calculationId, bool isContinueOperation, Operation previousOperation,
            bool mustBeExported, string xmlData, IDbTransaction t)
        {
            // An invalid filial throws before any transaction work starts; zero and negative ids
            // count as missing.
            if (filialId <= 0) throw new Exception("не указан код филиала для добавления операции");

            return TransactionHelper.InTransaction(tran =>
            {
                // carId goes to DogovorIdBegin, tripId to DogovorIdEnd, carNumber and tripNumber
                // to the two contract code fields. Null strings become empty, a missing source
                // gives code -1, and a missing client gives id -1 and None statuses. Sum is stored
                // unsigned: a sum of -250 is saved as 250, with the sign carried only by
                // moneyDirection.
                var operation = new Operation
                {
                    OwnerId = userId,
                    OwnerTitle = userName ?? "",
                    CreationTime = DateTime.Now,
                    State = TaskStates.Enable,
                    AccountingDate = operationDate,
                    Direction = moneyDirection,
                    SourceCode = source?.Code ?? -1,
                    OperationType = operationType,
                    FilialId = filialId,
                    FilialTitle = filialTitle ?? "",
                    CompanyId = companyId,
                    DocumentsUserId = dogovorId,
                    DogovorIdBegin = carId,
                    DogovorIdEnd = tripId,
                    DogovorNumbers = dogovorNumber ?? "",
                    ContractFamilyTypeCode = carNumber ?? "",
                    ContractDocPackTypeCode = tripNumber ?? "",
                    DogovorClientId = objectReference?.ItemID ?? -1,
                    DogovorClientFio = objectReference?.DisplayName ?? "",
                    ClientLegalStatus = objectReference?.ClientLegalStatus ?? ClientLegalStatusTypes.None,
                    ClientLoyaltyStatus = objectReference?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None,
                    Sum = Math.Abs(sum),
                    MoneyDescription = title ?? "",
                    OperationComment = description ?? "",
                    DogovorPreviousState = status,
                    PreviousData = source_name ?? "",
                    CurrentData = source2 ?? "",
                    BigDataId = calculationId,
                    ParentOperationId = previousOperation?.Id ?? 0,
                    NeedKassaProcessing = mustBeExported,
                    AdditionalInfo = xmlData ?? ""
                };

                bool needRecalc;
                // The exchange is looked up for the filial and operation date, with
                // isContinueOperation passed on. If no exchange comes back, the operation is saved
                // with exchange id -1 rather than failing.
                operation.OperationsExchangeId = new OperationsExchangeItemsFactory().GetCurrentOperationsExchange(filialId,
                    OperationsExchangeTypes.Operations, operationDate, isContinueOperation, tran, out needRecalc)?.Id ?? -1;

                // The re-read below uses operation.Id after Add; on failure the operation's
                // LastError is added to the message.
                if (!operation.Add(tran)) throw new Exception("ошибка создания операции: " + operation.LastError);

                // Returning a fresh instance gives the caller the stored state, not the object
                // built above; Loaded false means the new row could not be read.
                var result = new Operation(operation.Id, tran);
                if (!result.Loaded) throw new Exception("ошибка выборки созданной операции");
                return result;
            }, t);
        }

        /// <summary>
        /// Проводит измененную операцию: сотрудник, дата учета, источник (если передан), филиал и компания
        /// (если переданы, т.е. > 0), флаг проведения через кассу; суммы и основания ее платежей (для платежных
        /// операций) или начислений (для остальных) берутся из moneyObjects по коду, дата, филиал, компания и
        /// источник переносятся на них. Операция пересчитывается и сохраняется, возвращается перечитанной из базы.
        /// </summary>
        public Operation ChangeOperationParams(long userId, string userName, long operationId, List<MoneyHolder> moneyObjects,
            SourceObject source, long filialId, long companyId, DateTime operationDate, bool needKassaProcessing, IDbTransaction t)
        {
            return TransactionHelper.InTransaction(tran =>
            {
                var operation = GetById(operationId, tran);
                // A missing id throws ObjectNotFoundException, so the method never returns null.
                if (operation == null) throw new ObjectNotFoundException(BaseObjectTypes.Operation.ToString(), operationId.ToString());

                operation.OwnerId = userId;
                operation.OwnerTitle = userName ?? "";
                operation.AccountingDate = operationDate;
                operation.NeedKassaProcessing = needKassaProcessing;
                // The old source code is kept before it is overwritten, because the payment loop
                // uses it to find the payments that followed the operation's source.
                var previousSourceCode = operation.SourceCode;
                if (source != null) operation.SourceCode = source.Code;
                // Filial and company are optional: zero or negative keeps the stored values, and
                // the filial title is refreshed from the filial buffer only when the filial is
                // replaced.
                if (filialId > 0)
                {
                    operation.FilialId = filialId;
                    operation.FilialTitle = Filials.FilialsFactory.GetFilialTitleFromBuffer(filialId);
                }
                if (companyId > 0) operation.CompanyId = companyId;

                bool needRecalc;
                // The exchange is computed again from the possibly changed filial and date, always
                // without the continue flag. Moving an operation to another day or filial
                // therefore moves it to that exchange, or to -1 when none is found.
                operation.OperationsExchangeId = new OperationsExchangeItemsFactory().GetCurrentOperationsExchange(operation.FilialId,
                    OperationsExchangeTypes.Operations, operation.AccountingDate, false, tran, out needRecalc)?.Id ?? -1;

                // ToDictionary throws if moneyObjects holds two items with the same Id. A null
                // list means no amounts change, but date, filial and company are still pushed to
                // every child.
                var changes = (moneyObjects ?? new List<MoneyHolder>()).ToDictionary(x => x.Id);
                if (operation.IsPaymentOperation)
                {
                    foreach (var payment in operation.GetPayments(tran))
                    {
                        MoneyHolder change;
                        if (changes.TryGetValue(payment.Id, out change))
                        {
                            // The signed DirectionSum from the change is applied while the payment
                            // keeps its own source type and partner data.
                            payment.SetDirectionSum(payment.SourceTypeId, change.DirectionSum, payment.PartnerId, payment.PartnerName, payment.PartnerPercent);
                            payment.MoneyDescription = change.MoneyDescription ?? "";
                        }
                        // источник меняется у платежей, проведенных по прежнему источнику операции
                        if (source != null && payment.SourceTypeId == previousSourceCode)
                            payment.SetPaymentSum(source.Code, payment.Sum, payment.PartnerId, payment.PartnerName, payment.PartnerPercent);
                        // Every payment, changed or not, gets the operation's date, filial and
                        // company before it is saved.
                        payment.AccountingDate = operation.AccountingDate;
                        payment.FilialId = operation.FilialId;
                        payment.CompanyId = operation.CompanyId;
                        payment.UpdatePayment(false, tran);
                    }
                }
                else
                {
                    foreach (var calculation in operation.GetCalculations(tran))
                    {
                        MoneyHolder change;
                        if (changes.TryGetValue(calculation.Id, out change))
                        {
                            // Calculations hold direction and unsigned amount separately: a
                            // DirectionSum of -300 gives the direction GetDirectionBySum returns
                            // for a negative value and an amount of 300.
                            calculation.Direction = MoneyHelpers.GetDirectionBySum(change.DirectionSum);
                            calculation.SetCalculationSum(Math.Abs(change.DirectionSum), calculation.PartnerId, calculation.PartnerName, calculation.PartnerPercent);
                            calculation.MoneyDescription = change.MoneyDescription ?? "";
                        }
                        calculation.AccountingDate = operation.AccountingDate;
                        calculation.FilialId = operation.FilialId;
                        calculation.CompanyId = operation.CompanyId;
                        // Unlike payments, calculations also take the operation's exchange id, and
                        // a failed Update aborts the whole change by throwing.
                        calculation.OperationsExchangeId = operation.OperationsExchangeId;
                        if (!calculation.Update(tran)) throw new Exception("ошибка сохранения начисления " + calculation.Id);
                    }
                }

                // пересчет суммы, направления и состояния по платежам/начислениям с сохранением операции
                operation.RecalcOperation(tran);

                // The re-read comes after RecalcOperation, so the returned sum, direction and
                // state reflect the saved payments or calculations.
                var result = new Operation(operation.Id, tran);
                if (!result.Loaded) throw new Exception("ошибка выборки измененной операции");
                return result;
            }, t);
        }

        /// <summary>
        /// Фильтр операций по направлению и датам учета (незаданные - не ограничивают)
        /// </summary>
        public TaskFilter GetOperationsFilter(MoneyDirection direction, DateTime dateBegin, DateTime dateEnd)
        {
            var filter = CreateFilter();
            // The always-true start lets every optional condition below be appended with a leading
            // and, even when none is added.
            filter.AdditionalFilter = " 1 = 1";
            if (direction != MoneyDirection.Undefined) filter.AdditionalFilter += " and direction = " + (int)direction;
            // Dates at or below DateTime2.MinSystemDate count as not set and add no condition.
            if (dateBegin > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and operationDate >= @dateBegin";
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
            }
            if (dateEnd > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and operationDate < @dateEnd";
                // The end bound is exclusive and moved to the next midnight, so a dateEnd at any
                // time of a day includes that whole day.
                filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.Date.AddDays(1)));
            }
            // Newest first; id breaks ties between operations with the same date.
            filter.OrderQuery = "order by operationDate desc, id desc";
            filter.OrderColumnType = "datetime";
            return filter;
        }

        /// <summary>
        /// Фильтр операций по списку идентификаторов
        /// </summary>
        public TaskFilter GetOperationsInFilter(List<long> ids)
        {
            var filter = CreateFilter();
            // Non-positive ids and duplicates are dropped: {5, 0, 5, 7} gives id in (5,7).
            var list = ids?.Where(x => x > 0).Distinct().ToList() ?? new List<long>();
            // пустой список не выбирает ничего
            filter.AdditionalFilter = list.Count > 0 ? " id in (" + string.Join(",", list) + ")" : " 1 = 0";
            return filter;
        }

        public List<Operation> GetByIdsList(List<long> ids, IDbTransaction tran = null)
        {
            var list = ids?.Where(x => x > 0).Distinct().ToList();
            if (list == null || list.Count == 0) return new List<Operation>();

            var result = new List<Operation>();
            // Each query's IN list holds at most 300 ids; results are appended chunk by chunk,
            // with 301 ids giving two queries.
            foreach (var subIds in CommonTools.SplitArray(list, 300))
                result.AddRange(Select(GetOperationsInFilter(subIds), tran));
            return result;
        }

        /// <summary>
        /// Операции, начатые или законченные на договорах из списка; operationTypes ограничивает типами
        /// </summary>
        public List<Operation> GetByContractsIdsList(List<long> contractIds, List<OperationTypes> operationTypes = null, IDbTransaction tran = null)
        {
            var list = contractIds?.Where(x => x > 0).Distinct().ToList();
            if (list == null || list.Count == 0) return new List<Operation>();

            var result = new List<Operation>();
            foreach (var subIds in CommonTools.SplitArray(list, 300))
            {
                var ids = string.Join(",", subIds);
                var filter = CreateFilter();
                // An operation matches when objectid_2 or objectid_3 holds a listed contract.
                // Ordering is applied per chunk, so with more than 300 contracts the combined list
                // is not ordered as a whole.
                filter.AdditionalFilter = " (objectid_2 in (" + ids + ") or objectid_3 in (" + ids + "))";
                // A null or empty type list leaves operation types unrestricted.
                if (operationTypes != null && operationTypes.Count > 0)
                    filter.AdditionalFilter += " and systemId in (" + string.Join(",", operationTypes.Select(x => (int)x)) + ")";
                filter.OrderQuery = "order by operationDate desc, id desc";
                filter.OrderColumnType = "datetime";
                result.AddRange(Select(filter, tran));
            }
            return result;
        }

        public List<Operation> GetContractOperations(long contractId, bool withoutPaymentOperations, IDbTransaction tran = null)
        {
            return GetContractOperations(new[] { contractId }, withoutPaymentOperations, tran);
        }

        /// <summary>
        /// Операции договоров; withoutPaymentOperations - без платежных операций
        /// </summary>
        public List<Operation> GetContractOperations(long[] contractIds, bool withoutPaymentOperations, IDbTransaction tran = null)
        {
            var result = GetByContractsIdsList(contractIds?.ToList(), null, tran);
            // Sorting again by AccountingDate over the combined result gives one order even when
            // the contracts span several queries.
            if (withoutPaymentOperations) result = result.Where(x => !x.IsPaymentOperation).ToList();
            return result.OrderByDescending(x => x.AccountingDate).ToList();
        }

        /// <summary>
        /// Операции того же типа на договоре операции, проведенные до нее (сама операция не входит)
        /// </summary>
        public List<Operation> GetSimilarOperations(Operation operation, IDbTransaction tran = null)
        {
            // The contract comes from DogovorIdEnd when positive, otherwise DogovorIdBegin; if
            // both are non-positive the id is dropped and the result is empty. Only a smaller Id
            // counts as earlier, so creation order decides, not accounting date.
            var contractId = operation.DogovorIdEnd > 0 ? operation.DogovorIdEnd : operation.DogovorIdBegin;
            return GetByContractsIdsList(new List<long> { contractId }, new List<OperationTypes> { operation.OperationType }, tran)
                .Where(x => x.Id < operation.Id).ToList();
        }

        public List<Operation> GetOperationsForClient(long clientId, IDbTransaction tran = null)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " dogovorClientId = " + clientId;
            filter.OrderQuery = "order by operationDate desc, id desc";
            filter.OrderColumnType = "datetime";
            return Select(filter, tran);
        }

        public List<Operation> GetByOperationGroupCode(string operationGroupCode, IDbTransaction tran = null)
        {
            // Null or empty code returns an empty list without a query; the code is passed as an
            // SQL parameter.
            if (string.IsNullOrEmpty(operationGroupCode)) return new List<Operation>();
            var filter = CreateFilter();
            filter.AdditionalFilter = " OperationGroupCode = @groupCode";
            filter.FilterParams.Add(new SqlParameter("@groupCode", operationGroupCode));
            return Select(filter, tran);
        }

        /// <summary>
        /// Операции операционной смены (или смены кассы) по ее типу; filter ограничивает юр. лицом
        /// </summary>
        public List<Operation> GetForOperationExchange(OperationsExchangeItem item, OperationsExchangeFilter exchangeFilter, IDbTransaction tran)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            var filter = CreateFilter();
            // The exchange type picks the column: operations exchanges match operationsExchangeId
            // and cash point exchanges match cachExchangeId; any other type throws.
            switch (item.ExchangeType)
            {
                case OperationsExchangeTypes.Operations:
                    filter.AdditionalFilter = " operationsExchangeId = " + item.Id;
                    break;
                case OperationsExchangeTypes.CashPoint:
                    filter.AdditionalFilter = " cachExchangeId = " + item.Id;
                    break;
                default:
                    throw new Exception("тип операционной смены не поддерживается");
            }
            // The company condition is added only when exchangeFilter is given with a positive
            // CompanyId.
            if (exchangeFilter != null && exchangeFilter.CompanyId > 0) filter.AdditionalFilter += " and companyId = " + exchangeFilter.CompanyId;
            return Select(filter, tran).OrderByDescending(x => x.AccountingDate).ToList();
        }

        /// <summary>
        /// Операции кассовой смены
        /// </summary>
        public List<Operation> GetForCachExchange(CashExchangeItem item, IDbTransaction tran)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            var filter = CreateFilter();
            filter.AdditionalFilter = " cachExchangeId = " + item.Id;
            return Select(filter, tran).OrderByDescending(x => x.AccountingDate).ToList();
        }

        /// <summary>
        /// Пересчитывает операции из списка по их платежам и начислениям
        /// </summary>
        public void RecalcOperations(long[] ids, IDbTransaction tran)
        {
            // Null, empty, non-positive or unknown ids yield no operations. Each found operation
            // is recalculated in tran one after another.
            foreach (var operation in GetByIdsList(ids?.ToList(), tran))
                operation.RecalcOperation(tran);
        }

        /// <summary>
        /// Последний номер кассового документа юр. лица по направлению и источнику (0 - документов еще нет)
        /// </summary>
        public long GetCurrentPayOrderNumber(long companyId, MoneyDirection direction, SourceObject source, IDbTransaction tran)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // Takes the highest objectid_3 among pay orders of the company and direction. It
                // narrows to the source type only when a source is given, so with no source the
                // maximum spans all sources.
                var sql = "select max(objectid_3) from " + Config.PayOrdersTableName + " where companyId = @companyId and direction = @direction";
                // The command uses the connection and transaction of t, so it sees rows written
                // earlier in the same transaction.
                using (var cmd = new SqlCommand { Connection = (SqlConnection)t.Connection, Transaction = (SqlTransaction)t })
                {
                    cmd.Parameters.AddWithValue("@companyId", companyId);
                    cmd.Parameters.AddWithValue("@direction", (int)direction);
                    if (source != null)
                    {
                        sql += " and sourceType = @sourceType";
                        cmd.Parameters.AddWithValue("@sourceType", source.Code);
                    }
                    cmd.CommandText = sql;
                    var res = cmd.ExecuteScalar();
                    // MAX over no rows returns NULL, which arrives as DBNull and is reported as 0.
                    return res == null || res is DBNull ? 0L : Convert.ToInt64(res);
                }
            }, tran);
        }
    }
}
