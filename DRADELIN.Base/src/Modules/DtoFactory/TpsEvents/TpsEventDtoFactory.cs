/*
 * Drives the TPS event list module. GetDtoObject picks a view DTO by view type, GetFilter extends
 * the base filter with event-specific fields, GetColumns and the default sort describe the table
 * layout, and RenderTableRow turns one event into a row of text cells. Columns and cells are
 * paired only through the ColumnNames constants. A cell reaches the right column only if
 * RenderTableRow uses the same constant that GetColumns declared. The table sorts by default on
 * the creation date-time column, descending.
 */
using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.TpsEvents.View;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.TpsEvents
{
    public class TpsEventDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Fixed identifier strings that tie each ColumnSettings entry to the TableCellDto carrying
        /// its value. Changing a value here changes it for both sides at once, but a cell whose
        /// ColumnId matches no column has nowhere to go.
        /// </summary>
        private static class ColumnNames
        {
            public const string EXTERNAL_CREATION_DATETIME_DT = "96F42745-7142-48F1-8A65-F98080F8EF6E";
            public const string EXTERNAL_DATETIME_DT = "F50759CF-283D-407D-B24D-7868ECD1DA43";
            public const string EVENT_TYPE = "475FDBB9-5BB0-423B-B155-D964F491DFF1";
            public const string NOTIFICATION_NAME = "BD9AF798-BB24-4F26-B2BA-AFE686E3C63B";
            public const string EXTERNAL_DESCRIPTION_STRING = "AB14AFD0-D351-44AD-BEE7-7FCB4BAEF90F";
            public const string VEHICLE_NAME = "09A83B09-4602-41A6-91CC-93CBEF22F8C9";
            public const string CONTRACT_NAME = "40B6819C-AA84-47F1-A29F-8C663AA7B777";
            public const string CLIENT_NAME = "BBFD8149-A8CA-400D-8E9D-D4C1014D2DBA";
            public const string CLIENT_LOYALTY_TYPE = "C9F170B2-EB57-4462-BDB6-F6E95A1DD5F7";
            public const string CLIENT_CATEGORY = "C3BD51F7-C0E6-456A-90D6-CB425E9B9B7F";
            public const string FIRST_VIEWER_NAME = "0BAB66D4-3E3A-43B7-BEAC-1B8F55160C5C";
            public const string FIRST_VIEW_DATETIME_DT = "D4381A5B-76FF-4290-8E6D-DBC1DF30675B";
            public const string REACTION_TIME = "553D29A1-AE58-45F0-AA5B-2C18EC702B93";
            public const string LAST_EVENT_TAPE_COMMENT = "711E9A05-1065-4CE8-AD47-00D7F0CC20D9";
        }

        /// <summary>
        /// Chooses the concrete DTO by dtoViewType: ContexView, PrimaryView and LiteView each map
        /// to their own subclass. A null item returns null, and so does any other view type,
        /// because dto then stays null.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
                                                            IBaseObject item, UserProfileDto userProfile)
        {
            if (item == null)
                return null;

            BaseObjectViewDto dto = null;
            // The as cast gives null instead of throwing when item is not a TpsEvent, and that
            // null is then passed to the chosen constructor.
            var typed = item as TpsEvent;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    dto = new ContextViewTpsEventDto(typed, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    dto = new PrimaryTpsEventDto(typed, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    dto = new LiteViewTpsEventDto(typed, userProfile);
                    break;
            }

            return dto;
        }

        /// <summary>
        /// Starts from the base filter and appends these primary fields in order: the period group,
        /// event types, viewed, linked to vehicle, linked to contract, client category and loyalty
        /// level. In every list below, the value "-1" titled "Неважно" ("doesn't matter") is also
        /// the default, so a fresh filter places no restriction on those fields.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto filterFieldDto = null;
            FilterFieldDto subFilterFieldDto = null;
            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Период";
            // The group id joins the ids of its two sub-fields, dateViolationBegin and
            // dateViolationEnd, after the prefix "subField-".
            filterFieldDto.FieldId = "subField-dateViolationBegin-dateViolationEnd";
            filterFieldDto.SubItems = new List<FilterFieldDto>();
            // The group is added before its sub-items exist. This still works because SubItems is
            // the same list object the added field holds, so the later Adds appear inside it.
            result.PrimaryFields.Add(filterFieldDto);

            //дата начала
            subFilterFieldDto = new FilterFieldDto();
            subFilterFieldDto.FieldTitle = "с";
            subFilterFieldDto.FieldId = "dateViolationBegin";
            // Both date bounds start disabled and with an empty default; the end bound below
            // repeats these settings.
            subFilterFieldDto.Disabled = true;
            subFilterFieldDto.FieldType = FilterFieldTypes.Date;
            subFilterFieldDto.DefaultValue = "";
            filterFieldDto.SubItems.Add(subFilterFieldDto);

            //дата конца
            subFilterFieldDto = new FilterFieldDto();
            subFilterFieldDto.FieldTitle = "по";
            subFilterFieldDto.FieldId = "dateViolationEnd";
            subFilterFieldDto.Disabled = true;
            subFilterFieldDto.FieldType = FilterFieldTypes.Date;
            subFilterFieldDto.DefaultValue = "";
            filterFieldDto.SubItems.Add(subFilterFieldDto);
            // Reassigning the variable leaves the period group already in PrimaryFields untouched;
            // each new FilterFieldDto is a separate object.
            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Типы событий";
            filterFieldDto.FieldType = FilterFieldTypes.CheckedList;
            filterFieldDto.FieldId = "ddlEventTypes";
            filterFieldDto.Values = new List<FilterFieldValueDto>();
            // Event type options carry the enum's numeric value as a string, formatted through a
            // long cast, and the title comes from ToBaseViewRepresentation. Only the four listed
            // types are offered next to "-1".
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)TpsEventTypes.SpeedOver}", Title = TpsEventTypes.SpeedOver.ToBaseViewRepresentation() });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)TpsEventTypes.ZoneChanged}", Title = TpsEventTypes.ZoneChanged.ToBaseViewRepresentation() });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)TpsEventTypes.ConnectionLost}", Title = TpsEventTypes.ConnectionLost.ToBaseViewRepresentation() });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)TpsEventTypes.SpeedOverGis}", Title = TpsEventTypes.SpeedOverGis.ToBaseViewRepresentation() });
            filterFieldDto.DefaultValue = "-1";
            result.PrimaryFields.Add(filterFieldDto);
            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Просмотрено";
            filterFieldDto.FieldType = FilterFieldTypes.Combobox;
            filterFieldDto.FieldId = "ddlViewed";
            filterFieldDto.Values = new List<FilterFieldValueDto>();
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // The viewed filter maps "0" to "Нет" (no) and "1" to "Да" (yes), plus the "-1" option
            // for no restriction.
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"0", Title = "Нет" });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"1", Title = "Да" });
            filterFieldDto.DefaultValue = "-1";
            result.PrimaryFields.Add(filterFieldDto);
            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Связано с авто";
            filterFieldDto.FieldType = FilterFieldTypes.Combobox;
            filterFieldDto.FieldId = "ddlLinkedToVehicle";
            filterFieldDto.Values = new List<FilterFieldValueDto>();
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // Linkage options use BooleanEnum cast to long for the value and
            // ToLinkageStatusViewRepresentation for the title. The contract field below repeats
            // this pattern under the id ddlLinkedToContract.
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)BooleanEnum.False}", Title = BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)BooleanEnum.True}", Title = BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            filterFieldDto.DefaultValue = "-1";
            result.PrimaryFields.Add(filterFieldDto);
            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Связано с объектом";
            filterFieldDto.FieldType = FilterFieldTypes.Combobox;
            filterFieldDto.FieldId = "ddlLinkedToContract";
            filterFieldDto.Values = new List<FilterFieldValueDto>();
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)BooleanEnum.False}", Title = BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = $"{(long)BooleanEnum.True}", Title = BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            filterFieldDto.DefaultValue = "-1";
            result.PrimaryFields.Add(filterFieldDto);

            filterFieldDto = new FilterFieldDto();
            filterFieldDto.FieldTitle = "Категория клиента";
            filterFieldDto.FieldType = FilterFieldTypes.CheckedList;
            filterFieldDto.FieldId = "ddlClientCategory";
            filterFieldDto.Values = new List<FilterFieldValueDto>();
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // "0" stands for "no category set". The options after it come from the dictionary
            // "user_dicts_client_categories", which is read on every call, one option per item,
            // with ItemID as the value and Title as the label.
            filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "Категория не задана" });
            foreach (var ctgV in DRADELIN.Base.Dictionaries.Config.GetDictionary("user_dicts_client_categories").Items)
            {
                filterFieldDto.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", ctgV.ItemID), Title = ctgV.Title });
            }
            filterFieldDto.DefaultValue = "-1";
            result.PrimaryFields.Add(filterFieldDto);

            //Атрибут "Уровень лояльности"
            filterFieldDto = GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности", BaseObjectTypes.Request, currentValues);
            result.PrimaryFields.Add(filterFieldDto);

            return result;
        }

        /// <summary>
        /// The default sort uses the creation date-time column ("Добавлено", added), and
        /// DefaultSortDirection below makes it descending.
        /// </summary>
        public override string DefaultSortColumn => ColumnNames.EXTERNAL_CREATION_DATETIME_DT;
        public override Tortalor.Aquilon2.Core.SortModes DefaultSortDirection => SortModes.DESC;

        public override List<ColumnSettings> GetColumns()
        {
            // Each ColumnSettings takes a ColumnNames id, a title, a width, a flag and a field
            // name or expression. NOTIFICATION_NAME, EXTERNAL_DESCRIPTION_STRING,
            // CLIENT_LOYALTY_TYPE and CLIENT_CATEGORY have IsUsage set to false. The reaction time
            // column uses an SQL CASE: when both FirstViewDateTimeDt and ExternalDateTimeDt are
            // after 1900-01-01, it gives the minutes between them, otherwise 0. For example, an
            // event at 10:00 first viewed at 10:25 gives 25. The comment column has an empty
            // string as its last argument.
            return new List<ColumnSettings>
            {
                new ColumnSettings(ColumnNames.EXTERNAL_CREATION_DATETIME_DT, "Добавлено", 120, false, "ExternalCreationDateTimeDt"),
                new ColumnSettings(ColumnNames.EXTERNAL_DATETIME_DT, "Произошло", 120, true, "ExternalDateTimeDt"),
                new ColumnSettings(ColumnNames.EVENT_TYPE, "Тип события", 120, true, "EventTypeLn"),
                new ColumnSettings(ColumnNames.NOTIFICATION_NAME, "Название", 120, false, "NotificationName") { IsUsage = false },
                new ColumnSettings(ColumnNames.EXTERNAL_DESCRIPTION_STRING, "Описание", 200, false, "ExternalDescriptionString"){IsUsage = false},
                new ColumnSettings(ColumnNames.VEHICLE_NAME, "Автомобиль", 250, true, "VehicleName"),
                new ColumnSettings(ColumnNames.CONTRACT_NAME, "Договор", 150, true, "ContractName"),
                new ColumnSettings(ColumnNames.CLIENT_NAME, "Клиент", 250, true, "ClientName"),

                //Атрибут "Уровень лояльности"
                new ColumnSettings(ColumnNames.CLIENT_LOYALTY_TYPE, "Клиент.Уровень лояльности", 210, false, "ClientLoyaltyStatusTypeLong"){IsUsage = false},
                new ColumnSettings(ColumnNames.CLIENT_CATEGORY, "Клиент.Категория", 160, false, "ClientCategory"){IsUsage = false},

                new ColumnSettings(ColumnNames.FIRST_VIEWER_NAME, "Просмотрел", 200, true, "FirstViewerName"),
                new ColumnSettings(ColumnNames.FIRST_VIEW_DATETIME_DT, "Просмотрено", 120, false, "FirstViewDateTimeDt"),
                new ColumnSettings(ColumnNames.REACTION_TIME, "Время реакции", 120, false, "CASE WHEN FirstViewDateTimeDt > '1900.01.01' AND ExternalDateTimeDt > '1900.01.01' THEN DATEDIFF(MINUTE, ExternalDateTimeDt, FirstViewDateTimeDt) ELSE 0 END"),
                new ColumnSettings(ColumnNames.LAST_EVENT_TAPE_COMMENT, "Комментарий", 300, false, "") 
            };
        }

        /// <summary>
        /// Builds one row per event, with the event's Id and BaseObjectName, and adds one text cell
        /// per ColumnNames constant in the same order as GetColumns. Date cells are converted to
        /// local time and formatted with Config.DefaultTimeMediumFormat. userFlags is always set to
        /// null.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // obj is expected to be a TpsEvent. Otherwise item is null and reading item.Id in the
            // row initializer throws.
            var item = obj as TpsEvent;

            var row = new TableRowDto
            {
                Id = item.Id,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>(),
            };
            TableCellDto cell = null;

            cell = new TableCellDto();

            cell.ColumnId = ColumnNames.EXTERNAL_CREATION_DATETIME_DT;
            cell.CellType = TableCellTypes.Text;
            // A null ExternalCreationDateTime skips ToLocalTime and formatting through ?. and
            // becomes "" through ??. The other date cells handle null the same way.
            cell.Value = item.ExternalCreationDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.EXTERNAL_DATETIME_DT;
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ExternalDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.EVENT_TYPE;
            cell.CellType = TableCellTypes.Text;
            // The ?? guards against a null representation of the event type, so the cell always
            // holds a string.
            cell.Value = item.EventType.ToBaseViewRepresentation() ?? "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.NOTIFICATION_NAME;
            cell.CellType = TableCellTypes.Text;
            // NotificationName and, below, ExternalDescriptionString are copied as they are, so
            // these two cells can hold null where most others fall back to "".
            cell.Value = item.NotificationName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.EXTERNAL_DESCRIPTION_STRING;
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ExternalDescriptionString;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.VEHICLE_NAME;
            cell.CellType = TableCellTypes.Text;
            // A null or empty vehicle name becomes ""; the contract name cell below uses the same
            // check.
            cell.Value = !string.IsNullOrEmpty(item.VehicleName) ? item.VehicleName : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.CONTRACT_NAME;
            cell.CellType = TableCellTypes.Text;
            cell.Value = !string.IsNullOrEmpty(item.ContractName) ? item.ContractName : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.CLIENT_NAME;
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ClientName ?? "";
            row.Cells.Add(cell);

            //Атрибут "Уровень лояльности"
            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.CLIENT_LOYALTY_TYPE;
            cell.CellType = TableCellTypes.Text;
            // ClientLoyaltyStatusTypes.None renders as an empty cell rather than through
            // ToBaseViewRepresentation.
            cell.Value = item.ClientLoyaltyType != ClientLoyaltyStatusTypes.None ? item.ClientLoyaltyType.ToBaseViewRepresentation() : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.CLIENT_CATEGORY;
            cell.CellType = TableCellTypes.Text;
            // ClientCategory is copied as it is, with no fallback for null.
            cell.Value = item.ClientCategory;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.FIRST_VIEWER_NAME;
            cell.CellType = TableCellTypes.Text;

            cell.Value = item.FirstViewerName ?? "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.FIRST_VIEW_DATETIME_DT;
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.FirstViewDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.REACTION_TIME;
            cell.CellType = TableCellTypes.Text;
            // The column declares an SQL minutes expression, but this cell formats the item's own
            // ReactionTime with CommonTools.GetSmartTimeSpan, passing false and "".
            cell.Value = CommonTools.GetSmartTimeSpan(item.ReactionTime, false, "");
            row.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = ColumnNames.LAST_EVENT_TAPE_COMMENT;
            cell.CellType = TableCellTypes.Text;
            // When LastEventTapeComment is null, ?. makes the cell value null rather than "".
            cell.Value = item.LastEventTapeComment?.Description;
            row.Cells.Add(cell);

            // No flags are produced for TPS event rows.
            userFlags = null;

            return row;
        }
    }
}
