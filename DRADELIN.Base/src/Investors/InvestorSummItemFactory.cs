/*
 * Creates, loads, lists, saves and deletes investment-sum items stored under core table 19, and
 * returns them wrapped as InvestorSumm. Most methods do their work inside
 * TransactionHelper.InTransaction and accept an optional transaction. Nested calls receive the
 * delegate's transaction t, as when SaveInvestorSumm calls CreateInvestorSumm or GetById. A
 * failure to create, find, update or delete an item is thrown as an exception inside that
 * delegate. The two list methods query by the dogId and investorId fields and build one
 * InvestorSumm for each item returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using OBBELOR.Libs;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;

namespace DRADELIN.Base.Investors
{
    /// <summary>
    /// Предоставляет методы для работы с элементом ядра - суммами инвестирования
    /// </summary>
    public class InvestorSummItemFactory
    {
        /// <summary>
        /// Идентификатор сущности сумм инвестирования в ядре
        /// </summary>
        public const long TableIdConst = 19;

        /// <summary>
        /// Создает сумму инвестирования
        /// </summary>
        /// <returns></returns>
        public static InvestorSumm CreateInvestorSumm(IDbTransaction transaction = null)
        {
            InvestorSumm result = null;

            TransactionHelper.InTransaction(t =>
            {
                // A null result from AddCoreItem is raised as an exception instead of being
                // returned.
                var invItem = CoreValues.AddCoreItem(TableIdConst, 0, t) ??
                    throw new Exception("Ошибка создания суммы инвестирования.");

                result = new InvestorSumm(invItem);
            }, transaction);

            return result;
        }

        /// <summary>
        /// Удаляет сумму инвестирования
        /// </summary>
        /// <param name="id">Itemid суммы инвестирования</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static bool Delete(long id, IDbTransaction transaction = null)
        {
            // The method returns true whenever it finishes, because every failure below is thrown
            // rather than reported as false.
            TransactionHelper.InTransaction(t =>
            {
                // An unknown id is an error here, while GetById itself returns null for a missing
                // id.
                var invSumm = GetById(id, t) ??
                    throw new Exception($"не найден объект суммы инвестирования, код {id}");

                if (!invSumm.Delete(t))
                {
                    throw new Exception("не удалось удалить объект инвестированной суммы");
                }
            }, transaction);

            return true;
        }

        /// <summary>
        /// Получает объект суммы инвестирования по идентификатору объекта в ядре
        /// </summary>
        /// <param name="id">Идентификатор суммы инвестирования в ядре</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static InvestorSumm GetById(long id, IDbTransaction transaction = null)
        {
            InvestorSumm result = null;

            TransactionHelper.InTransaction(t =>
            {
                // Matches the single item whose ItemID equals id, and the result is null when none
                // exists.
                var invSummItem = new Query(ConfigSettings.DefaultLanguage, TableIdConst)
                { Transaction = t }.Condition(Item.ItemIDField, SearchSign.Equal, id).QueryItem();

                result = invSummItem != null ? new InvestorSumm(invSummItem) : null;
            }, transaction);

            return result;
        }

        /// <summary>
        /// Получает суммы инвестирования для договора
        /// </summary>
        /// <param name="dog"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static List<InvestorSumm> GetSummsForDog(BaseDogovor dog, IDbTransaction transaction)
        {
            Query invQuery = null;

            var result = new List<InvestorSumm>();

            // A contract without a parent gets only its own sums. Otherwise the query also
            // includes sums of every parent contract, so contract 10 with parents 7 and 3 queries
            // dogId in (10, 7, 3).
            if (dog.ParentContractId <= 0)
            {
                invQuery = new Query(ConfigSettings.DefaultLanguage, TableIdConst)
                    .Condition("dogId", dog.ID);
            }
            else
            {
                var itemIds = new List<long> { dog.ID };
                itemIds.AddRange(dog.ParentContractsIds);

                invQuery = new Query(ConfigSettings.DefaultLanguage, TableIdConst)
                    .Condition("dogId", SearchSign.In, itemIds.ToArray());
            }

            if (invQuery != null)
            {
                // This method does not use InTransaction, so the query runs on exactly the
                // transaction passed in, which may be null.
                invQuery.Transaction = transaction;

                foreach (var item in invQuery.QueryItems().Values)
                {
                    var inv = new InvestorSumm(item);
                    result.Add(inv);
                }
            }

            return result;
        }

        /// <summary>
        /// Получает суммы инвестирования для инвестора
        /// </summary>
        /// <param name="investorId">Идентификатор инвестора</param>
        /// <param name="summState">Состояние суммы инвестирования</param>
        /// <returns></returns>
        public static List<InvestorSumm> GetSummsForInvestor(long investorId, long summState)
        {
            var result = new List<InvestorSumm>();
            var invQuery = new Query(ConfigSettings.DefaultLanguage, TableIdConst)
                .Condition("investorId", investorId);

            // A negative summState means any state. For example, -1 returns every sum of the
            // investor, while 2 returns only the sums with state 2.
            if(summState >= 0)
            {
                invQuery.Condition("state", summState);
            }

            // This query runs without any transaction.
            foreach (var item in invQuery.QueryItems().Values)
            {
                var inv = new InvestorSumm(item);
                result.Add(inv);
            }

            return result;
        }

        /// <summary>
        /// Обновляет или создаёт сумму инвестирования
        /// </summary>
        /// <param name="summDto">Объект суммы инвестирования для отправки изменений на сервер</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static InvestorSumm SaveInvestorSumm(InvestorSummDto summDto, IDbTransaction transaction = null)
        {
            if (summDto == null)
            {
                // A null DTO is rejected before any transaction starts.
                throw new ArgumentNullException(nameof(summDto), "не передан объект");
            }

            InvestorSumm result = null;

            TransactionHelper.InTransaction(t =>
            {
                // An Id below zero creates a new item. Any other Id must already exist, or the
                // call throws.
                result = summDto.Id < 0 
                    ? CreateInvestorSumm(t) 
                    : GetById(summDto.Id, t) ??
                        throw new Exception($"не найден объект суммы инвестирования, код {summDto.Id}");

                // All six stored fields are overwritten from the DTO; SummPrev and NeedDelete are
                // not read here.
                result.DogovorId = summDto.DogovorId;
                result.SummState = summDto.SummState;
                result.PercentSumm = summDto.PercentSumm;
                result.CalculationId = summDto.CalculationId;
                result.InvestorId = summDto.InvestorId;
                result.Summ = summDto.Summ;

                // A failed Update throws, so the error is never returned as a result.
                if(!result.Update(t, null))
                {
                    throw new Exception("не удалось обновить объект инвестированной суммы");
                }
            }, transaction);

            return result;
        }
    }
}
