using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Входной дто для получения сообшений для переданного клиента.
	/// </summary>
	public class GetMessagesForClientnputDto : ICurrentUser
	{
		/// <summary>
		/// PageNumber and PageSize have no defaults and arrive as zero when the caller omits them.
		/// ChannelId defaults to an empty string.
		/// </summary>
		public long DialogClientId { get; set; }

		public string ChannelId { get; set; } = "";

		public int PageNumber { get; set; }

		public int PageSize { get; set; }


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
