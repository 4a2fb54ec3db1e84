using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Входной дто для создания нового диалога.
	/// </summary>
	public class CreateNewDialogInputDto : ICurrentUser
	{
		/// <summary>
		/// Id клиика.
		/// </summary>
		public long ClientId { get; set; } = -1;

		/// <summary>
		/// Id канала.
		/// </summary>
		public string ChannelId { get; set; } = "";

		/// <summary>
		/// Индекс номера телефона.
		/// </summary>
		public int PhoneIndex { get; set; } = -1;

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
