using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetObjectView
{
	/// <summary>
	/// Входные параметры запроса на получения представления объекта
	/// </summary>
	public class GetObjectViewInputParams : ICurrentUser
	{
		/// <summary>
		/// Тип запрашиваемого представление.
		/// </summary>
		public DtoObjectViewType DtoViewType { get; set; } = DtoObjectViewType.Unknown;

		/// <summary>
		/// Идентификатор объекта
		/// </summary>
		public long ObjectId { get; set; }

		/// <summary>
		/// Признак необходимости вернуть пустой объект.
		/// </summary>
		public bool ReturnEmptyObject { get; set; }

		/// <summary>
		/// Тип объекта
		/// </summary>
		public BaseObjectTypes BaseObjectType { get; set; }

		/// <summary>
		/// Код кастомного представления. Для получения провайдера.
		/// </summary>
		public string CustomViewName { get; set; } = "";

		/// <summary>
		/// Фильтр.
		/// </summary>
		public Dictionary<string, string> Filter { get; set; }

		#region ICurrentUser

		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public string ModuleId { get; set; }

		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public User CurrentUser { get; set; }

		#endregion ICurrentUser
	}
}
