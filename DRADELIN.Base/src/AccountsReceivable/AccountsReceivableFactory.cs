/*
 * Persists accounts-receivable records and keeps the AccountsReceivableId link on contracts and
 * clients pointing at a suitable open record, meaning one in status New or InWork. CreateOrUpdate
 * picks Create or Update by Id. Both run inside TransactionHelper.InTransaction and call
 * UpdateCurrentLinkObjects, which compares the record's Prev* fields with its current state,
 * contract and client to decide which links to move. DeleteAccountsReceivable repoints links with
 * raw SQL before deleting. The GetPreviewOpen helpers supply the fallback: the most recent other
 * open record by AccountingDate. The remaining methods update SumT in bulk, close records whose
 * debt is repaid, and turn UI filter keys into a TaskFilter.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.KORM;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Events;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Dogovors;
using Tortalor.Aquilon2.Core;
using System.Data.SqlClient;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Base.AccountsReceivable
{
    /// <summary>
    /// Factory for AccountsReceivable records built on the task-object factory base; TryAdd,
    /// TryModify, GetById, GetByFilter and CreateFilter used below are not defined in this class.
    /// </summary>
    public class AccountsReceivableFactory : TaskBaseObjectFactory<AccountsReceivable>
    {
        protected override bool OnlyCreatedDefault => true;

        /// <summary>
        /// The name passed to the base matches the AccountsReceivable table that the raw SQL in
        /// this class queries directly.
        /// </summary>
        public AccountsReceivableFactory() : base("AccountsReceivable")
        {
            
        }

        /// <summary>
        /// Создает или освежает существующее делопроизводство
        /// </summary>
        /// <param name="accountsReceivable"></param>
        /// <param name="transaction"></param>
        public void CreateOrUpdate(AccountsReceivable accountsReceivable, IDbTransaction transaction = null)
        {
            // A null record is rejected before any transaction is opened.
            if (accountsReceivable == null)
            {
                throw new Exception("Не передан объект делопроизводства");
            }

            // An Id greater than zero means the record is already stored, so it is modified; an Id
            // of 0 or below routes to Create.
            if (accountsReceivable.Id > 0)
            {
                Update(accountsReceivable, transaction);
            }
            else
            {
                Create(accountsReceivable, transaction);
            }
        }

        /// <summary>
        /// Создает делопроизводство
        /// </summary>
        /// <param name="accountsReceivable"></param>
        /// <param name="transaction"></param>
        public void Create(AccountsReceivable accountsReceivable, IDbTransaction transaction = null)
        {
            if (accountsReceivable == null)
            {
                throw new Exception("Не передан объект для создания");
            }

            // Adding and relinking share one transaction t. TryAdd runs first because
            // UpdateCurrentLinkObjects writes accountsReceivable.Id into the contract and client
            // links. With isNew = true the relinking always passes its entry checks.
            TransactionHelper.InTransaction(t =>
            {
                if (!TryAdd(accountsReceivable, t))
                {
                    // A failed add throws, so the link update never runs for a record that was not
                    // stored.
                    throw new Exception("Не удалось создать делопроизводство " + accountsReceivable.AccountsReceivableStringNumber);
                }

                UpdateCurrentLinkObjects(accountsReceivable, true, t);
            }, transaction);
        }

        /// <summary>
        /// Обновляет делопроизводство
        /// </summary>
        /// <param name="accountsReceivable"></param>
        /// <param name="transaction"></param>
        public void Update(AccountsReceivable accountsReceivable, IDbTransaction transaction = null)
        {
            if (accountsReceivable == null)
            {
                throw new Exception("Не передан объект для обновления");
            }

            // Unlike Create, links are adjusted before TryModify, with isNew = false, so only a
            // change of state, contract or client triggers relinking. A failed modify throws after
            // the link writes were already issued on the same transaction.
            TransactionHelper.InTransaction(t =>
            {
                UpdateCurrentLinkObjects(accountsReceivable, false, t);

                if (!TryModify(accountsReceivable, t))
                {
                    throw new Exception("Не удалось обновить делопроизводство " + accountsReceivable.AccountsReceivableStringNumber);
                }
            }, transaction);
        }

        /// <summary>
        /// Обновляет связанные объекты (договор, клиент) обновляя привязку дел (текущие и предыдущие).
        /// </summary>
        /// <param name="accountsReceivable">Делопроизводство</param>
        /// <param name="isNew">Признак механизма создания нового делопроизводства</param>
        /// <param name="transaction">Транзакция</param>
        private void UpdateCurrentLinkObjects(AccountsReceivable accountsReceivable, bool isNew = false, IDbTransaction transaction = null)
        {
            // Requires a live transaction because every read and write below receives it; both
            // public callers pass the t from InTransaction.
            if (accountsReceivable == null || transaction == null)
            {
                throw new Exception("Метод не получил данные");
            }

            var contractFactory = new ContractItemsFactory();
            var clientFactory = new ClientItemsFactory();
            // A separate instance is used only to load, by Id, the record that a contract or
            // client currently points to.
            var arFactory = new AccountsReceivableFactory();

            // Проверка на првоедение транзакции
            if (isNew || (accountsReceivable.PrevState != accountsReceivable.Status ||
                          accountsReceivable.PrevContractId != accountsReceivable.AccountContractId ||
                          accountsReceivable.PrevClientId != accountsReceivable.AccountClientId))
            {
                #region Договор
                // Если у текущего делопроизводства был предыдущий договор и он отличается от текущего, то обновим его для 
                // предыдущего договора
                if (accountsReceivable.PrevContractId >= 0 && accountsReceivable.PrevContractId != accountsReceivable.AccountContractId)
                {
                    // Если был предыдущий договор, то необходимо заполнить ему новую ссылку на делопроизводство,
                    // если не найдено достойно связи закроем транзакцию
                    if (accountsReceivable.PrevContractId > 0)
                    {
                        // Everything below runs only when the record is new or its PrevState,
                        // PrevContractId or PrevClientId differs from Status, AccountContractId or
                        // AccountClientId. This block additionally requires the contract to have
                        // changed from a positive previous id.
                        var prevContract = contractFactory.GetById(accountsReceivable.PrevContractId, transaction);
                        // The old contract's link is reset to the latest other open record for
                        // that contract, or 0 when none exists, whether or not it pointed at this
                        // record. Example: contract moved from 10 to 12, and contract 10 has open
                        // records 5 (date d1) and 7 (date d2 > d1), so its link becomes 7.
                        prevContract.AccountsReceivableId = GetPreviewOpenAccountsReceivableForContract(prevContract.ID, accountsReceivable.Id, transaction);
                        // The contract row is saved through its DBItem on the same transaction; a
                        // false result aborts with an exception.
                        if (!prevContract.DBItem.Update(transaction))
                        {
                            throw new Exception("Не удалось обновить предыдущий договор " + prevContract.StringNumber + ", у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                        }
                    }
                   
                    
                    // если определен договор назначения, то переместим в него ссылку (если другого связанного дела нет) 
                    if (accountsReceivable.AccountContractId > 0)
                    {
                        // Если дело переходит в закрыто или создае, то заполним ссылку
                        if (accountsReceivable.PrevState == AccountReceivableStates.Finish && accountsReceivable.Status != AccountReceivableStates.Finish ||
                            accountsReceivable.PrevState == AccountReceivableStates.None)
                        {
                            // Получим текущий объет договора
                            var currentContract = contractFactory.GetById(accountsReceivable.AccountContractId, transaction);
                            // This point is reached only when the contract changed to a positive
                            // id and the record is reopening from Finish or had PrevState None. A
                            // missing target contract aborts instead of leaving the link unset.
                            if (currentContract == null)
                            {
                                throw new Exception("Не удалось получить текущий договор для обновления, ID: " +
                                            accountsReceivable.AccountContractId);
                            }
                            // Убевремся, что текущий договор бъет поставлен текущему делопроизодству, если нет, то получим предыдущее делопроизводство 
                            if (currentContract.AccountsReceivableId != accountsReceivable.Id)
                            {
                                // Loads the record the target contract links to now; a null result
                                // is treated below as no competing record.
                                var prevAR = arFactory.GetById(currentContract.AccountsReceivableId, transaction);
                                // Если у договора отсутвует делопроизодство или дата делопроизодства ранее текущей, то сменим делопроизодство, иначе  обновления не будет (лучшая по дате(текущая) уже выбрана ранее)
                                if (prevAR == null || (prevAR != null && prevAR.AccountingDate < accountsReceivable.AccountingDate))
                                {
                                    currentContract.AccountsReceivableId = accountsReceivable.Id;
                                    // Saves the reassigned link on the same transaction and aborts
                                    // on failure.
                                    if (!currentContract.DBItem.Update(transaction))
                                    {
                                        throw new Exception("Не удалось обновить текущий договор" + currentContract.StringNumber + ",у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion Договор

                #region Клиент

                // Если у текущего делопроизводства был предыдущий клинет, то обновим его для 
                // предыдущего клиента
                if (accountsReceivable.PrevClientId > 0)
                {
                    // The whole client region requires PrevClientId > 0. The old client is
                    // repointed when the client changed, or when Status is neither New nor InWork
                    // (for example Finish), because then this record no longer qualifies as that
                    // client's open record. Unlike the contract branch, this also runs when the
                    // client id did not change.
                    if (accountsReceivable.PrevClientId != accountsReceivable.AccountClientId || (accountsReceivable.Status != AccountReceivableStates.New && accountsReceivable.Status != AccountReceivableStates.InWork))
                    {
                    var prevClient = clientFactory.GetById(accountsReceivable.PrevClientId, transaction);
                    // Becomes the latest other open record for the client, or 0 when none exists.
                    prevClient.AccountsReceivableId = GetPreviewOpenAccountsReceivableForClient(prevClient.ID, accountsReceivable.Id, transaction);
                    if (!prevClient.DBItem.Update(transaction))
                    {
                        throw new Exception("Не удалось обновить предыдущего клиента " + prevClient.DisplayShortName + ",у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                    }
                    }
                    
                    // если определен клиент назначения, то переместим в него ссылку (если другого связанного дела нет) 
                    if (accountsReceivable.AccountClientId > 0)
                    {
                        // Если дело переходит в закрыто или создае, то заполним ссылку
                        if (accountsReceivable.PrevState == AccountReceivableStates.Finish && accountsReceivable.Status != AccountReceivableStates.Finish ||
                            accountsReceivable.PrevState == AccountReceivableStates.None)
                        {
                            // Получим текущий объет клиента
                            var currentClient = clientFactory.GetById(accountsReceivable.AccountClientId, transaction);
                            // Same rule as for the contract: reached on reopening from Finish or
                            // from PrevState None. Because it is nested under PrevClientId > 0, a
                            // record that never had a client reaches client linking only through
                            // the region below.
                            if (currentClient == null)
                            {
                                throw new Exception("Не удалось получить текуего клиента для обновления, ID: " +
                                            accountsReceivable.AccountClientId);
                            }
                            // Убевремся, что текущий клиент бъет поставлен текущему делопроизодству, если нет, то получим предыдущее делопроизводство 
                            if (currentClient.AccountsReceivableId != accountsReceivable.Id)
                            {
                                var prevAR = arFactory.GetById(currentClient.AccountsReceivableId, transaction);
                                // Если у клиета отсутвует делопроизодство или дата делопроизодства ранее текущей, то сменим делопроизодство, иначе  обновления не будет (лучшая по дате(текущая) уже выбрана ранее) 
                                if (prevAR == null || (prevAR != null && prevAR.AccountingDate < accountsReceivable.AccountingDate))
                                {
                                    currentClient.AccountsReceivableId = accountsReceivable.Id;
                                    if (!currentClient.DBItem.Update(transaction))
                                    {
                                        throw new Exception("Не удалось обновить текущего клиента " + currentClient.DisplayShortName + ",у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion Клиент

                #region Текущее дело для делопроизводства

                // Текущая модель
                // 1. Если завершено предыдущее дело и текущее не завершается, то в таком случае получим контракт и клиент, если их дела больше меньше текущего, установим ссылку на текущее дело 
                // 2. Если не завершено предыдущее дело и текущее завершается, то в таком случае получим контракт и клиент, если их дела не равны текущему, то получим последнее завершенное дело для установки ссылки на него.
                // Важно: AccountsReceivableId для договора и клиента обновляем ТОЛЬКО по условию даты создания дела более поздней или пути договор/клиент не определен даже для прошлых версий
                if ((((accountsReceivable.PrevClientId == 0) && (accountsReceivable.PrevContractId == 0) && (accountsReceivable.PrevState != AccountReceivableStates.None)) || isNew))
                {
                    // Runs for a new record, or for one whose PrevClientId and PrevContractId are
                    // both 0 while PrevState is set, which the contract and client regions above
                    // do not relink. Contract and client are loaded only when their ids are
                    // positive.
                    BaseDogovor currentContract = null;
                    if (accountsReceivable.AccountContractId > 0)
                    {
                        currentContract = contractFactory.GetById(accountsReceivable.AccountContractId, transaction);
                    }
                    
                    ClientInfo currentClient = null;
                    if (accountsReceivable.AccountClientId > 0)
                    {
                        currentClient = clientFactory.GetById(accountsReceivable.AccountClientId, transaction);
                    }

                    // The flags collect the decisions so that each object is written at most once,
                    // at the end.
                    var needUpdateClient = false;
                    var needUpdateDogovor = false;

                    // A missing client with a positive id aborts. A missing contract does not:
                    // currentContract stays null and is skipped by every branch below.
                    if (currentClient == null && accountsReceivable.AccountClientId > 0)
                    {
                        throw new Exception("Не удалось получить объекты для обновления, связанные с делопроизводством: " + accountsReceivable.AccountsReceivableStringNumber);
                    }

                    // Если текущее дело завершается, то для контракта и клиента, 
                    // связанных с ним, установим ссылку на предыдущее открытое дело
                    if (accountsReceivable.PrevState != AccountReceivableStates.Finish && accountsReceivable.Status == AccountReceivableStates.Finish)
                    {
                        // Меняем связное дело у контракта
                        if (currentContract != null && currentContract.AccountsReceivableId == accountsReceivable.Id)
                        {
                            // Finishing, meaning PrevState is not Finish and Status is Finish: a
                            // contract that pointed at this record falls back to its latest other
                            // open record, or 0. Contracts linked elsewhere are left alone.
                            currentContract.AccountsReceivableId = GetPreviewOpenAccountsReceivableForContract(currentContract.ID, accountsReceivable.Id, transaction);
                            needUpdateDogovor = true;
                        }
                        // Меняем связное дело у клиента

                        if (currentClient != null && currentClient.AccountsReceivableId == accountsReceivable.Id)
                        {
                            // The same fallback applies to the client when it pointed at this
                            // record.
                            currentClient.AccountsReceivableId = GetPreviewOpenAccountsReceivableForClient(currentClient.ID, accountsReceivable.Id, transaction);
                            needUpdateClient = true;
                        }
                    }
                    // Если дело переоткрывается или создается, то для контракта и клиента 
                    // установим ссылку на текущее дело, если их дело раньше текущего
                    else if ((( accountsReceivable.PrevState == AccountReceivableStates.Finish &&  accountsReceivable.Status != AccountReceivableStates.Finish) || (isNew)))
                    {
                        // Если дело не связанно с контрактом или дата дела новее текущей, то установим значение
                        if (currentContract != null && currentContract.AccountsReceivableId != accountsReceivable.Id)
                        {
                            // Reopening from Finish or creating: the contract is only considered
                            // when it links to another record, and prevAR is that record.
                            var prevAR = arFactory.GetById(currentContract.AccountsReceivableId, transaction);
                            // Если у договора отсутвует делопроизодство или дата делопроизодства ранее текущей, то сменим делопроизодство, иначе  обновления не будет (лучшая по дате(текущая) уже выбрана ранее)
                            if (prevAR == null || (prevAR != null && prevAR.AccountingDate < accountsReceivable.AccountingDate))
                            {
                                currentContract.AccountsReceivableId = accountsReceivable.Id;
                                needUpdateDogovor = true;
                            }
                        }

                        // Если дело не связанно с клиентом или дата дела новее текущей, то установим значение
                        if (currentClient != null)
                        {
                            // The client is checked without a test for linking elsewhere. If it
                            // already links to this record, prevAR is the stored copy of this
                            // record, and the link changes only if that copy's AccountingDate is
                            // earlier than the in-memory one.
                            var prevAR = arFactory.GetById(currentClient.AccountsReceivableId, transaction);
                            // Если у клиета отсутвует делопроизодство или дата делопроизодства ранее текущей, то сменим делопроизодство, иначе  обновления не будет (лучшая по дате(текущая) уже выбрана ранее)
                            if (prevAR == null || (prevAR != null && prevAR.AccountingDate < accountsReceivable.AccountingDate))
                            {
                                currentClient.AccountsReceivableId = accountsReceivable.Id;
                                needUpdateClient = true;
                            }
                        }
                    }

                    // Обновляем связное дело у контракта
                    if ( needUpdateDogovor)
                    {
                        // currentContract is non-null here, because needUpdateDogovor is set only
                        // after a non-null check.
                        if (!currentContract.DBItem.Update(transaction))
                        {
                            throw new Exception("Не удалось обновить текущий договор " + currentContract.StringNumber + ",у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                        }
                    }
                    // Обновляем связное дело у клиента
                    if (needUpdateClient && currentClient != null)
                    {
                        // Saves the client only when a branch above changed its link.
                        if (!currentClient.DBItem.Update(transaction))
                        {
                            throw new Exception("Не удалось обновить текущего клиента " + currentClient.DisplayShortName + ",у делопроизводства: " + accountsReceivable.AccountsReceivableStringNumber);
                        }
                    }
                }
                #endregion Текущее дело для делопроизводства
            }
        }

        /// <summary>
        /// Удаляет делопроизводство, при связности его с договором, пересматриает его связной объект
        /// Пересматривает связные дела договоров и заказчиков, если данное дело является связным, ставит связью предидущее дело, если оно отсутствует, то обнуляет связанную ссылку
        /// </summary>
        /// <param name="accountsReceivable">Объект делопроизодства</param>
        /// <param name="transaction">Транзакция</param>
        public void DeleteAccountsReceivable(AccountsReceivable accountsReceivable, IDbTransaction transaction = null)
        {
            if (accountsReceivable == null)
            {
                throw new Exception("Не передан объект для удаления");
            }

            // The script and the delete both run on t, with the links rewritten before the record
            // is removed.
            TransactionHelper.InTransaction(t =>
            {
                #region SQL скрипт

                // These property ids pick the link columns in the generic items tables:
                // property_1_{id} of items_16 on the contract side and items_15 on the client
                // side, as the script below uses them.
                long propertyIdDogovorLink =  (CoreValues.GetPropertyId(16, "AccountsReceivableId"));
                long propertyIdClientLink = (CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "AccountsReceivableId"));


                // For both the client and the contract, the script finds the newest other record
                // in status New or InWork by AccountingDate (0 when none). It writes that id only
                // into the row whose link equals this record's Id, so objects pointing elsewhere
                // are untouched. Example: the contract links to 9 (this record) and the other open
                // records are 4 and 6, with 6 newest, so the link becomes 6; with no others it
                // becomes 0.
                var updateDealLink = $@"DECLARE 
                                @clientId bigint = {accountsReceivable.AccountClientId},
                                @contractId bigint = {accountsReceivable.AccountContractId},
                                @currentAccountReceivableId bigint = {accountsReceivable.Id},
                                @prevAccountReceivableForClient bigint = -1,
                                @prevAccountReceivableForContract bigint = -1;

                                -- Получам код текущего дела для клиента (предыдущее)
                                SET @prevAccountReceivableForClient = ISNULL((SELECT TOP(1) id 
											                                FROM AccountsReceivable
											                                WHERE id != @currentAccountReceivableId 
												                                AND AccountClientId = @clientId 
												                                AND AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })})
											                                ORDER BY AccountingDate DESC), 0);
                                -- Получаем код текущего дела для договора (предыдущее)
                                SET @prevAccountReceivableForContract = ISNULL((SELECT TOP(1) id 
											                                FROM AccountsReceivable
											                                WHERE id != @currentAccountReceivableId 
												                                AND AccountContractId = @contractId 
												                                AND AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })})
											                                ORDER BY AccountingDate DESC), 0);

                                -- Для договора устанавливаем текущиее дело
                                update items_16 set property_1_{propertyIdDogovorLink} = 
                                CASE 
	                                WHEN @prevAccountReceivableForContract > 0 
	                                THEN @prevAccountReceivableForContract 
	                                ELSE 0 
                                END 
                                where property_1_{propertyIdDogovorLink} = @currentAccountReceivableId and Id = @contractId;

                                -- Для клиента устанавливаем текущее дело
                                update items_15 set property_1_{propertyIdClientLink} = 
                                CASE 
	                                WHEN @prevAccountReceivableForClient > 0 
	                                THEN @prevAccountReceivableForClient 
	                                ELSE 0 
                                END 
                                where property_1_{propertyIdClientLink} = @currentAccountReceivableId and Id = @clientId;";
                #endregion SQL скрипт

                // The command reuses t's connection and casts t to SqlTransaction, so the
                // transaction must belong to a SQL Server connection.
                var cmdLink = new SqlCommand(updateDealLink, t.Connection as SqlConnection, (SqlTransaction)t);
                cmdLink.ExecuteNonQuery();
                
                // Deletion follows the link rewrite, and a false result throws inside the same
                // transaction.
                if (!accountsReceivable.DeleteTask((SqlTransaction)t))
                {
                    throw new Exception("Не удалось удалить делопроизводство " + accountsReceivable.AccountsReceivableStringNumber);
                }
            }, transaction);
        }

        /// <summary>
        /// Устанавливает значение ОСТАТКА ИД для дел вообще кроме закрытых или отмененных
        /// </summary>
        /// <param name="contractId">Код договора</param>
        /// <param name="sumT">Сумма задложенности ТЕКУЩАЯ</param>
        /// <param name="transaction"></param>
        public void SetSumTForAccountsReceivableWithContract(long contractId, decimal sumT = 0, IDbTransaction transaction = null)
        {
            // The contract id must be positive and the amount non-negative; 0 is accepted and is
            // the default.
            if (contractId <= 0)
            {
                throw new Exception("Не передан код договора");
            }
            if (sumT < 0)
            {
                throw new Exception("Передано некорректное значение суммы текущей задолженности по договору");
            }
            TransactionHelper.InTransaction(t =>
            {
                #region SQL скрипт

                // Sets SumT only on this contract's open records (New or InWork) that have
                // IsSyncSumDebit = 1, so finished records keep their amount. The amount is passed
                // as a parameter, while the contract id and status codes are interpolated as
                // numbers.
                var updateSumT = $@"UPDATE AccountsReceivable SET SumT = @sumT 
                                WHERE AccountContractId = {contractId} 
	                                AND AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })}) 
	                                AND IsSyncSumDebit = 1;";
                #endregion SQL скрипт

                var cmdLink = new SqlCommand(updateSumT, t.Connection as SqlConnection, (SqlTransaction)t);
                cmdLink.Parameters.AddWithValue("@sumT", sumT);
                cmdLink.ExecuteNonQuery();
            }, transaction);
        }

        /// <summary>
        /// Закрывает дела при погашении долга у договора
        /// </summary>
        /// <param name="contractId">Код договора</param>
        /// <param name="transaction">Транзкация</param>
        public void AutoCloseAccountReceivableWithContract(long contractId, IDbTransaction transaction = null)
        {
            if (contractId <= 0)
            {
                throw new Exception("Не передан код договора");
            }

            TransactionHelper.InTransaction(t =>
            {
                #region SQL скрипт

                var filter = CreateFilter();
                // Appends to the filter from CreateFilter: open records of the contract that have
                // IsFinishedWhenDebitComplete = 1.
                filter.AdditionalFilter +=  $@"AccountContractId = {contractId} 
	                                AND AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })})  
                                    AND IsFinishedWhenDebitComplete = 1";
                #endregion SQL скрипт

                // Each matching record first gets an event with the closing message, then is
                // closed with SumT 0, status Finish and completion Success.
                foreach (var item in GetByFilter(filter, t))
                {
                    //Добавляем комментарий 
                    var message = "Произведено автоматическое закрытие дела в связи с погашение долга по договору " + item.AccountContractStringNumber;
                    var im = new ImagesMessage { MessageText = message };

                    Exception exception;
                    // The event is stored through EventsFactory on t, with the message serialized
                    // as a JSON ImagesMessage and stamped with DateTime.Now. A failure arrives
                    // through the out parameter and is rethrown, which stops the loop.
                    EventsFactory.AddEvent(0, item.BaseObjectType, item.BaseObjectId, EventSlaveObjectType.JSonImagesMessage, "", "", JsonConvert.SerializeObject(im), DateTime.Now, out exception, t);
                    if (exception != null)
                    {
                        throw exception;
                    }
                    
                    item.SumT = 0;
                    item.Status = AccountReceivableStates.Finish;
                    item.StatusCompletion = AccountsReceivableCompletionStatuses.Success;
                    // Uses the record's own Update, not this factory's Update, so
                    // UpdateCurrentLinkObjects is not called from here and contract and client
                    // links are not rewritten by this method.
                    if (!item.Update(t))
                    {
                        throw new Exception("Не удалось обновить дело, ID: " + item.Id);
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Возвратит код последнего открытого делопроизодства (не закрытое) для конкретного договора
        /// </summary>
        /// <param name="contractId">Код договора</param>
        /// <param name="currentAccountsReceivableId">Код делопроизодства, которое исключаем из выборки</param>
        /// <param name="transaction">Транзакция</param>
        public long GetPreviewOpenAccountsReceivableForContract(long contractId, long currentAccountsReceivableId, IDbTransaction transaction)
        {
            long result = 0;
            // Returns 0 when contractId or the excluded id is 0, when no transaction is given, or
            // when no other open record exists.
            if (contractId != 0 && currentAccountsReceivableId != 0 && transaction != null)
            {
                var filter = CreateFilter();
                filter.AdditionalFilter = $@"AccountContractId = {contractId} AND
                    id != {currentAccountsReceivableId} AND
                    AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })})";
                // All open records of the contract except the excluded one are loaded and ordered
                // in memory by AccountingDate, newest first. The first one wins, the same choice
                // the delete script makes with TOP(1). Example: record 4 (date d1) and record 6
                // (date d2 > d1) give 6.
                var ar = GetByFilter(filter, transaction).OrderByDescending(x => x.AccountingDate).FirstOrDefault();
                if (ar != null)
                {
                    result = ar.Id;
                }
            }
            return result;
        }

        /// <summary>
        /// Возвратит код последнего открытого делопроизодства (не закрытое) для конкретного клиента
        /// </summary>
        /// <param name="clientId">Код клиента</param>
        /// <param name="currentAccountsReceivableId">Код делопроизодства, которое исключаем из выборки</param>
        /// <param name="transaction">Транзакция</param>
        public long GetPreviewOpenAccountsReceivableForClient(long clientId, long currentAccountsReceivableId, IDbTransaction transaction)
        {
            long result = 0;
            // Mirrors the contract version: 0 for a zero client id, a zero excluded id, a missing
            // transaction, or no other open record.
            if (clientId != 0 && currentAccountsReceivableId != 0 && transaction != null)
            {
                var filter = CreateFilter();
                filter.AdditionalFilter = $@"AccountClientId = {clientId} AND
                    id != {currentAccountsReceivableId} AND
                    AccountReceivableStatus in ({string.Join(",", new List<long> { (long)AccountReceivableStates.New, (long)AccountReceivableStates.InWork })})";

                // The newest other open record of the client by AccountingDate wins.
                var ar = GetByFilter(filter, transaction).OrderByDescending(x => x.AccountingDate).FirstOrDefault();
                if (ar != null)
                {
                    result = ar.Id;
                }
            }
            return result;
        }

        public override object RestoreCollectionFilter(string moduleId,
            List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies,
             long currentUserId, List<String> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize,
            string sortProperty, SortModes orderDirection)
        {
            // Each default means no condition: empty text, null collections and dates, and deal
            // type 0.
            var text = "";
            List<long> filialIds = null;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            DateTime? dtRemindStart = null;
            DateTime? dtRemindFinish = null;
            DateTime? dtLastAtivityFrom = null;
            DateTime? dtLastActivityTo = null;
            IEnumerable<long> stateIds = null;
            long dealType = 0;
            List<string> flags = null;
            // Each known key fills one GetFilter argument through the DtoUtils decoders; unknown
            // keys are ignored.
            foreach (var key in filter.Keys)
            {
                var value = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        text = value;
                        break;
                    case "ddlCheckedFilials":
                        filialIds = DtoUtils.RestoreFilials(value, aviableUserFilials, currentUserFilial);
                        break;
                    case "dateFrom":
                        dateFrom = DtoUtils.RestoreDate(value);
                        break;
                    case "dateTo":
                        dateTo = DtoUtils.RestoreDate(value);
                        break;
                    case "ddlDeloState":
                        stateIds = DtoUtils.RestoreLongCollection(value);
                        break;
                    case "ddlRequestTypes":
                        // A null deal type becomes 0, which GetFilter treats as no type condition.
                        dealType = DtoUtils.RestoreLongValue(value) ?? 0;
                        break;
                    case "dtRemindStart":
                        dtRemindStart = DtoUtils.RestoreDate(value);
                        break;
                    case "dtRemindFinish":
                        dtRemindFinish = DtoUtils.RestoreDate(value);
                        break;
                    case "ddlFlags":
                        flags = DtoUtils.RestoreFlags(value);
                        break;
                    case "dtLastAtivityFrom":
                        dtLastAtivityFrom = DtoUtils.RestoreDate(value);
                        break;
                    case "dtLastActivityTo":
                        dtLastActivityTo = DtoUtils.RestoreDate(value);
                        break;
                }
            }

            // Returns the TaskFilter built from the collected values.
            return GetFilter(text, dealType, stateIds, dateFrom, dateTo, dtRemindStart, dtRemindFinish, flags, dtLastAtivityFrom, dtLastActivityTo, filialIds);
        }

        /// <summary>
        /// Фильтр по сториджу
        /// </summary>
        /// <param name="text"></param>
        /// <param name="dealTypeId"></param>
            /// <param name="stateIds"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="dtRemindStart"></param>
        /// <param name="dtRemindFinish"></param>
        /// <param name="flags"></param>
        /// <param name="dtLastAtivityFrom"></param>
        /// <param name="dtLastActivityTo"></param>
        /// <param name="filialIds"></param>
        /// <returns></returns>
        public TaskFilter GetFilter(string text, long dealTypeId = 0, IEnumerable<long> stateIds = default(IEnumerable<long>), DateTime? dateFrom = default(DateTime?), DateTime? dateTo = default(DateTime?), DateTime? dtRemindStart = default(DateTime?), DateTime? dtRemindFinish = default(DateTime?), List<string> flags = default(List<string>), DateTime? dtLastAtivityFrom = default(DateTime?), DateTime? dtLastActivityTo = default(DateTime?), List<long> filialIds = null)
        {
            // Conditions are concatenated into AdditionalFilter as SQL text, and every condition
            // after the first is joined with " and ". Dates and flags go in as SqlParameters.
            var filter = CreateFilter();


            var textCondition = new StringBuilder();
            // AppendFilter receives the free text, Conditions.Like, the name "text" and the
            // columns to search. Whatever it writes into textCondition becomes the first
            // condition.
            AppendFilter(filter, textCondition, text, null, Conditions.Like, "text",
                "id", "Sum", "AccountClientFIO", "AccountContractStringNumber", "LastChangeUserName", "ExecutorUserName", "resultcomment");

            filter.AdditionalFilter += textCondition.ToString();

            // A deal type of 0 or below adds nothing.
            if (dealTypeId > 0)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += $"DealTypeId = {dealTypeId}";
            }

            if (stateIds != null && stateIds.Any())
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }
                // State ids are joined as numbers into an IN list; a null or empty collection adds
                // nothing.
                filter.AdditionalFilter += "AccountReceivableStatus in (" + string.Join(",", stateIds) + ")";
            }

            // A date is applied only when it is later than DateTime2.MinSystemDate. The lower
            // bound also excludes rows whose AccountingDate equals that minimum.
            if (dateFrom.HasValue && dateFrom > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += "AccountingDate >= @dateFrom AND AccountingDate > @dateMin";
                filter.FilterParams.Add(new SqlParameter("@dateFrom", dateFrom.Value));
                filter.FilterParams.Add(new SqlParameter("@dateMin", DateTime2.MinSystemDate));

            }

            // Inclusive upper bound on AccountingDate.
            if (dateTo.HasValue && dateTo > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += "AccountingDate <= @dateTo";
                filter.FilterParams.Add(new SqlParameter("@dateTo", dateTo.Value));

            }

            // Inclusive lower bound on the reminder time.
            if (dtRemindStart.HasValue && dtRemindStart > DateTime2.MinSystemDate)
            {

                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                filter.AdditionalFilter += "FeedBackReminderTime >= @dtRemindStart";
                filter.FilterParams.Add(new SqlParameter("@dtRemindStart", dtRemindStart.Value));

            }

            // Inclusive upper bound that also excludes rows whose FeedBackReminderTime equals the
            // minimum system date.
            if (dtRemindFinish.HasValue && dtRemindFinish > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                filter.AdditionalFilter += "FeedBackReminderTime <= @dtRemindFinish AND FeedBackReminderTime > @dtRemindMin";
                filter.FilterParams.Add(new SqlParameter("@dtRemindFinish", dtRemindFinish.Value));
                filter.FilterParams.Add(new SqlParameter("@dtRemindMin", DateTime2.MinSystemDate));

            }

            // The flags form one parenthesised group. A single empty entry selects rows with an
            // empty flags column. Otherwise each entry becomes its own parameter in a LIKE
            // pattern, and the patterns are joined with OR. Example: ["5","7"] gives (flags LIKE
            // '%TemplateId":' + @flag0 + '%' OR flags LIKE '%TemplateId":' + @flag1 + '%').
            if (flags != null && flags.Count > 0)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and (";
                }
                else
                {
                    filter.AdditionalFilter += "(";
                }
                if (flags.Count == 1 && string.IsNullOrEmpty(flags[0]))
                {
                    filter.AdditionalFilter += "flags = ''";
                }
                else
                {
                    var flagIndex = 0;
                    foreach (var flag in flags)
                    {
                        var flagParam = "@flag" + flagIndex++;
                        filter.FilterParams.Add(new SqlParameter(flagParam, (object)flag ?? DBNull.Value));
                        // An entry equal in value to the list's last item gets no trailing OR.
                        if (flags.Last() == flag)
                        {
                            filter.AdditionalFilter += "flags LIKE '%TemplateId\":' + " + flagParam + " + '%'";
                        }
                        else
                        {
                            filter.AdditionalFilter += "flags LIKE '%TemplateId\":' + " + flagParam + " + '%' OR ";
                        }
                    }
                }
                filter.AdditionalFilter += ")";
            }

            // Inclusive lower bound on LastChangedDate.
            if (dtLastAtivityFrom.HasValue && dtLastAtivityFrom > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                filter.AdditionalFilter += "LastChangedDate >= @dtLastAtivityFrom";
                filter.FilterParams.Add(new SqlParameter("@dtLastAtivityFrom", dtLastAtivityFrom.Value));

            }

            // Inclusive upper bound on LastChangedDate that also excludes rows at the minimum
            // system date.
            if (dtLastActivityTo.HasValue && dtLastActivityTo > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }

                filter.AdditionalFilter += "LastChangedDate <= @dtLastActivityTo AND LastChangedDate > @dtLastActivityMin";
                filter.FilterParams.Add(new SqlParameter("@dtLastActivityTo", dtLastActivityTo.Value));
                filter.FilterParams.Add(new SqlParameter("@dtLastActivityMin", DateTime2.MinSystemDate));

            }

            // Non-positive filial ids are dropped; if none remain, no filial condition is added.
            var curFilials = filialIds?.Where(x => x > 0).ToList();
            if (curFilials != null && curFilials.Count > 0)
            {
                if (filter.AdditionalFilter != "")
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += "FilialId in (" + string.Join(",", curFilials) + ")";
            }

            return filter;
        }

    }
}
