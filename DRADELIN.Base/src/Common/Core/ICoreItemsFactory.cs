using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;

namespace DRADELIN.Base.Common.Core
{
    /// <summary>
	/// Класс, описывающий интерфейс 
	/// <typeparam name="T">Тип элементов</typeparam>
	/// </summary>
	public interface ICoreItemsFactory<T>
	{
		/// <summary>
		/// Создать новый Item
		/// </summary>
		T Create(IDbTransaction transaction = null);

		/// <summary>
		/// Создать новый Item (DB=null)
		/// </summary>
		T TryCreate(IDbTransaction transaction = null);

		/// <summary>
		/// Создать Item из Core Item
		/// </summary>
		T Create(Item item);

		/// <summary>
		/// Выбрать одну запись по id
		/// </summary>
		T GetById(long id, IDbTransaction transaction = null);


		/// <summary>
		/// Обновить существующую запись в БД
		/// </summary>
		void Modify(T item, IDbTransaction transaction = null);


		/// <summary>
		/// Обновить существующую запись в БД
		/// </summary>
		bool TryModify(T item, IDbTransaction transaction = null);


		/// <summary>
		/// Выбрать записи из БД по фильтру
		/// </summary>
		IEnumerable<T> GetByFilter(Query filter, IDbTransaction transaction = null);


		/// <summary>
		/// Выбор из Core с использованием queryable-запроса
		/// </summary>
		IQueryable<T> Queryable { get; }
	}
}
