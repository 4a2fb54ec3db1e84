/*
 * Records a group action as a GroupOperation entry. The whole call runs inside
 * TransactionHelper.InTransaction, using the optional transaction passed in. The action result is
 * serialized to JSON and saved as a big-data item, the operation is linked to that item by id and
 * added, and it is then reloaded by id from the same transaction.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.Modules.GroupAction
{
    public static class GroupActionExtensions
    {
        public static Operation CreateGroupOperation(long userId, string userName, long filialId, long companyId, GroupActionResult actionResult, string description, IDbTransaction transaction = null)
        {
            Operation resultOperation = null;

            TransactionHelper.InTransaction(t =>
            {
                resultOperation = new Operation();
                resultOperation.OwnerId = userId;
                resultOperation.OwnerTitle = userName;
                resultOperation.OperationType = OperationTypes.GroupOperation;
                resultOperation.FilialId = filialId;
                resultOperation.CompanyId = companyId;
                // Stamped with local server time at the moment of creation.
                resultOperation.AccountingDate = DateTime.Now;
                resultOperation.OperationComment = "";
                resultOperation.Description = description;
                var bigData = new OperationBigDataItem
                {
                    CurrentData = JsonConvert.SerializeObject(actionResult, Config.JsonDateFormatSettings)
                };
                // The big-data item must be saved first, because its Id only exists after the save
                // and the operation stores it in BigDataId.
                new OperationBigDataFactory().ModifyOrAdd(bigData, t);
                resultOperation.BigDataId = bigData.Id;
                // Throwing inside the callback surfaces LastError to the caller instead of
                // returning a half-built operation.
                if (!resultOperation.Add(t))
                    throw new Exception("ошибка создания операции: " + resultOperation.LastError);

                // Reloading through the same transaction returns the operation as stored, not the
                // in-memory copy that was added.
                resultOperation = new Operation(resultOperation.Id, t);
                if (resultOperation == null)
                    throw new Exception("не удалось загрузить объект операции");
            }, transaction);

            return resultOperation;
        }
    }
}
