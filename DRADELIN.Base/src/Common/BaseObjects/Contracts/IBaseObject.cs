using System;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Контракт интерфейса базового обьекта
	/// </summary>
	/// <typeparam name="TId">Тип идентификатора</typeparam>
	public interface IBaseObject<out TId>
	{
		/// <summary>
		/// Уникальный идентификатор Базового Обьекта.
		/// </summary>
		TId BaseObjectId { get; }
		
		/// <summary>
		/// Тип Базового Обьекта.
		/// </summary>
		BaseObjectTypes BaseObjectType { get; }

		/// <summary>
		/// Имя Базового Обьекта.
		/// </summary>
		string BaseObjectName { get; }

		/// <summary>
		/// Дата Базового Обьекта.
		/// </summary>
		DateTime BaseObjectDate { get; }
	}

	/// <summary>
	/// Контракт базового обьекта с идентификатором long: так к обьекту обращаются фабрики,
	/// модули и DTO (см. BaseObjectsFactory).
	/// </summary>
	public interface IBaseObject
	{
		/// <summary>
		/// Уникальный идентификатор Базового Обьекта.
		/// </summary>
		long BaseObjectId { get; }

		/// <summary>
		/// Тип Базового Обьекта.
		/// </summary>
		BaseObjectTypes BaseObjectType { get; }

		/// <summary>
		/// Имя Базового Обьекта.
		/// </summary>
		string BaseObjectName { get; }

		/// <summary>
		/// Дата Базового Обьекта.
		/// </summary>
		DateTime BaseObjectDate { get; }
	}
}
