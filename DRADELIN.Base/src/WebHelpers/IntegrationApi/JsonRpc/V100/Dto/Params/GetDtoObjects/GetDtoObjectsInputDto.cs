using Tortalor.Aquilon2.Core;
using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetDtoObjects
{
	/// <summary>
	/// Входной дто для получения таблицы.
	/// </summary>
	public class GetDtoObjectsInputDto : SimpleViewInputDto
	{
		/// <summary>
		/// Коллекция тэгов для инжект пайплайн.
		/// </summary>
		public Dictionary<string, string> Filter { get; set; }

		/// <summary>
		/// Размер страницы.
		/// </summary>
		public int? PageSize { get; set; }

		/// <summary>
		/// Номер страницы.
		/// </summary>
		public int? PageNumber { get; set; }

		/// <summary>
		/// Для какой колонки надо отсортировать (по код, по наименованию задачи).
		/// </summary>
		public string SortColumn { get; set; } = "";

		/// <summary>
		/// Как сортировать (по возрастанию или убыванию).
		/// </summary>
		public SortModes? SortMode { get; set; } = SortModes.ASC;
	}
}
