using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Base.Common
{
    /// <summary>
    /// Интерфейс фабрики элементов
    /// <typeparam name="T">Тип элементов</typeparam>
    /// </summary>
    public interface IItemsFactory<T>
    {
        /// <summary>
        /// Создать новый item
        /// </summary>
        T Create();

        /// <summary>
        /// Получить item по id
        /// </summary>
        T GetById(long id, IDbTransaction transaction = null);

        /// <summary>
        /// Создать item в БД
        /// </summary>
        void Add(T item, IDbTransaction transaction = null);

        /// <summary>
        /// Обновить item в БД
        /// </summary>
        void Modify(T item, IDbTransaction transaction = null);

        /// <summary>
        /// Выбрать записи по фильтру
        /// </summary>
        IEnumerable<T> GetByFilter(OBBELOR.Libs.Services.Tasks.TaskFilter filter, IDbTransaction transaction = null);

        /// <summary>
        /// Выбрать все записи
        /// </summary>
        IEnumerable<T> GetAll(bool onlyCreated, bool withoutParent, IDbTransaction transaction = null);

        /// <summary>
        /// Выбор с использованием queryable-запроса
        /// </summary>
        IQueryable<T> Queryable { get; }
    }
}
