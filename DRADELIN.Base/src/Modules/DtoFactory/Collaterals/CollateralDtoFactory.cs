/*
 * Builds the collateral-specific parts of a list view: view DTOs for a single collateral item, the
 * filter panel, the table's column set with its default sort, and one table row per item. The
 * column keys in GetColumns are repeated as the ColumnId of each cell in RenderTableRow and as
 * DefaultSortColumn, so these three places must change together. Filter combobox values are enum
 * numbers written as strings, with "-1" standing for no restriction. DtoUtils.RestoreLongValue
 * turns that same sentinel into null.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Utils;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Collaterals.Extensions;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;

namespace DRADELIN.Base.Modules.DtoFactory.Collaterals
{
    /// <summary>
    /// Overrides BaseDtoFactory hooks for collateral objects. It holds no fields of its own, so
    /// each call builds fresh DTO and row objects.
    /// </summary>
    class CollateralDtoFactory : BaseDtoFactory
    {
        #region IBaseObjectDtoFactory methods
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, Users.Dto.UserProfileDto userProfile)
        {
            // A null item yields no DTO at all rather than an empty one.
            if (item == null)
                return null;

            BaseObjectViewDto result = null;

            // `as` gives null for any item that is not a CollateralBase, and that null is still
            // passed to whichever DTO constructor is chosen below.
            var  collateral = item as CollateralBase;
            // Only the context, primary and lite view types produce a DTO. Any other value falls
            // through the switch, and the method returns null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewCollateralDto(collateral, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryCollateralDto(collateral, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewCollateralDto(collateral, userProfile);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Возвращает фильтр для формирования отображения соответствующего типу объектов
        /// </summary>
        /// <param name="currentValues"></param>
        /// <param name="currentFilials"></param>
        /// <param name="currentCompanies"></param>
        /// <returns></returns>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first, and the collateral fields are appended to its
            // PrimaryFields. They therefore appear after whatever the base adds, in the order
            // written here.
            FilterDto result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto filterField = null;
            FilterFieldDto subField = null;
            
            #region поля первого уровня
            
            // The branch selector is built by a base helper from currentFilials and currentValues
            // under the id ddlFilial.
            filterField = GetUserFilialsField("ddlFilial", currentFilials, currentValues);
            result.PrimaryFields.Add(filterField);

            // This group field has no FieldType of its own. Its two date sub-fields are attached
            // through SubItems after the group has already been added to the result, which works
            // because the result holds the same instance.
            filterField = new FilterFieldDto();
            filterField.FieldTitle = "Дата";
            filterField.FieldId = "subField-dateFrom-dateTo";
            filterField.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(filterField);

            #region Под-поля для поля "Дата"

            // Both date bounds are created disabled, with an empty default value.
            subField = new FilterFieldDto();
            subField.FieldTitle = "с";
            subField.FieldId = "dateFrom";
            subField.Disabled = true;
            subField.FieldType = Classes.Filters.FilterFieldTypes.Date;
            subField.DefaultValue = "";
            filterField.SubItems.Add(subField);

            subField = new FilterFieldDto();
            subField.FieldTitle = "по";
            subField.FieldId = "dateTo";
            subField.Disabled = true;
            subField.FieldType = Classes.Filters.FilterFieldTypes.Date;
            subField.DefaultValue = "";
            filterField.SubItems.Add(subField);

            #endregion
            
            filterField = new FilterFieldDto();
            filterField.FieldTitle = "Тип предмета залога";
            filterField.FieldType = Classes.Filters.FilterFieldTypes.Combobox;
            filterField.FieldId = "ddlCollateralType";
            filterField.Values = new List<FilterFieldValueDto>();
            // The "-1" entry means "doesn't matter" and is the default. The only concrete option
            // is Auto, whose value is its enum number cast to long and formatted, so an enum value
            // of 1 would become "1".
            filterField.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralTypes.Auto), Title = CollateralTypes.Auto.ToBaseViewRepresentation() });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            filterField = new FilterFieldDto();
            filterField.FieldTitle = "Статус предмета залога";
            filterField.FieldType = Classes.Filters.FilterFieldTypes.Combobox;
            filterField.FieldId = "ddlCollateralStatus";
            filterField.Values = new List<FilterFieldValueDto>();
            // Status follows the same pattern: "-1" for any status, then six states in this fixed
            // order. A state not listed here cannot be picked from the filter.
            filterField.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Pawned), Title = CollateralStates.Pawned.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Selling), Title = CollateralStates.Selling.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Sold), Title = CollateralStates.Sold.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Defected), Title = CollateralStates.Defected.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Fixing), Title = CollateralStates.Fixing.ToBaseViewRepresentation() });
            filterField.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)CollateralStates.Utilized), Title = CollateralStates.Utilized.ToBaseViewRepresentation() });
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            #endregion

            return result;
        }
        #endregion

        #region Specific stuff for table output        
        /// <summary>
        /// Записывает ключ (столбца таблицы), по умолчанию используемый для сортировки
        /// </summary>
        public override string DefaultSortColumn
        {
            get
            {
                // This is the same key as the "Дата создания" column in GetColumns and its cell in
                // RenderTableRow. Changing one without the others leaves the default sort key
                // unmatched.
                return "56A5FDF4-EE65-43E8-90DC-F0B7CE09C3E9";
            }
        }
        /// <summary>
        /// Записывает направление сортировки по умолчанию
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get
            {
                // Combined with the creation-date sort column, this gives newest-first ordering by
                // default.
                return SortModes.DESC;
            }
        }
        /// <summary>
        /// Возвращает перечень колонок для формирования таблицы
        /// </summary>
        /// <returns></returns>
        public override List<TableViewSettings.ColumnSettings> GetColumns()
        {
            #region реализация

            // There are eight columns. Each key must equal the ColumnId set on the matching cell
            // in RenderTableRow, and the list order matches the order in which cells are added
            // there.
            return new List<TableViewSettings.ColumnSettings>()
            {
                new TableViewSettings.ColumnSettings("568CA92B-A8DA-4FB6-A5A2-78A1F8C80B36", "Тип", 108, true, "CollateralTypeLn"),
                new TableViewSettings.ColumnSettings("56A5FDF4-EE65-43E8-90DC-F0B7CE09C3E9", "Дата создания", 120, true, "CreatedDateTimeDt"),
                new TableViewSettings.ColumnSettings("70E7F476-4FA4-4576-887B-9C7FE60093FE", "Статус", 120, true, "CollateralStateLn"),
                new TableViewSettings.ColumnSettings("CF8FCA0C-D923-4AEB-A78E-D913659F3CDD", "Описание", 220, false, ""),
                new TableViewSettings.ColumnSettings("FB220342-AE1B-4FCC-A37A-50A812711E39", "Договор", 240, true, "InContractName"),
                new TableViewSettings.ColumnSettings("4908629F-9A41-4306-B4E2-41D486A9A23B", "Поле 1", 150, true, "MainField1"),
                new TableViewSettings.ColumnSettings("94227D03-0A3F-4419-A73F-C2CB723A93C3", "Поле 2", 150, false, "MainField2"),
                new TableViewSettings.ColumnSettings("C1D82C9E-92CC-4DA3-8441-E7A868574EF0", "Поле 3", 150, true, "MainField3"),
            };

            #endregion
        }

        /// <summary>
        /// Отображает строку таблицы
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="personalDataAccessLevel"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override TableRowDto RenderTableRow(User currentUser, UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // oItem is dereferenced right below, so obj must be a non-null CollateralBase.
            // Anything else makes the `as` yield null and the property access throw
            // NullReferenceException.
            CollateralBase oItem = obj as CollateralBase;

            #region строка таблицы
            TableRowDto result = new TableRowDto()
            {
                Id = oItem.Id,
                Title = oItem.BaseObjectName,
                Cells = new List<TableCellDto>(),
            };

            // One variable is reused, but each column gets a new TableCellDto, so cells already
            // added are not overwritten.
            TableCellDto cell = null;
            
            #region столбец с типом
            
            cell = new TableCellDto();
            cell.ColumnId = "568CA92B-A8DA-4FB6-A5A2-78A1F8C80B36";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.CollateralType.ToBaseViewRepresentation();
            result.Cells.Add(cell);
            
            #endregion

            #region столбец с датой создания
            
            cell = new TableCellDto();
            cell.ColumnId = "56A5FDF4-EE65-43E8-90DC-F0B7CE09C3E9";
            cell.CellType = TableCellTypes.Text;
            // Only the calendar date is shown, formatted with Config.DefaultDateFormat; a value
            // with a time of 14:30 prints just its day. A missing creation time gives an empty
            // cell.
            cell.Value = oItem.CreatedDateTime?.Date.ToString(Config.DefaultDateFormat) ?? "";
            result.Cells.Add(cell);
            
            #endregion

            #region столбец статус предмета залога и статус закрытия

            cell = new TableCellDto();
            cell.ColumnId = "70E7F476-4FA4-4576-887B-9C7FE60093FE";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.CollateralState.ToBaseViewRepresentation();
            result.Cells.Add(cell);

            #endregion
            
            #region столбец с описанием

            // This and each text cell below map a null source string to an empty string.
            cell = new TableCellDto();
            cell.ColumnId = "CF8FCA0C-D923-4AEB-A78E-D913659F3CDD";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.CommonDescription ?? "";
            result.Cells.Add(cell);
            
            #endregion

            #region столбец с названием договора
            
            cell = new TableCellDto();
            cell.ColumnId = "FB220342-AE1B-4FCC-A37A-50A812711E39";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.InContractName ?? "";
            result.Cells.Add(cell);
            
            #endregion

            #region остальные столбцы

            // The three generic fields are written in the same 1, 2, 3 order as their columns in
            // GetColumns.
            cell = new TableCellDto();
            cell.ColumnId = "4908629F-9A41-4306-B4E2-41D486A9A23B";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.MainField1 ?? "";
            result.Cells.Add(cell);
            
            cell = new TableCellDto();
            cell.ColumnId = "94227D03-0A3F-4419-A73F-C2CB723A93C3";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.MainField2 ?? "";
            result.Cells.Add(cell);
            
            cell = new TableCellDto();
            cell.ColumnId = "C1D82C9E-92CC-4DA3-8441-E7A868574EF0";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.MainField3 ?? "";
            result.Cells.Add(cell);
            
            #endregion

            #endregion

            // No flags are produced for collaterals. The out parameter is set to null because C#
            // requires it to be assigned before the method returns.
            userFlags = null;

            return result;
        }
        #endregion
    }
}
