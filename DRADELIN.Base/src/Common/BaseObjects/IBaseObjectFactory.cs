using System.Collections.Generic;
using System.Data;
using System.Threading;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Core;
using DRADELIN.Images.Dom;
using LANBEREX.Fields;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Base.Common.BaseObjects
{
    /// <summary>
    /// Базовый интерфейс фабрики-обьекта.
    /// </summary>
    public interface IBaseObjectFactory
    {
        /// <summary>
        /// Получить обьект по идентификатору
        /// </summary>
        /// <param name="id">Уникальный идентификатор обьекта</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает указанный обьект</returns>
        IBaseObject GetById(long id, IDbTransaction transaction = null);
        /// <summary>
        /// Async form of GetById; the transaction and token must be passed explicitly.
        /// </summary>
        System.Threading.Tasks.Task<IBaseObject> GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Получить все обьекты по типу обьекта
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает все обьекты указанного типа</returns>
        IEnumerable<IBaseObject> GetAll(IDbTransaction transaction = null);
        /// <summary>
        /// Async form of GetAll.
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<IBaseObject>> GetAllAsync(IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Получить обьекты по фильтру
        /// </summary>
        /// <param name="filter">Указываемый фильтр</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает обьекты согласно указанному фильтру</returns>
        IEnumerable<IBaseObject> GetByFilter(object filter, IDbTransaction transaction = null);
        /// <summary>
        /// Async form of GetByFilter. The filter is untyped here, and each factory decides which
        /// filter type it accepts.
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<IBaseObject>> GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Получение количества обьектов по фильтру
        /// </summary>
        /// <param name="filter">Указываемый фильтр</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает роличество обьектов согласно указанному фильтру</returns>
        long GetCountByFilter(object filter, IDbTransaction transaction = null);
        /// <summary>
        /// Async form of GetCountByFilter.
        /// </summary>
        System.Threading.Tasks.Task<long> GetCountByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Сохранить обьект в базу данных
        /// </summary>
        /// <param name="item">Обьект для сохранения</param>
        /// <param name="transaction">Транзакция</param>
        void Modify(IBaseObject item, IDbTransaction transaction = null);

        /// <summary>
        /// Сохранить обьект в базу данных без Версионного обновления
        /// </summary>
        /// <param name="item">Обьект для сохранения</param>
        /// <param name="transaction">Транзакция</param>
        void SimpleUpdate(IBaseObject item, IDbTransaction transaction = null);

        /// <summary>
        /// Восстанавливает Фильтр для получения списка объектов
        /// </summary>
        object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, Tortalor.Aquilon2.Core.SortModes orderDirection);

        /// <summary>
        /// Получить фабрику по преобразованию Entity в DTO
        /// </summary>
        /// <returns></returns>
        BaseDtoFactory GetDtoFactory();
    }

    /// <summary>
    /// Typed version of the factory. The "new" members hide the untyped ones, so a call through the
    /// base interface still gets IBaseObject results, and implementations must supply both.
    /// </summary>
    public interface IBaseObjectFactory<TItem> : IBaseObjectFactory
        where TItem : IBaseObject
    {
        /// <summary>
        /// Получить обьект по идентификатору
        /// </summary>
        /// <param name="id">Уникальный идентификатор обьекта</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает указанный обьект</returns>
        new TItem GetById(long id, IDbTransaction transaction = null);
        /// <summary>
        /// Typed async lookup, matching the untyped one above.
        /// </summary>
        new System.Threading.Tasks.Task<TItem> GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Получить обьекты по фильтру
        /// </summary>
        /// <param name="filter">Указываемый фильтр</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает обьекты согласно указанному фильтру</returns>
        new IEnumerable<TItem> GetByFilter(object filter, IDbTransaction transaction = null);
        /// <summary>
        /// Typed async filter query.
        /// </summary>
        new System.Threading.Tasks.Task<IEnumerable<TItem>> GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Получить все обьекты по типу обьекта
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Возращает все обьекты указанного типа</returns>
        new IEnumerable<TItem> GetAll(IDbTransaction transaction = null);
        /// <summary>
        /// Typed async fetch of all objects.
        /// </summary>
        new System.Threading.Tasks.Task<IEnumerable<TItem>> GetAllAsync(IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Сохранить обьект в базу данных
        /// </summary>
        /// <param name="item">Обьект для сохранения</param>
        /// <param name="transaction">Транзакция</param>
        new void Modify(TItem item, IDbTransaction transaction = null);
    }

    /// <summary>
    /// Интерфейс фабрики, выполняемой при обращении к базе данных по фильтру
    /// </summary>
    public interface IBaseObjectFactory<TItem, in TFilter> : IBaseObjectFactory<TItem>, IBaseObjectFactory
        where TItem : IBaseObject
    {
        /// <summary>
        /// Overloads with a typed filter. Calls through IBaseObjectFactory still reach the
        /// object-based versions.
        /// </summary>
        new IEnumerable<TItem> GetByFilter(TFilter filter, IDbTransaction transaction = null);
        /// <summary>
        /// Async form of the typed filter query.
        /// </summary>
        new System.Threading.Tasks.Task<IEnumerable<TItem>> GetByFilterAsync(TFilter filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Count with a typed filter.
        /// </summary>
        new long GetCountByFilter(TFilter filter, IDbTransaction transaction = null);
        /// <summary>
        /// Async form of the typed count.
        /// </summary>
        new System.Threading.Tasks.Task<long> GetCountByFilterAsync(TFilter filter, IDbTransaction transaction, CancellationToken ct);
    }
}
