/*
 * Keeps the operations exchanges of each filial and exchange type in a table and moves them
 * through opening, closing, reopening and locking, building on TaskBaseObjectFactory.
 * GetLastOperationsExchangeItem takes the newest exchange by id, and when there is none it creates
 * a default exchange that is opened and then closed at once. OpenExchange needs that last exchange
 * to be closed. It then computes opening balances per source, stores the new row, attaches tasks
 * from a2_tasks to it and moves balances to linked sources. CloseExchange records current values
 * and a closing time, while ReopenExchange clears that closing data. Query filters are built as
 * SQL fragments in TaskFilter.AdditionalFilter joined with " and ", and
 * GetCurrentOperationsExchange uses them to find the exchange that covers an accounting time,
 * flagging earlier exchanges for recalculation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Money;
using DRADELIN.Base.Money.Processor;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.OperationsExchange
{
    /// <summary>
    /// Binds the base factory to "operations_exchange" through the constructor; every filter built
    /// below starts from CreateFilter of that base.
    /// </summary>
    public class OperationsExchangeItemsFactory : TaskBaseObjectFactory<OperationsExchangeItem>
    {
        protected override bool OnlyCreatedDefault { get; } = true;
        public OperationsExchangeItemsFactory() : base ("operations_exchange")
        {
        }

        /// <summary>
        /// Turns filter values sent by the list view into a TaskFilter. Keys not named in the
        /// switch are ignored. Most parameters are not read here; only the filter dictionary and
        /// the filial context passed to RestoreFilials affect the result.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            List<long> filialsIds = null;
            var filterString = "";
            long filialId = 0;
            DateTime? beginDate = null;
            DateTime? endDate = null;
            var onlyNeedRecalcExchanges = false;
            foreach (string key in filter.Keys)
            {
                var val = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        filterString = val;
                        break;
                    case "ddlMoneyMoveFilials":
                        filialsIds = DtoUtils.RestoreFilials(val, aviableUserFilials, currentUserFilial);
                        // Only the first restored filial is used. For example, a restored list [5,
                        // 7] gives filialId 5, while an empty or null list leaves 0, so GetFilter
                        // adds no filial condition.
                        if (filialsIds != null && filialsIds.Count() > 0) filialId = filialsIds[0];
                        break;
                    case "dateOpenedBegin":
                        beginDate = DtoUtils.RestoreDate(val);
                        break;
                    case "dateOpenedEnd":
                        endDate = DtoUtils.RestoreDate(val);
                        break;
                    case "chbNeedRecalc":
                        onlyNeedRecalcExchanges = DtoUtils.RestoreBoolValueWithDefault(val);
                        break;
                }
            }
            // A missing begin date becomes MinSystemDate, which GetFilter skips because its check
            // is strictly greater than MinSystemDate. A missing end date becomes MaxSystemDate,
            // which still passes GetFilter's end check and so adds an end condition.
            return
                GetFilter(
                    filialId,
                    beginDate != null ? beginDate.GetValueOrDefault() : DateTime2.MinSystemDate,
                    endDate != null ? endDate.GetValueOrDefault() : DateTime2.MaxSystemDate, filterString,
                    onlyNeedRecalcExchanges);
        }

        /// <summary>
        /// Builds the list filter. Each optional clause is prefixed with " and " only when
        /// AdditionalFilter already holds text, so the first clause present never starts with a
        /// separator. User-entered values travel as SqlParameters, and only the numeric filial id
        /// is concatenated into the text.
        /// </summary>
        public TaskFilter GetFilter(long filialId, DateTime beginDate, DateTime endDate, string filterString, bool onlyNeedRecalcExchanges)
        {
            var filter = CreateFilter();
            if (filialId > 0)
            {
                // Written without a separator because it is the first clause that can appear.
                filter.AdditionalFilter += " objectid_1 = " + filialId;
            }

            // The date range applies to openedTime. A date equal to MinSystemDate means no lower
            // bound.
            if (beginDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += $" openedTime >= @beginDate";
                filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (endDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += $" openedTime < @endDate";
                // The upper bound is exclusive and moved to midnight of the day after endDate. An
                // end date of 15:30 therefore still includes exchanges opened at 23:59 that same
                // day.
                filter.FilterParams.Add(new SqlParameter("@endDate", endDate.Date.AddDays(1)));
            }
            if (!string.IsNullOrEmpty(filterString))
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += $" (ownername like @filterString or employeename like @filterString)";
                // Wrapping the text in % makes it a substring match. The one parameter is
                // referenced twice, so the text can match either the owner name or the employee
                // name.
                filter.FilterParams.Add(new SqlParameter("@filterString", $"%{filterString}%"));
            }

            // Adds the clause only when the value is true; false does not filter for rows where
            // the flag is 0.
            if (onlyNeedRecalcExchanges)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += $" needRecalcOperationsExchange = 1";
            }
            // Newest exchanges come first because ids grow as exchanges are added.
            filter.OrderQuery = "order by id desc";
            filter.OrderColumnType = "bigint";
            return filter;
        }

        /// <summary>
        /// Locks every closed exchange of this filial and type whose closing time is at or before
        /// closedTime, not just the exchange with exchangeId. That id appears only in the log
        /// message. The SQL runs through TransactionHelper.InTransaction with the supplied
        /// transaction.
        /// </summary>
        public void LockOperationsExchangeItem(long userId, string userName, long exchangeId, long filialId, OperationsExchangeTypes type, DateTime closedTime, IDbTransaction transaction)
        {
            TransactionHelper.InTransaction((t) =>
               {
                   var now = DateTime.Now;
                   // The condition closedTime <> @minDate leaves out open exchanges, which carry
                   // MinSystemDate as their closing time (ReopenExchange writes the same value).
                   using (var command = new SqlCommand(
                       $"update {Config.TableName} set IsLocked = 1, LockedUser = @userName, LockedTime = @lockedTime where " +
                       $"ExchangeType = {(int)type} and objectid_1 = {filialId} and closedTime <> @minDate and closedTime <= @closedTime",
                       (SqlConnection)t.Connection, (SqlTransaction)t))
                   {
                       command.Parameters.AddWithValue("@closedTime", closedTime);
                       command.Parameters.AddWithValue("@userName", userName);
                       command.Parameters.AddWithValue("@lockedTime", DateTime.Now);
                       command.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                       command.ExecuteNonQuery();
                   }
               }, transaction);
            // The log entry is written after InTransaction returns, so it is not written when the
            // update throws.
            UserLogs.UserLogManager.Instance.AddMessageLog("Смена заблокирована: " + exchangeId,
                UserLogs.UserActionType.Action);
        }

        /// <summary>
        /// Unlocks only the row with this id. It clears LockedUser and resets LockedTime to
        /// MinSystemDate, the same value that marks an unset time elsewhere in this class.
        /// </summary>
        public void UnLockOperationsExchangeItem(long userId, string userName, long exchangeId, IDbTransaction transaction)
        {
            TransactionHelper.InTransaction((t) =>
               {
                   var now = DateTime.Now;
                   using (var command = new SqlCommand(
                       $"update {Config.TableName} set IsLocked = 0, LockedUser = '', LockedTime = @minDate where " +
                       $"id = {exchangeId}",
                       (SqlConnection)t.Connection, (SqlTransaction)t))
                   {
                       command.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                       command.ExecuteNonQuery();
                   }
               }, transaction);
            UserLogs.UserLogManager.Instance.AddMessageLog("Смена разблокирована: " + exchangeId,
                UserLogs.UserActionType.Action);
        }

        /// <summary>
        /// создание дефолтной операционной смены для филиала
        /// </summary>
        /// <param name="filialId"> код филиала</param>
        /// <param name="type">тип смены</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>дефолтная операционная смена</returns>
        public OperationsExchangeItem CreateDefaultExchangeForFilial(long filialId, OperationsExchangeTypes type, IDbTransaction transaction) => TransactionHelper.InTransaction((t) =>
        {
            // Opens at now minus one second and closes at now, so the default exchange ends up
            // closed and its closing time never falls before its opening time, a case that
            // CloseExchange rejects. ignoreLastExchange is true, so OpenExchange skips
            // GetLastOperationsExchangeItem. That method calls this one when a filial has no
            // exchanges, so skipping it keeps the two from calling each other.
            var now = DateTime.Now;
            var operationExchange = OpenExchange(filialId, now.AddSeconds(-1), type, -1, "XCore", "", true, transaction);
            CloseExchange(operationExchange.Id, now, -1, "XCore", "", transaction);
            return operationExchange;
        }, transaction);

        /// <summary>
        /// получить предыдущую операционную смену
        /// </summary>
        /// <param name="current"> текущая операционная смена</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>предыдущая операционная смена</returns>
        public OperationsExchangeItem GetPreviousOperationsExchange(OperationsExchangeItem current, [NotNull] IDbTransaction transaction)
        {
            // The lookup has to run inside the caller's transaction, so a null transaction is
            // rejected before any query is made.
            if (transaction == null) throw new ArgumentNullException("транзакция не задана");
            var filter = CreateFilter();
            // Same filial, lower id, same type, sorted by id descending, so the first row is the
            // nearest earlier exchange. For example, with ids 3, 7 and 12 and a current id of 12,
            // the result is 7.
            filter.AdditionalFilter += $" objectid_1 = {current.FilialId}";
            filter.AdditionalFilter += $" and id < {current.Id}";
            filter.AdditionalFilter += $" and ExchangeType = {(int)current.ExchangeType}";
            filter.OrderQuery = "order by id desc";
            filter.OrderColumnType = "bigint";
            var previous = GetByFilter(filter, transaction);
            // A null result from GetByFilter is passed on as null, as is an empty list through
            // FirstOrDefault.
            if (previous == null) return null;
            return previous.FirstOrDefault();
        }

        /// <summary>
        /// получить следующую операционную смену
        /// </summary>
        /// <param name="current">текущая операционная смена</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>следующая операционная смена</returns>
        public OperationsExchangeItem GetNextOperationsExchange(OperationsExchangeItem current, [NotNull] IDbTransaction transaction)
        {
            // ReopenExchange calls this to check that no later exchange exists for the same filial
            // and type.
            if (transaction == null) throw new ArgumentNullException("транзакция не задана");
            var filter = CreateFilter();
            filter.AdditionalFilter += $" objectid_1 = {current.FilialId}";
            filter.AdditionalFilter += $" and id > {current.Id}";
            filter.AdditionalFilter += $" and ExchangeType = {(int)current.ExchangeType}";
            // Ascending order makes the first row the nearest higher id.
            filter.OrderQuery = "order by id asc";
            filter.OrderColumnType = "bigint";
            var previous = GetByFilter(filter, transaction);
            return previous.FirstOrDefault();
        }

        /// <summary>
        /// Finds the exchange that covers a moment. It first takes the exchange opened most
        /// recently at or before time. If that exchange's closing time is at or after time, or the
        /// exchange is not closed, it is returned. Otherwise time falls after that exchange closed,
        /// and the next exchange by id is returned instead. It returns null when no exchange opened
        /// by time or when no next exchange exists.
        /// </summary>
        public OperationsExchangeItem GetOperationsExchangeByTime(long filialId, OperationsExchangeTypes type, DateTime time, IDbTransaction tran)
        {
            var queryString =
                 "select top(1) id from " + Config.TableName +
                $" where ExchangeType = {(int)type} and objectid_1 = {filialId} and openedTime <= @time " +
                 "order by openedTime desc";
            var exchangeId = 0L;
            using (var command = new SqlCommand(queryString, (SqlConnection)tran.Connection, (SqlTransaction)tran))
            {
                command.Parameters.AddWithValue("@time", time);
                using (var reader = command.ExecuteReader())
                {
                    // Only the first row is read. The break leaves the loop after one value.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            exchangeId = Convert.ToInt64(reader[0]);
                            break;
                        }
                    }
                }
            }
            // An id of 0 means the first query returned no row, so time is before every exchange
            // of this filial and type.
            if (0 >= exchangeId) return null;
            var item = new OperationsExchangeItem(exchangeId, tran);
            // For an open exchange the closing time is MinSystemDate, so this range test fails and
            // the state test below decides instead.
            if (item.OpenedTime <= time && item.ClosedTime >= time)
            {
                return item;
            }
            if (OperationsExchangeStates.Closed != item.ItemState)
            {
                return item;
            }
            // For example, A runs from 09:00 to 18:00 and B opens at 20:00. A time of 19:00 finds
            // A, fails both tests, and this query returns B.
            queryString =
                $"select top(1) id from {Config.TableName} where ExchangeType = {(int) type} and objectid_1 = {filialId} and id > {item.Id} " +
                "order by id asc";
            exchangeId = 0L;
            using (var command = new SqlCommand(queryString, (SqlConnection) tran.Connection, (SqlTransaction) tran))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            exchangeId = Convert.ToInt64(reader[0]);
                            break;
                        }
                    }
                }
            }
            if (0 >= exchangeId) return null;
            return new OperationsExchangeItem(exchangeId, tran);
        }

        /// <summary>
        /// Starts from sources that are neither blocked nor hidden in filters. The Operations type
        /// keeps all of them and the CashPoint type keeps only sources with UseInKassaOperations.
        /// Any other type throws. The inner source code is always removed.
        /// </summary>
        public List<SourceObject> GetAviableSourcesForOperationExchangeType(OperationsExchangeTypes type, IDbTransaction transaction)
        {
            var sources = SourcesManager.GetSources(transaction)
                .Where(x => !x.IsBlocked && !x.HideInFilters).ToList();
            if (type == OperationsExchangeTypes.Operations)
            {
            }
            else if (type == OperationsExchangeTypes.CashPoint)
            {
                sources = sources.Where(x => x.UseInKassaOperations).ToList();
            }
            else throw new Exception("тип операционной смены не поддерживается");
            return sources.Where(x => x.Code != SourcesManager.InnerSourceCode).ToList();
        }

        /// <summary>
        /// открытие операционной смены
        /// </summary>
        /// <param name="filialId"> код филиала</param>
        /// <param name="type">тип смены</param>
        /// <param name="openedTime">дата открытия</param>
        /// <param name="userId">код пользователя, открывающий операционную смену</param>
        /// <param name="userName">имя пользователя, открывающий операционную смену</param>
        /// <param name="ignoreLastExchange">игнорировать последнюю смену</param>
        /// <param name="transaction">транзакция</param>
        /// <returns></returns>
        public OperationsExchangeItem OpenExchange(long filialId, DateTime openedTime, OperationsExchangeTypes type,
            long userId, string userName, string ipAddress, bool ignoreLastExchange, [NotNull] IDbTransaction transaction)
        {
            // Opening writes the new row and moves money, so the transaction is required, and this
            // check runs before any query.
            if (transaction == null) throw new ArgumentNullException("транзакция не задана");
            OperationsExchangeItem lastOperationsExchange = null;
            // When ignoreLastExchange is true there is no previous exchange. Balances are then
            // taken from MinSystemDate and every DifferenceOpenedSum is 0.
            if (!ignoreLastExchange)
            {
                // If the filial has no exchange yet, this lookup creates and returns a closed
                // default exchange, so opening can continue.
                lastOperationsExchange = GetLastOperationsExchangeItem(filialId, type, transaction);
            }

            var movements = new List<KeyValuePair<SourceObject, decimal>>();
            // Opening is refused while the last exchange of this filial and type is still open.
            if (lastOperationsExchange != null)
            {
                if (lastOperationsExchange.ItemState != OperationsExchangeStates.Closed)
                {
                    throw new SimpleErrorMessageException("текущая операционная смена не закрыта");
                }
            }
            var vals = new List<SumInfo>();
            var sources = GetAviableSourcesForOperationExchangeType(type, transaction);
            // Keeps only the type's sources that are enabled for this filial. The same list is
            // used for balances and for attaching payments below.
            sources = sources.Where(x => x.IsEnableForFilial(filialId)).ToList();
            foreach (var source in sources)
            {
                var balanceDecimal = default(decimal);
                // The opening balance of each source is computed from the previous exchange's
                // closing time. GetBalance returns it as text, which is then converted to decimal.
                var balanceStr =
                    new PaymentItemsFactory().GetBalance(
                        lastOperationsExchange?.ClosedTime ?? DateTime2.MinSystemDate,
                        new List<long> { filialId }, null, source, MoneyDirection.Undefined, -1, null, transaction,
                        out var uncloseDaysExists);
                balanceDecimal = Convert.ToDecimal(balanceStr);
                var previousVal =
                    lastOperationsExchange?.ExchangeValues.FirstOrDefault(x => x.SourceCode == source.Code);
                vals.Add(new SumInfo
                {
                    SourceCode = source.Code,
                    SourceName = source.Title,
                    SourceOrder = source.SortIndex,
                    OpenedSum = balanceDecimal,
                    DifferenceOpenedSum = previousVal != null ? (balanceDecimal - previousVal.Balance) : 0
                });
                // Only positive balances of sources that have a linked source and the move flag
                // are queued. They are moved after the new exchange exists, so the movement falls
                // inside it.
                if (source.LinkedSourceId > 0 && source.MoveBalanceToLinkedSource && balanceDecimal > 0)
                {
                    movements.Add(new KeyValuePair<SourceObject, decimal>(source, balanceDecimal));
                }
            }
            // The new exchange keeps the previous exchange's closing time, or MinSystemDate when
            // there is none, as its PreviousClosedTime.
            var item = CreateOperationsExchangeItem(filialId, openedTime,
                lastOperationsExchange?.ClosedTime ?? DateTime2.MinSystemDate,
                type, userId, userName, vals, transaction);

            if (item == null) throw new SimpleErrorMessageException("ошибка создания элемента операционной смены");
            // Payments are attached in two passes. Sources that calculate their balance by filial
            // are queried with this exchange's filial, and the rest are queried with -1. Each pass
            // may rewrite Description from vals and save the item.
            var payments = new PaymentItemsFactory().GetFreedomPaysForExchange(item, item.FilialId, sources.Where(x => x.CalcBalanceByFilial).ToList(), transaction);
            AddingFreedomPaymentsToExchangeItem(item, vals, sources, payments, transaction);
            payments = new PaymentItemsFactory().GetFreedomPaysForExchange(item, -1, sources.Where(x => !x.CalcBalanceByFilial).ToList(), transaction);
            AddingFreedomPaymentsToExchangeItem(item, vals, sources, payments, transaction);
            // Each queued balance moves to the linked source within the same filial. Both the
            // source and its linked source must name a company, or an exception stops the opening.
            foreach (var pair in movements)
            {
                var source = pair.Key.LinkedSource;
                var moneyInfo = new MoneyMoveInfo();
                if (pair.Key.LinkedCompanyId <= 0)
                    throw new Exception("не указан код юридического лица свяазанного с источником " + pair.Key.Title ?? "");
                if (source.LinkedCompanyId <= 0)
                    throw new Exception("не указан код юридического лица свяазанного с источником " + source.Title ?? "");
                // The accounting date is one second after the opening time, so the movement
                // belongs to the new exchange and not to the previous one.
                moneyInfo.AccountingDate = openedTime.AddSeconds(1);
                moneyInfo.Description = "Перемещение средств между источниками: " + pair.Key.Title + " -> " + source.Title;
                moneyInfo.FromSource = pair.Key;
                moneyInfo.ToSource = source;
                moneyInfo.FromCompanyId = pair.Key.LinkedCompanyId;
                moneyInfo.ToCompanyId = source.LinkedCompanyId;
                moneyInfo.FromFilialId = filialId;
                moneyInfo.ToFilialId = filialId;
                // The decimal balance goes through double and is rounded to 2 decimals. For
                // example, 150.456 becomes 150.46.
                moneyInfo.Sum = Math.Round(Convert.ToDouble(pair.Value), 2);
                MoneyMove.Execute(userId, userName, moneyInfo, transaction);
            }

            // The log entry records the new exchange together with the opener's id, name and
            // address.
            UserLogs.UserLogManager.Instance.AddLogAction(UserLogs.UserEventTypes.UserAction, UserLogs.UserActionType.Create,
                "Открытие операционной смены", item, ipAddress, userId, userName, "", "", "", null);
            return item;
        }

        /// <summary>
        /// Attaches tasks to an exchange. When payments is empty nothing is written, and
        /// Description is not updated either.
        /// </summary>
        private void AddingFreedomPaymentsToExchangeItem(OperationsExchangeItem currentExchange, List<SumInfo> exchangeValues, List<SourceObject> sources, List<PayTask> payments, IDbTransaction transaction)
        {
            if (0 < payments.Count)
            {
                var filterPayments = new List<PayTask>();
                // Payments are grouped by SourceTypeId, and each key is resolved as a source code.
                // A group is kept only when that source exists and its ItemID is among the sources
                // passed in.
                var groups = payments.GroupBy(x => x.SourceTypeId);
                foreach (var group in groups)
                {
                    var source = SourcesManager.GetSourceByCode(group.Key);
                    if (source == null) continue;
                    if (sources.Count(x => x.ItemID == source.ItemID) <= 0) continue;
                    filterPayments.AddRange(group);
                }
                // The ids are updated in batches of at most 500 per statement, which keeps each IN
                // list bounded. For example, 1200 ids give three updates.
                var splittedPayments = CommonTools.SplitArray(filterPayments.Select(x => x.Id).ToList(), 500);
                foreach (var ids in splittedPayments)
                {
                    var setExId = "";
                    // The type of the exchange decides which a2_tasks column receives its id:
                    // Operations and CashPoint each have their own column, and any other type
                    // throws.
                    switch (currentExchange.ExchangeType)
                    {
                        case OperationsExchangeTypes.Operations:
                            setExId = "operationsExchangeId";
                            break;
                        case OperationsExchangeTypes.CashPoint:
                            setExId = "cachExchangeId";
                            break;
                        default: throw new Exception("тип операционной смены не поддерживается");
                    }
                    // Besides linking each task to this exchange, the update clears the task's
                    // needRecalcOperationsExchange flag in the same statement.
                    new SqlCommand(
                        $"update a2_tasks set {setExId} = " +
                        currentExchange.Id + ", needRecalcOperationsExchange=0 where id in (" +
                        string.Join(",", ids) + ")",
                        (SqlConnection)transaction.Connection)
                    { Transaction = (SqlTransaction)transaction }.ExecuteNonQuery();
                }

                // Description is rewritten from the opening sums passed in and then saved. A
                // failed save throws so that the caller's transaction does not go on with a
                // half-written exchange.
                currentExchange.Description = JsonConvert.SerializeObject(exchangeValues);
                if (!currentExchange.Update(transaction))
                {
                    throw new SimpleErrorMessageException("ошибка обновления объекта операционной смены");
                }
            }
        }

        /// <summary>
        /// закрытие операционной смены
        /// </summary>
        /// <param name="exchangeId">код смены</param>
        /// <param name="closedTime">время закрытия</param>
        /// <param name="userId">код пользователя, закрывающий операционную смену</param>
        /// <param name="userName">имя пользователя, закрывающий операционную смену</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>закрытая операционная смена</returns>
        public OperationsExchangeItem CloseExchange(long exchangeId, DateTime closedTime, long userId, string userName, string ipAddress, [NotNull] IDbTransaction transaction)
        {
            // Closing loads and writes the row, so the transaction is required, and this check
            // runs first.
            if (transaction == null) throw new ArgumentNullException("не задана транзакция");
            var item = GetById(exchangeId, transaction);
            if (item == null) throw new SimpleErrorMessageException("элемент операционной смены не найден");
            // Closing an exchange that is already closed is refused, so its recorded closing data
            // is never overwritten.
            if (item.ItemState == OperationsExchangeStates.Closed)
            {
                throw new SimpleErrorMessageException("операционная смена уже закрыта");
            }
            // A closing time equal to the opening time is allowed. Only a closing time earlier
            // than the opening time is rejected.
            if (item.OpenedTime > closedTime)
            {
                throw new Exception("время закрытия меньше времени открытия смены");
            }

            // The current values are computed while the exchange is still open and then stored
            // together with the closing fields in one Update.
            item.ExchangeValues = item.GetCurrentExchangeValues(transaction);

            item.ClosedTime = closedTime;
            item.ClosedUserId = userId;
            item.ClosedUserName = userName;
            if (!item.Update(transaction))
            {
                throw new SimpleErrorMessageException("ошибка обновления элемента операционной смены");
            }
            UserLogs.UserLogManager.Instance.AddLogAction(UserLogs.UserEventTypes.UserAction, UserLogs.UserActionType.Change,
                "Закрытие операционной смены", item, ipAddress, userId, userName, "", "", "", null);
            return item;
        }

        /// <summary>
        /// переоткрытие операционной смены
        /// </summary>
        /// <param name="exchangeId">код смены</param>
        /// <param name="userId">код пользователя, переоткрывающий операционную смену</param>
        /// <param name="userName">имя пользователя, переоткрывающий операционную смену</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>{OperationsExchangeItem} операционная смена с обновленными параметрами</returns>
        public OperationsExchangeItem ReopenExchange(long exchangeId, long userId, string userName, string ipAddress, [NotNull] IDbTransaction transaction)
        {
            // Reopening loads and writes the row, so the transaction is required, and this check
            // runs first.
            if (transaction == null) throw new ArgumentNullException("не задана транзакция");
            var item = GetById(exchangeId, transaction);
            if (item == null) throw new SimpleErrorMessageException("элемент операционной смены не найден");
            // Only the newest exchange of its filial and type can be reopened. Any exchange with a
            // higher id blocks it.
            if (GetNextOperationsExchange(item, transaction) != null)
            {
                throw new Exception("нельзя переоткрыть смену, т.к. уже существует новая созданная смена");
            }
            // These are the values an open exchange carries: MinSystemDate as the closing time, -1
            // as the user id and an empty name. The lock query and the range test in
            // GetOperationsExchangeByTime depend on them.
            item.ClosedTime = DateTime2.MinSystemDate;
            item.ClosedUserId = -1;
            item.ClosedUserName = "";
            if (!item.Update(transaction))
            {
                throw new SimpleErrorMessageException("ошибка обновления элемента операционной смены");
            }
            UserLogs.UserLogManager.Instance.AddLogAction(UserLogs.UserEventTypes.UserAction, UserLogs.UserActionType.Change,
                "Переоткрытие операционной смены", item, ipAddress, userId, userName , "", "", "", null);
            return item;
        }

        /// <summary>
        /// Decides whether an object tied to an exchange may be edited. The object's exchange must
        /// be the filial's last exchange of this type and it must be open. Below the Extended
        /// level, the accounting time must also be at or after the exchange's opening time. For
        /// example, with an exchange opened at 09:00, a basic user may edit at 10:00 but not at
        /// 08:00, while an Extended user may edit at either time.
        /// </summary>
        public bool CheckOperationsExchangeToEditObject(long currentObjectFilialId, long currentObjectExchangeId,
            OperationsExchangeTypes type,
            UserRoles.RoleModuleSettings.CommonPermitionLevels level, DateTime accountingTime, SqlTransaction tran)
        {
            var result = false;

            var lastOex = GetLastOperationsExchangeItem(currentObjectFilialId, type, tran);
            if (lastOex != null && lastOex.Id == currentObjectExchangeId &&
                lastOex.ItemState == OperationsExchangeStates.Opened)
            {
                if (level < UserRoles.RoleModuleSettings.CommonPermitionLevels.Extended)
                {
                    if (accountingTime >= lastOex.OpenedTime)
                    {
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
        /// Stores a new exchange. A null tran makes Add and the reload run without a transaction. A
        /// null vals list is stored as an empty JSON array.
        /// </summary>
        public OperationsExchangeItem CreateOperationsExchangeItem(long filialId, DateTime openedTime,
            DateTime previousClosedTime, OperationsExchangeTypes type, long userId, string userName, List<SumInfo> vals, IDbTransaction tran = null)
        {
            var item = new OperationsExchangeItem
            {
                FilialId = filialId,
                OpenedUserId = userId,
                OpenedUserName = userName,
                PreviousClosedTime = previousClosedTime,
                OpenedTime = openedTime,
                Description = JsonConvert.SerializeObject(vals ?? new List<SumInfo>()),
                ExchangeType = type
            };
            var result = false;
            if (tran == null) result = item.Add();
            else result = item.Add(tran);
            // A failed add throws with the item's LastError, so the caller learns why the row was
            // not stored.
            if (!result) throw new Exception("ошибка создания операционной смены: " + item.LastError);

            // The row is reloaded by its new id, so the returned object holds the values as stored
            // and not the in-memory copy.
            if (tran == null) item = new OperationsExchangeItem(item.Id);
            else item = new OperationsExchangeItem(item.Id, tran);
            if (!item.Loaded) throw new Exception("ошибка загрузки объекта операционной смены");
            return item;
        }

        /// <summary>
        /// Uses the same filial and date rules as GetFilter but adds no type filter, so exchanges
        /// of every type are returned. A null result becomes an empty list.
        /// </summary>
        public List<OperationsExchangeItem> GetOperationsExchangeItems(long filialId, DateTime beginDate,
            DateTime endDate, IDbTransaction transaction)
        {
            var filter = CreateFilter();
            if (filialId > 0)
            {
                filter.AdditionalFilter += " objectid_1 = " + filialId;
            }

            if (beginDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += " openedTime >= @beginDate";
                filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (endDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter)) filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += " openedTime < @endDate";
                filter.FilterParams.Add(new SqlParameter("@endDate", endDate.Date.AddDays(1)));
            }

            filter.OrderQuery = "order by id desc";
            filter.OrderColumnType = "bigint";

            var operationsExchangeItems = GetByFilter(filter, transaction)?.ToList();
            if (operationsExchangeItems == null) operationsExchangeItems = new List<OperationsExchangeItem>();
            return operationsExchangeItems;
        }

        /// <summary>
        /// Resolves the exchange for an accounting time. If the last exchange is closed and
        /// returnOnlyOpenedLastOperationExchange is false, it throws. When the last exchange opened
        /// after accountingTime, it returns the older exchange that covers that time, or the first
        /// exchange if the time is earlier than all of them. In that case an older exchange is
        /// marked for recalculation. Otherwise it returns the last exchange, or null when that
        /// exchange is closed and the flag is true.
        /// </summary>
        public OperationsExchangeItem GetCurrentOperationsExchange(long filialId, OperationsExchangeTypes type, DateTime accountingTime,
            bool returnOnlyOpenedLastOperationExchange, IDbTransaction tran, out bool needRecalcOperationsExchange)
        {
            needRecalcOperationsExchange = false;
            OperationsExchangeItem currentExchange = null;
            var lastOperationsExchangeItem = GetLastOperationsExchangeItem(filialId, type, (tran as SqlTransaction));
            // GetLastOperationsExchangeItem never returns an empty result for a filial without
            // exchanges, because it creates a closed default one.
            if (lastOperationsExchangeItem.ItemState == OperationsExchangeStates.Opened || returnOnlyOpenedLastOperationExchange)
            {
                if (lastOperationsExchangeItem.OpenedTime > accountingTime)
                {
                    var currentItem = GetOperationsExchangeByTime(filialId, type, accountingTime,
                        (tran as SqlTransaction));

                    if (currentItem != null)
                    {
                        currentExchange = currentItem;
                        // A past exchange other than the last one gets the recalculation flag. The
                        // out value becomes true only when this call newly sets the flag.
                        if (currentItem.Id != lastOperationsExchangeItem.Id)
                            SetRecalcFlagToOperationExchange(currentItem, tran, out needRecalcOperationsExchange);
                    }
                    else
                    {
                        // No exchange opened by accountingTime, so the filial's earliest exchange
                        // takes the entry.
                        currentItem = GetFirstOperationsExchangeItem(filialId, type, (tran as SqlTransaction));
                        if (currentItem == null) throw new Exception("ошибка получения первой операционной смены");
                        if (currentItem.Id != lastOperationsExchangeItem.Id)
                            SetRecalcFlagToOperationExchange(currentItem, tran, out needRecalcOperationsExchange);
                        currentExchange = currentItem;
                    }
                }
                else
                {
                    if (lastOperationsExchangeItem.ItemState == OperationsExchangeStates.Closed)
                    {
                        // This branch is reached with a closed last exchange only when the flag is
                        // true, and then the caller gets null.
                        currentExchange = returnOnlyOpenedLastOperationExchange ? null : lastOperationsExchangeItem;
                    }
                    else
                    {
                        currentExchange = lastOperationsExchangeItem;
                    }
                }
            }
            else
            {
                throw new Exception("текущая операционная смена закрыта");
            }
            return currentExchange;
        }

        /// <summary>
        /// Sets NeedRecalcOperationsExchange and saves it. If the flag is already set there is no
        /// write and the out value stays false. A failed save throws.
        /// </summary>
        void SetRecalcFlagToOperationExchange(OperationsExchangeItem oEx, IDbTransaction transaction,
                out bool needRecalcOperationsExchange)
        {
            needRecalcOperationsExchange = false;
            if (!oEx.NeedRecalcOperationsExchange)
            {
                oEx.NeedRecalcOperationsExchange = true;
                if (oEx.Update(transaction))
                {
                    needRecalcOperationsExchange = true;
                }
                else
                {
                    throw new Exception("ошибка обновления операционной смены");
                }
            }
        }

        /// <summary>
        /// проверка статуса операционной смены
        /// </summary>
        /// <param name="filialId"></param>
        /// <param name="type"></param>
        /// <param name="ignoreOperationExchange"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public OperationsExchangeItem GetOpenedOperationExchangeItem(long filialId, OperationsExchangeTypes type, bool ignoreOperationExchange, IDbTransaction tran)
        {
            // Returns the last exchange when it is open. Otherwise it returns null when
            // ignoreOperationExchange is true, or throws a message that names the filial from
            // FilialsBuffer. A filial with no exchanges receives a closed default exchange from
            // the lookup, so it takes the same closed path.
            OperationsExchangeItem operationExchange = null;
            var lastOperationsExchangeItem = GetLastOperationsExchangeItem(filialId, type, (tran as SqlTransaction));
            if (lastOperationsExchangeItem.ItemState == OperationsExchangeStates.Opened)
            {
                operationExchange = lastOperationsExchangeItem;
            }
            else
            {
                if (!ignoreOperationExchange)
                {
                    string exName = "";
                    // Types other than Operations and CashPoint leave the type word empty in the
                    // message.
                    switch (type)
                    {
                        case OperationsExchangeTypes.Operations : exName = "операционной"; break;
                        case OperationsExchangeTypes.CashPoint: exName = "кассовой"; break;
                    }
                    string message = "";
                    if (FilialsBuffer.ContainsKey(filialId))
                    {
                        message = string.Format("для филиала {0} (код: {1}) нет открытой {2} смены",
                                FilialsBuffer[filialId].Title, filialId, exName);
                    }
                    else
                    {
                        message = string.Format("проверка статуса операционной смены невозможна, так как филиал с кодом {0} не найден в конфигурации", filialId);
                    }
                    throw new Exception(message);
                }
            }
            return operationExchange;
        }

        /// <summary>
        /// Ascending id order puts the earliest exchange of this filial and type first. A null
        /// result from GetByFilter is turned into an exception.
        /// </summary>
        public OperationsExchangeItem GetFirstOperationsExchangeItem(long filialId, OperationsExchangeTypes type, IDbTransaction tran)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter += " objectid_1 = " + filialId;
            filter.AdditionalFilter += $" and ExchangeType = {(int)type}";
            filter.OrderQuery = "order by id asc";
            filter.OrderColumnType = "bigint";
            var oex = GetByFilter(filter, tran)?.ToList();
            if (oex == null) throw new Exception("ошибка получения списка операционных смен");
            return oex[0];
        }

        /// <summary>
        /// Returns the newest exchange of the filial and type. When there is none, a default
        /// exchange is created and returned, so the result is always a closed item or the filial's
        /// newest existing exchange.
        /// </summary>
        public OperationsExchangeItem GetLastOperationsExchangeItem(long filialId, OperationsExchangeTypes type, IDbTransaction tran)
        {
            var exchanges = GetLastOperationsExchangeItems(new List<long>{filialId}, type, tran);
            if (exchanges.Count > 0)
            {
                // The list is sorted by id descending, so FirstOrDefault with a matching filial
                // picks the highest id.
                return exchanges.FirstOrDefault(x => x.FilialId == filialId);
            }
            else
            {
                return CreateDefaultExchangeForFilial(filialId, type, tran);
            }
        }

        /// <summary>
        /// Returns every exchange of the given filials and type, newest first, and not just one per
        /// filial. A null or empty filial list is rejected with ArgumentException.
        /// </summary>
        public List<OperationsExchangeItem> GetLastOperationsExchangeItems(List<long> filialIds, OperationsExchangeTypes type, IDbTransaction tran)
        {
            if (filialIds == null) throw new ArgumentException("не задан список филиалов");
            if (filialIds.Count == 0) throw new ArgumentException("не задан список филиалов");
            var filter = CreateFilter();
            // A single filial uses equality, and several filials use an IN list of the numeric
            // ids.
            if (filialIds.Count == 1)
            {
                filter.AdditionalFilter += " objectid_1 = " + filialIds[0];
            }
            else
            {
                filter.AdditionalFilter += " objectid_1 in (" + string.Join(",", filialIds) + ")";
            }
            filter.AdditionalFilter += $" and ExchangeType = {(int)type}";
            filter.OrderQuery = "order by id desc";
            filter.OrderColumnType = "bigint";
            var operationsExchangeItems = GetByFilter(filter, tran)?.ToList();
            if (operationsExchangeItems == null) throw new Exception("ошибка получения списка операционных смен");
            return operationsExchangeItems;
        }

    }
}
