/*
 * Three data-migration routines for operation records. Each runs its work inside one transaction
 * from TransactionHelper.InTransaction, optionally joined to a caller's transaction, and binds
 * every command and update to it. The first rewrites creation times with two raw SQL updates. The
 * second gives contract-backed operations the contract's client, pushes that client onto their
 * payments and calculations, and then fills the client on base-sum contract payments that still
 * lack one. The third tags task rows with contract data in SQL, then splits contract operations
 * whose non-deposit payments don't net to zero into a new operation with one calculation per
 * payment. Operations on its other branch are recalculated. Any failed lookup or update throws.
 */
using Tortalor.Aquilon2.Core;
using System;
using OBBELOR.Libs;
using DRADELIN.Base.Bots;
using DRADELIN.Base.Bots.Telegram;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Clients;
using System.Data.SqlClient;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Common.Transactions;
using System.Data;
using DRADELIN.Base.Operations;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.OperationsExchange;
using System.Linq;
using DRADELIN.Base.Calculations;
using static RennoLio.Dogovor;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Common.DbMigrations.Operations
{
    /// <summary>
    /// A container of static migration methods that keeps no state between calls.
    /// </summary>
    public class Actual
    {
        public static void FixOperationCreationTime(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The two statements run as one batch and their order matters: the second only
                // catches rows whose operationDate was itself MinSystemDate. For example, a row
                // with operationDate = MinSystemDate first gets creationtime = MinSystemDate, and
                // then gets creationtime = timertime.
                SqlCommand cmd = new SqlCommand("update dog_operations set creationtime = operationDate; update dog_operations set creationtime = timertime where creationtime = @date", (SqlConnection)t.Connection);
                cmd.Parameters.AddWithValue("@date", DateTime2.MinSystemDate);
                // ADO.NET requires the command to carry the pending transaction explicitly when
                // its connection has one open; without this ExecuteNonQuery throws.
                cmd.Transaction = (SqlTransaction)t;
                cmd.ExecuteNonQuery();
            }
        , transaction);
        }

        public static void FixOperationClientId(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // ToList materializes every operation up front, so the loop works over a snapshot
                // while each operation is updated.
                var operations = TaskFactory.GetTasksByPages(new OperationItemsFactory().GetOperationsFilter(default(MoneyDirection), DateTime2.MinSystemDate, DateTime2.MinSystemDate), typeof(Operation), (SqlTransaction)t).Cast<Operation>().ToList();

                foreach (var operation in operations)
                {
                    // Refund operations are skipped. Among the rest, only operations that name a
                    // starting contract but have no client (id <= 0) are changed. A contract that
                    // cannot be loaded is skipped silently.
                    if (operation.OperationType != OperationTypes.DogovorRefund)
                    {
                        if (operation.DogovorIdBegin > 0 && operation.DogovorClientId <= 0)
                        {
                            DogovorInfo dogovor = (DogovorInfo)(new ContractItemsFactory().GetById(operation.DogovorIdBegin, t));

                            if (dogovor != null)
                            {
                                ClientInfo client = null;

                                // Property-sale operations take the buyer from CarSaleInfo. This
                                // is allowed only when the contract is Sold and has a buyer id,
                                // and otherwise the whole run throws. Every other type asks the
                                // contract for its client.
                                if (operation.OperationType == OperationTypes.SaleProperty)
                                {
                                    if (dogovor.State == DogovorState.Sold)
                                    {
                                        if (dogovor.CarSaleInfo.ClientId > 0)
                                        {
                                            client = (new ClientItemsFactory()).GetById(dogovor.CarSaleInfo.ClientId, t);
                                        }
                                        else throw new Exception(string.Format("договор: {0} не задан покупатель ТС", dogovor.ID));
                                    }
                                    else
                                        throw new Exception(string.Format("договор: {0} находится в недопустимом статусе {1}", dogovor.ID, dogovor.State));
                                }
                                else
                                {
                                    client = dogovor.GetClient(t);
                                }

                                if (client == null)
                                {
                                    throw new Exception(string.Format("не удалось инициализировать клиента для договора {0}", dogovor.ID));
                                }

                                // The operation is tagged with a marker SubCategory string in the
                                // same save that writes the new client id.
                                operation.SubCategory = "fix client id";
                                operation.DogovorClientId = client.ID;
                                // UpdateTask reports failure by returning false, which is turned
                                // into an exception so that nothing is half-applied silently.
                                if (!operation.UpdateTask((SqlTransaction)t))
                                {
                                    throw new Exception(string.Format("ошибка обновления клиента операции {0}", operation.Id));
                                }

                                // The client is copied to each payment and calculation of the
                                // operation, so they agree with it. The calculation loop reuses
                                // the payment error message.
                                foreach (var payment in operation.GetPayments(t))
                                {
                                    payment.PaymentClientId = operation.DogovorClientId;
                                    if (!payment.UpdateTask((SqlTransaction)t))
                                    {
                                        throw new Exception("ошибка обновления платежа");
                                    }
                                }

                                foreach (var calculation in operation.GetCalculations(t))
                                {
                                    calculation.CalculationClientId = operation.DogovorClientId;
                                    if (!calculation.UpdateTask((SqlTransaction)t))
                                    {
                                        throw new Exception("ошибка обновления платежа");
                                    }
                                }
                            }
                        }
                    }
                }

                // This second pass covers payments whose first slave object is a contract. They
                // must have no client and be in the base-sum category, and one MoneyDescription
                // literal is excluded. These may not belong to any operation handled above.
                foreach (var payment in new PaymentItemsFactory().GetAll(t))
                {
                    if (payment.FirstSlaveObjectId > 0 && payment.FirstSlaveObjectType == BaseObjectTypes.Contract &&
                        payment.PaymentClientId <= 0 && payment.CategoryId == PaysStandartCategories.DogovorBaseSummPay &&
                        payment.MoneyDescription != "Списание кредитного тела")
                    {
                        var slaveObject = new ContractItemsFactory().GetById(payment.FirstSlaveObjectId, t);

                        if (slaveObject != null)
                        {
                            // Unlike the first pass, this takes ClientId straight from the
                            // contract object rather than calling GetClient, and saves through
                            // Update instead of UpdateTask.
                            payment.PaymentClientId = slaveObject.ClientId;
                            payment.SubCategory = "fix client id";

                            if (!payment.Update(t))
                            {
                                throw new Exception("ошибка сохранения платежа");
                            }
                        }
                    }
                }
            }
        , transaction);
        }

        public static void PaymentOperationsCorrection(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The category id is looked up by alias. Task rows in that category are then
                // copied contract id, number and type codes. A row qualifies when its docNumber
                // matches an operation whose objectid_2 points at an existing Items_16 row; the
                // left joins plus "d.id is not null" drop rows without a contract.
                var sqlText = @"
declare @categoryId bigint
select @categoryId = Items_17.Id from items_17 where Alias = 'paysCategoryClientsDeposit'
update a2_tasks set dogId = d.Id, baseObjectType = 2, dogovorStringNumber = d.property_1_133, familyTypeCode = d.property_1_70, docPackTypeCode = d.Description_1
from(a2_tasks p left join dog_operations o on(p.docNumber = o.id))
left join Items_16 d on(o.objectid_2 = d.Id)
where docNumber > 0 and p.objectid_1 = @categoryId and d.id is not null";
                new SqlCommand(sqlText, (SqlConnection)t.Connection) { Transaction = (SqlTransaction)t }.ExecuteNonQuery();

                var clients = new ClientItemsFactory().GetAll(t).ToList();

                var operations = TaskFactory.GetTasksByPages(new OperationItemsFactory().GetOperationsFilter(default(MoneyDirection), DateTime2.MinSystemDate, DateTime2.MinSystemDate), typeof(Operation), (SqlTransaction)t).Cast<Operation>().ToList();

                int count = 0;
                foreach (var operation in operations)
                {
                    count++;

                    // Only non-payment operations that have both a contract and a client are
                    // rebuilt. Every other operation takes the else branch and is only
                    // recalculated.
                    if (!operation.IsPaymentOperation && operation.DogovorIdBegin > 0 && operation.DogovorClientId > 0)
                    {
                        // Operations that already have calculations fall through untouched; there
                        // is no else here.
                        if (operation.GetCalculations(t).Count == 0)
                        {
                            var payments = new PaymentItemsFactory().GetPaymentsForOperation(operation.Id, t);
                            // Платежи депозита в операции выдачи пойдут отдельно, от остальных платежей.
                            var depositPayments = payments.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit).ToList();
                            var otherPayments = payments.Where(x => x.CategoryId != DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit).ToList();

                            // An unset accounting date is replaced with the latest payment date.
                            // With no payments at all, the operation is skipped.
                            if (operation.AccountingDate == DateTime2.MinSystemDate)
                            {
                                if (payments.Count > 0)
                                    operation.AccountingDate = payments.Max(x => x.AccountingDate);
                                else
                                    continue;
                            }

                            // A time exactly on the hour is shifted forward two minutes. For
                            // example, 10:00:00 becomes 10:02:00, so the extra operation created
                            // at -1 minute lands at 10:01:00, not 09:59:00.
                            if (operation.AccountingDate.Minute == 0)
                            {
                                if (operation.AccountingDate.Second == 0)
                                {
                                    operation.AccountingDate = operation.AccountingDate.AddMinutes(2);
                                }
                            }

                            var client = clients.FirstOrDefault(x => x.ID == operation.DogovorClientId);

                            if (client == null)
                            {
                                throw new Exception("не удалось найти клиента в БД: " + operation.DogovorClientId);
                            }

                            // Both totals are rounded to 2 decimals before comparison, so residue
                            // below a cent does not trigger a split. For example, other payments
                            // of +500.00 and -200.00 give 300.00, which is non-zero and positive.
                            var directionDepositSummOperation = Math.Round(depositPayments.Sum(x => x.DirectionSum), 2);
                            var directionOtherPaysSum = Math.Round(otherPayments.Sum(x => x.DirectionSum), 2);

                            // Если обнаружили, что операция сместилась, то начинаем ее пересборку
                            if (directionOtherPaysSum != 0)
                            {
                                // The new operation copies owner, filial, company and contract
                                // data and is dated one minute before the original. Its direction
                                // follows the sign of the total: 300.00 gives In, and -300.00
                                // gives Out.
                                Operation dopOperation = new OperationItemsFactory().AddOperation(operation.OwnerId, operation.OwnerTitle, operation.AccountingDate.AddMinutes(-1), directionOtherPaysSum > 0 ? MoneyDirection.In : MoneyDirection.Out, null, operation.OperationType, operation.FilialId, operation.FilialTitle, operation.CompanyId, operation.DocumentsUserId, operation.DogovorIdBegin, operation.DogovorIdEnd, operation.DogovorNumbers, operation.ContractFamilyTypeCode, operation.ContractDocPackTypeCode, client, directionOtherPaysSum, "", "", operation.DogovorPreviousState, operation.PreviousData, operation.CurrentData, -1, true, null, false, "", t);

                                dopOperation.CreationTime = dopOperation.AccountingDate;

                                foreach (var pay in otherPayments)
                                {
                                    var slaveObject = new BaseObjectProxyWithDescriptor(new BaseObjectProxy(pay.FirstSlaveObjectId, pay.FirstSlaveObjectType, pay.FirstSlaveObjectName), pay.FirstSlaveObjectCode1, pay.FirstSlaveObjectCode2, pay.FirstSlaveObjectDescriptor1, pay.FirstSlaveObjectDescriptor2);

                                    // Each payment keeps the original operation's date, while its
                                    // new calculation is dated with the extra operation's date,
                                    // one minute earlier.
                                    pay.AccountingDate = operation.AccountingDate;

                                    // Each non-deposit payment gets its own calculation bound to
                                    // dopOperation.Id and is linked back through CalculationId.
                                    // The UpdateTask result is not checked here.
                                    CalculationInfo calculation = new CalculationItemsFactory().AddCalculation(pay.FilialId, pay.CompanyId, pay.Direction, pay.ExternalCode, slaveObject, null, client, dopOperation.AccountingDate, false, null, pay.CategoryId, "", operation.OwnerId, operation.OwnerTitle, pay.MoneyDescription, "", pay.Sum, pay.Amount, pay.AmountTitle, pay.AmountIntervalBegin, pay.AmountIntervalEnd, -1, "", 0, dopOperation.Id, dopOperation.OperationType, t);
                                    pay.CalculationId = calculation.Id;
                                    pay.UpdateTask((SqlTransaction)t);

                                    calculation.CreationTime = calculation.AccountingDate;

                                    //В каждом расчете логика провдения в зависимости о штампов выдачи/возврата
                                    calculation.RecalcCalculation(t);
                                }
                                // Deposit payments stay with the original operation and only take
                                // on its accounting date.
                                foreach (var depositPay in depositPayments)
                                {
                                    depositPay.AccountingDate = operation.AccountingDate;
                                    depositPay.UpdateTask((SqlTransaction)t);
                                }

                                // The original operation is stripped of its contract state,
                                // snapshots and type before recalculation. The extra operation now
                                // carries those values.
                                operation.PreviousData = "";
                                operation.CurrentData = "";
                                operation.DogovorPreviousState = (int)DogovorState.None;
                                operation.OperationType = OperationTypes.None;
                                // When the deposit and other totals cancel out to zero, the
                                // operation is marked with the internal-transfer source.
                                if (directionOtherPaysSum + directionDepositSummOperation == 0)
                                {
                                    operation.SourceCode = SourcesManager.InnerSourceCode;
                                }
                                // The original is recalculated first, then the new operation.
                                operation.RecalcOperation(t);

                                dopOperation.RecalcOperation(t);
                            }
                            // Если оставление при операции выдачи, то просто обновляем время платежа
                            else
                            {
                                foreach (var pay in depositPayments)
                                {
                                    pay.AccountingDate = operation.AccountingDate;
                                    pay.UpdateTask((SqlTransaction)t);
                                }
                                operation.UpdateTask((SqlTransaction)t);
                            }
                        }
                    }
                    else
                    {
                        // An unset accounting date falls back to the operation's CreationTime
                        // before recalculation.
                        if (operation.AccountingDate == DateTime2.MinSystemDate)
                        {
                            operation.AccountingDate = operation.CreationTime;
                        }
                        operation.RecalcOperation(t);
                    }
                }
            }
        , transaction);

        }
    }
}
