/*
 * Mirrors BackToCashPoint but sets RemoveFromCashPoint to true, taking the operation out of
 * cash-desk processing. It uses the same checks and the same exceptions, and makes a single update
 * inside the caller's transaction, which stays responsible for rollback.
 */
using System;
using OBBELOR.Libs;
using OBBELOR.Libs.Services;
using System.Data.SqlClient;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Operations.Processor
{
    public class RemoveFromCashPoint
    {
        public static void Excecute(long userId, string userName, long operationId, [NotNull] System.Data.IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("не задана транзакция");
            }
            var orderFactory = new OperationItemsFactory();

            var operation = orderFactory.GetById(operationId, transaction);
            if (operation == null)
            {
                throw new Exception("Ошибка выборки операции");
            }
            if (!operation.NeedKassaProcessing)
            {
                throw new Exception("операция не может быть проведена через кассу");
            }
            // This is the only field changed; the operation's other values are saved as loaded.
            operation.RemoveFromCashPoint = true;
            if (!operation.Update(transaction))
            {
                throw new Exception("ошибка обновления операции");
            }
        }
    }
}
