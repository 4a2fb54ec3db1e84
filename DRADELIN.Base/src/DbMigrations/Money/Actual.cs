/*
 * Holds one-off data migrations for money records, each run as a single transaction over the
 * a2_tasks and dog_operations tables. Most of them are plain SQL updates sent on the transaction's
 * own SqlConnection. The Pay sign fix then recomputes every contract's calculations and balance
 * through the contract objects, so the stored totals follow the corrected signs. The client status
 * copy first resolves two property ids and fails before any update if either is missing.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Base.DbMigrations.Money
{
    public static class Actual
    {
        public static void FixNullAccountDate(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Rows whose factCreationDate still holds the system minimum date take their
                // creationtime instead, and a fixed marker text is written into TmpObjectName.
                var updateTaskCmd = new SqlCommand(@"update a2_tasks set factCreationDate = creationtime, TmpObjectName = 'не задана учетная дата' where factCreationDate = @minDate", (SqlConnection)t.Connection) {Transaction = (SqlTransaction)t};
                updateTaskCmd.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                updateTaskCmd.ExecuteNonQuery();

                // The same replacement for operations: operationDate takes creationtime when it
                // equals the minimum date, and the marker text goes into OperationComment.
                var updateOperCmd =
                    new SqlCommand(@"update dog_operations set operationDate = creationtime, OperationComment = 'не задана учетная дата' where operationDate = @minDate",
                        (SqlConnection) t.Connection) {Transaction = (SqlTransaction) t};
                updateOperCmd.Parameters.AddWithValue("@minDate", DateTime2.MinSystemDate);
                updateOperCmd.ExecuteNonQuery();

            }, transaction);
        }
        
        public static void InitCalcualtionAccountDate(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Copies the factCreationDate of the referenced calculation row into
                // calculationAccountDate. The left join together with "c.id is not null" works as
                // an inner join. For example, a row with calculationId 7 takes row 7's date, while
                // a row whose calculationId points to no existing row keeps its old value.
                var cmd =
                    new SqlCommand(
                        @"update p set p.calculationAccountDate = c.factCreationDate from a2_tasks p left join a2_tasks c on (p.calculationId = c.id) where p.calculationId > 0 and c.id is not null", (SqlConnection) t.Connection)
                    {
                        Transaction = (SqlTransaction) t
                    };
                cmd.ExecuteNonQuery();

            }, transaction);
        }
        
        public static void InitFirstAndSecodObjectType(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // There is no where clause, so every task row gets both position object types
                // copied from baseObjectType and SecondaryObjectType.
                var cmd =
                    new SqlCommand(
                        @"update a2_tasks set FirstPositionObjectType = baseObjectType, SecondPositionObjectType = SecondaryObjectType", (SqlConnection) t.Connection)
                    {
                        Transaction = (SqlTransaction) t
                    };
                cmd.ExecuteNonQuery();

            }, transaction);
        }

        public static void FixPaydSumInCalculations(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Negative Pay sums marked In become positive and are marked Out. For example,
                // -500 In becomes 500 Out.
                var cmd =
                    new SqlCommand(
                        $@"update a2_tasks set floatSumm = floatSumm*(-1), payDirection = {(int)DRADELIN.Base.Money.MoneyDirection.Out} where {
                                $"objectType = {(int) DRADELIN.Base.Money.PayTypes.Pay} and payDirection = {(int) DRADELIN.Base.Money.MoneyDirection.In} and floatSumm < 0"}",
                        (SqlConnection) t.Connection)
                    {
                        Transaction = (SqlTransaction) t
                    };
                cmd.ExecuteNonQuery();

                // Negative Pay sums marked Out become positive and are marked In. The row changed
                // by the first statement is now 500, so the floatSumm < 0 filter keeps it from
                // being flipped back.
                cmd =
                    new SqlCommand(
                        $@"update a2_tasks set floatSumm = floatSumm*(-1), payDirection = {(int) DRADELIN.Base.Money.MoneyDirection.In} where {
                                $"objectType = {(int) DRADELIN.Base.Money.PayTypes.Pay} and payDirection = {(int) DRADELIN.Base.Money.MoneyDirection.Out} and floatSumm < 0"}",
                        (SqlConnection) t.Connection)
                    {
                        Transaction = (SqlTransaction) t
                    };
                cmd.ExecuteNonQuery();

                // The recalculation runs only after both SQL updates, inside the same transaction,
                // so it reads the corrected sums.
                var contractFactory = new ContractItemsFactory();
                // пересчитаем все расчеты по договорам, все договоры
                var contracts = contractFactory.GetAll(t);
                foreach (var contract in contracts)
                {
                    // пересчитаем все расчеты
                    var calculations = contract.GetAllContractCalculations(true, t, true);
                    foreach (var calc in calculations)
                    {
                        // Each calculation of the contract is recomputed before the contract
                        // balance, since the balance is taken from those calculations.
                        calc.RecalcCalculation(t);
                    }

                    // пересчитаем результирующую сумму
                    var before = contract.TotalBalanceSumSt;
                    // Recalculates the contract's stored balance after its calculations. The flags
                    // are passed as they stand.
                    contract.RecalcCurrentBalance(t, true, false);
                    var after = contract.TotalBalanceSumSt;
                    var changed = before != after;
                }

            }, transaction);
        }

        /// <summary>
        /// перепишет тип юр лица и статус клиента в денежных объектах договора
        /// </summary>
        /// <param name="transaction"></param>
        public static void SetClientLegalTypeAndClientLoyaltyStatusInMoneyObjects(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // Both ids come from the clients table metadata, and the copy needs both of them.
                // Each id names a physical column as property_1_{id}, so an id of 42 reads column
                // property_1_42.
                var legalTypePropId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ClietntLegalType");
                var loyaltyStatusPropId = CoreValues.GetPropertyId(ClientItemsFactory.ClientsTableId, "ContractsCountClientType");

                // If either id is not positive, nothing is updated and the method throws. The
                // exception leaves the transaction body without writing anything.
                if (legalTypePropId > 0 && loyaltyStatusPropId > 0)
                {
                    // Copies the client's legal type and loyalty status into each task row whose
                    // dogovorClientId matches an existing client row. Rows without a matching
                    // client are left unchanged.
                    var cmd =
                        new SqlCommand(
                            $@"update a2_tasks set ClientLegalStatus = c.property_1_{
                                    legalTypePropId
                                }, ClientLoyaltyStatus = c.property_1_{loyaltyStatusPropId} from a2_tasks t left join Items_15 c on (t.dogovorClientId = c.Id) where c.id is not null", (SqlConnection) t.Connection)
                        {
                            Transaction = (SqlTransaction) t
                        };
                    cmd.ExecuteNonQuery();

                    // The same copy for operations, matched on their dogovorClientId.
                    cmd =
                        new SqlCommand(
                            $@"update dog_operations set ClientLegalStatus = c.property_1_{
                                    legalTypePropId
                                }, ClientLoyaltyStatus = c.property_1_{
                                    loyaltyStatusPropId
                                } from dog_operations o left join Items_15 c on (o.dogovorClientId = c.Id) where c.id is not null", (SqlConnection) t.Connection)
                        {
                            Transaction = (SqlTransaction) t
                        };
                    cmd.ExecuteNonQuery();
                }
                else throw new Exception("ошибка загрузки идентификаторов свойств объекта клиента");

            }, transaction);
        }
    }
}
