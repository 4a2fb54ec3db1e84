/*
 * Builds the data objects, filter form and table rows that show chat dialogs in the list and
 * detail views. GetDtoObject picks one of three DTO subclasses by view type, and each subclass
 * passes its fixed view type to BaseChatDialogDto. GetFilter adds chat-specific fields to the base
 * filter. GetColumns and RenderTableRow must agree on column keys and order, because each cell is
 * matched to its column by ColumnId. DefaultSortColumn reuses the date column's key, so tables
 * sort by that column unless told otherwise.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Utils;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Chat;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Modules.DtoFactory.ChatDialogs
{
    /// <summary>
    /// Holds a ChatDialog proxy (id, ChatDialog type, display name) next to the fields the base
    /// view DTO fills, so the client can link back to the dialog.
    /// </summary>
    class BaseChatDialogDto : BaseObjectViewDto
    {
        public BaseObjectProxy ChatDialog { get; set; }

        public BaseChatDialogDto(ChatDialogInfo item, DtoObjectViewType viewType, Users.Dto.UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            ChatDialog = new BaseObjectProxy(item.Id, BaseObjectTypes.ChatDialog, item.BaseObjectName);
        }
    }

    /// <summary>
    /// Like the other two subclasses, adds nothing but a fixed view type passed to the base
    /// constructor.
    /// </summary>
    class ContextViewChatDialogDto : BaseChatDialogDto
    {
        public ContextViewChatDialogDto(ChatDialogInfo item, Users.Dto.UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    class LiteViewChatDialogDto : BaseChatDialogDto
    {
        public LiteViewChatDialogDto(ChatDialogInfo item, Users.Dto.UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    class PrimaryChatDialogDto : BaseChatDialogDto
    {
        public PrimaryChatDialogDto(ChatDialogInfo item, Users.Dto.UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }

    class ChatDialogDtoFactory : BaseDtoFactory
    {
        #region IBaseObjectDtoFactory methods
        /// <summary>
        /// Returns null when item is null or when dtoViewType is not one of the three handled
        /// cases. The item is cast with as, so the subclass constructors receive whatever that cast
        /// yields. customViewName and filter are not read here.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, Users.Dto.UserProfileDto userProfile)
        {
            if (item == null)
                return null;

            BaseObjectViewDto result = null;

            var oDialog = item as ChatDialogInfo;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewChatDialogDto(oDialog, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryChatDialogDto(oDialog, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewChatDialogDto(oDialog, userProfile);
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
        public override Classes.Filters.FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first, and chat-specific fields are appended to its
            // PrimaryFields in display order: filial, start-date range, then dialog status.
            var oFilter = base.GetFilter(currentValues, currentFilials, currentCompanies);

            #region Поля первого уровня

            // добавим фильтр по филиалам
            var filterField = GetUserFilialsField("ddlFilial", currentFilials, currentValues);
            oFilter.PrimaryFields.Add(filterField);

            #region Временной интервал

            // добавим фильтр по временному интервалу
            filterField = new Classes.Filters.FilterFieldDto();
            // A group field with no type of its own; its two date sub-fields carry the inputs. Its
            // id is "subField-" followed by both sub-field ids joined with a dash.
            filterField.FieldTitle = "Дата начала";
            filterField.FieldId = "subField-dateDialogBeginFrom-dateDialogBeginTo";
            filterField.SubItems = new List<Classes.Filters.FilterFieldDto>();
            oFilter.PrimaryFields.Add(filterField);

            #region Под-поля для поля "Дата"

            var subField = new Classes.Filters.FilterFieldDto();
            subField.FieldTitle = "от";
            subField.FieldId = "dateDialogBeginFrom";
            // Both date bounds start disabled with an empty default, so by default no date limit
            // is applied.
            subField.Disabled = true;
            subField.FieldType = Classes.Filters.FilterFieldTypes.Date;
            subField.DefaultValue = "";
            filterField.SubItems.Add(subField);

            subField = new Classes.Filters.FilterFieldDto();
            subField.FieldTitle = "до";
            subField.FieldId = "dateDialogBeginTo";
            subField.Disabled = true;
            subField.FieldType = Classes.Filters.FilterFieldTypes.Date;
            subField.DefaultValue = "";
            filterField.SubItems.Add(subField);

            #endregion

            #endregion

            // добавим фильтр по статусу чатового диалога
            filterField = new Classes.Filters.FilterFieldDto();
            filterField.FieldTitle = "Способ отправки";
            filterField.FieldType = Classes.Filters.FilterFieldTypes.CheckedList;
            filterField.FieldId = "ddlDialogStatus";
            filterField.Values = new List<Classes.Filters.FilterFieldValueDto>();
            // The values are -1 for any status, 0 for active and 1 for closed. Example: the
            // default "0" means a new filter shows only active dialogs until the user picks
            // another option.
            filterField.Values.Add(new Classes.Filters.FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            filterField.Values.Add(new Classes.Filters.FilterFieldValueDto() { Value = "0", Title = "активный" });
            filterField.Values.Add(new Classes.Filters.FilterFieldValueDto() { Value = "1", Title = "закрытый"});
            filterField.DefaultValue = "0";
            oFilter.PrimaryFields.Add(filterField);

            #endregion

            return oFilter;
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
                // Same key as the first column in GetColumns, so the default sort is by the date
                // column.
                return "9F0B103E-6F9E-4FA8-8937-09E11AA49BE0";
            }
        }
        /// <summary>
        /// Записывает направление сортировки по умолчанию
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get
            {
                // Together with the date column as sort key, newest dialogs appear first by
                // default.
                return SortModes.DESC;
            }
        }
        /// <summary>
        /// Возвращает перечень колонок для формирования таблицы
        /// </summary>
        /// <returns></returns>
        public override List<ColumnSettings> GetColumns()
        {
            #region реализация

            // Every key here must match a ColumnId set in RenderTableRow, and the list order
            // matches the order in which cells are added there. The last argument names the data
            // field behind each column.
            return new List<ColumnSettings>()
            {
                new ColumnSettings("9F0B103E-6F9E-4FA8-8937-09E11AA49BE0", "Дата", 120, true, "creationtime"),
                new ColumnSettings("3B829DB8-51E2-412A-8835-F883BA25BC3F", "Клиент", 150, false, "DialogClientFio"),
                new ColumnSettings("f5f8b9d9-f1a8-46f1-92fc-33302b15ba26", "Аккаунт", 150, false, "ClientAccount"),
                new ColumnSettings("7E0BD542-76A2-4C1C-B44E-70B1DE0BCF78", "Сотрудник", 150, true, "employeename"),
                new ColumnSettings("786433BD-02FF-4A54-B0E8-CD6BECB26C19", "Статус", 90, false, "IsFinihed"),
                new ColumnSettings("B65F98C5-51CC-4E3D-8C32-1D163FFFA608", "Канал", 100, false, "Channel"),
                new ColumnSettings("AE5AE2F5-EE73-493A-866E-BC34C504FB2D", "Филиал", 120, true, "objectid_3")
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
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The object is cast with as, and the next statement reads oItem.Id, so obj must be a
            // ChatDialogInfo.
            var oItem = obj as ChatDialogInfo;

            #region строка таблицы

            // The row is keyed by the dialog's Id and titled with its display name. Cells are then
            // added in the same order as the columns.
            TableRowDto result = new TableRowDto()
            {
                Id = oItem.Id,
                Title = oItem.BaseObjectName,
                Cells = new List<TableCellDto>(),
            };

            TableCellDto cell = null;

            #region столбец с датой и временем

            cell = new TableCellDto();
            cell.ColumnId = "9F0B103E-6F9E-4FA8-8937-09E11AA49BE0";
            cell.CellType = TableCellTypes.Text;
            // Creation time is formatted by CommonTools.GetSmartTimeString rather than printed as
            // a raw timestamp.
            cell.Value = CommonTools.GetSmartTimeString(oItem.CreationTime);
            result.Cells.Add(cell);

            #endregion

            #region столбец ФИО клиента
            cell = new TableCellDto();
            cell.ColumnId = "3B829DB8-51E2-412A-8835-F883BA25BC3F";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.DialogClientFio;
            result.Cells.Add(cell);
            #endregion
            
            #region столбец с аккаунтом клиента

            cell = new TableCellDto();
            cell.ColumnId = "f5f8b9d9-f1a8-46f1-92fc-33302b15ba26";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.ClientAccount;
            result.Cells.Add(cell);
            #endregion
            
            #region столбец с ФИО сотрудника

            cell = new TableCellDto();
            cell.ColumnId = "7E0BD542-76A2-4C1C-B44E-70B1DE0BCF78";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.EmployeeTitle;
            result.Cells.Add(cell);

            #endregion

            #region столбец с информацией о статусе

            cell = new TableCellDto();
            cell.ColumnId = "786433BD-02FF-4A54-B0E8-CD6BECB26C19";
            cell.CellType = TableCellTypes.Text;
            // A finished dialog shows "завершен" and any other dialog shows "активный". The filter
            // calls the finished state "закрытый", so the two labels differ.
            cell.Value = oItem.IsFinihed ? "завершен" : "активный";
            result.Cells.Add(cell);
            #endregion

            #region столбец Канал
            cell = new TableCellDto();
            cell.ColumnId = "B65F98C5-51CC-4E3D-8C32-1D163FFFA608";
            cell.CellType = TableCellTypes.Text;
            cell.Value = oItem.Channel;
            result.Cells.Add(cell);
            #endregion

            #region столбец Филиал
            cell = new TableCellDto();
            cell.ColumnId = "AE5AE2F5-EE73-493A-866E-BC34C504FB2D";
            cell.CellType = TableCellTypes.Text;
            // Shows the filial's title looked up by FilialId through
            // FilialsFactory.GetFilialTitleFromBuffer, not the raw id.
            cell.Value = Filials.FilialsFactory.GetFilialTitleFromBuffer(oItem.FilialId);
            result.Cells.Add(cell);
            #endregion

            #endregion

            // An out parameter must be assigned, and chat dialog rows return no user flags.
            userFlags = null;

            return result;
        }
        #endregion
    }
}
