using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// Фабрика для работы с элементом справочника "Заполнения требований Big Data"
    /// </summary>
    public class RequestBigDataFactory : TaskBaseObjectFactory<RequestBigDataItem>
    {
        /// <summary>
        /// фабрика подгружет только элемент, который хранится в справочнике "Заполнения требований Big Data"
        /// </summary>
        protected override bool OnlyCreatedDefault => true;

        /// <summary>
        /// фабрика работы с элементом справочника "Заполнения требований Big Data"
        /// </summary>
        public RequestBigDataFactory() : base("request_bigData")
        {

        }

        /// <summary>
        /// ПОлучает сущности, заданного типа, удовлетворяющие заданным условиям
        /// </summary>
        /// <param name="moduleId">Идентификатор вызвавшего модуля</param>
        /// <param name="aviableUserFilials">Доступные фиалы</param>
        /// <param name="currentUserFilial">Текущий фиалы</param>
        /// <param name="aviableUserCompanies">Доступные компании</param>
        /// <param name="currentUserId">id пользователя</param>
        /// <param name="currentUserRoles">Роли пользователя</param>
        /// <param name="filter">Вхолные фильтры</param>
        /// <param name="pageNumber">Номер страницы</param>
        /// <param name="pageSize">Количество строк на странице</param>
        /// <param name="sortProperty">Свойство для сортировки</param>
        /// <param name="orderDirection">Направление сортировки</param>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            // Filtered collection loading is not supported by this factory and always yields null.
            return null;
        }

        /// <summary>
        /// Задачи по номерам
        /// </summary>
        public List<RequestBigDataItem> GetByIds(List<long> ids, IDbTransaction transation)
        {
            // Null, zero, negative and repeated ids are dropped, so for example [3, 0, 3, -1]
            // queries only id 3.
            var checkIds = ids?.Where(x => x > 0).Distinct().ToList() ?? new List<long>();
            // An empty id list would produce "id in ()", which is invalid SQL, so no query is run
            // for it.
            if (checkIds.Count == 0)
            {
                return new List<RequestBigDataItem>();
            }

            var filter = CreateFilter();
            // The ids are joined as plain numbers into the SQL text, which is only acceptable
            // because they are longs.
            filter.AdditionalFilter = $" id in ({checkIds.JoinSeparator(",", false)})";
            // Results come back in ascending id order, not in the order of the input list.
            filter.OrderQuery = "order by id asc";
            filter.OrderColumnType = "long";
            return TransactionHelper.InTransaction(t => GetByFilter(filter, t).ToList(), transation);
        }

        /// <summary>
        /// Gives callers a fresh filter on the request_bigData table to fill in themselves.
        /// </summary>
        public TaskFilter GetFilter()
        {
            return CreateFilter();
        }
    }
}
