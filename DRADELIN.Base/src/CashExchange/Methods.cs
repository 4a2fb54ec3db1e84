/*
 * Static helpers that open a new cash shift and query stored shifts through the task library's
 * TaskFilter and TaskFactory. Each query limits results to confirmed, top-level shift records of
 * this table, newest by creation time first. GetLastOpenedCashItem builds on GetLastCashItem and
 * throws unless the newest shift for the filial is currently open. Callers may pass a transaction
 * so that creation and lookup run inside their own unit of work.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Payments;


namespace DRADELIN.Base.CashExchange
{
    public class Methods
    {
        /// <summary>
        /// Opens the shift with the current local time and the given sum, adding it in the caller's
        /// transaction when one is given. On failure it returns null; on success it reloads the
        /// record by its new Id in the same transaction, so callers get the values as stored.
        /// </summary>
        public static CashExchangeItem CreateCashItem(long filialId, long userId, double summ, IDbTransaction tran = null)
        {
            CashExchangeItem item = new CashExchangeItem();
            item.FilialId = filialId;
            item.OpenedUserId = userId;
            item.OpenedTime = DateTime.Now;
            item.OpenedSum = summ;
            bool res = false;
            if(tran == null)
            {
                res = item.Add();
            }
            else
            {
                res = item.Add(tran);
            }
            if (!res)
            {
                item = null;
            }
            else
            {
                if(tran == null)
                {
                    item = new CashExchangeItem(item.Id);
                }
                else
                {
                    item = new CashExchangeItem(item.Id, tran);
                }
               
            }
            return item;
        }

        /// <summary>
        /// A filialId of 0 or less and dates at or below MinSystemDate each drop that condition,
        /// and each condition after the first is joined with "and". It returns an empty list when
        /// nothing matches.
        /// </summary>
        public static List<CashExchangeItem> GetCashItems(long filialId, DateTime beginDate, DateTime endDate)
        {
            var ret = new List<CashExchangeItem>();

            OBBELOR.Libs.Services.Tasks.TaskFilter filter = new OBBELOR.Libs.Services.Tasks.TaskFilter();
            filter.TableName = Config.TableName;
            filter.Page = 1;
            filter.PageSize = 10000;
            filter.ParentId = 0;
            filter.States.Add(TaskStates.Confirmed);
            if (filialId > 0)
            {
                filter.AdditionalFilter += " objectid_1 = " + filialId;
            }
            if (beginDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter))
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += " openedTime >= @beginDate";
                filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (endDate > DateTime2.MinSystemDate)
            {
                if (!string.IsNullOrEmpty(filter.AdditionalFilter))
                {
                    filter.AdditionalFilter += " and ";
                }
                filter.AdditionalFilter += " openedTime < @endDate";
                // The end bound is exclusive at midnight after endDate, so an endDate of the 10th
                // at 15:30 includes shifts opened at any time on the 10th.
                filter.FilterParams.Add(new SqlParameter("@endDate", endDate.Date.AddDays(1)));
            }


            filter.OrderQuery = "order by creationtime desc";
            filter.OrderColumnType = "datetime";

            List<Task> tasks = TaskFactory.GetTasksByPages(filter, typeof(CashExchangeItem));

            if (tasks != null && tasks.Count > 0)
            {
                ret = tasks.Select(x => x as CashExchangeItem).ToList();
            }

            return ret;
        }

        /// <summary>
        /// Throws if there is no shift for the filial or if the newest one is None or Closed.
        /// </summary>
        public static CashExchangeItem GetLastOpenedCashItem(long filialId, IDbTransaction transaction)
        {
            var lastCashItem = GetLastCashItem(filialId, transaction);
            if(lastCashItem == null)
            {
                throw new Exception("ошибка получения текущей кассовой смены");
            }
            if(lastCashItem.CashState != CashExchangeStates.Opened)
            {
                throw new Exception("текущая кассовая смена не открыта, откройте смену и повторите операцию");
            }
            return lastCashItem;
        }
        /// <summary>
        /// Always filters on the given filialId, even 0, and returns the newest confirmed shift by
        /// creation time, or null when the list is empty. A null list from TaskFactory throws
        /// instead.
        /// </summary>
        public static CashExchangeItem GetLastCashItem(long filialId, IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction((tran) => {
                OBBELOR.Libs.Services.Tasks.TaskFilter filter = new OBBELOR.Libs.Services.Tasks.TaskFilter();
                filter.TableName = Config.TableName;
                filter.Page = 1;
                filter.PageSize = 10000;
                filter.ParentId = 0;
                filter.States.Add(TaskStates.Confirmed);
                filter.AdditionalFilter += " objectid_1 = " + filialId;
                filter.OrderQuery = "order by creationtime desc";
                filter.OrderColumnType = "datetime";

                List<OBBELOR.Libs.Services.Tasks.Task> tasks = TaskFactory.GetTasksByPages(filter, typeof(CashExchangeItem), tran as SqlTransaction);

                if (tasks == null)
                {
                    throw new Exception("ошибка получения списка кассовых смен");
                }

                return tasks.Select(x => x as CashExchangeItem).FirstOrDefault();
            
            }, transaction);
        }

    }
}
