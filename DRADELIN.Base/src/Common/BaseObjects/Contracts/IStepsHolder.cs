using System.Collections.Generic;
using System.Data;
using LANBEREX.Fields;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Common.BaseObjects.Contracts
{
	/// <summary>
	/// Обрабатывает Этапы движения
	/// </summary>
	public interface IStepsHolder
	{
		/// <summary>
		/// Агрегированное значение статусов.
		/// </summary>
		string AggregatedSecurityBaseObjectStatus { get; set; }

		/// <summary>
		/// Поле типа "Группа", содержит информацию относящуюся к последнему этапу.
		/// </summary>
		FieldGroup LastSecurityBaseObjectSalesStep { get; }

		/// <summary>
		/// Автор последнего этапа.
		/// </summary>
		User LastSecurityBaseObjectSalesStepAuthor { get; }

		/// <summary>
		/// Получение Автора последнего этапа.
		/// </summary>
		/// <param name="transaction"></param>
		User GetLastSecurityBaseObjectSalesStepAuthor(IDbTransaction transaction = null);

		/// <summary>
		/// Все этапы Базового Обьекта
		/// </summary>
		IEnumerable<FieldGroup> BaseObjectSteps { get; }
	}
}
