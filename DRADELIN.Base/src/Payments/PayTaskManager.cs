/*
 * Collapses a sequence of payment tasks so that every payment tied to an operation is replaced by
 * that operation's single aggregate payment, while payments with no operation pass through
 * unchanged. MergePaysAndOperationsIn loads the operations itself, in batches, inside the given
 * transaction. MergePaysAndOperationsNotIn uses an operation list the caller has already loaded.
 * Both methods keep the input order by first occurrence. Both throw SimpleErrorMessageException
 * listing "payId:operationId" pairs when a referenced operation cannot be found.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentRequests;
using OBBELOR.Libs;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.Utils.Exceptions;
using Newtonsoft.Json;
using DRADELIN.Base.Payments.Processor;

namespace DRADELIN.Base.Payments
{
    public static class PayTaskManager
    {
        /// <summary>
        /// Builds a map from each positive operation id to the id of the first pay that references
        /// it, then queries those operations 200 ids at a time.
        /// </summary>
        public static List<PayTask> MergePaysAndOperationsIn(IEnumerable<PayTask> pays, IDbTransaction tran)
        {
            // Because KVPEC compares only keys, Distinct keeps the first pair per operation id, so
            // ToDictionary cannot hit a duplicate key. For example, pays 11→5, 12→5 and 13→7 give
            // {5:11, 7:13}.
            var aggregatePayments = pays.Select(p => new KeyValuePair<long, long>(p.PaymentOperationId, p.Id)).Where(p => 0 < p.Key).Distinct(new KVPEC()).ToDictionary(p => p.Key, p => p.Value);
            var operationsArray = new Operation[aggregatePayments.Count];
            var missingOperations = new Dictionary<long, long>();
            // With 450 ids the batches start at 0, 200 and 400 and hold 200, 200 and 50 keys; each
            // batch is copied into operationsArray at its own offset i.
            for (int i = 0; i < aggregatePayments.Count; i += 200)
            {
                var subKeys = aggregatePayments.Keys.Skip(i).Take(200).ToList();
                var aggrPaysFilter = new OperationItemsFactory().GetOperationsInFilter(subKeys);
                var operations = new OperationItemsFactory().GetByFilter(aggrPaysFilter, tran).ToArray();
                // A count mismatch means some ids returned no operation; their pay ids are
                // recorded and that batch is not copied, which leaves null slots in the array.
                if (operations.Length != subKeys.Count)
                {
                    foreach (var oid in subKeys.Except(operations.Select(o => o.Id)))
                    {
                        missingOperations.Add(oid, aggregatePayments[oid]);
                    }
                }
                else Array.Copy(operations, 0, operationsArray, i, operations.Length);
            }
            // The throw happens before operationsArray is turned into a dictionary, so that step
            // only sees fully filled batches.
            if (0 < missingOperations.Count)
            {
                throw new SimpleErrorMessageException($"Ошибка склейки операций, передайте этот список представителю вендора ПО:\n" +
                    $"{string.Join(", ", missingOperations.Select(p => string.Format("{0}:{1}", p.Value, p.Key)))}\n");
            }
            var operationIds = operationsArray.ToDictionary(o => o.Id, o => o);
            var result = new List<PayTask>();
            var inList = new List<long>(aggregatePayments.Count);
            // With pays referencing operations 0, 5, 5 and 7, the result is pay(0), aggregate(5)
            // and aggregate(7); inList stops a second aggregate for 5.
            foreach (var pay in pays)
            {
                var oid = pay.PaymentOperationId;
                if (0 >= oid) result.Add(pay);
                else if (!inList.Contains(oid))
                {
                    result.Add(operationIds[oid].AggregatePayment);
                    inList.Add(oid);
                }
            }
            return result;
        }

        /// <summary>
        /// Same merge as MergePaysAndOperationsIn, but it looks up operations in the supplied list
        /// and needs no database access.
        /// </summary>
        public static List<PayTask> MergePaysAndOperationsNotIn(IEnumerable<PayTask> pays, IEnumerable<Operation> operationsList)
        {
            var operationIds = operationsList.ToDictionary(o => o.Id, o => o);
            var result = new List<PayTask>();
            var inList = new List<long>();
            var missingOperations = new Dictionary<long, List<long>>();
            foreach (var pay in pays)
            {
                var oid = pay.PaymentOperationId;
                if (0 >= oid) result.Add(pay);
                else if (!inList.Contains(oid))
                {
                    // A missing operation is not added to inList, so every later pay with that id
                    // also lands here; all of their pay ids are collected, but the message shows
                    // only the first.
                    if (!operationIds.ContainsKey(oid))
                    {
                        if (!missingOperations.ContainsKey(oid)) missingOperations.Add(oid, new List<long>());
                        missingOperations[oid].Add(pay.Id);
                        continue;
                    }
                    result.Add(operationIds[oid].AggregatePayment);
                    inList.Add(oid);
                }
            }
            if (0 < missingOperations.Count)
            {
                throw new SimpleErrorMessageException($"Ошибка склейки операций, передайте этот список представителю вендора ПО:\n" +
                    $"{string.Join(", ", missingOperations.Select(p => string.Format("{0}:{1}", p.Value.FirstOrDefault(), p.Key)))}\n");
            }
            return result;
        }

        /// <summary>
        /// Equality and hashing use only the key (the operation id) and ignore the pay id in the
        /// value.
        /// </summary>
        private class KVPEC : IEqualityComparer<KeyValuePair<long, long>>
        {
            public bool Equals(KeyValuePair<long, long> x, KeyValuePair<long, long> y)
                => x.Key.Equals(y.Key);
            public int GetHashCode(KeyValuePair<long, long> obj)
                => obj.Key.GetHashCode();
        }
    }

}
