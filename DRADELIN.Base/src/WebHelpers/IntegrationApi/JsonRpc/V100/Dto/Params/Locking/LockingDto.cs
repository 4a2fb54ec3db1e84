using System;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking
{
	/// <summary>
	/// Модель мастер-записи на блокировке объекта
	/// </summary>
	public class LockingDto
	{
		/// <summary>
		/// Тип заблокированного объекта
		/// </summary>
		public BaseObjectTypes LockedObjectType { get; set; }

		/// <summary>
		/// Id заблокированного объекта
		/// </summary>
		public long LockedObjectCode { get; set; }

		/// <summary>
		/// Название заблокированного объекта
		/// </summary>
		public string LockedObjectName { get; set; }

		/// <summary>
		/// Имя пользователя, который провел блокировку
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Дата и время блокировки
		/// </summary>
		public DateTime LockDateTime { get; set; }

		/// <summary>
		/// Идентификатор пользователя, на которого наложена блокировка
		/// </summary>
		public long UserCode { get; set; }

		/// <summary>
		/// Филиал пользователя.
		/// </summary>
		public string UserFilial { get; set; }
	}
}
