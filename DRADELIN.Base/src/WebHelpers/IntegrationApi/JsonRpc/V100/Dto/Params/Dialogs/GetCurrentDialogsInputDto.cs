using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs
{
	/// <summary>
	/// Входной дто для получения текущих диалогов.
	/// </summary>
	public class GetCurrentDialogsInputDto : ICurrentUser
	{
		/// <summary>
		/// Значение для фильтра.
		/// </summary>
		public string Filter { get; set; } = "";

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
