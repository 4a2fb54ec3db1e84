/*
 * Asks the payment service for the current state of every payment order still New or InProgress
 * and stores what it reports. The whole pass runs in one transaction. For each order it resolves
 * the company, then that company's service, and requests the state by the order's external number.
 * When an order is paid and linked to a vehicle fine, the fine is marked as paid by the company.
 * Problems with individual orders are gathered into a single error log, and the run ends with a
 * log line giving the order and error counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.Configs.VehicleFines;

namespace DRADELIN.Base.PaymentOrders.Tasks
{
    public class CheckOrdersStatesProcessor
    {
        public static void Run()
        {
            string msgInfo = "";
            List<string> errors = new List<string>();

            // сообщение в лог о запуске обработчика
            UserLogManager.Instance.AddMessageLog("CheckOrdersStatesProcessor:TimeLog", UserActionType.Action, "", msgInfo.ToString(), "", "");

            PaymentOrderItemsFactory factory = new PaymentOrderItemsFactory();
            List<PaymentOrderItem> orders = null;

            // All orders share one transaction; an order whose state lookup throws is skipped and
            // reported in the run's error list.
            TransactionHelper.InTransaction((t) => {
                orders = factory.GetUnfinishedOrders(t);

                if (orders.Count > 0)
                {
                    foreach (var o in orders)
                    {
                        // The company comes from the order itself, not from the current config, so
                        // each order is checked with the company it was created for.
                        var poCompany = CompaniesBuffer.Values.Where(c => c.ItemID == o.CompanyId).FirstOrDefault();

                        if (poCompany == null)
                        {
                            errors.Add($"Не найдена компания для которой была создана платежка. Код платежки: {o.Id}");
                            continue;
                        }

                        var service = PaymentOrderServiceFactory.GetService(poCompany.ItemID);

                        if(service == null)
                        {
                            errors.Add($"Не найден сервис оплаты платежек. Код платежки: {o.Id}, компания: {poCompany.CompanyShortName}");
                            continue;
                        }

                        PaymentOrderStates? paymentState;
                        try
                        {
                            paymentState = service.GetPaymentState(o.ExternalNumber);
                        }
                        catch (Exception ex)
                        {
                            errors.Add($"Ошибка получения статуса платежки. Код платежки: {o.Id}, компания: {poCompany.CompanyShortName}: {ex.Message}");
                            continue;
                        }

                        // Only a returned state is saved. A null state sets Error on the object in
                        // memory, which keeps the order out of the Success branch.
                        if (paymentState != null)
                        {
                            o.OrderStatus = (PaymentOrderStates)paymentState;
                            o.Update(t);
                        }
                        else
                        {
                            o.OrderStatus = PaymentOrderStates.Error;
                        }

                        if (o.OrderStatus == PaymentOrderStates.Success)
                        {
                            // Only orders linked to a vehicle fine update a fine, and a fine that
                            // cannot be loaded is passed over.
                            if (o.LinkedObjectType == Common.BaseObjects.BaseObjectTypes.VehicleFine)
                            {
                                VehicleFine f = new VehicleFineItemsFactory().GetById(o.LinkedObjectId, t);
                                if (f != null)
                                {
                                    f.PaymentOrderStatusCode = (int)o.OrderStatus;
                                    f.IsCompanyPaid = true;
                                    f.Update(t);
                                }
                            }
                        }
                    }
                }
            });

            if (errors.Count > 0)
            {
                // All collected problems become one exception whose message has one line per
                // problem.
                UserLogManager.Instance.AddErrorLog("CheckOrdersStatesProcessor.Errors", new Exception(string.Join("\r\n", errors)), "");
            }

            // сообщение в лог о завершении обработчика
            UserLogManager.Instance.AddMessageLog(
                "CheckOrdersStatesProcessor",
                UserActionType.Action,
                "",
                $"обработано {orders.Count} платежек, ошибок: {errors.Count}",
                "",
                "");
        }
    }
}
