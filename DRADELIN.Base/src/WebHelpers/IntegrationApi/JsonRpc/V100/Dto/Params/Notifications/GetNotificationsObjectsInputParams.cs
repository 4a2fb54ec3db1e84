using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Notifications;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications
{
	/// <summary>
	/// Входные праметры для запроса объектов дашборда оповещений
	/// </summary>
	public class GetNotificationsObjectsInputParams : ICurrentUser
	{

		/// <summary>
		/// Размер страницы
		/// </summary>
		public long PageSize { get; set; }
		/// <summary>
		/// Номер страницы
		/// </summary>
		public long PageNumber { get; set; }

		/// <summary>
		/// Текстовый фильтр для поиска по нотифкациям - к примеру по описанию
		/// </summary>
		public string TextFilter { get; set; } = "";
		/// <summary>
		/// Признак, что показываются только просроченные объекты
		/// </summary>
		public bool OnlyOverdue { get; set; }

		/// <summary>
		/// Список видов нотификаций, которые надо загрузить
		/// </summary>
		public List<NotificationGroupTypes> Types { get; set; }
		#region ICurrentUser
		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public string ModuleId { get; set; }
		/// <inheritdoc cref="ICurrentUser"/>
		[JsonIgnore]
		public User CurrentUser { get; set; }
		#endregion
	}
}
