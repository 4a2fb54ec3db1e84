/*
 * Closes operation exchanges for each filial in FilialsBuffer whenever Run is called. If automatic
 * closing is enabled and the current hour has reached the configured time, it first closes the
 * last Operations exchange. Then, for every filial, it rolls over CashPoint and Operations
 * exchanges that have stayed open too long. Each step runs in its own transaction and passes -1
 * and the "system" string to the factory.
 */
using System;
using DRADELIN.Base.Common.Transactions;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Money.Tasks
{
    public class AutoCloseExchangesProcessor
    {
        public static void Run()
        {
            const string serv = "system";
            var factory = new OperationsExchangeItemsFactory();
            foreach (var filial in FilialsBuffer.Values)
            {
                if (filial.AdditionalSettings.AutoCloseExchanges)
                {
                    // Only the hour is checked, so every call from that hour until midnight closes
                    // whichever Operations exchange is then opened.
                    if (DateTime.Now.Hour >= filial.AdditionalSettings.AutoCloseExchangesTime)
                    {
                        TransactionHelper.InTransaction(t =>
                        {
                            var opened = new OperationsExchangeItemsFactory().GetLastOperationsExchangeItem(filial.ID,
                                OperationsExchangeTypes.Operations, t);
                            if (opened != null && opened.ItemState == OperationsExchangeStates.Opened)
                                factory.CloseExchange(opened.Id, DateTime.Now, -1, serv, "", t);
                        });
                    }
                }

                CloseLongTimeExchange(factory, filial.ID, OperationsExchangeTypes.CashPoint);
                CloseLongTimeExchange(factory, filial.ID, OperationsExchangeTypes.Operations);
            }
        }

        /// <summary>
        /// Rolls an exchange over only when it has been open for more than 7 days, today is the
        /// date DateTools.GetLastDayOfMonth gives for now, and the hour is 23 or later. An exchange
        /// opened 20 days earlier and checked at 23:10 on that date is rolled over; at 22:59 it
        /// stays open.
        /// </summary>
        protected static void CloseLongTimeExchange(OperationsExchangeItemsFactory factory, long filialId,
            OperationsExchangeTypes type)
        {
            TransactionHelper.InTransaction(t =>
            {
                var opened = factory.GetOpenedOperationExchangeItem(filialId, type, true, t);
                if (opened != null && opened.ItemState == OperationsExchangeStates.Opened)
                {
                    if ((DateTime.Now - opened.OpenedTime).TotalDays > 7)
                    {
                        var lastEndMonthDay = DateTools.GetLastDayOfMonth(DateTime.Now);
                        if (lastEndMonthDay.Date == DateTime.Now.Date)
                        {
                            if (DateTime.Now.Hour >= 23)
                            {
                                const string serv = "system";
                                var currentDate = DateTime.Now;
                                factory.CloseExchange(opened.Id, currentDate, -1, serv, "", t);
                                // The new exchange opens 1 ms after the close time, so the two
                                // never share a timestamp. Being new, it fails the 7-day check on
                                // later calls that evening.
                                factory.OpenExchange(filialId, currentDate.AddMilliseconds(1), type, -1, serv, "", false, t);
                            }
                        }
                    }
                }
            });
        }
    }
}
