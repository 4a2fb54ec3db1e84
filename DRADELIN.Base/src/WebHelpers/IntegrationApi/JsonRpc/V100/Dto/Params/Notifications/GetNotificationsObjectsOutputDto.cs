using System.Collections.Generic;
using HtmlAgilityPack;
using DRADELIN.Base.Events;
using DRADELIN.Base.Notifications;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications
{
	/// <summary>
	/// Выходная модель для выборки объекта, отображаемого в списке на клиенте
	/// </summary>
	public class GetNotificationsObjectsOutputDto
	{
		/// <summary>
		/// TotalCount is set separately from Items, so it need not equal Items.Count.
		/// </summary>
		public List<NotificationDto> Items { get; set; }
		public long TotalCount { get; set; }
	}
}
