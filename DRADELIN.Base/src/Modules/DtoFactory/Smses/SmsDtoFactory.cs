/*
 * Produces every DTO the SMS-task list uses. GetDtoObject picks a view class by view type, and for
 * a custom view by name. GetFilter adds the filial, date-range, send-method and robot-sent fields
 * to the base filter. GetColumns declares the table columns by GUID, and RenderTableRow emits one
 * cell per column with the same GUIDs in the same order. The default sort is the date column,
 * descending. Any change to a column ID has to be made in GetColumns, RenderTableRow and
 * DefaultSortColumn together.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Users;
using LANBEREX.Fields;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Smses;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Utils;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Modules.DtoFactory.Smses
{
    /// <summary>
    /// фабрика DTO для Смс заданий
    /// </summary>
    class SmsDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// The item is cast with "as", so anything other than an SmsTask reaches the view
        /// constructors as null. View types without a case, and custom names other than
        /// "PersonalSmsView", return null.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<String, String> filter, IBaseObject item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile)
        {
            BaseObjectViewDto retValue = null;
            var smsTask = item as SmsTask;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    retValue = new ContextViewSmsDto(smsTask, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    retValue = new PrimarySmsDto(smsTask, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    retValue = new LiteViewSmsDto(smsTask, userProfile);
                    break;
                case DtoObjectViewType.CustomView:
                {
                    if (customViewName == "PersonalSmsView")
                    {
                            retValue = new CutomsViews.PersonalSmsViewDto(smsTask, userProfile, filter);
                    }
                }break;
            }
            return retValue;                        
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // Starts from the base filter and appends to PrimaryFields in the order shown.
            FilterDto filter = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto item = null;
            FilterFieldDto subField = null;

            //Филиал
            item = GetUserFilialsField("ddlFilial", currentFilials, currentValues, true);
            filter.PrimaryFields.Add(item);

            //Дата
            item = new FilterFieldDto()
            {
                FieldTitle = "Дата",
                FieldId = "subField-dateSMSBegin-dateSMSEnd",
                SubItems = new System.Collections.Generic.List<FilterFieldDto>()
            };
            // The date group is added before its sub-fields, but the later SubItems.Add calls
            // still reach it because the list holds the same object.
            filter.PrimaryFields.Add(item);

            //с
            subField = new FilterFieldDto()
            {
                FieldTitle = "с",
                FieldId = "dateSMSBegin",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = "",
            };
            // The group's FieldId joins the IDs of the two disabled date pickers, dateSMSBegin and
            // dateSMSEnd, which both start empty.
            item.SubItems.Add(subField);

            //по
            subField = new FilterFieldDto()
            {
                FieldTitle = "по",
                FieldId = "dateSMSEnd",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = "",
            };
            item.SubItems.Add(subField);

            item = new FilterFieldDto()
            {
                FieldTitle = "Способ отправки",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlKindOfSend",
                Values = new List<FilterFieldValueDto>()
            };
            // "-1" means no restriction and is the default. "1" and "0" match the
            // "Мессенджер"/"СМС" text that RenderTableRow derives from SendToWhatsApp.
            item.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            item.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Мессенджер" });
            item.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "СМС" });
            item.DefaultValue = "-1";

            filter.PrimaryFields.Add(item);

            item = new FilterFieldDto()
            {
                FieldTitle = "Отправлено роботом",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlIsAutoSend",
                Values = new List<FilterFieldValueDto>()
            };
            // Uses the same three-way scheme: -1 for any, 1 for yes, 0 for no.
            item.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            item.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Да" });
            item.Values.Add(new FilterFieldValueDto() { Value = "0", Title = "Нет" });
            item.DefaultValue = "-1";

            filter.PrimaryFields.Add(item);

            return filter;
        }

        /// <summary>
        /// Uses the ID of the "Дата" column, which maps to creationtime; with DESC, the newest
        /// tasks come first.
        /// </summary>
        public override string DefaultSortColumn => "9F0B103E-6F9E-4FA8-8937-09E11AA49BE0";
        public override SortModes DefaultSortDirection => SortModes.DESC;

        public override List<ColumnSettings> GetColumns()
        {
            // The last argument is a column name or SQL expression, such as the NVARCHAR(MAX) cast
            // of description. The phone and recipient columns pass an empty one.
            return new List<ColumnSettings>
            {
                new ColumnSettings("6789461A-7AB9-482C-80AB-D25181904EB4", "Код", 70, true, "Id"),
                new ColumnSettings("9F0B103E-6F9E-4FA8-8937-09E11AA49BE0", "Дата", 120, true, "creationtime"),
                new ColumnSettings("30E95930-E919-43C5-BC97-CC7072F13371", "Статус", 150, false, "state"),
                new ColumnSettings("6ABBD430-DE89-4A2E-926B-B449286D5468", "Тип сообщения", 120, true, "objectid_1"),
                new ColumnSettings("D13B2EC6-BFAD-4453-8A05-A31E45C92237", "Телефон", 110, true, ""),
                new ColumnSettings("3B829DB8-51E2-412A-8835-F883BA25BC3F", "Получатель", 150, false, ""),
                new ColumnSettings("7E0BD542-76A2-4C1C-B44E-70B1DE0BCF78", "Сотрудник", 150, true, "ownername"),
                new ColumnSettings("786433BD-02FF-4A54-B0E8-CD6BECB26C19", "Текст сообщения", 300, false, "CAST([description] AS NVARCHAR(MAX))"),
                new ColumnSettings("B510C633-E06B-436A-B691-3D50834103AD", "Способ отправки", 130, false, "SendToWhatsApp")
            };
        }

        /// <summary>
        /// Builds one cell per GetColumns entry, in the same order, each tagged with the matching
        /// column GUID.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // A non-SmsTask object makes smsTask null, and the first property read below then
            // throws NullReferenceException.
            var smsTask = obj as SmsTask;

            TableRowDto retVal = new TableRowDto()
            {
                Id = smsTask.Id,
                Title = smsTask.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto val = null;
            val = new TableCellDto();
            val.ColumnId = "6789461A-7AB9-482C-80AB-D25181904EB4";
            val.CellType = TableCellTypes.Id;
            val.Value = smsTask.Id.ToString();
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "9F0B103E-6F9E-4FA8-8937-09E11AA49BE0";
            val.CellType = TableCellTypes.Text;
            // Shows CreationTime through CommonTools.GetSmartTimeString instead of a fixed date
            // format.
            val.Value = CommonTools.GetSmartTimeString(smsTask.CreationTime);
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "30E95930-E919-43C5-BC97-CC7072F13371";
            val.CellType = TableCellTypes.Text;
            val.Value = smsTask.GetSendStateTitle();
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "6ABBD430-DE89-4A2E-926B-B449286D5468";
            val.CellType = TableCellTypes.Text;
            val.Value = smsTask.GetSmsTaskTypeTitle();
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "D13B2EC6-BFAD-4453-8A05-A31E45C92237";
            val.CellType = TableCellTypes.Text;
            // The phone goes through RenderPhone with the caller's personal-data access level, not
            // straight into the cell.
            val.Value = RenderPhone(personalDataAccessLevel, smsTask.Phone);
            retVal.Cells.Add(val);
            
            val = new TableCellDto();
            val.ColumnId = "3B829DB8-51E2-412A-8835-F883BA25BC3F";
            val.CellType = TableCellTypes.Id;
            // The recipient cell takes EmployeeTitle through the same RenderPhone call.
            val.Value = RenderPhone(personalDataAccessLevel, smsTask.EmployeeTitle);
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "7E0BD542-76A2-4C1C-B44E-70B1DE0BCF78";
            val.CellType = TableCellTypes.Text;
            val.Value = smsTask.OwnerTitle;
            retVal.Cells.Add(val);
            
            val = new TableCellDto();
            val.ColumnId = "786433BD-02FF-4A54-B0E8-CD6BECB26C19";
            val.CellType = TableCellTypes.Text;
            val.Value = smsTask.Description;
            retVal.Cells.Add(val);

            val = new TableCellDto();
            val.ColumnId = "B510C633-E06B-436A-B691-3D50834103AD";
            val.CellType = TableCellTypes.Text;
            // True shows "Мессенджер" and false shows "СМС", the same labels as the send-method
            // filter.
            val.Value = smsTask.SendToWhatsApp ? "Мессенджер" : "СМС";
            retVal.Cells.Add(val);

            // SMS rows never carry user flags.
            userFlags = null;

            return retVal;
        }
    }
}
