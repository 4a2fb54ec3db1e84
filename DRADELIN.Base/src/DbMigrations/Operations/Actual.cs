/*
 * Operation migrations, each wrapped in TransactionHelper.InTransaction with an optional outer
 * transaction. One rebuilds the PreviousClosedTime chain of exchange records per exchange type and
 * filial. Two walk the operations returned by GetByFilter and recalculate selected ones. The last
 * copies contract family and doc pack codes from Items_16 onto dog_operations with one SQL update.
 */
using System.Data.SqlClient;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Money;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Operations;
using System;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;

namespace DRADELIN.Base.DBMigrations.Operations
{
    public class Actual
    {
        public static void FixOperationsExchangePreviousClosedDate(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
                {
                    var factory = new OperationsExchange.OperationsExchangeItemsFactory();
                    var items = factory.GetAll(t);
                    
                    // Ordering by Id before grouping keeps every group in Id order, because LINQ
                    // GroupBy preserves source order. The date chain below relies on that order.
                    var groups = items.OrderBy(x=>x.Id).GroupBy(x=>x.ExchangeType);
                    foreach (var group in groups)
                    {
                        var filialGroups = group.GroupBy(x => x.FilialId);
                        foreach (var filialGroup in filialGroups)
                        {
                            //Для первой выгрузки даты выгрузки по филиалу
                            DateTime prevDate = DateTime2.MinSystemDate;
                            // Each record takes the previous record's ClosedTime, and the first
                            // record of a filial takes MinSystemDate. For example, closes at T1,
                            // T2, T3 give previous times Min, T1, T2.
                            foreach (var item in filialGroup)
                            {
                                item.PreviousClosedTime = prevDate;
                                prevDate = item.ClosedTime;
                                // Modify is called for every record, even when its value did not
                                // change.
                                factory.Modify(item,t);
                            }
                        }
                        
                    }
                    
                },transaction);
        }

        public static void FixClientAccountCalculations(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t => {
                var excludeFilter = new OperationItemsFactory().GetOperationsFilter(MoneyDirection.Undefined, DateTime2.MinSystemDate, DateTime2.MinSystemDate);
                //фильтр исключения
                var operations = new OperationItemsFactory().GetByFilter(excludeFilter, null);
                foreach (Operation operation in operations)
                {
                    // Only ClientAccount operations with at least one calculation are switched to
                    // CashPointCalculation and recalculated. All other operations are left
                    // untouched.
                    if (operation.OperationType == OperationTypes.ClientAccount)
                    {
                        var calculations = operation.GetCalculations(t);
                        if (calculations.Count > 0)
                        {
                            operation.OperationType = OperationTypes.CashPointCalculation;
                            operation.RecalcOperation(t);
                        }
                    }
                }

            }, transaction);
        }

        public static void UpdateDirectionForInnerPaymentOperations(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t => {

                var excludeFilter = new OperationItemsFactory().GetOperationsFilter(MoneyDirection.Undefined, DateTime2.MinSystemDate, DateTime2.MinSystemDate);
                //фильтр исключения
                var operations = new OperationItemsFactory().GetByFilter(excludeFilter, null);
                foreach (Operation operation in operations)
                {
                    // Only payment operations are recalculated.
                    if (operation.IsPaymentOperation)
                    {
                        try
                        {
                            operation.RecalcOperation(t);
                        }
                        catch (Exception exc)
                        {
                            // Only the save-failure message is rethrown, which aborts the
                            // migration. Any other error from RecalcOperation is swallowed and the
                            // loop moves on. The rethrow keeps the message but not the original
                            // exception type or stack.
                            if (exc.Message == "ошибка сохранения операции")
                            {
                                throw new Exception(exc.Message);
                            }
                        }
                    }
                }

            }, transaction);
        }

        public static void SetDocPackToOperations(IDbTransaction transaction = null)
        {
            // The property id is resolved before the transaction starts and is formatted into the
            // column name. For example, id 7 gives Items_16.property_1_7.
            long propertyId = Common.CoreLink.CoreValues.GetPropertyId(16, "Alias_tarifa");
            TransactionHelper.InTransaction(t => {
                // The left join with 'Items_16.Id is not null' limits the update to operations
                // whose objectid_2 matches an item, so all other operations keep their codes.
                new SqlCommand(string.Format("update dog_operations set ContractFamilyTypeCode = Items_16.property_1_{0}, ContractDocPackTypeCode = Items_16.Description_1 ", propertyId) +
                    "from dog_operations left join Items_16 on dog_operations.objectid_2 = Items_16.Id where Items_16.Id is not null", t.Connection as SqlConnection)
                { Transaction = t as SqlTransaction }.ExecuteNonQuery();
            }, transaction);
        }
    }
}
