/*
 * Builds the list-screen pieces for operations exchange items: a DTO per view type, the filter
 * panel, the column set with its default sort, and the table rows. GetDtoObject picks one of three
 * thin DTO subclasses by view type. GetFilter extends the base filter with a filial selector, an
 * accounting-date range and a checkbox. GetColumns and RenderTableRow must stay aligned, because
 * each row cell names its column by the same id string that GetColumns declares. DefaultSortColumn
 * reuses the first of those ids.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Companies;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.OperationsExchange;

namespace DRADELIN.Base.Modules.DtoFactory.OperationsExchanges
{
    class OperationsExchangeDtoFactory : BaseDtoFactory
    {
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // A null item returns null before any cast or view selection happens.
            if (item == null) return null;
            BaseObjectViewDto result = null;
            // The `as` cast gives null instead of throwing when the item is some other IBaseObject
            // type, and that null is then passed to the chosen constructor.
            OperationsExchange.OperationsExchangeItem curItem = item as OperationsExchange.OperationsExchangeItem;
            // Only ContexView, PrimaryView and LiteView produce a DTO; any other view type falls
            // through the switch and the method returns null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewOperationsExchangeDto(curItem, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryOperationsExchangeDto(curItem, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewOperationsExchangeDto(curItem, userProfile);
                    break;
            }
            return result;
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The fields below are appended after whatever the base implementation put into
            // PrimaryFields, in this order: filial, date range, checkbox.
            FilterDto result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto mObj;
            FilterFieldDto itemObj;

            //Филиал
            mObj = GetUserFilialsField("ddlMoneyMoveFilials", currentFilials, currentValues, needAllItem: true, needByDefault: false, needCompaniesAttribute: false);
            result.PrimaryFields.Add(mObj);

            //Дата открытия/закрытия смены
            mObj = new FilterFieldDto();
            mObj.FieldTitle = "Учетная дата";
            mObj.FieldId = "subField-dateOpenedBegin-dateOpenedEnd";
            mObj.SubItems = new List<FilterFieldDto>();
            // The container is added before its children are filled in; this works because the
            // list holds the same object, so the later SubItems.Add calls still reach it.
            result.PrimaryFields.Add(mObj);
            //----------с
            itemObj = new FilterFieldDto();
            itemObj.FieldTitle = "с";
            itemObj.FieldId = "dateOpenedBegin";
            // Both date bounds start disabled with an empty default, so no date limit is preset.
            itemObj.Disabled = true;
            itemObj.FieldType = FilterFieldTypes.Date;
            itemObj.DefaultValue = "";
            mObj.SubItems.Add(itemObj);
            //----------по
            itemObj = new FilterFieldDto();
            itemObj.FieldTitle = "по";
            itemObj.FieldId = "dateOpenedEnd";
            itemObj.Disabled = true;
            itemObj.FieldType = FilterFieldTypes.Date;
            itemObj.DefaultValue = "";
            mObj.SubItems.Add(itemObj);


            // отображать только требующие перепроведения
            mObj = new FilterFieldDto();
            mObj.FieldTitle = "Требуют перепроведения";
            mObj.FieldType = FilterFieldTypes.CheckBox;
            mObj.FieldId = "chbNeedRecalc";
            // The checkbox value is kept as a string, and "0" is its starting value.
            mObj.DefaultValue = "0";
            result.PrimaryFields.Add(mObj);


            return result;
        }

        /// <summary>
        /// This is the same id as the column bound to "Id" in GetColumns; with DESC, rows are
        /// ordered from the highest number down.
        /// </summary>
        public override string DefaultSortColumn => "69225711-5e28-4c1e-a78a-92d4bb0c7e0a";
        public override SortModes DefaultSortDirection => SortModes.DESC;

        public override List<ColumnSettings> GetColumns()
        {

            // Nine columns are declared, each with an id, title, width and flag. Four of them also
            // pass a fifth string (Id, objectId_1, openedTime, closedTime). Each id must match a
            // ColumnId set in RenderTableRow.
            return new List<ColumnSettings>
            {
                new ColumnSettings("69225711-5e28-4c1e-a78a-92d4bb0c7e0a", "Номер", 80, true, "Id"),
                new ColumnSettings("fc283256-68ea-4611-b54f-14b0c29e54ba", "Филиал", 140, true, "objectId_1"),
                new ColumnSettings("9b9233b6-21e9-4414-95b7-3751a2028c1b", "Тип смены", 140, true),
                new ColumnSettings("1dc8ca78-2a4b-4642-b1f9-86fcf23cabf8", "Время открытия", 140, true, "openedTime"),
                new ColumnSettings("3913a06a-b8f5-4591-b751-167745eb2d60", "Открыл", 200, true),
                new ColumnSettings("191c76fc-5247-4b02-b558-497893940398", "Время закрытия", 140, true, "closedTime"),
                new ColumnSettings("98fe11ba-f975-4c0d-aad6-5f2b678e331e", "Закрыл", 200, true),
                new ColumnSettings("b2076428-84fc-4c20-b2f9-18af40046d78", "Блокировка", 70, true),
                new ColumnSettings("4f917a01-85c5-4c8b-828c-400423f5b141", "Заблокировал", 200, true),
            };
        }

        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<DRADELIN.Base.Flags.FlagInfo> userFlags)
        {
            // curObj is dereferenced straight after the `as` cast, so the caller has to pass an
            // OperationsExchangeItem, not null and not another type.
            var curObj = obj as OperationsExchange.OperationsExchangeItem;

            var result = new TableRowDto
            {
                Id = curObj.Id,
                Title = curObj.BaseObjectName,
                Cells = new List<TableCellDto>(),
            };
            // A single mCell variable is reused, but each block assigns a fresh TableCellDto
            // before filling it, so no cell shares state with the previous one; cells are added in
            // the same order as GetColumns.
            TableCellDto mCell = null;
            //--------------------------Обектовые поля
            //----Номер
            mCell = new TableCellDto();
            mCell.ColumnId = "69225711-5e28-4c1e-a78a-92d4bb0c7e0a";
            // Only the number cell uses the Id cell type; every other cell is Text.
            mCell.CellType = TableCellTypes.Id;
            mCell.Value = curObj.Id.ToString();
            result.Cells.Add(mCell);

            //----Филиал
            mCell = new TableCellDto();
            mCell.ColumnId = "fc283256-68ea-4611-b54f-14b0c29e54ba";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.FilialTitle;
            result.Cells.Add(mCell);

            //----Тип смены
            mCell = new TableCellDto();
            mCell.ColumnId = "9b9233b6-21e9-4414-95b7-3751a2028c1b";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.ExchangeType.ToBaseViewRepresentation();
            result.Cells.Add(mCell);

            //----Время открытия
            mCell = new TableCellDto();
            mCell.ColumnId = "1dc8ca78-2a4b-4642-b1f9-86fcf23cabf8";
            mCell.CellType = TableCellTypes.Text;
            // Both the opening and the closing time go through Config.DefaultTimeFormat, so
            // changing that setting changes how both columns render.
            mCell.Value = curObj.OpenedTime.ToString(Config.DefaultTimeFormat);
            result.Cells.Add(mCell);

            //-----Открыл
            mCell = new TableCellDto();
            mCell.ColumnId = "3913a06a-b8f5-4591-b751-167745eb2d60";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.OpenedUserName;
            result.Cells.Add(mCell);

            //---Время закрытия
            mCell = new TableCellDto();
            mCell.ColumnId = "191c76fc-5247-4b02-b558-497893940398";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.ClosedTime.ToString(Config.DefaultTimeFormat);
            result.Cells.Add(mCell);

            //---Закрыл
            mCell = new TableCellDto();
            mCell.ColumnId = "98fe11ba-f975-4c0d-aad6-5f2b678e331e";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.ClosedUserName;
            result.Cells.Add(mCell);

            //---Блокировка
            mCell = new TableCellDto();
            mCell.ColumnId = "b2076428-84fc-4c20-b2f9-18af40046d78";
            mCell.CellType = TableCellTypes.Text;
            // The boolean lock flag becomes literal yes/no text rather than a checkbox cell.
            mCell.Value = curObj.IsLocked ? "Да" : "Нет";
            result.Cells.Add(mCell);

            //---Заблокировал
            mCell = new TableCellDto();
            mCell.ColumnId = "4f917a01-85c5-4c8b-828c-400423f5b141";
            mCell.CellType = TableCellTypes.Text;
            mCell.Value = curObj.LockedUser;
            result.Cells.Add(mCell);

            // This factory attaches no flags to rows; the out parameter is always set to null.
            userFlags = null;
            return result;

        }
    }
}
