using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Модель входного аргумента для применения фильтра.
	/// </summary>
	public class SetCurrentFilterInputDto : SimpleViewInputDto
	{
		/// <summary>
		/// Id применяемого фильтра.
		/// </summary>
		public long FilterId { get; set; }
	}
}
