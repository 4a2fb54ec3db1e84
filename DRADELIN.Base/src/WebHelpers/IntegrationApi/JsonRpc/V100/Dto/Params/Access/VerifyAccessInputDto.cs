using System;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Access
{
	/// <summary>
	/// Входной дто для проверки прав доступа на действие с объектом
	/// </summary>
	public class VerifyAccessInputDto : BaseObjectRequest
	{
		/// <summary>
		/// Тип операции
		/// </summary>
		public TypeOperation TypeOperation { get; set; }
		/// <summary>
		/// Дата учета
		/// </summary>
		public DateTime AccountingTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
	}
}
