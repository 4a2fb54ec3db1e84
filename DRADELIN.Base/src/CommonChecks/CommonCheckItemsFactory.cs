using System;
using System.Collections.Generic;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Users;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.CommonChecks;


namespace DRADELIN.Base.CommonChecks
{
    /// <summary>
    /// Фабрика задач "Чек"
    /// </summary>
    public class CommonCheckItemsFactory : TaskBaseObjectFactory<CommonCheck>
    {
        public CommonCheckItemsFactory() : base("CommonCheck")
        {
        }

        /// <summary>
        /// Создание чека.
        /// </summary>
        /// <param name="id">ID задачи</param>
        /// <returns>Чек</returns>
        public override CommonCheck Create(long? id)
        {
            // A new check (id == null) is stamped with the session user and that user's branch; an
            // existing check is returned as loaded.
            CommonCheck result = base.Create(id);

            if (id == null)
            {
                User user = ClientSession.Instance.User;
                {
                    result.CheckAuthor = user;

                    // Устанавливаем филиал

                    var currentUserFilial = user.GetUserFilial();

                    // Without a branch the code falls back to -1 and an empty title rather than
                    // null, so later code never sees a null branch name.
                    result.FilialCode = currentUserFilial?.ID ?? -1;
                    result.FilialName = currentUserFilial?.Title ?? "";
                }
            }

            return result;
        }

        #region Get Items

        /// <summary>
        /// Метод для получения отфильтрованных и отсортированных чеков.
        /// </summary>
        /// <param name="sortColumn">Колонка для сортировки</param>
        /// <param name="sortOrder">Направление сортировки</param>
        /// <param name="minDate">Минимально дата создания (необязательный параметр)</param>
        /// <param name="maxDate">Максимальная дата создания (необязательный параметр)</param>
        /// <param name="smartFilter">Фильтр СмартПоиск (необязательный параметр)</param>
        /// <param name="filialIds">Коллекция идентификаторов филиалов</param>
        /// <param name="take">Сколько и какие именно записи нужно вернуть (необязательный параметр). Например: скипнуть 0 записей; вернуть 1000. (0, 1000)</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Список чеков</returns>
        public IEnumerable<CommonCheck> GetFilteredAndSortedChecks(string sortColumn, SortOrder sortOrder, DateTime? minDate, DateTime? maxDate,
            string smartFilter, List<long> filialIds, int? take, IDbTransaction transaction = null)
        {
            // Thin overload with no client or contract restriction; it forwards straight to the
            // full version.
            return GetFilteredAndSortedChecks(sortColumn, sortOrder, minDate, maxDate, smartFilter, filialIds, null, null, take, transaction);
        }

        /// <summary>
        /// Получить все чеки клиента
        /// <remarks> Сортировка по дате создания от новых к старым </remarks>   
        /// </summary>
        /// <param name="clientCode">Код клиента</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Список чеков</returns>
        public IEnumerable<CommonCheck> GetClientChecks(long clientCode, IDbTransaction transaction = null)
        {
            // Newest first, no paging limit: take is passed as null, so every check of the client
            // is returned.
            return GetFilteredAndSortedChecks("CreationTime", SortOrder.Descending, null, null,
                null, null, clientCode, null, null, transaction);
        }


        /// <summary>
        /// Медод для получения всех чеков по договору.
        /// <remarks> Сортировка по дате создания от новых к старым </remarks>   
        /// </summary>
        /// <param name="contractCode">Код контракта</param>
        /// <param name="transaction">Транзакция (необязательный параметр)</param>
        /// <returns>Список чеков</returns>
        public IEnumerable<CommonCheck> GetContractChecks(long contractCode, IDbTransaction transaction = null)
        {
            return GetFilteredAndSortedChecks("CreationTime", SortOrder.Descending, null, null,
                null, null, null, contractCode, null, transaction);
        }

        /// <summary>
        /// Метод для получения всех чеков по клиенту и договору
        /// <remarks> Сортировка по дате создания от новых к старым </remarks>   
        /// </summary>
        /// <param name="contractCode">Код договора</param>
        /// <param name="clientCode">Код клиента</param>
        /// <param name="transaction">Транзакция (необязательный параметр)</param>
        /// <returns>Список чеков</returns>
        public IEnumerable<CommonCheck> GetClientAndContractChecks(long? contractCode, long? clientCode, IDbTransaction transaction = null)
        {
            // Either code may be null; a null code adds no condition, so passing both null returns
            // all checks, unpaged.
            return GetFilteredAndSortedChecks("CreationTime", SortOrder.Descending, null, null,
                null, null, clientCode, contractCode, null, transaction);
        }

