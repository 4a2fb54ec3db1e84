using System;
using System.Data;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Предоставляет обработку пропертей для реализации напоминаний.
	/// </summary>
	public interface INotificationsHolder
	{
		/// <summary>
        /// Время напоминания об Объекте
		/// </summary>
        DateTime BaseObjectReminderTime { get; set; }

		/// <summary>
		/// Обновляет информацию о Напоминаниях Базового Обьекта.
		/// </summary>
		/// <param name="transaction">Транзогкция.</param>
		/// <returns>Истина, если успешно;</returns>
		bool UpdateBaseObjectNotifications(IDbTransaction transaction = null);
	}
}
