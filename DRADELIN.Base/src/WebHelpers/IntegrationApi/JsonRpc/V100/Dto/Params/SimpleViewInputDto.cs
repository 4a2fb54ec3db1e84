using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Модель входного аргумента для вывода доступных фильтров.
	/// </summary>
	public class SimpleViewInputDto : ICurrentUser
	{
		/// <summary>
		/// Код конфигурации представления.
		/// </summary>
		public string ViewId { get; set; }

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
