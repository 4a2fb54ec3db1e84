using System;
using System.Collections.Generic;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Задача из деловой среды
	/// </summary>
	public class SaveTaskContainerInputParams
	{
		/// <summary>
		/// Название задачи
		/// </summary>
		public string TaskName { get; set; }
		/// <summary>
		/// Код типа
		/// </summary>
		public string TaskTypeCode { get; set; }
		/// <summary>
		/// Название типа
		/// </summary>
		public string TaskTypeName { get; set; }
		/// <summary>
		/// Статус выполнения
		/// </summary>
		public BusinessTaskStatuses TaskStatus { get; set; }
		/// <summary>
		/// Тип исполнителя (роль / сотрудник / филиал)
		/// </summary>
		public ExecutorTypes ExecutorType { get; set; }
		/// <summary>
		/// Объект привязки
		/// </summary>
		public IBaseObject PrimaryObject { get; set; }
		/// <summary>
		/// Описание
		/// </summary>
		public string CommonDescription { get; set; }
		/// <summary>
		/// Дата начала выполнения
		/// </summary>
		public DateTime? AvaliabilityDateTime { get; set; }
		/// <summary>
		/// Дата окончания выполнения
		/// </summary>
		public DateTime? ExpectedСompletionDateTime { get; set; }
		/// <summary>
		/// Существует ли временное ограничение
		/// </summary>
		public bool ExistStartDeadline { get; set; }
		/// <summary>
		/// Роли получателей
		/// </summary>
		public List<string> TargetRoles { get; set; }
		/// <summary>
		/// Коды получателей (пользователей)
		/// </summary>
		public List<long> TargetUserCodes { get; set; }
		/// <summary>
		/// Коды получателей (филиалов)
		/// </summary>
		public List<long> TargetBranchCodes { get; set; }
	}
}
