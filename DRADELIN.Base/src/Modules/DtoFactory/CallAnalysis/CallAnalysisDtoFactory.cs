/*
 * Builds the view-layer objects for call analysis records. GetDtoObject picks a DTO class for the
 * requested view type. GetFilter extends the base filter panel with a date range, a manager
 * multi-select, option lists and paired checkbox-plus-range fields. Some of those options depend
 * on the provider set in CallAnalysisConfig.Instance, which is read on every call. GetColumns
 * declares the table columns and the default sort. RenderTableRow turns one record into cells
 * tagged with the same GUID column ids, so a column's id has to be changed in both places
 * together.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.CallAnalysis.Common;
using DRADELIN.Base.CallAnalysis.Estimation;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Utils;
using System.Drawing;
using Tortalor.Aquilon2;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;

namespace DRADELIN.Base.Modules.DtoFactory.CallAnalysis
{
	/// <summary>
	/// Factory for call analysis records: every override takes a base-typed object or filter values
	/// and returns plain view DTOs, keeping no state between calls.
	/// </summary>
	public class CallAnalysisDtoFactory : BaseDtoFactory
	{
		/// <summary>
		/// Returns null for a null item and for any view type other than the three handled;
		/// otherwise wraps the item in a new DTO along with the user profile.
		/// </summary>
		public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile)
		{
			if (item == null)
			{
				return null;
			}

			BaseObjectViewDto dto = null;
			// The 'as' cast yields null, not an exception, when item is not a CallAnalysisItem,
			// and that null is handed straight to the DTO constructor.
			var trigger = item as CallAnalysisItem;

			// Any view type not listed falls through with dto still null, so callers get null just
			// as for a missing item.
			switch (dtoViewType)
			{
				case DtoObjectViewType.ContexView:
					dto = new ContextViewCallAnalysisDto(trigger, userProfile);
					break;
				case DtoObjectViewType.PrimaryView:
					dto = new PrimaryCallAnalysisDto(trigger, userProfile);
					break;
				case DtoObjectViewType.LiteView:
					dto = new LiteViewCallAnalysisDto(trigger, userProfile);
					break;
			}

			return dto;
		}

		/// <summary>
		/// Starts from the base filter and appends this module's fields to PrimaryFields in the
		/// order written below; the field ids set here are the keys under which the chosen values
		/// are identified.
		/// </summary>
		public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
		{
			// Calling the base first keeps whatever common fields it builds; everything below is
			// added after them.
			var dto = base.GetFilter(currentValues, currentFilials, currentCompanies);

			FilterFieldDto filter, subFilter;

			// A parent field with SubItems groups child inputs; its id follows the pattern
			// "subField-<first child id>-<second child id>", here naming dateFrom and dateTo.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Дата";
			filter.FieldId = "subField-dateFrom-dateTo";
			filter.SubItems = new List<FilterFieldDto>();
			dto.PrimaryFields.Add(filter);

			// Both date inputs start with an empty default and are marked Disabled.
			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "с";
			subFilter.FieldId = "dateFrom";
			subFilter.Disabled = true;
			subFilter.FieldType = FilterFieldTypes.Date;
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "по";
			subFilter.FieldId = "dateTo";
			subFilter.Disabled = true;
			subFilter.FieldType = FilterFieldTypes.Date;
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			// The manager picker comes from the base helper under id ddlUsers and is given
			// currentValues and the CallAnalysis object type.
			filter = GetUserMultySelect("ddlUsers", "Менеджер", BaseObjectTypes.CallAnalysis, currentValues);
			dto.PrimaryFields.Add(filter);

			// The prompt selector is built only when the configured provider is XReCall; for any
			// other provider the panel has no ddlPrompt field.
			if (CallAnalysisConfig.Instance.ProviderType == CallAnalysisProviderTypes.XReCall)
			{
				filter = new FilterFieldDto();
				filter.FieldTitle = "Промпт";
				filter.FieldType = FilterFieldTypes.Combobox;
				filter.FieldId = "ddlPrompt";
				filter.Values = new List<FilterFieldValueDto>();
				filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "неважно" });
				filter.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "Стандартный" });
				// Values "-1" and "0" are reserved, so mapped prompts are numbered from 1 in
				// ascending PromptID order. For example, PromptIDs "b" and "a" give "a" the value
				// 1 and "b" the value 2. Because the value is a position, a new mapping that sorts
				// earlier shifts the numbers of all later prompts, and duplicate PromptIDs each
				// get their own number.
				int position = 1;
				foreach (var promptID in CallAnalysisConfig.Instance.FieldsMapping.OrderBy((x) => x.PromptID))
				{
					filter.Values.Add(new FilterFieldValueDto() { Value = $"{position}", Title = promptID.PromptID });
					position++;
				}
				dto.PrimaryFields.Add(filter);
			}

			// Conflict choice uses fixed codes: -1 ignore, 0 no, 1 yes.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Наличие конфликта";
			filter.FieldType = FilterFieldTypes.Combobox;
			filter.FieldId = "ddlConflict";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "неважно" });
			filter.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "Нет" });
			filter.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Да" });
			dto.PrimaryFields.Add(filter);

			// Leader option values are the integer values of LeaderTypes, and their titles come
			// from ToViewRepresentation, so both follow that enum.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Кто лидер";
			filter.FieldType = FilterFieldTypes.Combobox;
			filter.FieldId = "ddlLeader";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "неважно" });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(int)LeaderTypes.MOP}", Title = LeaderTypes.MOP.ToViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(int)LeaderTypes.Client}", Title = LeaderTypes.Client.ToViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(int)LeaderTypes.Equal}", Title = LeaderTypes.Equal.ToViewRepresentation() });
			dto.PrimaryFields.Add(filter);

			// Target call options follow the same enum-value-plus-representation pattern with
			// TargetCallTypes.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Целевой звонок";
			filter.FieldType = FilterFieldTypes.Combobox;
			filter.FieldId = "ddlTargetCall";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "неважно" });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(int)TargetCallTypes.Yes}", Title = TargetCallTypes.Yes.ToViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(int)TargetCallTypes.No}", Title = TargetCallTypes.No.ToViewRepresentation() });
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "Статус обработки";
			filter.FieldType = FilterFieldTypes.Combobox;
			filter.FieldId = "ddlTaskStatus";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "неважно" });
			// The same numeric status code means different things per provider: "1" is "Готово"
			// for RechkaAI but "В обработке" for XReCall. Any other provider type gets only the
			// "-1" option.
			switch (CallAnalysisConfig.Instance.ProviderType)
			{
				case CallAnalysisProviderTypes.RechkaAI:
					filter.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "В обработке" });
					filter.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Готово" });
					break;
				case CallAnalysisProviderTypes.XReCall:
					filter.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "Создана" });
					filter.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "В обработке" });
					filter.Values.Add(new FilterFieldValueDto() { Value = "2", Title = "Анализ не выполнен" });
					filter.Values.Add(new FilterFieldValueDto() { Value = "3", Title = "Готово" });
					break;
			}
			dto.PrimaryFields.Add(filter);

			// Each range filter is a pair: a checkbox defaulting to "0", then an untitled group
			// whose id "subField-<min>-<max>" names two text inputs. The inputs are free text and
			// nothing here checks that they hold numbers or that min is below max.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Длина звонка";
			filter.FieldType = FilterFieldTypes.CheckBox;
			filter.FieldId = "chbDuration";
			filter.DefaultValue = "0";
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "";
			filter.FieldId = "subField-txtDurationMin-txtDurationMax";
			filter.SubItems = new List<FilterFieldDto>();
			dto.PrimaryFields.Add(filter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "от";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtDurationMin";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "до";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtDurationMax";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			// Sell probability uses the same checkbox plus min/max pattern as duration.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Вероятность продажи";
			filter.FieldType = FilterFieldTypes.CheckBox;
			filter.FieldId = "chbSellProbability";
			filter.DefaultValue = "0";
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "";
			filter.FieldId = "subField-txtSellProbMin-txtSellProbMax";
			filter.SubItems = new List<FilterFieldDto>();
			dto.PrimaryFields.Add(filter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "от";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtSellProbMin";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "до";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtSellProbMax";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			// Conflict probability repeats the pattern; its checkbox id chbConflict is distinct
			// from the ddlConflict combobox above.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Вероятность конфликта";
			filter.FieldType = FilterFieldTypes.CheckBox;
			filter.FieldId = "chbConflict";
			filter.DefaultValue = "0";
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "";
			filter.FieldId = "subField-txtConflictMin-txtConflictMax";
			filter.SubItems = new List<FilterFieldDto>();
			dto.PrimaryFields.Add(filter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "от";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtConflictMin";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "до";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtConflictMax";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			// Total points range, same pattern again.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Общая оценка";
			filter.FieldType = FilterFieldTypes.CheckBox;
			filter.FieldId = "chbTotalPoints";
			filter.DefaultValue = "0";
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "";
			filter.FieldId = "subField-txtTotalPointsMin-txtTotalPointsMax";
			filter.SubItems = new List<FilterFieldDto>();
			dto.PrimaryFields.Add(filter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "от";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtTotalPointsMin";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			subFilter = new FilterFieldDto();
			subFilter.FieldTitle = "до";
			subFilter.FieldType = FilterFieldTypes.Text;
			subFilter.FieldId = "txtTotalPointsMax";
			subFilter.DefaultValue = "";
			filter.SubItems.Add(subFilter);

			// The estimation filters are checked lists whose values are the long values of
			// EstimationManager or EstimationRop, with "-1" as both the "Неважно" option and the
			// default.
			filter = new FilterFieldDto();
			filter.FieldTitle = "Оценка менеджера";
			filter.FieldType = FilterFieldTypes.CheckedList;
			filter.FieldId = "ddlEstimationManager";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(long)EstimationManager.Agree}", Title = EstimationManager.Agree.ToBaseViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(long)EstimationManager.Disagree}", Title = EstimationManager.Disagree.ToBaseViewRepresentation() });
			filter.DefaultValue = "-1";
			dto.PrimaryFields.Add(filter);

			filter = new FilterFieldDto();
			filter.FieldTitle = "Оценка РОП";
			filter.FieldType = FilterFieldTypes.CheckedList;
			filter.FieldId = "ddlEstimationRop";
			filter.Values = new List<FilterFieldValueDto>();
			filter.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(long)EstimationRop.Bad}", Title = EstimationRop.Bad.ToBaseViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(long)EstimationRop.Normal}", Title = EstimationRop.Normal.ToBaseViewRepresentation() });
			filter.Values.Add(new FilterFieldValueDto() { Value = $"{(long)EstimationRop.Great}", Title = EstimationRop.Great.ToBaseViewRepresentation() });
			filter.DefaultValue = "-1";
			dto.PrimaryFields.Add(filter);

			// The twenty question names drive generated range filters; the titles shown are these
			// raw names.
			var questionsNames = new List<string>()
			{
				"QuestionNumeric1",
				"QuestionNumeric2",
				"QuestionNumeric3",
				"QuestionNumeric4",
				"QuestionNumeric5",
				"QuestionNumeric6",
				"QuestionNumeric7",
				"QuestionNumeric8",
				"QuestionNumeric9",
				"QuestionNumeric10",
				"QuestionNumeric11",
				"QuestionNumeric12",
				"QuestionNumeric13",
				"QuestionNumeric14",
				"QuestionNumeric15",
				"QuestionNumeric16",
				"QuestionNumeric17",
				"QuestionNumeric18",
				"QuestionNumeric19",
				"QuestionNumeric20"
			};
			// For each name the ids are built by concatenation. For example, "QuestionNumeric3"
			// yields chbQuestionNumeric3, subField-QuestionNumeric3Min-QuestionNumeric3Max,
			// txtQuestionNumeric3Min and txtQuestionNumeric3Max, matching the hand-written range
			// fields above.
			foreach (string questionName in questionsNames)
            {
				filter = new FilterFieldDto();
				filter.FieldTitle = questionName;
				filter.FieldType = FilterFieldTypes.CheckBox;
				filter.FieldId = "chb" + questionName;
				filter.DefaultValue = "0";
				dto.PrimaryFields.Add(filter);

				filter = new FilterFieldDto();
				filter.FieldTitle = "";
				filter.FieldId = "subField-" + questionName + "Min-" + questionName + "Max";
				filter.SubItems = new List<FilterFieldDto>();
				dto.PrimaryFields.Add(filter);

				subFilter = new FilterFieldDto();
				subFilter.FieldTitle = "от";
				subFilter.FieldType = FilterFieldTypes.Text;
				subFilter.FieldId = "txt" + questionName + "Min";
				subFilter.DefaultValue = "";
				filter.SubItems.Add(subFilter);

				subFilter = new FilterFieldDto();
				subFilter.FieldTitle = "до";
				subFilter.FieldType = FilterFieldTypes.Text;
				subFilter.FieldId = "txt" + questionName + "Max";
				subFilter.DefaultValue = "";
				filter.SubItems.Add(subFilter);
			}

			return dto;
		}

		/// <summary>
		/// This id is the "Дата" column declared first in GetColumns, so lists default to that
		/// column, descending.
		/// </summary>
		public override string DefaultSortColumn => "11965a81-4e65-43a7-86df-225087f3928d";
		public override SortModes DefaultSortDirection => SortModes.DESC;

		/// <summary>
		/// Each column is built from its GUID id, title, width, a flag and, for most, a field name.
		/// Columns without a field name set DisplayTitle instead, and the estimation and question
		/// columns are created with IsUsage set to false.
		/// </summary>
		public override List<TableViewSettings.ColumnSettings> GetColumns()
		{
			return new List<TableViewSettings.ColumnSettings>()
			{
				new TableViewSettings.ColumnSettings("11965a81-4e65-43a7-86df-225087f3928d", "Дата", 120, true, "creationtime"),
				new TableViewSettings.ColumnSettings("d9deb445-c978-4bad-bd77-dc1c69a6a360", "Id Задачи", 100, false, "TaskId"),
				new TableViewSettings.ColumnSettings("5e8c6911-5697-4c16-bc2d-0516a30297d3", "Статус задачи", 150, false, "TaskStatus"),
				new TableViewSettings.ColumnSettings("2fe6db62-959f-42ff-81a3-7e80c880396e", "Id Звонка", 100, false, "CallId"),
				new TableViewSettings.ColumnSettings("4afece2d-4e68-4503-80b5-5c929abdec60", "Общая оценка", 120, false, "TotalPoints"),
				new TableViewSettings.ColumnSettings("791b79c8-9d9d-4c02-b62e-b23f1dde8700", "Длительность", 120, false, "TalkDurationRedundancy"),
				new TableViewSettings.ColumnSettings("4863bbac-76a2-45b8-a1e7-b9d4d6df75c6", "Менеджер", 150, false, "CallManagerFIO"),
				new TableViewSettings.ColumnSettings("5a2e9ee6-2587-4c55-9d85-3aeae59a3cb5", "Клиент", 220, false, "CallClientFIO"),
				new TableViewSettings.ColumnSettings("4d72c8d3-0f37-4810-b763-de210076b542", "Договор", 100, false, "CallContractName"),
				new TableViewSettings.ColumnSettings("1f4b7155-63fb-4b53-b403-36ebaea5a730", "Резюме", 440, false, "Summary"),
				new TableViewSettings.ColumnSettings("d082ae05-babb-478f-a96f-0498b606b2dd", "SellProbability", 170, false) { DisplayTitle = "Вероятность продажи" },
				new TableViewSettings.ColumnSettings("214759fa-a6cf-4c34-912f-21c878252051", "HasConflict", 180, false) { DisplayTitle = "Наличие конфликта" },
				new TableViewSettings.ColumnSettings("1705592d-ecd0-4b71-baf6-63cd7e828937", "ConflictProbability", 180, false) { DisplayTitle = "Вероятность конфликта" },
				new TableViewSettings.ColumnSettings("cb0f2550-f244-467d-ad71-b89d739feae8", "WhoIsLeader", 120, false) { DisplayTitle = "Кто лидер?" },
				new TableViewSettings.ColumnSettings("53eaf990-25b0-414b-b3b4-45c396e366b1", "TargetCall", 120, false) { DisplayTitle = "Целевой звонок" },
				new TableViewSettings.ColumnSettings("847199c2-a7f9-441a-9e90-aa4d41c67dc0", "Оценка менеджера", 120, false, "EstimationManager") { IsUsage = false },
				new TableViewSettings.ColumnSettings("faa5b598-bf81-4b44-a86b-111e5e01d356", "Оценка РОП", 120, false, "EstimationRop") { IsUsage = false },
				new TableViewSettings.ColumnSettings("36c628d0-6cf5-44f9-b3f8-89a047045858", "QuestionNumeric1", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("b5960815-9a39-42a5-88b0-ca38147d60b0", "QuestionNumeric2", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("722ad7a3-3307-4df5-87e0-80e44ce397c0", "QuestionNumeric3", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("dc221fd1-ce33-40f2-a3b1-462a99002f6c", "QuestionNumeric4", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("872c5c72-8b18-4870-a8d8-2ad980d8429b", "QuestionNumeric5", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("d85d7780-0cad-42db-9444-94fa83f9aa1a", "QuestionNumeric6", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("da9ff9ee-da34-4f19-8e8d-afb7ed493bbc", "QuestionNumeric7", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("7b2d56ff-8cfc-40e6-8589-81edfc5814c4", "QuestionNumeric8", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("705861a6-179d-4453-a4db-f6a34eeb28e9", "QuestionNumeric9", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("b0c52b72-c846-4a7a-8fef-0802d2863afd", "QuestionNumeric10", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("b308e59b-60ec-42ab-945f-5fb693bd9805", "QuestionNumeric11", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("3fd6b710-8d1d-4031-9362-3b9052417d62", "QuestionNumeric12", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("e5239a4a-f146-4e76-ae89-33901a9ccc14", "QuestionNumeric13", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("28e1f905-2ee8-43ee-b77f-fae4a050266e", "QuestionNumeric14", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("18039578-8e20-4369-bdba-e53ea863c5c6", "QuestionNumeric15", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("82c2eb05-568d-4f96-beaa-93e2dc1a4721", "QuestionNumeric16", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("a04a9c17-3b5d-4120-98fe-f05966dd019f", "QuestionNumeric17", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("593b1f5c-35f7-430d-a85c-e056e75baf1e", "QuestionNumeric18", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("1fd1611d-42e2-4097-9071-bef795a08bb8", "QuestionNumeric19", 120, false) { IsUsage = false },
				new TableViewSettings.ColumnSettings("cbbda245-3c8f-4b05-8257-3aefe7f49494", "QuestionNumeric20", 120, false) { IsUsage = false },
			};
		}

		/// <summary>
		/// Expects obj to be a CallAnalysisItem: otherwise the cast gives null and reading item.Id
		/// throws. Negative numbers on the item act as "no value" and are handled cell by cell
		/// below, and no row flags are produced.
		/// </summary>
		public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
		{
			var item = obj as CallAnalysisItem;

			TableRowDto dto = new TableRowDto()
			{
				Id = item.Id,
				Title = item.BaseObjectName,
				Cells = new List<TableCellDto>()
			};

			TableCellDto cell = null;

			cell = new TableCellDto();
			cell.ColumnId = "11965a81-4e65-43a7-86df-225087f3928d";
			cell.CellType = TableCellTypes.Text;
			// Creation time is shown through CommonTools.GetSmartTimeString rather than a fixed
			// date format.
			cell.Value = CommonTools.GetSmartTimeString(item.CreationTime);
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "2c2c2d9d-b2f6-4518-9c79-a37e50a6086d";
			cell.CellType = TableCellTypes.Text;
			// The call date is formatted the same way as creation time.
			cell.Value = CommonTools.GetSmartTimeString(item.CallDate);
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "d9deb445-c978-4bad-bd77-dc1c69a6a360";
			cell.CellType = TableCellTypes.Text;
			// A negative TaskId means the task is identified by TaskIdString instead. For example,
			// TaskId -1 shows TaskIdString, while TaskId 42 shows "42".
			cell.Value = item.TaskId < 0 ? item.TaskIdString : item.TaskId.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "5e8c6911-5697-4c16-bc2d-0516a30297d3";
			cell.CellType = TableCellTypes.Text;
			// The colour is picked by comparing the status text to "Готово": only that exact
			// string gets aquamarine, and every other status, including "В обработке" or an error
			// state, is pink.
			cell.BackColor = ColorUtils.ConvertColorToHex(item.GetStringStatus() == "Готово" ? Color.Aquamarine : Color.Pink);
			cell.Value = item.GetStringStatus();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "2fe6db62-959f-42ff-81a3-7e80c880396e";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.CallId.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "4afece2d-4e68-4503-80b5-5c929abdec60";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.TotalPoints.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "791b79c8-9d9d-4c02-b62e-b23f1dde8700";
			cell.CellType = TableCellTypes.Text;
			// TotalSeconds is a double, so 2 minutes 5.5 seconds shows as "125.5"; ToString uses
			// the current culture, which decides the decimal separator.
			cell.Value = item.TalkDuration.TotalSeconds.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "4863bbac-76a2-45b8-a1e7-b9d4d6df75c6";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.CallManagerFIO;
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "5a2e9ee6-2587-4c55-9d85-3aeae59a3cb5";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.CallClientFIO;
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "4d72c8d3-0f37-4810-b763-de210076b542";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.CallContractName;
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "1f4b7155-63fb-4b53-b403-36ebaea5a730";
			cell.CellType = TableCellTypes.Text;
			// When Summary is null or empty, the Question1 text is shown in the summary column
			// instead.
			cell.Value = string.IsNullOrEmpty(item.Summary) ? item.Question1 : item.Summary;
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "d082ae05-babb-478f-a96f-0498b606b2dd";
			cell.CellType = TableCellTypes.Text;
			// A negative SellProbability falls back to QuestionNumeric1, and if that is negative
			// too the cell is empty. For example, -1 and 70 give "70". Unlike the question
			// columns, no "%" is appended here.
			int sellProbability = item.SellProbability < 0 ? item.QuestionNumeric1 : item.SellProbability;
			cell.Value = sellProbability < 0 ? "" : sellProbability.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "214759fa-a6cf-4c34-912f-21c878252051";
			cell.CellType = TableCellTypes.Text;
			// HasConflict falls back to QuestionNumeric8 when negative; the result 0 shows "Нет",
			// any positive value shows "Да", and a negative one shows nothing.
			int hasConflict = item.HasConflict < 0 ? item.QuestionNumeric8 : item.HasConflict;
			cell.Value = hasConflict < 0 ? "" : (hasConflict == 0 ? "Нет" : "Да");
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "1705592d-ecd0-4b71-baf6-63cd7e828937";
			cell.CellType = TableCellTypes.Text;
			// ConflictProbability falls back to QuestionNumeric9 and, like sell probability, is
			// left empty when both values are negative.
			int conflictProbability = item.ConflictProbability < 0 ? item.QuestionNumeric9 : item.ConflictProbability;
			cell.Value = conflictProbability < 0 ? "" : conflictProbability.ToString();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "cb0f2550-f244-467d-ad71-b89d739feae8";
			cell.CellType = TableCellTypes.Text;
			// QuestionNumeric7 is used only when WhoIsLeader is negative and it is non-negative: 0
			// reads as "Клиент" and any other value as "Оператор". If both are negative, the
			// negative WhoIsLeader is still cast to LeaderTypes, and the text comes from
			// ToViewRepresentation.
			if (item.WhoIsLeader < 0 && item.QuestionNumeric7 >= 0)
            {
				cell.Value = item.QuestionNumeric7 == 0 ? "Клиент" : "Оператор";
            }
            else
            {
				cell.Value = ((LeaderTypes)item.WhoIsLeader).ToViewRepresentation();
			}
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "53eaf990-25b0-414b-b3b4-45c396e366b1";
			cell.CellType = TableCellTypes.Text;
			// TargetCall is cast to the enum with no negative check, so its text for every stored
			// value, including unknown ones, comes from ToViewRepresentation.
			cell.Value = ((TargetCallTypes)item.TargetCall).ToViewRepresentation();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "847199c2-a7f9-441a-9e90-aa4d41c67dc0";
			cell.CellType = TableCellTypes.Text;
			// Both estimation cells cast the stored number to their enum and use
			// ToBaseViewRepresentation, as the filter options do.
			cell.Value = ((EstimationManager)item.EstimationManager).ToBaseViewRepresentation();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "faa5b598-bf81-4b44-a86b-111e5e01d356";
			cell.CellType = TableCellTypes.Text;
			cell.Value = ((EstimationRop)item.EstimationRop).ToBaseViewRepresentation();
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			// Each question cell shows a non-negative value with a "%" suffix and leaves negatives
			// empty. For example, 85 shows "85%" and -1 shows "". This applies to QuestionNumeric7
			// and 8 as well, even though they also serve as fallbacks above.
			cell.ColumnId = "36c628d0-6cf5-44f9-b3f8-89a047045858";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric1 >= 0 ? item.QuestionNumeric1.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "b5960815-9a39-42a5-88b0-ca38147d60b0";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric2 >= 0 ? item.QuestionNumeric2.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "722ad7a3-3307-4df5-87e0-80e44ce397c0";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric3 >= 0 ? item.QuestionNumeric3.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "dc221fd1-ce33-40f2-a3b1-462a99002f6c";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric4 >= 0 ? item.QuestionNumeric4.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "872c5c72-8b18-4870-a8d8-2ad980d8429b";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric5 >= 0 ? item.QuestionNumeric5.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "d85d7780-0cad-42db-9444-94fa83f9aa1a";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric6 >= 0 ? item.QuestionNumeric6.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "da9ff9ee-da34-4f19-8e8d-afb7ed493bbc";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric7 >= 0 ? item.QuestionNumeric7.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "7b2d56ff-8cfc-40e6-8589-81edfc5814c4";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric8 >= 0 ? item.QuestionNumeric8.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "705861a6-179d-4453-a4db-f6a34eeb28e9";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric9 >= 0 ? item.QuestionNumeric9.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "b0c52b72-c846-4a7a-8fef-0802d2863afd";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric10 >= 0 ? item.QuestionNumeric10.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "b308e59b-60ec-42ab-945f-5fb693bd9805";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric11 >= 0 ? item.QuestionNumeric11.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "3fd6b710-8d1d-4031-9362-3b9052417d62";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric12 >= 0 ? item.QuestionNumeric12.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "e5239a4a-f146-4e76-ae89-33901a9ccc14";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric13 >= 0 ? item.QuestionNumeric13.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "28e1f905-2ee8-43ee-b77f-fae4a050266e";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric14 >= 0 ? item.QuestionNumeric14.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "18039578-8e20-4369-bdba-e53ea863c5c6";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric15 >= 0 ? item.QuestionNumeric15.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "82c2eb05-568d-4f96-beaa-93e2dc1a4721";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric16 >= 0 ? item.QuestionNumeric16.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "a04a9c17-3b5d-4120-98fe-f05966dd019f";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric17 >= 0 ? item.QuestionNumeric17.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "593b1f5c-35f7-430d-a85c-e056e75baf1e";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric18 >= 0 ? item.QuestionNumeric18.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "1fd1611d-42e2-4097-9071-bef795a08bb8";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric19 >= 0 ? item.QuestionNumeric19.ToString() + "%" : "";
			dto.Cells.Add(cell);

			cell = new TableCellDto();
			cell.ColumnId = "cbbda245-3c8f-4b05-8257-3aefe7f49494";
			cell.CellType = TableCellTypes.Text;
			cell.Value = item.QuestionNumeric20 >= 0 ? item.QuestionNumeric20.ToString() + "%" : "";
			dto.Cells.Add(cell);

			// The out parameter has to be assigned before returning; callers receive null here,
			// not an empty sequence.
			userFlags = null;

			return dto;
		}
	}
}
