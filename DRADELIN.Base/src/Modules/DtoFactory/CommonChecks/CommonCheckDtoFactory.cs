/*
 * Supplies the credit-bureau check register with what the base factory asks for. It turns a
 * CommonCheck into one of three view DTOs chosen by view type, extends the base filter with
 * branch, check-type and date fields, lists the register's columns with a default sort, and
 * renders each check as a table row. Nothing is stored between calls. The methods are tied
 * together only by the hard-coded column id strings, which must stay identical across
 * DefaultSortColumn, GetColumns and RenderTableRow, or cells and the default sort will no longer
 * find their columns. GetPresenceCell reduces each stored bureau result to a yes/no cell.
 */
using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.CommonChecks
{
    /// <summary>
    /// Builds view objects, the register filter, columns and rows for credit-bureau checks.
    /// </summary>
    class CommonCheckDtoFactory : BaseDtoFactory
    {
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName,
            Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // Returns null for a missing item, and also for any view type other than the three
            // handled below.
            if (item == null)
                return null;

            BaseObjectViewDto result = null;
            // Uses an as cast, so an object of another type reaches the constructors as null.
            CommonCheck obj = item as CommonCheck;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    // Each constructor gets the same obj and userProfile; only the DTO class
                    // differs by view type, so adding a view means adding a case here.
                    result = new ContextViewCommonCheckDto(obj, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryCommonCheckDto(obj, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewCommonCheckDto(obj, userProfile);
                    break;
            }
            return result;
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues,
            List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // Starts from the base filter and appends this register's fields to its PrimaryFields,
            // so whatever the base already put there stays first.
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);
            // filterField is reused for every field. Each instance is added to PrimaryFields
            // before the variable is reassigned, so moving an assignment ahead of its Add would
            // silently drop that field.
            FilterFieldDto filterField = null;
            FilterFieldDto subFilterField = null;

            // Added first among this register's fields, so the branch picker sits directly after
            // the base fields, followed by check type and date.
            filterField = GetUserCheckedFilialsField("ddlCheckedFilials", "Текущие филиалы", currentFilials, currentValues);
            result.PrimaryFields.Add(filterField);

            // The option list starts empty and is filled below. The options appear in the order
            // they are added, with the "any" option on top.
            filterField = new FilterFieldDto()
            {
                FieldTitle = "Тип проверки",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlCheckedCommonChecksTypes",
                Values = new List<FilterFieldValueDto>()
            };
            // "-1" is the "any type" marker that RestoreStringCollection turns into a null filter.
            filterField.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // Option values are the names of the check's result properties, so the chosen type
            // selects which result field must be present.
            filterField.Values.Add(new FilterFieldValueDto() { Value = "TotalReportFieldsDataStr", Title = "TotalReport" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "AvtotekaCheckResultStr", Title = "Автотека" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "ScoristaFullHistoryCheckResultStr", Title = "Скориста" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "NbkiCrediHistoryCheckResultStr", Title = "НБКИ КИ" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "NbkiQbchCheckResultStr", Title = "НБКИ ССП" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "OkbCrediHistoryCheckResultStr", Title = "ОКБ" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "TotalReportCheckResultStr", Title = "Инфосфера" });
            filterField.Values.Add(new FilterFieldValueDto() { Value = "TotalReportCheckResultStr", Title = "Химера" });
            // Preselects the "any type" option, so a fresh filter does not restrict by check type.
            filterField.DefaultValue = "-1";
            result.PrimaryFields.Add(filterField);

            // Container for the date range; its two sub-fields, dateFrom and dateTo, are read by
            // their FieldId.
            filterField = new FilterFieldDto() { FieldTitle = "Дата", FieldId = "subField-dateFrom-dateTo", SubItems = new List<FilterFieldDto>() };
            // The container is added before its sub-items are filled. Because the list holds a
            // reference, the two dates added below still appear in the result.
            result.PrimaryFields.Add(filterField);
            // Both bounds start disabled with an empty default. An empty date passed to
            // RestoreDate becomes null, meaning no bound on that side.
            subFilterField = new FilterFieldDto()
            {
                FieldTitle = "с",
                FieldId = "dateFrom",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            filterField.SubItems.Add(subFilterField);
            subFilterField = new FilterFieldDto()
            {
                FieldTitle = "по",
                FieldId = "dateTo",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            filterField.SubItems.Add(subFilterField);

            return result;
        }

        public override string DefaultSortColumn
        {
            // Must match the id of the "Дата" column in GetColumns, so the register sorts newest
            // first by default.
            get { return "B624DACA-9986-4985-990A-DF0E8ED5E23C"; }
        }

        /// <summary>
        /// Works together with DefaultSortColumn. Changing either one alone changes how the
        /// register is first ordered.
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get { return SortModes.DESC; }
        }

        /// <summary>
        /// The bureau columns pass an empty sort field because their cells hold only "Да" or "Нет",
        /// which is not stored as a field to sort on.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // Column ids must match the ColumnId values set in RenderTableRow; the last argument
            // names the sort field, and empty means the column has no field to sort on.
            return new List<ColumnSettings>()
            {
                new ColumnSettings("B624DACA-9986-4985-990A-DF0E8ED5E23C", "Дата", 120, true, "creationtime"),
                new ColumnSettings("D9BF6755-6B04-47CC-96E8-11D24F2B5C88", "Сотрудник", 150, false, "CheckAuthorName"),
                new ColumnSettings("661A134B-B8D2-4FD9-9C1B-70E34D74F87A", "Номер договора", 150, true, "ContractName"),
                new ColumnSettings("EDDD1033-894E-46A7-B10F-BCA2B62B4506", "Клиент", 250, true, "ClientName"),
                new ColumnSettings("0E95ADE6-5EBC-4144-80FF-110387378D3E", "Юр. лицо", 250, false, "PersonalDataProcessorName"),
                new ColumnSettings("ECF333B1-677A-4D39-B499-3B65C5BC0FC0", "Филиал", 250, true, "FilialName"),
                new ColumnSettings("58E0DA7D-FA0C-4FEF-896C-247FDC4D6C7D", "Комментарий", 250, false, "Comment"),
                new ColumnSettings("9BFFFA54-21E5-4EFB-B385-F24F0E9ED00E", "TotalReport", 250, false, ""),
                new ColumnSettings("68331185-3898-4CD8-BAA0-5E779230343F", "Автотека", 250, false, ""),
                new ColumnSettings("B58CCCA6-F874-499C-81B0-3806827718C5", "Скориста", 250, false, ""),
                new ColumnSettings("2284CF68-70A2-40E5-880A-1B1D4D9F57D5", "НБКИ КИ", 250, false, ""),
                new ColumnSettings("E725583C-B105-4AF5-9F4A-4FE931A3F927", "НБКИ ССП", 250, false, ""),
                new ColumnSettings("AE8C8F90-879E-4622-9D20-948CCDE1B927", "ОКБ", 250, false, ""),
                new ColumnSettings("2AFDDE07-6816-4F78-9529-626BA5A86E01", "Инфосфера", 250, false, ""),
                new ColumnSettings("EFBE15AC-D278-428F-85CF-A714685E8E41", "Химера", 250, false, "")
            };
        }

        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // Callers must pass a CommonCheck. Any other object becomes null here, and reading
            // check.Id on the next line then throws.
            CommonCheck check = obj as CommonCheck;
            // Cells are keyed by column id, so their order need not follow the column list.
            var result = new TableRowDto() { Id = check.Id, Title = check.BaseObjectName, Cells = new List<TableCellDto>() };

            // This cell shows a display string for the creation time. Sorting uses the
            // creationtime field named in GetColumns, so the sort order does not depend on this
            // text.
            result.Cells.Add(new TableCellDto()
            {
                ColumnId = "B624DACA-9986-4985-990A-DF0E8ED5E23C",
                CellType = TableCellTypes.Text,
                Value = CommonTools.GetSmartTimeString(check.CreationTime)
            });
            // Plain text cells copy the check's properties as they are, and a null property gives
            // a null cell value.
            result.Cells.Add(new TableCellDto() { ColumnId = "D9BF6755-6B04-47CC-96E8-11D24F2B5C88", CellType = TableCellTypes.Text, Value = check.CheckAuthorName });
            result.Cells.Add(new TableCellDto() { ColumnId = "661A134B-B8D2-4FD9-9C1B-70E34D74F87A", CellType = TableCellTypes.Text, Value = check.ContractName });
            result.Cells.Add(new TableCellDto() { ColumnId = "EDDD1033-894E-46A7-B10F-BCA2B62B4506", CellType = TableCellTypes.Text, Value = check.ClientName });
            result.Cells.Add(new TableCellDto() { ColumnId = "0E95ADE6-5EBC-4144-80FF-110387378D3E", CellType = TableCellTypes.Text, Value = check.PersonalDataProcessorName });
            result.Cells.Add(new TableCellDto() { ColumnId = "ECF333B1-677A-4D39-B499-3B65C5BC0FC0", CellType = TableCellTypes.Text, Value = check.FilialName });
            result.Cells.Add(new TableCellDto() { ColumnId = "58E0DA7D-FA0C-4FEF-896C-247FDC4D6C7D", CellType = TableCellTypes.Text, Value = check.Comment });

            // Each bureau column shows only whether a result was stored, "Да" or "Нет", never the
            // result itself.
            result.Cells.Add(GetPresenceCell("9BFFFA54-21E5-4EFB-B385-F24F0E9ED00E", check.TotalReportFieldsDataStr));
            result.Cells.Add(GetPresenceCell("68331185-3898-4CD8-BAA0-5E779230343F", check.AvtotekaCheckResultStr));
            result.Cells.Add(GetPresenceCell("B58CCCA6-F874-499C-81B0-3806827718C5", check.ScoristaFullHistoryCheckResultStr));
            result.Cells.Add(GetPresenceCell("2284CF68-70A2-40E5-880A-1B1D4D9F57D5", check.NbkiCrediHistoryCheckResultStr));
            result.Cells.Add(GetPresenceCell("E725583C-B105-4AF5-9F4A-4FE931A3F927", check.NbkiQbchCheckResultStr));
            result.Cells.Add(GetPresenceCell("AE8C8F90-879E-4622-9D20-948CCDE1B927", check.OkbCrediHistoryCheckResultStr));
            result.Cells.Add(GetPresenceCell("2AFDDE07-6816-4F78-9529-626BA5A86E01", check.TotalReportFieldsDataStr));
            result.Cells.Add(GetPresenceCell("EFBE15AC-D278-428F-85CF-A714685E8E41", check.TotalReportFieldsDataStr));

            // This register provides no per-user flags.
            userFlags = null;
            return result;
        }

        /// <summary>
        /// Any null or empty result string counts as "no check".
        /// </summary>
        private static TableCellDto GetPresenceCell(string columnId, string checkResult)
        {
            // IsNullOrEmpty does not trim, so "" or null gives "Нет" while a result of " " (one
            // space) gives "Да".
            return new TableCellDto()
            {
                ColumnId = columnId,
                CellType = TableCellTypes.Text,
                Value = string.IsNullOrEmpty(checkResult) ? "Нет" : "Да"
            };
        }
    }
}
