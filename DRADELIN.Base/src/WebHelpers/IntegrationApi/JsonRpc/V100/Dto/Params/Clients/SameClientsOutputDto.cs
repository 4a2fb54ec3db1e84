/*
 * Builds the reply for a same-clients lookup: the extension GetDto turns a list of ClientInfo into
 * a flag plus a five-column table, one row per client. The name and phone cells are rendered
 * through the given personal-data access level, so the same clients can appear differently to
 * callers with different levels.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients
{
	/// <summary>
	/// Выходной дто для получения одинаковых клиентов
	/// </summary>
	public class SameClientsOutputDto
	{
		/// <summary>
		/// Существуют ли одинаковые клиенты
		/// </summary>
		public bool SameClientsExist { get; set; }
		/// <summary>
		/// Данные одинаковых клиентов
		/// </summary>
		public ModuleTableDto ClientsTable { get; set; }
	}

	/// <summary>
	/// Статический класс для обработки списка одинаковых клиентов
	/// </summary>
	public static class SameClientsUtils
	{
		/// <summary>
		/// Получить dto-модель для ответа
		/// </summary>
		/// <param name="clients">Список одинаковых клиентов</param>
		/// <returns>Dto-модель для ответа</returns>
		public static SameClientsOutputDto GetDto(this List<ClientInfo> clients, CommonPermitionLevels personalDataAccessLevel)
		{
			// A new result keeps the defaults, SameClientsExist false and ClientsTable null, and
			// that is what a null or empty list gets back.
			var result = new SameClientsOutputDto();
			// A null list and an empty list are handled alike, so callers need no null check of
			// their own.
			if (clients != null && clients.Count > 0)
			{
				result.SameClientsExist = true;
				// Each row lists its cells in the same order as these columns. Adding or moving a
				// column needs a matching cell at the same position in every row.
				result.ClientsTable = new ModuleTableDto
				{
					CurrentColumns = new List<ColumnDto>
					{
						new ColumnDto("colCode", "Код", 0, 70, false),
						new ColumnDto("colType", "Тип клиента", 0, 100, false),
						new ColumnDto("colFio", "ФИО", 0, 300, false),
						new ColumnDto("colPhone", "Телефон", 0, 110, false),
						new ColumnDto("colSubPhone", "Доп. телефон", 0, 100, false)
					},
					CurrentRows = clients.Select(x => new TableRowDto
					{
						Id = x.ID,
						Cells = new List<TableCellDto>
						{
							new TableCellDto
							{
								// The row Id and this first cell carry the same client ID, once as
								// a number and once as text.
								Value = x.ID.ToString(),
								CellType = TableCellTypes.Id
							},
							new TableCellDto
							{
								Value = x.ClientObjectType.ToBaseViewRepresentation(),
								CellType = TableCellTypes.Text
							},
							new TableCellDto
							{
								Value = x.DisplayNameByAccessLevelServer(personalDataAccessLevel),
								CellType = TableCellTypes.Text
							},
							new TableCellDto
							{
								Value = new BaseDtoFactory().RenderPhone(personalDataAccessLevel, x.Phones?.FirstPhone),
								CellType = TableCellTypes.Phone
							},
							new TableCellDto
							{
								Value = new BaseDtoFactory().RenderPhone(personalDataAccessLevel, x.Phones?.SecondPhone),
								CellType = TableCellTypes.Phone
							}
						}
					}).ToList()
				};
			}
			return result;
		}
	}
}
