/*
 * Creates payment orders for vehicle fines and sends them to the payment service configured for
 * the paying company. Execute is the group action. For each fine id it opens its own transaction,
 * rejects fines that are already paid, already sent or not plain fines, picks the amount and calls
 * AddOrder. It then writes one result row per fine. AddOrder, also used by AutoAddPaymentOrder,
 * finds or creates the order, links it to the fine, sends it and saves the resulting status on
 * both records. GetFormFields describes the action's single array input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Companies;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.Users;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.PaymentOrders.Processor
{
    public class AddPaymentOrderForVehicleFines: ValidationProcessor
    {
        /// <summary>
        /// A failure for one fine is captured per id and turned into that row's status text, so the
        /// remaining ids are still processed. A null list throws before any row is built.
        /// </summary>
        public static GroupActionResult Execute(User currentUser, List<long> ids)
        {
            if (ids == null) throw new Exception("Необходимо передать значение не как null");

            // The result table has three text columns: when the row was written, the fine's name,
            // and the outcome message.
            GroupActionResult groupActionResult = new GroupActionResult
            {
                TableValue = new ModuleTableDto
                {
                    CurrentColumns = new List<ColumnDto>
                    {
                        new ColumnDto("colIDate", "Дата", 0, 80, false),
                        new ColumnDto("colNumber", "РГЗ", 0, 180, false),
                        new ColumnDto("colStatus", "Статус", 0, 280, false)
                    },
                    CurrentRows = new List<TableRowDto>()
                }
            };

            var poFactory = new PaymentOrderItemsFactory();

            foreach (var id in ids)
            {
                TableRowDto dr = new TableRowDto();

                string msg = "";
                string docNumber = "";

                VehicleFineItemsFactory vehicleFinesFactory = new VehicleFineItemsFactory();

                Exception ex = null;
                // An exception from the transaction lambda comes back in ex instead of
                // propagating. The values the lambda assigned to docNumber and msg are still used
                // for the row.
                ExceptionsEater.TryCall(() =>
                {
                    TransactionHelper.InTransaction((t) =>
                    {
                        VehicleFine vehicleFine = vehicleFinesFactory.GetById(id, t);

                        // The name is taken before the checks, so a rejected fine still shows it
                        // in its row.
                        docNumber = vehicleFine.BaseObjectName;

                        // Only Success and New are rejected here. A fine whose order is InProgress
                        // or Error goes on to AddOrder, which reuses the order found through the
                        // fine's PaymentOrderId.
                        if (vehicleFine.PaymentOrderStatusCode == (long)PaymentOrderStates.Success)
                        {
                            throw new Exception("Поручение уже оплачено");
                        }

                        if (vehicleFine.PaymentOrderStatusCode == (long)PaymentOrderStates.New)
                        {
                            throw new Exception("Поручение уже было отправлено");
                        }

                        if (vehicleFine.FineType != Services.VehicleFinesServices.Shtrafovnet.Dto.FineType.Fine)
                        {
                            throw new Exception("Нельзя создать платежку для проездов СДКП, ЦКАД");
                        }

                        // The discount sum wins when it is positive: a discount of 250 with a
                        // total of 500 gives 250, and a discount of 0 gives 500.
                        var fineSumm = vehicleFine.FineDiscountSum > 0 ? vehicleFine.FineDiscountSum : vehicleFine.FineTotalAmount;

                        if (fineSumm <= 0)
                        {
                            throw new Exception("Cумма штрафа должна быть больше 0");
                        }

                        var po = AddOrder(
                            summ       : fineSumm, 
                            vehicleFine: vehicleFine, 
                            userId     : currentUser.ID,
                            userName   : currentUser.FIO,
                            transaction: t
                        );

                        // The message reflects the status AddOrder left on the order. Success and
                        // Error get their own text; any other state reads as sent.
                        msg = "Отправлено";

                        if (po.OrderStatus == PaymentOrderStates.Success)
                        {
                            msg = "Оплачено";
                        }
                        else if (po.OrderStatus == PaymentOrderStates.Error)
                        {
                            msg = "Ошибка отправки поручения";
                        }

                    });
                }, out ex);

                // The error text is appended to msg. Since msg is set only after AddOrder returns,
                // a failure in the checks or in AddOrder leaves just the error message.
                if(ex != null)
                {
                    msg += ex.Message;
                }

                dr.Cells = new List<TableCellDto>
                {
                    new TableCellDto { Value = DateTime.Now.ToString(Config.DefaultDateFormat),  CellType = TableCellTypes.Text },
                    new TableCellDto { Value = docNumber,     CellType = TableCellTypes.Text },
                    new TableCellDto { Value = msg,           CellType = TableCellTypes.Text}
                };

                groupActionResult.TableValue.CurrentRows.Add(dr);
            }

            return groupActionResult;
        }

        /// <summary>
        /// Declares one input, fineIds, as an array of big integers for the validation form.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>
            {
                new FieldValidResult
                {
                    FieldCode = "fineIds",
                    FieldTitle = "список id штрафов",
                    FieldType = FieldType.BigInteger,
                    ValidationValueType = ValidationValueType.Bigint,
                    IsArray = true
                }
            };
        }

        /// <summary>
        /// Requires a non-null transaction, and every database read and write below goes through
        /// it. The company id comes from the fines config. If that id is not in the company buffer,
        /// the service is looked up with -1 and the method throws when no service is returned.
        /// </summary>
        public static PaymentOrderItem AddOrder(double summ, VehicleFine vehicleFine, long userId, string userName, System.Data.IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new Exception("переданная транзакция null");
            }

            PaymentOrderItemsFactory factory = new PaymentOrderItemsFactory();

            var companyId = VehicleFinesConfig.Instance.PaymentOrdersCompanyId; 
            var poCompany = CompaniesBuffer.Values.Where(c => c.ItemID == companyId).FirstOrDefault();
            var service = PaymentOrderServiceFactory.GetService(poCompany?.ItemID ?? -1);

            if(service == null)
            {
                throw new Exception("Не указаны настройки платежного сервиса у компании " + poCompany?.CompanyShortName);
            }

            // An existing order linked to the fine is reused as it is, including its original
            // Summ. A new order is built with the given amount only when none is found.
            var po = factory.GetById(vehicleFine.PaymentOrderId, transaction);

            bool isAdding = false;

            if (po == null)
            {
                isAdding = true;

                // A new order starts in New state with a fresh GUID as ExternalNumber.
                // GetOrderByExternalId and the status check look the order up by this value later.
                po = new PaymentOrderItem()
                {
                    Summ = Convert.ToDecimal(summ),
                    LinkedObjectId = vehicleFine.Id,
                    LinkedObjectName = vehicleFine.BaseObjectName,
                    LinkedObjectType = vehicleFine.BaseObjectType,
                    ManagerId = userId,
                    ManagerName = userName,
                    CompanyId = companyId,
                    OrderStatus = PaymentOrderStates.New,
                    BankType = service.GetBankType(),
                    ExternalNumber = Guid.NewGuid().ToString()
                };
            }

            // Add runs only for a newly built order, and a false result aborts before the fine is
            // touched.
            if (isAdding && !po.Add(transaction))
            {
                throw new Exception("не удалось добавить поручение в БД");
            }

            // An order stored without a company gets the configured one here; the Update after
            // sending saves it.
            if (po.CompanyId <= 0)
            {
                po.CompanyId = companyId;
            }

            vehicleFine.PaymentOrderId = po.Id;
            // The fine takes the status from before sending here; it is updated again after
            // SendForPayment below.
            vehicleFine.PaymentOrderStatusCode = (int)po.OrderStatus;

            if (!vehicleFine.Update(transaction))
            {
                throw new Exception("не удалось обновить данные штрафа");
            }

            // The order's status is read again after this call and copied to the fine, so both
            // records store whatever status the service leaves on po.
            service.SendForPayment(vehicleFine, po, userId);

            if (!po.Update(transaction))
            {
                throw new Exception("не удалось обновить данные поручения");
            }

            vehicleFine.PaymentOrderStatusCode = (int)po.OrderStatus;

            if (!vehicleFine.Update(transaction))
            {
                throw new Exception("не удалось обновить данные штрафа");
            }

            return po;
        }
    }
}
