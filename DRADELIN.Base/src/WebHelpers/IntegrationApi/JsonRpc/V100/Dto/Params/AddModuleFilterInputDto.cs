using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params
{
	/// <summary>
	/// Модель входного аргумента для добавления фильтра.
	/// </summary>
	public class AddModuleFilterInputDto : SimpleViewInputDto
	{
		/// <summary>
		/// Имя нового фильтра.
		/// </summary>
		public string FilterName { get; set; }

		/// <summary>
		/// Текущие значения фильтров.
		/// </summary>
		public Dictionary<string, string> CurrentFilterValues { get; set; }
	}
}
