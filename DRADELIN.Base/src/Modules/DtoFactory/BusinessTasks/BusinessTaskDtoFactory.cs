/*
 * Builds every business-task presentation a list module asks for: one view DTO for a single task,
 * chosen by view type, the filter panel fields, the table column set with its default sort, and
 * one table row per task. GetColumns and RenderTableRow are tied together only by matching column
 * id strings, and DefaultSortColumn must name one of those ids too. GetFilter starts from the
 * filter the base factory returns and appends this module's fields in display order.
 * RenderTableRow also picks cell background colours from deadline and completion state, and hands
 * flag cells to the inherited RenderFlags, which fills the out flag list.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using BusinessTaskDto = DRADELIN.Base.BusinessTasks.BusinessTask;

namespace DRADELIN.Base.Modules.DtoFactory.BusinessTasks
{
    /// <summary>
    /// Overrides the BaseDtoFactory hooks for business tasks; it keeps no state of its own, so each
    /// call depends only on its arguments and the task passed in.
    /// </summary>
    public class BusinessTaskDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Maps a view type to the DTO class that presents one task in that view; customViewName
        /// and filter are accepted to match the base signature but take no part in the choice.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType,
            string customViewName,
            Dictionary<string, string> filter,
            IBaseObject item,
            UserProfileDto userProfile)
        {
            // A null item stops here with null, before any DTO constructor runs.
            if (item == null) { return null; }

            // Stays null for any view type the switch below does not list, so callers get null
            // both for a missing item and for an unlisted view.
            BaseObjectViewDto result = null;

            // The item is cast with as, and the chosen constructor receives that result together
            // with the user profile.
            BusinessTask bt = item as BusinessTask;

            // Five view types are handled, each with its own DTO class built from the same two
            // arguments.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                {
                    result = new ContextViewBusinessTaskDto(bt, userProfile);
                    break;
                }
                case DtoObjectViewType.PrimaryView:
                {
                    result = new PrimaryBusinessTaskDto(bt, userProfile);
                    break;
                }
                case DtoObjectViewType.LiteView:
                {
                    result = new LiteViewBusinessTaskDto(bt, userProfile);
                    break;
                }
                case DtoObjectViewType.ToolTip:
                {
                    result = new ToolTipBusinessTaskDto(bt, userProfile);
                    break;
                }

                case DtoObjectViewType.KanbanCard:
                {
                    result = new KanbanBusinessTaskDto(bt, userProfile);
                    break;
                }
            }

            // Either the DTO built in the matching case or null.
            return result;
        }


        /// <summary>
        /// Fills the filter panel: the base factory supplies the common fields, then each block
        /// below builds one field and appends it to PrimaryFields, so the order of the Add calls is
        /// the order the fields appear in.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues,
            List<Filials.FilialSimpleDTO> currentFilials,
            List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // Everything below appends to the object the base call returns, so that call must come
            // first.
            var res = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto fDto;
            FilterFieldDto fDtoSubItem;

            // Крайний срок
            fDto = new FilterFieldDto();
            // A range field is a parent with no type of its own whose FieldId starts with
            // "subField-" followed by the ids of its two children, which sit in SubItems.
            fDto.FieldTitle = "Крайний срок";
            fDto.FieldId = "subField-dateDeadlineFrom-dateDeadlineTo";
            fDto.SubItems = new List<FilterFieldDto>();
            res.PrimaryFields.Add(fDto);

            // Крайний срок с
            fDtoSubItem = new FilterFieldDto();
            fDtoSubItem.FieldTitle = "с";
            // Each date sub-item starts disabled with an empty default, so no date bound applies
            // until the field is filled in.
            fDtoSubItem.FieldId = "dateDeadlineFrom";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);

            // Крайний срок по
            fDtoSubItem = new FilterFieldDto();
            fDtoSubItem.FieldTitle = "по";
            fDtoSubItem.FieldId = "dateDeadlineTo";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);


            // Дата создания
            fDto = new FilterFieldDto();
            // Second range pair, over creation date, built the same way with child ids dateFrom
            // and dateTo.
            fDto.FieldTitle = "Создана";
            fDto.FieldId = "subField-dateFrom-dateTo";
            fDto.SubItems = new List<FilterFieldDto>();
            res.PrimaryFields.Add(fDto);

            // Дата с
            fDtoSubItem = new FilterFieldDto();
            fDtoSubItem.FieldTitle = "с";
            fDtoSubItem.FieldId = "dateFrom";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);

            // Дата по
            fDtoSubItem = new FilterFieldDto();
            fDtoSubItem.FieldTitle = "по";
            fDtoSubItem.FieldId = "dateTo";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);

            CategoriesFactory.GetSortedCategoryList(true, false, true);

            // Отношение
            fDto = new FilterFieldDto();
            // Combobox options carry their value as a string; every combobox below that has a
            // "Неважно" ("doesn't matter") option uses "-1" for it and makes it the default.
            fDto.FieldTitle = "Отношение";
            fDto.FieldType = FilterFieldTypes.Combobox;
            fDto.FieldId = "ddlRelation";
            fDto.Values = new List<FilterFieldValueDto>();
            fDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
                // Enum options are written as the enum's numeric value through the long cast, with
                // the title taken from ToBaseViewRepresentation, so the submitted value is a
                // number rather than the enum name.
                fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskSmartStates.Author}", Title = BusinessTaskSmartStates.Author.ToBaseViewRepresentation() });
                fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskSmartStates.Executor}", Title = BusinessTaskSmartStates.Executor.ToBaseViewRepresentation() });
                fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskSmartStates.PotentialExecutor}", Title = BusinessTaskSmartStates.PotentialExecutor.ToBaseViewRepresentation() });
                fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskSmartStates.AllMyTasks}", Title = BusinessTaskSmartStates.AllMyTasks.ToBaseViewRepresentation() });
                fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks}", Title = BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks.ToBaseViewRepresentation() });
            fDto.DefaultValue = "-1";
            res.PrimaryFields.Add(fDto);

            // Привязка к объекту
            fDto = new FilterFieldDto();
            // Two-way linkage filter: besides "-1" it offers the numeric values of
            // BooleanEnum.False and BooleanEnum.True.
            fDto.FieldTitle = "Связано с объектом";
            fDto.FieldType = FilterFieldTypes.Combobox;
            fDto.FieldId = "ddlLinkedToObject";
            fDto.Values = new List<FilterFieldValueDto>();
            fDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // The False and True options take the linkage-status wording.
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BooleanEnum.False}", Title = BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BooleanEnum.True}", Title = BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fDto.DefaultValue = "-1";
            res.PrimaryFields.Add(fDto);

            // Сотрудники
            fDto = GetUserMultySelect("ddlUsers", "Сотрудник", BaseObjectTypes.Request, currentValues);
            res.PrimaryFields.Add(fDto);

            // Тип сотрудника
            fDto = new FilterFieldDto();
            // Says which role the selected employees must hold in a task; it works together with
            // the employee list above.
            fDto.FieldTitle = "Тип сотрудника";
            fDto.FieldType = FilterFieldTypes.Combobox;
            fDto.FieldId = "ddlUserType";
            fDto.Values = new List<FilterFieldValueDto>();
            // Unlike the other comboboxes this one has no "-1" option, so one of the two roles is
            // always selected.
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)FilterUserTypeStatus.Creator}", Title = "Создатель" });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)FilterUserTypeStatus.Executor}", Title = "Исполнитель" });
            // Creator is preselected, for example when the panel is first shown.
            fDto.DefaultValue = $"{(long)FilterUserTypeStatus.Creator}";
            res.PrimaryFields.Add(fDto);

            // Статус
            fDto = new FilterFieldDto();
            // Offers each task status as a separate option in the same value and title form as the
            // relation list.
            fDto.FieldTitle = "Статус";
            fDto.FieldType = FilterFieldTypes.Combobox;
            fDto.FieldId = "ddlStatus";
            fDto.Values = new List<FilterFieldValueDto>();
            fDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.Build}", Title = BusinessTaskStatuses.Build.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.New}", Title = BusinessTaskStatuses.New.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.InProgress}", Title = BusinessTaskStatuses.InProgress.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.Paused}", Title = BusinessTaskStatuses.Paused.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.Finished}", Title = BusinessTaskStatuses.Finished.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskStatuses.Canceled}", Title = BusinessTaskStatuses.Canceled.ToBaseViewRepresentation() });
            fDto.DefaultValue = "-1";
            res.PrimaryFields.Add(fDto);

            // Результат задачи
            fDto = new FilterFieldDto();
            fDto.FieldTitle = "Статус завершения";
            fDto.FieldType = FilterFieldTypes.Combobox;
            // The id is used exactly as written; the code that reads filter values has to use this
            // same spelling.
            fDto.FieldId = "ddlCompletionlStatus";
            fDto.Values = new List<FilterFieldValueDto>();
            fDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskCompletionStatuses.Success}", Title = BusinessTaskCompletionStatuses.Success.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskCompletionStatuses.Unsuccess}", Title = BusinessTaskCompletionStatuses.Unsuccess.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskCompletionStatuses.Rejected}", Title = BusinessTaskCompletionStatuses.Rejected.ToBaseViewRepresentation() });
            fDto.DefaultValue = "-1";
            res.PrimaryFields.Add(fDto);

            // Флаги
            fDto = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.BusinessTask, currentValues, false);
            res.PrimaryFields.Add(fDto);

            // Просрочка
            fDto = new FilterFieldDto();
            // Overdue filter offers the two overdue cases, Start and Finish, besides the "-1"
            // option.
            fDto.FieldTitle = "Просрочка";
            fDto.FieldType = FilterFieldTypes.Combobox;
            fDto.FieldId = "ddlOverdue";
            fDto.Values = new List<FilterFieldValueDto>();
            fDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskOverdueStatus.Start}", Title = BusinessTaskOverdueStatus.Start.ToBaseViewRepresentation() });
            fDto.Values.Add(new FilterFieldValueDto { Value = $"{(long)BusinessTaskOverdueStatus.Finish}", Title = BusinessTaskOverdueStatus.Finish.ToBaseViewRepresentation() });
            fDto.DefaultValue = "-1";
            res.PrimaryFields.Add(fDto);

            // Время не позднее
            fDto = new FilterFieldDto();
            // The empty title leaves this group without a heading of its own; the two sub-items
            // carry their own titles.
            fDto.FieldTitle = "";
            fDto.FieldId = "subField-dtStartDeadline-dtFinishDeadline";
            fDto.SubItems = new List<FilterFieldDto>();
            res.PrimaryFields.Add(fDto);

            // DtStartDeadline
            fDtoSubItem = new FilterFieldDto();
            // Unlike the earlier pairs these two sub-items are separate dates ("start no later
            // than" and "finish no later than") rather than a from and to range.
            fDtoSubItem.FieldTitle = "Начать не позднее";
            fDtoSubItem.FieldId = "dtStartDeadline";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);

            // DtFinishDeadline
            fDtoSubItem = new FilterFieldDto();
            fDtoSubItem.FieldTitle = "Завершить не позднее";
            fDtoSubItem.FieldId = "dtFinishDeadline";
            fDtoSubItem.Disabled = true;
            fDtoSubItem.FieldType = FilterFieldTypes.Date;
            fDtoSubItem.DefaultValue = "";
            fDto.SubItems.Add(fDtoSubItem);

            // end of result
            return res;
        }

        /// <summary>
        /// Must equal the id of the "Создана" column in GetColumns; with DESC the table opens
        /// sorted by creation time, newest first.
        /// </summary>
        public override string DefaultSortColumn => "24CF6B6B-ED0E-4066-BC8F-E33E0A1FB8C6";
        public override SortModes DefaultSortDirection => SortModes.DESC;


        /// <summary>
        /// Each ColumnSettings gets an id, a title, a width, a flag and a binding string; nameof
        /// ties bindings to BusinessTask properties through the BusinessTaskDto alias, so renaming
        /// a property breaks the build instead of leaving a stale string.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // The column order here matches the cell order RenderTableRow builds, and each id is
            // repeated verbatim in the cell that fills it; changing one without the other leaves
            // the column without a cell.
            return new List<ColumnSettings>()
            {
                new ColumnSettings("947F6604-18E6-450B-A361-5CA05585160D","Номер",70, true, nameof(BusinessTaskDto.Id)),
                new ColumnSettings("24CF6B6B-ED0E-4066-BC8F-E33E0A1FB8C6","Создана", 120, true, nameof(BusinessTaskDto.CreationDateTimeDt)),
                new ColumnSettings("D5376A83-7D09-4302-A8FC-9AF533CD252","Крайний срок",120, true, nameof(BusinessTaskDto.DeadlineDateTimeDt)),
                new ColumnSettings("BE970A57-38FE-4897-9948-FECAB0E1E465","Название задачи",150, true, nameof(BusinessTaskDto.TaskName)),
                new ColumnSettings("6777B4D8-45BE-479B-A405-7208EFBB22B0","Тип связи", 120, true, nameof(BusinessTaskDto.PrimaryObjectTypeLong)),
                new ColumnSettings("F916B6B3-EA80-450E-AD49-061F4B071C52","Тип задачи",140, true, nameof(BusinessTaskDto.TaskTypeName)),
                new ColumnSettings("84749363-745A-4838-B616-94264DDAA5B6","Название объекта",160, true, nameof(BusinessTaskDto.PrimaryObjectName)),
                new ColumnSettings("AFF112B1-C088-43FD-A9C4-F1C67E815561","Статус",130, true, nameof(BusinessTaskDto.TaskStatusLong)),
                new ColumnSettings("07312E19-B91E-4D91-AC46-7E6D64EC0AA4","Просрочено", 130, false, "") { IsUsage = false },
                new ColumnSettings("609039C1-0292-43A8-B735-7E8AAA692630","Результат",110, false, nameof(BusinessTaskDto.CompletionStatusLong)) { IsUsage = false },
                new ColumnSettings("28952A81-DE3E-406B-9CEA-9773FB2074A5","Автор",120, true, nameof(BusinessTaskDto.AuthorName)),
                new ColumnSettings("68DE06D2-21E0-407F-839F-18ECE7A1BBFC","Исполнитель",120, true, nameof(BusinessTaskDto.ExecutorName)),
                new ColumnSettings("40D68D41-4AC2-47AD-BEB7-86A2778E8230","Начать",120, false, nameof(BusinessTaskDto.AvaliabilityDateTimeDt)) { IsUsage = false },
                new ColumnSettings("15BE4BE2-6A5B-4EEC-8582-DAD929F2787C","Начата", 120, false, nameof(BusinessTaskDto.StartDateTimeDt)) { IsUsage = false },
                new ColumnSettings("F545FDC0-3DB6-4FF2-B926-138453C71D1D","Завершить", 120, false, nameof(BusinessTaskDto.ExpectedСompletionDateTimeDt)) { IsUsage = false },
                new ColumnSettings("92A29A16-DB92-4B2A-BB39-0A5A51268DEB","Завершена", 120, true, nameof(BusinessTaskDto.FinishDateTimeDt)),
                new ColumnSettings("4FD95FC8-351A-4B0D-A761-27DCA40379FD","Срок выполнения", 140, false, $"{nameof(BusinessTaskDto.FinishDateTimeDt)} - {nameof(BusinessTaskDto.StartDateTimeDt)}") { IsUsage = false },
                new ColumnSettings("84FD3ABC-CCE3-40CF-B098-4A803745A75F","Время выполнения",140, false, nameof(BusinessTaskDto.ExecutionTimeDb)) { IsUsage = false },
                new ColumnSettings("4E487CE8-8F0D-48C5-B669-807ECEC83A70","Флаги", 70, false, ""),
            };
        }

        /// <summary>
        /// Builds one table row by creating a cell per column, each keyed by the same id string
        /// GetColumns uses, and returns the task's flags through userFlags.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<Flags.FlagInfo> userFlags)
        {
            // The object is cast with as and its members are read directly below.
            BusinessTask bt = obj as BusinessTask;

            // The row carries the task id and base object name besides its cells.
            TableRowDto rowDto = new TableRowDto
            {
                Id = bt.Id,
                Title = bt.BaseObjectName,
                Cells = new List<TableCellDto>(),
            };

            TableCellDto cell;

            cell = new TableCellDto();
            cell.ColumnId = "947F6604-18E6-450B-A361-5CA05585160D";
            cell.CellType = TableCellTypes.Id;
            cell.Value = bt.Id.ToString();
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "24CF6B6B-ED0E-4066-BC8F-E33E0A1FB8C6";
            cell.CellType = TableCellTypes.Text;
            // Date cells show the value converted with ToLocalTime in the configured medium
            // format; a null date gives an empty cell rather than a null value.
            cell.Value = bt.CreationDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D5376A83-7D09-4302-A8FC-9AF533CD252";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.DeadlineDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            // The deadline cell turns pink once the stored deadline is earlier than
            // DateTime.UtcNow; the comparison uses the stored value as it is, and only the shown
            // text goes through ToLocalTime. A null deadline keeps the window colour.
            cell.BackColor = (bt.DeadlineDateTime != null && bt.DeadlineDateTime < DateTime.UtcNow
                ? System.Drawing.Color.Pink
                : System.Drawing.SystemColors.Window).ConvertColorToHex();
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "BE970A57-38FE-4897-9948-FECAB0E1E465";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.TaskName ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "6777B4D8-45BE-479B-A405-7208EFBB22B0";
            cell.CellType = TableCellTypes.Text;
            // The ?? keeps the cell value a string even if the representation comes back null.
            cell.Value = bt.PrimaryObjectType.ToBaseViewRepresentation() ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "F916B6B3-EA80-450E-AD49-061F4B071C52";
            cell.CellType = TableCellTypes.Text;
            // A task without a type name shows "Без типа" ("no type") instead of an empty cell.
            cell.Value = bt.TaskTypeName ?? "Без типа";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "84749363-745A-4838-B616-94264DDAA5B6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.PrimaryObjectName ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "AFF112B1-C088-43FD-A9C4-F1C67E815561";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.GetStatusViewString() ?? "";
            // Background follows the completion status: Success gives aquamarine, Unsuccess pink,
            // Rejected yellow, and any other value the window colour. For example, a task finished
            // with Rejected shows its status text on yellow.
            cell.BackColor = (bt.CompletionStatus == BusinessTaskCompletionStatuses.Success
                ? System.Drawing.Color.Aquamarine
                : bt.CompletionStatus == BusinessTaskCompletionStatuses.Unsuccess
                    ? System.Drawing.Color.Pink
                    : bt.CompletionStatus == BusinessTaskCompletionStatuses.Rejected
                        ? System.Drawing.Color.Yellow
                        : System.Drawing.SystemColors.Window).ConvertColorToHex();

            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "07312E19-B91E-4D91-AC46-7E6D64EC0AA4";
            cell.CellType = TableCellTypes.Text;
            // When there is no deadline status text and the task is InProgress, Paused or
            // Finished, the cell says "нет" ("no"); otherwise it shows DeadlineStatusString as it
            // is, which may be empty. A Paused task with empty status text shows "нет", while a
            // New task with empty text shows nothing.
            cell.Value = ((string.IsNullOrEmpty(bt.DeadlineStatusString) && (bt.Status == BusinessTaskStatuses.InProgress || bt.Status == BusinessTaskStatuses.Paused || bt.Status == BusinessTaskStatuses.Finished))
                ? "нет"
                : bt.DeadlineStatusString);

            // Colour follows the same split: any deadline status text gives pink, the three active
            // or finished statuses without text give aquamarine, everything else the window
            // colour. The Paused example above is aquamarine, the New one keeps the window colour.
            cell.BackColor = (!string.IsNullOrEmpty(bt.DeadlineStatusString)
                ? System.Drawing.Color.Pink
                : bt.Status == BusinessTaskStatuses.InProgress || bt.Status == BusinessTaskStatuses.Paused || bt.Status == BusinessTaskStatuses.Finished ? System.Drawing.Color.Aquamarine : System.Drawing.SystemColors.Window).ConvertColorToHex();
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "609039C1-0292-43A8-B735-7E8AAA692630";
            cell.CellType = TableCellTypes.Text;
            // Completion result is shown as text only; its colour is already carried by the status
            // cell.
            cell.Value = bt.GetCompletionStatusViewString() ?? "";

            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "28952A81-DE3E-406B-9CEA-9773FB2074A5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.AuthorName ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "68DE06D2-21E0-407F-839F-18ECE7A1BBFC";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.ExecutorName ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "40D68D41-4AC2-47AD-BEB7-86A2778E8230";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.AvaliabilityDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "15BE4BE2-6A5B-4EEC-8582-DAD929F2787C";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.StartDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "F545FDC0-3DB6-4FF2-B926-138453C71D1D";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.ExpectedСompletionDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "92A29A16-DB92-4B2A-BB39-0A5A51268DEB";
            cell.CellType = TableCellTypes.Text;
            cell.Value = bt.FinishDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4FD95FC8-351A-4B0D-A761-27DCA40379FD";
            cell.CellType = TableCellTypes.Text;
            // The duration cell formats TotalTime through GetSmartTimeSpan, with an empty string
            // as the fallback if the result is null.
            cell.Value = CommonTools.GetSmartTimeSpan(bt.TotalTime, true, "") ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "84FD3ABC-CCE3-40CF-B098-4A803745A75F";
            cell.CellType = TableCellTypes.Text;
            // The execution time cell uses the same formatter on ExecutionTime, called with two
            // arguments only.
            cell.Value = CommonTools.GetSmartTimeSpan(bt.ExecutionTime, true) ?? "";
            rowDto.Cells.Add(cell);

            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Flags;
            cell.ColumnId = "4E487CE8-8F0D-48C5-B669-807ECEC83A70";
            // RenderFlags is the only place that assigns userFlags, so this call must stay on
            // every path to the return; the module name string is passed to it together with the
            // task's flags.
            cell.Value = RenderFlags(currentUser, "BusinessTasksModule", bt.Flags, out userFlags);
            rowDto.Cells.Add(cell);

            // The row holds one cell per column defined in GetColumns, including those whose
            // columns start hidden.
            return rowDto;
        }

    }
}
