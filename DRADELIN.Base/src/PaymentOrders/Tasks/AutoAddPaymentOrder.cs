/*
 * Creates payment orders automatically for unpaid fines whose total is within the configured
 * limit, then logs a summary. Fines are queried in batches, and
 * AddPaymentOrderForVehicleFines.AddOrder runs for each one in its own transaction. The query
 * repeats until it returns nothing or fails outside the per-fine handling. A fine drops out of the
 * query once its order reaches New, InProgress or Success. A fine that failed is kept out by
 * listing its id, which is what lets the loop move past it.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Users;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices;
using OBBELOR.Libs.Services.Tasks;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.PaymentOrders.Processor;

namespace DRADELIN.Base.PaymentOrders.Tasks
{

    /// <summary>
    /// автоматическое создание поручений под новые штрафы
    /// </summary>
    public class AutoAddPaymentOrder
    {
        /// <summary>
        /// Does nothing unless automatic orders are enabled, the day count is zero or more and the
        /// amount limit is positive.
        /// </summary>
        public static void Run()
        {
            var currentConfig = VehicleFinesConfig.Instance;

            if (!currentConfig.PaymentOrdersEnable || !currentConfig.PaymentOrdersAuto || currentConfig.PaymentOrdersAutoDays < 0 || currentConfig.PaymentOrdersAutoSum <= 0)
            {
                return;
            }

            var vehicleFinesFactory = new VehicleFineItemsFactory();
            var poFactory = new PaymentOrderItemsFactory();

            List<long> successed = new List<long>();
            List<long> failed = new List<long>();
            IEnumerable<VehicleFine> vehicleFines = null;

            do {
                try
                {
                    // получаем штрафы
                    StringBuilder filterAdditionalSql = new StringBuilder();

                    bool isOverdue = currentConfig.PaymentOrdersAutoOverdue;// true - только просроченные платежи

                    // The date argument is midnight of today minus (PaymentOrdersAutoDays - 1)
                    // days. With 10 days it is midnight nine days before today; with 0 it is
                    // tomorrow's midnight.
                    var filter = vehicleFinesFactory.GetItemsFilter(
                        100,
                        null,
                        null,
                        null,
                        DateTime.Now.AddDays(-1 * currentConfig.PaymentOrdersAutoDays).AddDays(1).Date,
                        PaidStatuses.Unpaid,
                        isOverdue: isOverdue,
                        fineType: FineType.Fine
                    );

                    // Each fragment is joined with " and " only when text already precedes it, so
                    // the filter never starts with a dangling connector.
                    if (filter.AdditionalFilter != "")
                    {
                        filter.AdditionalFilter += " and ";
                    }

                    // The amount limit is built in a separate builder as the parameter
                    // FineTotalAmountMax and then appended, so fines whose total is above the
                    // limit are left out.
                    DefaultMyTaskItemsFactory<VehicleFine, long>.AppendFilter(filter, filterAdditionalSql, 
                        currentConfig.PaymentOrdersAutoSum, conditionType: Conditions.LessOrEqual, alias: "FineTotalAmountMax", fieldNames: new[] { "FineTotalAmount" }
                        );

                    filter.AdditionalFilter += filterAdditionalSql.ToString();

                    if (filter.AdditionalFilter != "")
                    {
                        filter.AdditionalFilter += " and ";
                    }

                    // штрафы, у которых нет поручения, либо поручения в остальных статусах
                    List<PaymentOrderStates> postates = new List<PaymentOrderStates>()
                    {
                        PaymentOrderStates.New, 
                        PaymentOrderStates.InProgress, 
                        PaymentOrderStates.Success
                    };
                    // Fines with no order (id zero or less) qualify, as do fines whose order is in
                    // any status other than New, InProgress or Success, such as Error, so earlier
                    // failed sends are picked up again.
                    filter.AdditionalFilter += "(PaymentOrderId <= 0 or (PaymentOrderStatusCode not in (" + string.Join(",", postates.Select(x => (int) x)) + ")))";

                    // уже обработанные не берем
                    if (failed.Count > 0)
                    {
                        if (filter.AdditionalFilter != "")
                        {
                            filter.AdditionalFilter += " and ";
                        }

                        // Fines that already failed in this run are excluded by id; without this
                        // the same fines would be fetched again on every pass.
                        filter.AdditionalFilter += "(id not in (" + string.Join(",", failed) + "))";
                    }

                    vehicleFines = vehicleFinesFactory.GetByFilter(filter);

                    foreach (long fineId in vehicleFines.Select(x => x.Id))
                    {
                        try
                        {
                            // Each fine is reloaded inside its own transaction so that a failure
                            // touches only that fine.
                            TransactionHelper.InTransaction((t) =>
                            {
                                VehicleFine vehicleFine = vehicleFinesFactory.GetById(fineId, t);

                                // userId -1 and an empty user name mark the order as created by
                                // the system.
                                AddPaymentOrderForVehicleFines.AddOrder(
                                    summ       : vehicleFine.FineDiscountSum > 0 ? vehicleFine.FineDiscountSum : vehicleFine.FineTotalAmount,
                                    vehicleFine: vehicleFine, 
                                    userId     : -1,
                                    userName   : "",
                                    transaction: t
                                );
 
                                successed.Add(vehicleFine.Id);
                            });                            
                        }
                        catch
                        {
                            // An exception for one fine only records its id, and the rest of the
                            // batch continues.
                            failed.Add(fineId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building or running the query is logged and ends the loop;
                    // the counts gathered so far are still reported.
                    UserLogManager.Instance.AddErrorLog("PaymentOrder.AutoAddPaymentOrder", ex, "");
                    break;
                }
            } while (vehicleFines != null && vehicleFines.Count() > 0);

            string message = "";
            message  = $"Успешно: {successed.Count}\n";
            message += $"Неудачно: {failed.Count}";

            if (failed.Count > 0)
            {
                message += " (" + string.Join(",", failed) + ")";
            }

            // The summary goes to the system log with the failed ids listed, for example "Успешно:
            // 3\nНеудачно: 2 (17,42)".
            UserLogManager.Instance.AddLogActionSafe(UserEventTypes.SystemMessage, UserActionType.Create,
                "PaymentOrder.AutoAddPaymentOrder", null, "", -1, "system", "", message, "", out Exception _);
        }
    }
}
