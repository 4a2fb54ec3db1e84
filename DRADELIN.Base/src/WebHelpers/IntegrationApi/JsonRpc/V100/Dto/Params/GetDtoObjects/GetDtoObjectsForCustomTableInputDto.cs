using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetDtoObjects
{
	/// <summary>
	/// Входной дто для получения таблицы для кастомного зяпроса.
	/// </summary>
	public class GetDtoObjectsForCustomTableInputDto : SimpleViewInputDto
	{
		/// <summary>
		/// Идентификатор базового объекта.
		/// </summary>
		public long BaseObjectId { get; set; }

		/// <summary>
		/// Коллекция тэгов для инжект пайплайн.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> Filter { get; set; }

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

	/// <summary>
	/// Выходной дто для получения таблицы.
	/// </summary>
	public class TableResultOutputDto
	{
		/// <summary>
		/// Список строк таблицы.
		/// </summary>
		public System.Collections.Generic.List<TableRowDto> Rows { get; set; }

		/// <summary>
		/// Общее количество строк.
		/// </summary>
		public long TotalCount { get; set; }
	}
}
