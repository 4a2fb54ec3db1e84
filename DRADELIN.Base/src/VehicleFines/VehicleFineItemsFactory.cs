/*
 * Stores vehicle fines and builds queries over them. Each lookup collects conditions with
 * AppendFilter, assigns the text to AdditionalFilter and runs GetByFilter; GetItemsFilter only
 * returns the filter, with its ordering and paging set, for the caller to run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;

namespace DRADELIN.Base.VehicleFines
{
    /// <summary>
    /// Хранилище штрафов (таблица VehicleFine)
    /// </summary>
    public class VehicleFineItemsFactory : MyTaskBaseObjectFactory<VehicleFine>
    {
        protected override string TableName => VehicleFine.TableName;

        /// <summary>
        /// Штраф, по которому создано платежное поручение; null, если такого нет
        /// </summary>
        public VehicleFine GetByPaymentOrderId(long paymentOrderId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            AppendFilter(filter, sb, paymentOrderId, null, Conditions.Equal, "PaymentOrderId", "PaymentOrderId");
            filter.AdditionalFilter = sb.ToString();
            // No ordering is set, so if several fines share the order id, whichever row comes
            // first is returned.
            return GetByFilter(filter, transaction).FirstOrDefault();
        }

        /// <summary>
        /// Штраф по его номеру у поставщика данных (UniqueFineId); null, если он еще не сохранен
        /// </summary>
        public async Task<VehicleFine> GetByUniqueFineIdAsync(string uniqueFineId, IDbTransaction transaction, CancellationToken ct)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            // A null id is compared as "", so it finds only fines with an empty stored id.
            AppendFilter(filter, sb, uniqueFineId ?? "", null, Conditions.Equal, "UniqueFineIdString", "UniqueFineIdString");
            filter.AdditionalFilter = sb.ToString();
            return (await GetByFilterAsync(filter, transaction, ct)).FirstOrDefault();
        }

        /// <summary>
        /// Штрафы без даты создания записи
        /// </summary>
        public IEnumerable<VehicleFine> GetAllWithoutCreationDateTime(IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            AppendFilter(filter, sb, OBBELOR.Libs.DateTime2.MinSystemDate, null, Conditions.LessOrEqual, "CreationDateTimeDt", "CreationDateTimeDt");
            // The parameter condition is wrapped so that a NULL creation date and any date at or
            // below MinSystemDate both match.
            filter.AdditionalFilter = "(CreationDateTimeDt is null or " + sb + ")";
            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Фильтр списка штрафов: первые take записей после skip по sortColumn, начисленные с dateFrom,
        /// в статусе оплаты paidStatus, просроченные (срок оплаты прошел) или нет, данного типа.
        /// Незаданные условия не добавляются.
        /// </summary>
        public MyTaskFilter GetItemsFilter(int? take, int? skip, string sortColumn, System.Data.SqlClient.SortOrder? sortOrder, DateTime? dateFrom, PaidStatuses? paidStatus,
            bool? isOverdue = null, FineType? fineType = null)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();

            AppendFilter(filter, sb, dateFrom, null, Conditions.GreaterOrEqual, "FineAccuringDateFrom", "FineAccuringDateDt");
            if (paidStatus != null)
                AppendFilter(filter, sb, VehicleFine.PaidStatusToString(paidStatus), null, Conditions.Equal, "FinePaidStatusString", "FinePaidStatusString");
            if (isOverdue != null)
                AppendFilter(filter, sb, DateTime.Now, null, isOverdue.Value ? Conditions.Less : Conditions.GreaterOrEqual, "ExternalPaymentDueDateTimeDt", "ExternalPaymentDueDateTimeDt");
            if (fineType != null)
                AppendFilter(filter, sb, (long)fineType.Value, null, Conditions.Equal, "FineTypeLong", "FineTypeLong");

            filter.AdditionalFilter = sb.ToString();

            if (!string.IsNullOrEmpty(sortColumn))
                filter.OrderQuery = " order by " + sortColumn + (sortOrder == System.Data.SqlClient.SortOrder.Descending ? " desc" : " asc");

            if (take != null)
            {
                // A take resets Skip to 0 first, and a given skip then overrides it. For example,
                // take 20 with skip 40 gives Skip 40 and Take 20; a skip with no take sets only
                // Skip.
                filter.Skip = 0;
                filter.Take = take.Value;
            }

            if (skip != null)
                filter.Skip = skip.Value;

            return filter;
        }
    }
}
