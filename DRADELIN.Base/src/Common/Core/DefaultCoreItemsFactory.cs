using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.BaseInfo;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Reflection;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Common.Core
{
    /// <summary>
    /// Фабрика для действий с объектом типа T
    /// </summary> 
    /// <typeparam name="T"></typeparam>
    public class DefaultCoreItemsFactory<T> : ICoreItemsFactory<T> where T: CoreValues
    {
        #region Properties

        /// <summary>
        /// Имя таблицы
        /// </summary>
        public string TableName => $"Items_{TableId}";

        /// <summary>
        /// Признак того, что фабрика кидает исключения (для использования внутри TryCallDefault - устарело (мало где используется))
        /// </summary>
        public bool ThrowExceptions { get; set; } = true;

        /// <summary>
        /// Признак того, что при генерации фильтра по id используется пустой фильтр
        /// Пустой фильтр - таблица TableId не входит ни в один MetaUniverse - работает для пользователя, у которого нет прав на таблицу или 
        /// у всех без исключения если таблица не входит в метаданные (таблица была загружена из целевой базы и автоматически добавлена в Items_26)
        /// </summary>
        protected virtual bool UseEmptyFilterForId { get; } = true;

        #endregion

        /// <summary>
        /// Создает фабрику элементов указанного типа
        /// </summary>
        /// <param name="tableId"></param>
        public DefaultCoreItemsFactory(long tableId)
        {
            // TableId sets both the table name Items_{TableId} and the CatalogID of every filter.
            TableId = tableId;
        }

        /// <summary>
        /// Идентификатор таблицы (CatalogID). Используется при построении фильтров
        /// </summary>
        public long TableId { get; }

        #region Public methods

        /// <summary>
        /// Создает новый фильтр
        /// </summary>
        /// <returns>пустой фильтр</returns>
        public virtual Query CreateNewFilter()
        {
            return CreateNewEmptyFilter();
        }

        /// <summary>
        /// Создает пустой фильтр
        /// </summary>
        /// <returns></returns>
        public virtual Query CreateNewEmptyFilter()
        {
            // Each call returns a fresh Query, so conditions added to one never leak into another.
            return new Query
            {
                CatalogID = TableId,
                CurrentLanguage = ConfigSettings.DefaultLanguage,
                ThrowExceptions = ThrowExceptions,
            };
        }

        /// <summary>
        /// метод после Add
        /// </summary>
        /// <param name="item"></param>
        /// <param name="transaction"></param>
        protected virtual void PostAdd([NotNull] T item, [NotNull] IDbTransaction transaction)
        {

            // The base hook only checks its arguments; overrides can add work inside the same
            // transaction as the insert.
            if (null == item)
                throw new ArgumentNullException(nameof(item));
            if (null == transaction)
                throw new ArgumentNullException(nameof(transaction));
        }

        /// <summary>
        /// метод после AddImtem
        /// </summary>
        /// <param name="item"></param>
        /// <param name="transaction"></param>
        protected virtual void PostAddItem([NotNull] Item item, [NotNull] IDbTransaction transaction)
        {
            if (null == item)
                throw new ArgumentNullException(nameof(item));
            if (null == transaction)
                throw new ArgumentNullException(nameof(transaction));
        }

        /// <summary>
        /// Создает новый элемент указанного типа, и добавлят его в БД
        /// </summary>
        /// <returns></returns>
        public virtual T Create(IDbTransaction transaction = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // The row is inserted before the typed object exists, and both hooks run in one
                // transaction, so a throwing hook rolls the insert back when this method owns the
                // transaction.
                var item = CoreValues.AddCoreItem(TableId, 0, t);
                PostAddItem(item, t);
                var created = Create(item);
                PostAdd(created, t);
                return created;
            }, transaction);
        }

        /// <summary>
        /// Создает экземпляр указанного типа на основе существующего.
        /// </summary>
        /// <param name="item">Существующий элемент.</param>
        /// <returns>Созданный экземпляр.</returns>
        public virtual T Create(Item item)
        {
            return ReflectionUtils.CreateInstance<T>(item);
        }

        /// <summary>
        /// Создает новый элемент указанного типа, и добавляет его в БД, но в случае ошибки возвращает null
        /// </summary>
        /// <returns></returns>
        public virtual T TryCreate(IDbTransaction transaction = null)
        {
            T item = default(T);
            Exception ex;

            // Any exception from Create is swallowed; a null result is the only sign of failure,
            // and ThrowExceptions is not consulted.
            if (!ExceptionsEater.TryCallDefault(() => item = Create(transaction), out ex))
            {
                return default(T);
            }

            return item;
        }

        /// <summary>
        /// Получает элемент, с которым связана запись на сервере БД, по фильтру
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public virtual T GetItemByFilter(Query filter, IDbTransaction transaction = null)
        {
            if (null == filter)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // The filter passed in is changed: it keeps this transaction and the Top(1) limit
            // after the call.
            filter.Transaction = transaction;
            // Only the first matching row is read; without a sort order, which row comes first is
            // up to the database.
            filter = filter.Top(1);

            var ci = filter.QueryItem();
            if (null != ci)
            {
                return Create(ci);
            }
            return null;
        }

        /// <summary>
        /// With UseEmptyFilterForId the lookup leaves out the extra conditions a derived
        /// CreateNewFilter might add, so a row can be found by id even when that filter would
        /// exclude it.
        /// </summary>
        public virtual T GetById(long id, IDbTransaction transaction = null)
        {
            return GetItemByFilter((UseEmptyFilterForId ? CreateNewEmptyFilter() : CreateNewFilter()).
                Condition(DbItemField.ID, id), transaction);
        }

        public virtual Query CreateFilterById(long id)
        {
            return (UseEmptyFilterForId ? CreateNewEmptyFilter() : CreateNewFilter()).
                Condition(DbItemField.ID, id);
        }

        /// <summary>
        /// This runs synchronously and ignores ct; the Task completes only after the query is done.
        /// </summary>
        public virtual async Task<T> GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct)
        {
            return GetById(id, transaction);
        }

        /// <summary>
        /// Модифицирует связанный с объектом элемент
        /// </summary>
        /// <param name="item"></param>
        /// <param name="transaction"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="Exception"></exception>
        /// <exception cref="ArgumentException"></exception>
        public virtual void Modify(T item, IDbTransaction transaction = null)
        {
            if (null == item)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (null == item.DBItem)
            {
                // An object with no database row cannot be updated.
                throw new ArgumentException();
            }

            // The update runs in the caller's transaction or in a new one, and a false result
            // becomes an exception.
            if (!TransactionHelper.InTransaction(t =>
            {
                return item.Update(t);
            }, transaction))
            {
                throw new Exception(@"Ошибка обновления объекта");
            }
        }

        /// <summary>
        /// Сохраняет элемент объекта без его собственного обновления (пересчетов и версий), как
        /// SimpleUpdate фабрик клиентов и промокодов; объект должен уже быть в базе.
        /// </summary>
        public void SimpleUpdate(T item, IDbTransaction transaction = null)
        {
            if (null == item)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (null == item.DBItem)
            {
                throw new ArgumentException();
            }

            TransactionHelper.InTransaction(t =>
            {
                if (!item.DBItem.Update(t))
                {
                    throw new Exception(@"Ошибка обновления объекта");
                }
            }, transaction);
        }

        /// <summary>
        /// Модифицирует связанный с объектом элемент или возвращает false
        /// </summary>
        /// <param name="item"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public virtual bool TryModify(T item, IDbTransaction transaction = null)
        {
            Exception ex;
            return ExceptionsEater.TryCallDefault(() => Modify(item, transaction), out ex);
        }

        /// <summary>
        /// Получает все элементы типа T
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public virtual IEnumerable<T> GetAll(IDbTransaction transaction)
        {
            var filter = CreateNewFilter();
            return GetByFilter(filter, transaction);
        }

        public virtual async Task<IEnumerable<T>> GetAllAsync(IDbTransaction transaction, CancellationToken ct)
        {
            var filter = CreateNewFilter();
            return await GetByFilterAsync(filter, transaction, ct);
        }

        /// <summary>
        /// Core items are read through Query filters; like the task factories, no LINQ source.
        /// </summary>
        public virtual IQueryable<T> Queryable
        {
            get { throw new NotSupportedException(); }
        }

        public virtual IEnumerable<T> GetByFilter(Query filter, IDbTransaction transaction)
        {
            // Like GetItemByFilter, this sets the transaction on the caller's filter object.
            filter.Transaction = transaction;
            var queryResult = filter.QueryItems();
            var result = new List<T>();
            foreach (var item in queryResult.Values)
            {
                result.Add(Create(item));
            }

            return result;
        }

        public virtual IEnumerable<T> GetByFilterWithTotalPagesCount(Query filter, IDbTransaction transaction, out long totalPagesCount)
        {
            filter.Transaction = transaction;
            // The out value counts pages, not rows, and depends on the page size already set on
            // the filter.
            var queryResult = filter.QueryItems(-1, HolderStatus.All, LoadingType.None, false, out totalPagesCount);
            var result = queryResult.Values.Select(Create).ToList();

            return result;
        }

        public virtual async Task<IEnumerable<T>> GetByFilterAsync(Query filter, IDbTransaction transaction, CancellationToken ct)
        {
            return GetByFilter(filter, transaction);
        }

        public virtual long GetCountByFilter(Query filter, IDbTransaction transaction = null)
        {
            var parameters = new Dictionary<string, object>();
            // The SQL text and parameters are built before the transaction opens, so both use the
            // same parameter names.
            var query = filter.GetCountFilterString(parameters);
            return TransactionHelper.InTransaction(t =>
             {
                 using (var dbCmd = new SqlCommand(query, (SqlConnection) t.Connection, (SqlTransaction) t))
                 {
                     foreach (var p in parameters)
                     {
                         dbCmd.Parameters.AddWithValue(p.Key, p.Value);
                     }

                     var res = dbCmd.ExecuteScalar();

                     // COUNT always gives a value, but null and DBNull are still mapped to 0 for
                     // safety.
                     return null == res || res is DBNull ? 0 : Convert.ToInt64(res);
                 }
             }, transaction);
        }

        public virtual async Task<long> GetCountByFilterAsync(Query filter, IDbTransaction transaction, CancellationToken ct)
        {
            var parameters = new Dictionary<string, object>();
            var query = filter.GetCountFilterString(parameters);
            return await TransactionHelper.InTransactionAsync(async (t, c) =>
             {
                 using (var cmd = new SqlCommand(query, (SqlConnection) t.Connection, (SqlTransaction) t))
                 {
                     foreach (var p in parameters)
                     {
                         cmd.Parameters.AddWithValue(p.Key, p.Value);
                     }

                     // Unlike the other async methods, this one passes the token on to the
                     // database call.
                     var res = await cmd.ExecuteScalarAsync(c);

                     return null == res || res is DBNull ? 0 : Convert.ToInt64(res);
                 }
             }, transaction, ct);
        }

        #endregion

        public Type GetColumnType(string propertyName)
        {
            if (propertyName == null)
            {
                return null;
            }
            // Only public instance properties are found, and names are case-sensitive.
            PropertyInfo prop = typeof(T).GetProperty(propertyName);
            if (prop == null)
            {
                return null;
            }
            return prop.PropertyType;
        }

        public string GetColumnTypeString(string propertyName)
        {
            Type type = GetColumnType(propertyName);
            if (type == null)
            {
                return null;
            }
            if (type == typeof(DateTime))
            {
                return "datetime";
            }

            if (type == typeof(int))
            {
                return "int";
            }

            if (type == typeof(string))
            {
                return "string";
            }

            // Types other than DateTime, int and string give an empty string; an unknown property
            // gives null.
            return "";
        }
    }
}