        #endregion

        public override BaseDtoFactory GetDtoFactory()
        {
            return new CommonCheckDtoFactory();
        }


        /// <summary>
        /// Получение фильтра для коллекции из фильтра на странице
        /// </summary>
        /// <param name="moduleId">id страницы</param>
        /// <param name="aviableUserFilials">доступные филиалы</param>
        /// <param name="currentUserFilial">текущий филиал</param>
        /// <param name="aviableUserCompanies"></param>
        /// <param name="currentUserId">id текущего пользователя</param>
        /// <param name="currentUserRoles">роли текущего пользователя</param>
        /// <param name="filter">фильтр на странице</param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="sortProperty"></param>
        /// <param name="orderDirection"></param>
        /// <returns>фильтр для коллекции</returns>
        public override object RestoreCollectionFilter(string moduleId,
         List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles,
         Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {


            // An empty smart filter adds no condition, the same as a missing key.
            string smartFilter = "";
            List<long> filialIds = null;
            List<string> checkTypes = null;
            DateTime? minDate = null;
            DateTime? maxDate = null;


            // Unknown filter keys are ignored, and a key that is absent leaves its restriction
            // off.
            foreach (var filterId in filter.Keys)
            {
                string val = filter[filterId];
                switch (filterId)
                {
                    //строка умного поиска
                    case "txtSmartFilter":
                        smartFilter = val;
                        break;
                    //филиалы
                    case "ddlCheckedFilials":
                        filialIds = DtoUtils.RestoreFilials(val, aviableUserFilials, currentUserFilial);
                        break;
                    //Типы всех чеков
                    case "ddlCheckedCommonChecksTypes":
                        checkTypes = DtoUtils.RestoreStringCollection(val);
                        break;
                    //дата начала
                    case "dateFrom":
                        minDate = DtoUtils.RestoreDate(val);
                        break;
                    //дата окончания
                    case "dateTo":
                        maxDate = DtoUtils.RestoreDate(val);
                        break;
                    default:
                        break;
                }
            }

            // Client and contract are never restricted from the page filter; only dates, text,
            // branches and check types are.
            return GetTaskFilter(minDate, maxDate, smartFilter, filialIds, null, null, checkTypes);
        }

       

        /// <summary>
        /// Builds the WHERE fragment by joining conditions with AND, values going in as SQL
        /// parameters. Check types are the exception: they are column names and are bracket-quoted,
        /// with ']' doubled.
        /// </summary>
        public TaskFilter GetTaskFilter(DateTime? minDate, DateTime? maxDate,
            string smartFilter, List<long> filialIds, long? clientCode, long? contractCode, List<string> checkTypes = null)
        {
            TaskFilter filter = CreateFilter();
            var sb = new StringBuilder();
            if (minDate != null)
            {
                // Every block adds " AND" only when something is already written, so the first
                // condition never starts with AND.
                if (0 < sb.Length)
                    sb.Append(" AND");

                filter.FilterParams.Add(new SqlParameter("@CreationTimeMin", minDate.Value));

                sb.Append(" (CreationTime >= @CreationTimeMin)");
            }

            if (maxDate != null)
            {


                if (0 < sb.Length)
                    sb.Append(" AND");

                filter.FilterParams.Add(new SqlParameter("@CreationTimeMax", maxDate.Value));

                // The upper bound is exclusive and the lower one inclusive, so a range from day D
                // to day D+1 covers exactly one day.
                sb.Append(" (CreationTime < @CreationTimeMax)");
            }

            if (!string.IsNullOrEmpty(smartFilter))
            {
                if (0 < sb.Length)
                    sb.Append(" AND");

                // The text is wrapped in '%' for a contains-match. '%' or '_' typed by the user
                // still act as LIKE wildcards.
                filter.FilterParams.Add(new SqlParameter("@smartFilter", "%" + smartFilter + "%"));

                sb.Append(" ((ContractName LIKE @smartFilter) OR"  + 
                    " (ClientDataStr LIKE @smartFilter) OR" +
                    " (AutoDataStr LIKE @smartFilter) OR" +
                    " (PrincipalDataStr LIKE @smartFilter))");
            }
            
            if (clientCode != null)
            {
                if (0 < sb.Length)
                    sb.Append(" AND");

                filter.FilterParams.Add(new SqlParameter("@ClientCode", clientCode.Value));

                sb.Append(" (ClientCode = @ClientCode)");
            }

            if (contractCode != null)
            {
                if (0 < sb.Length)
                    sb.Append(" AND");

                filter.FilterParams.Add(new SqlParameter("@ContractCode", contractCode.Value));

                sb.Append(" (ContractCode = @ContractCode)");
            }


            if (filialIds != null && filialIds.Any())
            {
                // The branch condition comes from the base AppendFilter, which writes into the
                // same builder and parameter list.
                AppendFilter(filter, sb, filialIds, Conditions.Equal, "FilialCode", "FilialCode");
            }

            //по типу чека
            if (checkTypes != null && checkTypes.Any())
            {
                if (0 < sb.Length)
                    sb.Append(" AND");

                sb.Append(" (");

                for (int i = 0; i < checkTypes.Count; i++)
                {
                    // Each type is a column; a check matches when any selected column is
                    // non-empty. For ["A","B"] this gives " ([A] <> '' OR [B] <> '')".
                    sb.Append("[" + (checkTypes[i] ?? "").Replace("]", "]]") + "] <> ''");

                    if (i != checkTypes.Count - 1)
                    {
                        sb.Append(" OR ");
                    }

                }

                sb.Append(")");

            }


            // Appended with +=, so any fragment CreateFilter already put in AdditionalFilter is
            // kept in front.
            filter.AdditionalFilter += sb.ToString();
            return filter;
        }

        /// <summary>
        /// Метод для получения фильтра чеков.
        /// </summary>
        /// <param name="sortColumn">Колонка для сортировки</param>
        /// <param name="sortOrder">Направление сортировки</param>
        /// <param name="minDate">Минимально дата создания (необязательный параметр)</param>
        /// <param name="maxDate">Максимальная дата создания (необязательный параметр)</param>
        /// <param name="smartFilter">Фильтр СмартПоиск (необязательный параметр)</param>
        /// <param name="filialIds">Коллекция идентификаторов филиалов</param>
        /// <param name="take">Сколько и какие именно записи нужно вернуть (необязательный параметр). Например: скипнуть 0 записей; вернуть 1000. (0, 1000)</param>
        /// <returns>Фильтр чеков</returns>
        public TaskFilter GetChecksFilter(string sortColumn, SortOrder sortOrder, DateTime? minDate, DateTime? maxDate,
            string smartFilter, List<long> filialIds, long? clientCode, long? contractCode, int? take = 1000)
        {
            TaskFilter filter = GetTaskFilter(minDate, maxDate, smartFilter, filialIds, clientCode, contractCode);

            // Sorting is set only when a direction and a column are both given; otherwise the
            // order is left to the base filter.
            if (SortOrder.Unspecified != sortOrder && !string.IsNullOrEmpty(sortColumn))
            {
                string sortOrderString = (sortOrder == SortOrder.Ascending) ? "asc" : "desc";

                // sortColumn is placed in the SQL text unquoted, so it must be a column name
                // chosen by the caller.
                filter.OrderQuery = " order by " + sortColumn + " " + sortOrderString;
                filter.OrderColumnType = GetColumnTypeString(sortColumn);
            }

            // take becomes page 1 of size take, so only the first take rows come back; null leaves
            // paging unset.
            if (take != null)
            {
                filter.Page = 1;
                filter.PageSize = (int)take;
            }

            return filter;
        }

        /// <summary>
        /// Метод для получения отфильтрованных и отсортированных чеков.
        /// </summary>
        /// <param name="sortColumn">Колонка для сортировки</param>
        /// <param name="sortOrder">Направление сортировки</param>
        /// <param name="minDate">Минимально дата создания (необязательный параметр)</param>
        /// <param name="maxDate">Максимальная дата создания (необязательный параметр)</param>
        /// <param name="smartFilter">Фильтр СмартПоиск (необязательный параметр)</param>
        /// <param name="filialIds">Коллекция идентификаторов филиалов</param>
        /// <param name="clientCode">Код клиента (необязательный параметр)</param>
        /// <param name="contractCode">Код контракта (необязательный параметр)</param>
        /// <param name="take">Сколько и какие именно записи нужно вернуть (необязательный параметр). Например: скипнуть 0 записей; вернуть 1000. (0, 1000)</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Список чеков</returns>
        public IEnumerable<CommonCheck> GetFilteredAndSortedChecks(string sortColumn, SortOrder sortOrder, DateTime? minDate, DateTime? maxDate,
            string smartFilter, List<long> filialIds, long? clientCode, long? contractCode, int? take = 1000, IDbTransaction transaction = null)
        {
            TaskFilter filter = GetChecksFilter(sortColumn, sortOrder, minDate, maxDate, smartFilter, filialIds, clientCode, contractCode, take);

            return GetByFilter(filter, transaction);
        }

    }
}
