/*
 * Builds the accounts-receivable screens for a generic list module. GetDtoObject picks one of
 * three view DTO classes by view type. GetFilter adds filial, date-range, state, stage-group,
 * feedback, flag and last-activity fields to the base filter. GetColumns declares the table's
 * columns, and RenderTableRow turns one record into cells. Columns and cells are linked only by
 * matching GUID strings, and DefaultSortColumn reuses the accounting-date column's GUID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Requests;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Modules.DtoFactory.AccountsReceivable
{
    class AccountsReceivableDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Maps a view type to its DTO class, passing the record and the user profile straight to
        /// that class's constructor.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // A null item short-circuits to null before any cast or DTO construction.
            if (item == null)
                return null;
            BaseObjectViewDto result = null;
            // The as-cast yields null rather than throwing when item is some other IBaseObject
            // type.
            DRADELIN.Base.AccountsReceivable.AccountsReceivable accountsReceivableTmp = item as DRADELIN.Base.AccountsReceivable.AccountsReceivable;

            // Any view type other than these three leaves result null, so callers get null for it.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewAccountsReceivableDto(accountsReceivableTmp, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryAccountsReceivableDto(accountsReceivableTmp, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewAccountsReceivableDto(accountsReceivableTmp, userProfile);
                    break;
            }
            return result;
        }
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first and the fields below are appended to its
            // PrimaryFields in the order written, which fixes their order in the list.
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto filter = null;
            FilterFieldDto subFilter = null;
            #region # Филиалы 

            // The filial selector is produced by the base helper from the currently available
            // filials and the current values.
            filter = GetUserFilialsField("ddlCheckedFilials", currentFilials, currentValues, true, false, false);
            result.PrimaryFields.Add(filter);

            #endregion

            #region # Дата создания

            // A date range is a parent field whose id is "subField-" plus the two child ids, with
            // the two Date child fields in SubItems.
            filter = new FilterFieldDto();
            filter.FieldTitle = "Дата создания";

            filter.FieldId = "subField-dateFrom-dateTo";
            filter.SubItems = new List<FilterFieldDto>();
            // The parent is added before its SubItems are filled; this works because the list
            // holds the same object, so later additions still appear in it.
            result.PrimaryFields.Add(filter);

            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "с";
            subFilter.FieldId = "dateFrom";
            // Both date bounds start disabled with an empty default, so no date limit applies
            // until they are set.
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

            #endregion
            #region # Статус делопроизводства
            filter = new FilterFieldDto();
            filter.FieldTitle = "Статус делопроизводства";
            filter.FieldType = FilterFieldTypes.CheckedList;
            filter.FieldId = "ddlDeloState";
            filter.Values = new List<FilterFieldValueDto>();
            // "-1" is the "any" choice, and it is also the default set below, so by default no
            // state restriction applies.
            filter.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // Each state option's value is the enum's numeric value as a string, and its title
            // comes from AccountsReceivableUtils.ToBaseViewRepresentation.
            filter.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", ((Int64)AccountReceivableStates.New)), Title = AccountsReceivableUtils.ToBaseViewRepresentation(AccountReceivableStates.New) });
            filter.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", ((Int64)AccountReceivableStates.InWork)), Title = AccountsReceivableUtils.ToBaseViewRepresentation(AccountReceivableStates.InWork) });
            filter.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", ((Int64)AccountReceivableStates.Finish)), Title = AccountsReceivableUtils.ToBaseViewRepresentation(AccountReceivableStates.Finish) });
            filter.DefaultValue = "-1";
            result.PrimaryFields.Add(filter);
            #endregion

            #region # Тип заявки
            filter = new FilterFieldDto();
            filter.FieldTitle = "Группа этапов процесса";
            filter.FieldType = FilterFieldTypes.Combobox;
            filter.FieldId = "ddlRequestTypes";
            filter.Values = new List<FilterFieldValueDto>();
            filter.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // Only deal types whose DealTypeBaseType is AccountsReceivable are offered; if the
            // buffer holds none, the list keeps just the "-1" choice.
            var dealTypes = Base.Requests.Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == BaseObjectTypes.AccountsReceivable);

            foreach(var dt in dealTypes)
            {
                // Each option's value is the deal type's ItemID as text, and its title is the deal
                // type's Title.
                filter.Values.Add(new FilterFieldValueDto { Value = String.Format("{0}", dt.ItemID), Title = dt.Title });
            }
            filter.DefaultValue = "-1";
            result.PrimaryFields.Add(filter);
            #endregion

            #region # Обратная связь
            filter = new FilterFieldDto();
            filter.FieldTitle = "Дата обратной связи";

            // Same two-date layout as the creation-date range, but for the feedback reminder date.
            filter.FieldId = "subField-dtRemindStart-dtRemindFinish";
            filter.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(filter);

            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "с";
            subFilter.FieldId = "dtRemindStart";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);

            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "по";
            subFilter.FieldId = "dtRemindFinish";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);
            #endregion

            #region # Флаги
            // Flag choices are taken for BaseObjectTypes.Request, and currentValues is passed
            // through, not for AccountsReceivable.
            filter = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Request, currentValues, false);
            result.PrimaryFields.Add(filter);
            #endregion

            #region # Дата последней активности колонка

            filter = new FilterFieldDto();
            filter.FieldTitle = "Последняя активность";

            // The child ids here are used verbatim, including their spelling, so any code matching
            // on them must use the same strings.
            filter.FieldId = "subField-dtLastAtivityFrom-dtLastActivityTo";
            filter.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(filter);

            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "с";
            subFilter.FieldId = "dtLastAtivityFrom";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);

            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "по";
            subFilter.FieldId = "dtLastActivityTo";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);
            #endregion
            return result;
        }
        public override string DefaultSortColumn
        {
            get
            {
                // This GUID is the "Учетная дата" column id in GetColumns, so the table sorts by
                // AccountingDate by default, in the direction given below.
                return "E28F8795-1755-4200-8D20-81D357018C2B";
            }
        }
        public override SortModes DefaultSortDirection
        {
            get { return SortModes.DESC; }
        }
        /// <summary>
        /// Each ColumnSettings takes a column GUID, a title, a width, a flag and a field name. The
        /// field name is empty for the step, flags and comment columns. The GUIDs must match the
        /// ColumnId values set in RenderTableRow.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            return new List<ColumnSettings>
            {
                new ColumnSettings("A74BB3EF-A6CD-45FB-AE3A-2768B934E417","Код", 70, true, "Id"),
                new ColumnSettings("AE5AE2F5-EE73-493A-866E-BC34C504FB2D","Филиал", 120, true, "FilialId"),
                new ColumnSettings("E28F8795-1755-4200-8D20-81D357018C2B","Учетная дата", 120, true, "AccountingDate"),
                new ColumnSettings("E6850B29-0F9A-433F-8FFA-F398543DAC74","Обратная связь", 140, false, "FeedBackReminderTime"),
                new ColumnSettings("8A3B717E-01A1-472F-92CD-3789CBB43922","Последняя активность", 120, true, "LastChangedDate"),
                new ColumnSettings("DC4371EC-0420-4E39-8CAE-412392F69C6F","Клиент", 250, true, "AccountClientFIO"),
                new ColumnSettings("FD3F0683-1530-40BE-8EE4-4BCB1CB09499","Договор", 150, true, "AccountContractStringNumber"),
                new ColumnSettings("9526783D-2624-405C-BB32-6CDB25D579CF","Исполнитель", 250, true, "ExecutorUserName"),
                new ColumnSettings("178AA7A8-63C1-4824-BE29-A43FC827087F", "Сумма Н", 90, true, "Sum"),
                new ColumnSettings("8586F458-DAD8-4B07-BA26-B9D962854A12", "Сумма Т", 90, true, "SumT"),
                new ColumnSettings("DB411F83-E0F4-44D7-839C-E8A27F6391B8", "Текущий шаг", 150, true, ""),
                new ColumnSettings("94B77892-9463-4521-8486-161C9A206D56", "Флаги", 100, false, ""),
                new ColumnSettings("799E0C3B-B13D-4743-B33D-3B5A79C0F047", "Статус", 120, true, "AccountReceivableStatus"),
                new ColumnSettings("05D2D92F-2568-4A5A-9C14-3E1C65C7A074", "Статус завершения", 120, true, "AccountsReceivableCompletionStatus"),
                new ColumnSettings("1470115E-E54C-4A4E-AD05-B4800ACC8FB3", "Комментарий", 170, true, "")
            };
        }

        /// <summary>
        /// Builds one row from a single record, filling cells in column order. The out parameter
        /// userFlags is assigned only by the RenderFlags call below, so that call must stay on
        /// every path.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            var accountsReceivableTmp = obj as DRADELIN.Base.AccountsReceivable.AccountsReceivable;
            // obj is cast with as and then dereferenced directly, so it must be a non-null
            // AccountsReceivable.
            var tableRow = new TableRowDto { Id = accountsReceivableTmp.Id, Title = accountsReceivableTmp.BaseObjectName, Cells = new List<TableCellDto>() };
            var cell = default(TableCellDto);

            // Код
            cell = new TableCellDto();
            cell.ColumnId = "A74BB3EF-A6CD-45FB-AE3A-2768B934E417";
            cell.CellType = TableCellTypes.Id;
            cell.Value = accountsReceivableTmp.Id.ToString();
            tableRow.Cells.Add(cell);

            // Филиал
            cell = new TableCellDto();
            cell.ColumnId = "AE5AE2F5-EE73-493A-866E-BC34C504FB2D";
            cell.CellType = TableCellTypes.Text;
            // The filial cell shows a title looked up in the filials buffer by FilialId, not the
            // raw id.
            cell.Value = FilialsFactory.GetFilialTitleFromBuffer(accountsReceivableTmp.FilialId);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "E28F8795-1755-4200-8D20-81D357018C2B";
            cell.CellType = TableCellTypes.Text;
            // The accounting and last-activity dates are formatted by
            // CommonTools.GetSmartYearTimeString.
            cell.Value = CommonTools.GetSmartYearTimeString(accountsReceivableTmp.AccountingDate);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "E6850B29-0F9A-433F-8FFA-F398543DAC74";
            cell.CellType = TableCellTypes.Text;
            // A feedback time is shown only if it is later than DateTime2.MinSystemDate and not
            // equal to MaxSystemDate. A value equal to either limit is treated as unset and
            // renders as an empty string; a real time is converted to local time first.
            cell.Value = accountsReceivableTmp.FeedBackReminderTime > DateTime2.MinSystemDate && accountsReceivableTmp.FeedBackReminderTime != DateTime2.MaxSystemDate ? CommonTools.GetSmartTimeString(accountsReceivableTmp.FeedBackReminderTime.ToLocalTime()) : "";
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8A3B717E-01A1-472F-92CD-3789CBB43922";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.GetSmartYearTimeString(accountsReceivableTmp.LastChangedDate);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "DC4371EC-0420-4E39-8CAE-412392F69C6F";
            cell.CellType = TableCellTypes.Text;
            cell.Value = accountsReceivableTmp.AccountClientFIO;
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "FD3F0683-1530-40BE-8EE4-4BCB1CB09499";
            cell.CellType = TableCellTypes.Text;
            cell.Value = accountsReceivableTmp.AccountContractStringNumber;
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9526783D-2624-405C-BB32-6CDB25D579CF";
            cell.CellType = TableCellTypes.Text;
            cell.Value = accountsReceivableTmp.ExecutorUserName;
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9526783D-2624-405C-BB32-6CDB25D579CF";
            cell.CellType = TableCellTypes.Text;
            cell.Value = accountsReceivableTmp.ExecutorUserName;
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "178AA7A8-63C1-4824-BE29-A43FC827087F";
            cell.CellType = TableCellTypes.Text;
            // The column titled "Сумма Н" is filled from SumN, and "Сумма Т" from SumT, both via
            // CommonTools.FormatSumm.
            cell.Value = CommonTools.FormatSumm(accountsReceivableTmp.SumN);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8586F458-DAD8-4B07-BA26-B9D962854A12";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(accountsReceivableTmp.SumT);
            tableRow.Cells.Add(cell);


            cell = new TableCellDto();
            cell.ColumnId = "DB411F83-E0F4-44D7-839C-E8A27F6391B8";
            cell.CellType = TableCellTypes.Text;
            // A record with no current sales step gets an empty cell instead of a null
            // dereference.
            cell.Value = accountsReceivableTmp.CurrentSalesStep != null ? accountsReceivableTmp.CurrentSalesStep.Title : "";
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "94B77892-9463-4521-8486-161C9A206D56";
            cell.CellType = TableCellTypes.Text;
            // RenderFlags receives the "RequestsModule" name along with the record's flags, and
            // returns both the cell text and the user's flags.
            cell.Value = RenderFlags(currentUser, "RequestsModule", accountsReceivableTmp.Flags, out userFlags);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "799E0C3B-B13D-4743-B33D-3B5A79C0F047";
            cell.CellType = TableCellTypes.Text;
            // The None state renders as an empty cell; any other state uses the same text as the
            // state filter options above.
            cell.Value = accountsReceivableTmp.Status == AccountReceivableStates.None ? "" : AccountsReceivableUtils.ToBaseViewRepresentation(accountsReceivableTmp.Status);
            tableRow.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "05D2D92F-2568-4A5A-9C14-3E1C65C7A074";
            cell.CellType = TableCellTypes.Text;
            // The completion status follows the same rule: None gives an empty string, and any
            // other value is converted by ToBaseViewRepresentation.
            cell.Value = accountsReceivableTmp.StatusCompletion == AccountsReceivableCompletionStatuses.None ? "" : AccountsReceivableUtils.ToBaseViewRepresentation(accountsReceivableTmp.StatusCompletion);
            tableRow.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "1470115E-E54C-4A4E-AD05-B4800ACC8FB3";
            cell.CellType = TableCellTypes.Text;
            // The comment cell shows ResultComment as stored, with no formatting.
            cell.Value = accountsReceivableTmp.ResultComment;
            tableRow.Cells.Add(cell);
            return tableRow;
        }
    }
}
