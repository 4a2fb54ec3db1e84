using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using System.Collections.Generic;
using LANBEREX.Fields;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests
{
	/// <summary>
	/// Входной дто для обновления значений заявки.
	/// </summary>
	public class UpdateRequestInputDto : ValidateObjectInputParams
	{
		/// <summary>
		/// Данные шагов заявки.
		/// </summary>
		public List<FieldGroup> Steps { get; set; }
	}
}
