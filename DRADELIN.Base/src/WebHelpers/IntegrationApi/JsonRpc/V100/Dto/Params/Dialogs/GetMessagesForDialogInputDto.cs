using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Входной дто для получения сообшений для переданного диалога.
	/// </summary>
	public class GetMessagesForDialogInputDto : ICurrentUser
	{
		/// <summary>
		/// Id диалога..
		/// </summary>
		public long DialogId { get; set; }

		/// <summary>
		/// Отметить сообшения прочитанными.
		/// </summary>
		public bool MarkAsRead { get; set; }

		/// <summary>
		/// Получить сообшения после сообщения.
		/// </summary>
		public long MessagesAfterId { get; set; }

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
