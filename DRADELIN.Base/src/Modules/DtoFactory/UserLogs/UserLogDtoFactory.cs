/*
 * Turns user-log records into what a list screen needs: view DTOs for one log entry, the filter
 * panel definition, the table column layout with its default sort, and one table row per entry.
 * GetColumns and RenderTableRow are linked by column id strings. Each cell a row emits carries the
 * id of a column declared in GetColumns, and DefaultSortColumn returns the id of the time column.
 * GetFilter extends the filter built by the base factory, so the base fields come first and the
 * log fields follow in the order they are added. No state is kept between calls; every method
 * builds new objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Users.Dto;

using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Flags;

namespace DRADELIN.Base.Modules.DtoFactory.UserLogs
{
    /// <summary>
    /// Factory for user-log entries. Its overrides keep no fields, so they can be called in any
    /// order and any number of times.
    /// </summary>
    public class UserLogDtoFactory :BaseDtoFactory
    {
        /// <summary>
        /// Получить объект прдставления по типу и объекту
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName,Dictionary<String,String> filter, Common.BaseObjects.Contracts.IBaseObject item, UserProfileDto userProfile)
        {

            // A null item yields a null DTO rather than an exception, so callers must be ready for
            // null.
            if (item == null)
            {
                return null;
            }

            BaseObjectViewDto dto = null;
            // The as-cast gives null for an item that is not a UserLog, and that null is passed on
            // to whichever DTO constructor the view type selects.
            UserLog log = item as UserLog;

            // Only the context, primary and lite views are built. Any other view type leaves dto
            // at null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    dto = new ContextViewUserLogDto(log, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    dto = new PrimaryUserLogDto(log, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    dto = new LiteViewUserLogDto(log, userProfile);
                    break;
            }

            // dto is the view built above, or null for an unsupported view type.
            return dto;
        }

        public override FilterDto GetFilter(Dictionary<String, String> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first so that its fields keep their places; the
            // log-specific fields below are appended after them.
            FilterDto residuesFilter = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto field = null;
            FilterFieldDto subField = null;

            /*
             * ДАТА
             */
            field = new FilterFieldDto();

            field.FieldTitle = "Дата действия";
            // The group id is made from the ids of its two date sub-fields, dtFrom and dtTo, which
            // are declared below.
            field.FieldId = "subField-dtFrom-dtTo";
            field.SubItems = new List<FilterFieldDto>();

            

            // The group is added before its sub-fields. This works because the list holds a
            // reference, so sub-fields added to SubItems afterwards still appear in the filter.
            residuesFilter.PrimaryFields.Add(field);

            subField = new FilterFieldDto();

            subField.FieldTitle = "с";
            subField.FieldId = "dtFrom";
            // Both date bounds start disabled with an empty default, so no date restriction
            // applies until the user turns them on.
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";

            field.SubItems.Add(subField);

            subField = new FilterFieldDto();

            subField.FieldTitle = "по";
            subField.FieldId = "dtTo";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";

            field.SubItems.Add(subField);


            /*
             * ТИП СОБЫТИЯ
             */
            field = new FilterFieldDto();

            field.FieldTitle = "Тип события";
            // A checked list lets several event types be selected at once.
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlEventTypes";
            field.Values = new List<FilterFieldValueDto>();

            // "-1" is the "no matter" option and also the default, so by default the event type
            // does not narrow the list.
            field.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // Each option's value is the enum member cast to Int64 and written as decimal text.
            // Its title is the member's display representation, so the client sends back numeric
            // codes.
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserEventTypes.UserAction}", Title = UserEventTypes.UserAction.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserEventTypes.Error}", Title = UserEventTypes.Error.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserEventTypes.Warning}", Title = UserEventTypes.Warning.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserEventTypes.SystemMessage}", Title = UserEventTypes.SystemMessage.ToBaseViewRepresentation() });


            // The default points at the "-1" option added first.
            field.DefaultValue = "-1";

            residuesFilter.PrimaryFields.Add(field);


            /*
             * ТИП ДЕЙСТВИЯ
             */
            field = new FilterFieldDto();

            // The second checked list filters by the kind of action the user performed, using the
            // same value scheme as the event types.
            field.FieldTitle = "Тип действия";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlActionType";
            field.Values = new List<FilterFieldValueDto>();

            // "-1" again means no restriction. The remaining options cover the listed
            // UserActionType members as numeric strings.
            field.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Login}", Title = UserActionType.Login.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Logout}", Title = UserActionType.Logout.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Create}", Title = UserActionType.Create.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Delete}", Title = UserActionType.Delete.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Change}", Title = UserActionType.Change.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.View}", Title = UserActionType.View.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Open}", Title = UserActionType.Open.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Close}", Title = UserActionType.Close.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Start}", Title = UserActionType.Start.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)UserActionType.Stop}", Title = UserActionType.Stop.ToBaseViewRepresentation() });

            field.DefaultValue = "-1";

            residuesFilter.PrimaryFields.Add(field);



            /*
             * ТИП СВЯЗАННОГО ОБЪЕКТА
             */
            field = new FilterFieldDto();

            // The third checked list filters by the type of object the logged action is linked to.
            field.FieldTitle = "Тип связанного объекта";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlObjectType";
            field.Values = new List<FilterFieldValueDto>();

            // Only the object types listed here are offered. A type that is left out cannot be
            // picked in this filter.
            field.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Act}", Title = (BaseObjectTypes.Act).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Auto}", Title = (BaseObjectTypes.Auto).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.BusinessTask}", Title = (BaseObjectTypes.BusinessTask).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Calculation}", Title = (BaseObjectTypes.Calculation).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Call}", Title = (BaseObjectTypes.Call).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Client}", Title = (BaseObjectTypes.Client).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.CommonCheck}", Title = (BaseObjectTypes.CommonCheck).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Contract}", Title = (BaseObjectTypes.Contract).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Operation}", Title = (BaseObjectTypes.Operation).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.OperationsExchange}", Title = (BaseObjectTypes.OperationsExchange).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Payment}", Title = (BaseObjectTypes.Payment).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.SMS}", Title = (BaseObjectTypes.SMS).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.VehicleFine}", Title = (BaseObjectTypes.VehicleFine).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.Request}", Title = (BaseObjectTypes.Request).ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto { Value = $"{(Int64)BaseObjectTypes.TpsEvent}", Title = (BaseObjectTypes.TpsEvent).ToBaseViewRepresentation() });
            

            field.DefaultValue = "-1";

            residuesFilter.PrimaryFields.Add(field);


            /*
             * ВАЖНОЕ ИЗМЕНЕНИЕ
             */
            field = new FilterFieldDto();

            field.FieldTitle = "Важное изменение";
            // A checkbox with default "0", so by default important and ordinary changes are both
            // listed.
            field.FieldType = FilterFieldTypes.CheckBox;
            field.FieldId = "chbIsImportnatChange";
            field.DefaultValue = "0";

            // Added last, so it appears after the three lists among the primary fields.
            residuesFilter.PrimaryFields.Add(field);



            // The returned filter is the same instance the base method created, with the log
            // fields appended.
            return residuesFilter;
        }

        /// <summary>
        /// Колонка для сортировки по умолчанию
        /// </summary>
        public override string DefaultSortColumn
        {
            get
            {
                // This is the id of the "Время" column in GetColumns, so lists open sorted by
                // action time.
                return "ef7a6e72-3ad9-4689-b37b-60354031fefa";
            }
        }

        /// <summary>
        /// Направление сортировки по умолчанию
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get
            {
                // Together with the time column, descending order puts the most recent entries
                // first.
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// The column order here sets the table layout. Each id is repeated as a ColumnId in
        /// RenderTableRow, so an id has to change in both places together.
        /// </summary>
        public override List<TableViewSettings.ColumnSettings> GetColumns()
        {
            // Each entry gives an id, a header title, a width, a boolean and a field name. The IP
            // address and the two value columns pass an empty field name.
            return new List<TableViewSettings.ColumnSettings>
            {
                new TableViewSettings.ColumnSettings("d62854d9-10ea-42e7-a41a-c7c994e8542c",  "Номер", 80, false, "Id"),
                new TableViewSettings.ColumnSettings("ef7a6e72-3ad9-4689-b37b-60354031fefa",  "Время", 150, true, "starttime"),
                new TableViewSettings.ColumnSettings("db9ec0d5-4aea-426c-848f-ec403c3d6fe4",  "Тип действия", 150, true, "EventType"),
                new TableViewSettings.ColumnSettings("634abfb6-bb58-4ac4-a998-57cb2a12a825",  "Действие", 150, true, "objectid_3"),
                new TableViewSettings.ColumnSettings("b798dccf-f6ae-47d1-baa4-b904c83daf57", "Описание", 250, true, "resultcomment"),
                new TableViewSettings.ColumnSettings("da257f94-9536-4cf4-934e-556ff35b6088",  "Пользователь", 200, false, "ownername"),
                new TableViewSettings.ColumnSettings("3b51a7c6-c1ed-427c-af1e-b9ab67475996",  "IP адрес", 130, false, ""),
                new TableViewSettings.ColumnSettings("f088b9c7-eaae-4409-bbd7-d8727e6353c7",  "Тип объекта", 100, false, "objectid_2"),
                new TableViewSettings.ColumnSettings("eb70c50e-a6ab-4dd9-93fe-d9188b02e4bb",  "Имя объекта", 100, false, "title"),
                new TableViewSettings.ColumnSettings("5a361cba-1114-494a-b9d1-a9fb49b09913",  "Значение 1", 200, false, ""),
                new TableViewSettings.ColumnSettings("efbf58cb-9724-4cbf-a8b8-c8a09b4d4d20",  "Значение 2", 200, false, "")
            };
        }

        /// <summary>
        /// Builds one row with cells in the same order as GetColumns. obj has to be a UserLog,
        /// because the as-cast yields null otherwise and the first property read then throws.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            var log = obj as UserLog;
                  
            // The row id and title come from the log entry itself, separately from the cells.
            TableRowDto row = new TableRowDto { 
                Id = log.Id, 
                Title = log.BaseObjectName,
                Cells = new List<TableCellDto>() 
            };

            TableCellDto cell = null;

            //Идентификатор
            cell = new TableCellDto();
            cell.ColumnId = "d62854d9-10ea-42e7-a41a-c7c994e8542c";            
            cell.CellType = TableCellTypes.Id;
            // The number column shows the numeric log id as text and uses the Id cell type rather
            // than Text.
            cell.Value = log.Id.ToString();
            row.Cells.Add(cell);

            //Дата и время действия
            cell = new TableCellDto();
            cell.ColumnId = "ef7a6e72-3ad9-4689-b37b-60354031fefa";
            cell.CellType = TableCellTypes.Text;
            // The action time uses Config.DefaultTimeFormat, the same format the vehicle-fine
            // factory uses for its time cells.
            cell.Value = log.ActionTime.ToString(Config.DefaultTimeFormat);

            // Important changes are marked with an aqua background on the time cell; other entries
            // get the system window colour.
            cell.BackColor = (log.IsImportantChange) ? ColorUtils.ConvertColorToHex(Color.Aqua) : ColorUtils.ConvertColorToHex(SystemColors.Window);

            row.Cells.Add(cell);

            //Тип события
            cell = new TableCellDto();
            cell.ColumnId = "db9ec0d5-4aea-426c-848f-ec403c3d6fe4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = log.EventType.ToBaseViewRepresentation();

            // Error gives pink, Warning gives yellow, and every other event type gets the window
            // colour. For example, a SystemMessage entry stays uncoloured.
            cell.BackColor =
                (log.EventType == UserEventTypes.Error) ? ColorUtils.ConvertColorToHex(Color.Pink) : (
                    log.EventType == UserEventTypes.Warning) ? ColorUtils.ConvertColorToHex(Color.Yellow) : ColorUtils.ConvertColorToHex(SystemColors.Window);


            row.Cells.Add(cell);

            //Вид действия
            cell = new TableCellDto();
            cell.ColumnId = "634abfb6-bb58-4ac4-a998-57cb2a12a825";
            cell.CellType = TableCellTypes.Text;
            // The "Действие" column shows the action type, while the column before it shows the
            // event type.
            cell.Value = log.ActionType.ToBaseViewRepresentation();
            row.Cells.Add(cell);            

            //Описание
            cell = new TableCellDto();
            cell.ColumnId = "b798dccf-f6ae-47d1-baa4-b904c83daf57";
            cell.CellType = TableCellTypes.Text;
            cell.Value = log.ActionDescription;
            row.Cells.Add(cell);

            //Пользователь
            cell = new TableCellDto();
            cell.ColumnId = "da257f94-9536-4cf4-934e-556ff35b6088";
            cell.CellType = TableCellTypes.Text;
            cell.Value = log.UserName.ToString();
            row.Cells.Add(cell);

            //IP адрес
            cell = new TableCellDto();
            cell.ColumnId = "3b51a7c6-c1ed-427c-af1e-b9ab67475996";
            cell.CellType = TableCellTypes.Text;
            // The IP address is copied as is; its column has no field name in GetColumns.
            cell.Value = log.IpAddress;
            row.Cells.Add(cell);

            //Тип объекта
            cell = new TableCellDto();
            cell.ColumnId = "f088b9c7-eaae-4409-bbd7-d8727e6353c7";
            cell.CellType = TableCellTypes.Text;
            // Object type and object name describe the object the logged action refers to.
            cell.Value = log.ObjectType.ToBaseViewRepresentation();
            row.Cells.Add(cell);

            //Имя объекта
            cell = new TableCellDto();
            cell.ColumnId = "eb70c50e-a6ab-4dd9-93fe-d9188b02e4bb";
            cell.CellType = TableCellTypes.Text;
            cell.Value = log.ObjectName;
            row.Cells.Add(cell);

            //Значение 1
            cell = new TableCellDto();
            cell.ColumnId = "5a361cba-1114-494a-b9d1-a9fb49b09913";
            cell.CellType = TableCellTypes.Text;
            // BeforeValue and AfterValue fill the "Значение 1" and "Значение 2" columns
            // respectively.
            cell.Value = log.BeforeValue;
            row.Cells.Add(cell);

            //Значение 2
            cell = new TableCellDto();
            cell.ColumnId = "efbf58cb-9724-4cbf-a8b8-c8a09b4d4d20";
            cell.CellType = TableCellTypes.Text;
            cell.Value = log.AfterValue;
            row.Cells.Add(cell);

            // В методе пользовательские флаги не определяются
            userFlags = null;
            // The row now holds one cell per column declared in GetColumns, eleven in all.
            return row;
        }
    }
}
