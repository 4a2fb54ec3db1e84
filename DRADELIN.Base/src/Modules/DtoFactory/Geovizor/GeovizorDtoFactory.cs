/*
 * Turns Kenejda service records (KenejdaSrv) into what the generic list screens need. It builds
 * view DTOs for one record, a filter form layered on the base filter, a column set with a default
 * sort, and one table row per record. GetColumns, DefaultSortColumn and RenderTableRow share a set
 * of column GUID strings. The GUID in each cell and in the default sort must equal a column's
 * GUID, so a change to one place must be repeated in the others. The filter field ids are plain
 * strings, and whatever consumes the filter form keys on them.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.VehicleFines.View;
using DRADELIN.Base.WPF.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Geovizor
{
    /// <summary>
    /// Geovizor flavour of BaseDtoFactory; every override here assumes the records it receives are
    /// KenejdaSrv instances.
    /// </summary>
    public class GeovizorDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Picks the DTO class for the requested view type. The filter and customViewName
        /// parameters are not used here.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile)
        {
            // A null item gives no DTO at all, before any cast or construction takes place.
            if (item == null) return null;
            BaseObjectViewDto ret = null;
            // The "as" cast gives null when item is some other IBaseObject, so the DTO
            // constructors below may receive a null source item.
            DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv sourceItem = item as DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv;
            // Only ContexView, PrimaryView and LiteView are handled; any other view type leaves
            // ret null and the method returns null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    ret = new ContextViewGeovizorDto(sourceItem, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    ret = new PrimaryGeovizorDto(sourceItem, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    ret = new LiteViewGeovizorDto(sourceItem, userProfile);
                    break;
            }
            // Returns null when the view type matched no case.
            return ret;
        }

        /// <summary>
        /// Получает модель объекта фильтра
        /// </summary>
        /// <returns>Модель объекта фильтра</returns>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<DRADELIN.Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // Starts from the base filter so its common fields come first; everything below is
            // appended after them to PrimaryFields. The order of Add calls is the order of the
            // form.
            FilterDto ret = base.GetFilter(currentValues, currentFilials, currentCompanies);
            FilterFieldDto field = null;
            FilterFieldDto subFieldPart = null;

            #region Основные условия

            //привязанная запись
            field = new FilterFieldDto();
            // Each combobox below uses "-1" (shown as "doesn't matter") as the default meaning no
            // restriction, and "1" and "2" for the yes and no choices.
            field.FieldTitle = "Привязанные записи";
            field.FieldType = FilterFieldTypes.Combobox;
            field.FieldId = "ddlBinding";
            field.Values = new List<FilterFieldValueDto>();
            // The values are strings, and "-1" must stay equal to DefaultValue so that the
            // untouched form selects the neutral option.
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Привязанные" });
            field.Values.Add(new FilterFieldValueDto() { Value = "2", Title = "Не привязанные" });
            field.DefaultValue = "-1";
            ret.PrimaryFields.Add(field);

            //В городе
            field = new FilterFieldDto();
            field.FieldTitle = "В городе";
            field.FieldType = FilterFieldTypes.Combobox;
            field.FieldId = "ddlInCity";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "В городе" });
            field.Values.Add(new FilterFieldValueDto() { Value = "2", Title = "За городом" });
            field.DefaultValue = "-1";
            ret.PrimaryFields.Add(field);

            // Range field: a parent with no FieldType that only groups two SubItems. Its FieldId
            // is "subField-" followed by the ids of both parts joined with "-", for example
            // "subField-txtDifferenceFrom-txtDifferenceTo".
            field = new FilterFieldDto();
            field.FieldTitle = "Превышено";
            // If a sub-item id is renamed, this composite id must be changed to match, because it
            // repeats both child ids word for word.
            field.FieldId = "subField-txtDifferenceFrom-txtDifferenceTo";
            field.SubItems = new List<FilterFieldDto>();
            ret.PrimaryFields.Add(field);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "от";
            subFieldPart.FieldId  = "txtDifferenceFrom";
            // Both bounds start disabled with an empty default, so a range is inactive until the
            // user enables it.
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "до";
            subFieldPart.FieldId = "txtDifferenceTo";
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);

            #region Балл
            // Score range, built in the same parent-plus-two-text-parts pattern as the
            // speed-excess range above.
            field = new FilterFieldDto();
            field.FieldTitle = "Балл";
            field.FieldId = "subField-txtClientPointFrom-txtClientPointTo";
            field.SubItems = new List<FilterFieldDto>();
            ret.PrimaryFields.Add(field);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "от";
            subFieldPart.FieldId = "txtClientPointFrom";
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "до";
            subFieldPart.FieldId = "txtClientPointTo";
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);
            #endregion

            #region Дата нарушения
            // Violation date range; same composite-id pattern, but the parts are Date fields (see
            // below) instead of Text.
            field = new FilterFieldDto();
            field.FieldTitle = "Дата нарушения";
            field.FieldId = "subField-dateEventBegin-dateEventEnd";
            field.SubItems = new List<FilterFieldDto>();
            ret.PrimaryFields.Add(field);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "с";
            subFieldPart.FieldId = "dateEventBegin";
            subFieldPart.Disabled = true;
            // Date type here, unlike the text ranges, so the bounds are entered as dates.
            subFieldPart.FieldType = FilterFieldTypes.Date;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "по";
            subFieldPart.FieldId = "dateEventEnd";
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Date;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);
            #endregion

            #region Начисление создано
            // "Charge created" combobox with the same "-1"/"1"/"2" encoding as the binding and
            // in-city fields.
            field = new FilterFieldDto();
            field.FieldTitle = "Создано начисление";
            field.FieldType = FilterFieldTypes.Combobox;
            field.FieldId = "cbCreateCalc";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto() { Value = "1", Title = "Да" });
            field.Values.Add(new FilterFieldValueDto() { Value = "2", Title = "Нет" });
            field.DefaultValue = "-1";
            ret.PrimaryFields.Add(field);
            #endregion            

            #region Сумма
            // Sum range; text bounds that start disabled with empty defaults.
            field = new FilterFieldDto();
            field.FieldTitle = "Сумма";
            field.FieldId = "subField-txtSumFrom-txtSumTo";
            field.SubItems = new List<FilterFieldDto>();
            ret.PrimaryFields.Add(field);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "от";
            subFieldPart.FieldId = "txtSumFrom";
            subFieldPart.Disabled = true;

            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);

            subFieldPart = new FilterFieldDto();
            subFieldPart.FieldTitle = "до";
            subFieldPart.FieldId = "txtSumTo";
            subFieldPart.Disabled = true;
            subFieldPart.FieldType = FilterFieldTypes.Text;
            subFieldPart.DefaultValue = "";
            field.SubItems.Add(subFieldPart);
            #endregion

            #region Статус оплаты клиента по начислению
            // Client payment status combobox. Apart from the "-1" option, its values are not fixed
            // codes but the integer values of PaymentInternalStatuses.
            field = new FilterFieldDto();
            field.FieldTitle = "Оплачено клиентом";
            field.FieldType = FilterFieldTypes.Combobox;
            field.FieldId = "ddlInternalStatus";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // Each option's value is the enum member cast to int and formatted as a string, and
            // its title is that member's ToBaseViewRepresentation text. Reordering or renumbering
            // the enum therefore changes what the filter submits.
            field.Values.Add(new FilterFieldValueDto() { Value = $@"{(int)PaymentInternalStatuses.None}", Title = PaymentInternalStatuses.None.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto() { Value = $@"{(int)PaymentInternalStatuses.Accured}", Title = PaymentInternalStatuses.Accured.ToBaseViewRepresentation() });
            field.Values.Add(new FilterFieldValueDto() { Value = $@"{(int)PaymentInternalStatuses.Paid}", Title = PaymentInternalStatuses.Paid.ToBaseViewRepresentation() });
            field.DefaultValue = "-1";
            ret.PrimaryFields.Add(field);
            #endregion

            #endregion                              

            // Returns the base filter object with the fields above appended to its PrimaryFields.
            return ret;
        }

        /// <summary>
        /// Колонка сортировки по умолчанию
        /// </summary>
        public override string DefaultSortColumn
        {
            get
            {
                // Same GUID as the "violation date" column in GetColumns, so lists open sorted by
                // that column.
                return "F54B3311-8B62-4F72-9F82-89B2AB96EC78";
            }
        }

        /// <summary>
        /// Сторона сортировки по умолчанию
        /// </summary>
        public override Tortalor.Aquilon2.Core.SortModes DefaultSortDirection
        {
            get
            {
                // Descending, so with the default column the newest violations come first.
                return Tortalor.Aquilon2.Core.SortModes.DESC;
            }
        }

        /// <summary>
        /// Получает список колонок для объектов
        /// </summary>
        /// <returns>Список колонок</returns>
        public override List<ColumnSettings> GetColumns()
        {
            // Column order here matches the order of cells that RenderTableRow adds. Each entry
            // gives a GUID, header, width, a flag, and the KenejdaSrv member name the column binds
            // to. The flag is false only for the number column.
            return new List<ColumnSettings>
            {
                new ColumnSettings("5210A27C-DF60-4E62-9298-31F4E9D23087", "Номер", 70, false, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.Id)),
                new ColumnSettings("F54B3311-8B62-4F72-9F82-89B2AB96EC78", "Дата нарушения", 150, true, "DateEvent"),
				new ColumnSettings("9D5E9916-DD7C-42CC-A78D-0A67FB813101", "Автомобиль", 250, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.AutoTitle)),
                new ColumnSettings("D0AAB8F4-7D4A-44C2-BAF2-B091A153AAA2", "Балл", 70, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.ClientPoint)),
				new ColumnSettings("FAD92391-8F74-4F20-801F-12DB2006D0E2", "Договор", 80, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.ContractTitle)),
				new ColumnSettings("25AA14E3-AB49-41EC-89BC-2E549F43E15C", "Клиент", 230, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.ContractClientFio)),
                new ColumnSettings("761D490F-58BC-4432-B6D2-EB78432C55DD", "В городе", 80, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.IsInCity)),
                new ColumnSettings("AE6C44B0-3644-4815-9150-663C6BBBDBE2", "Код маяка", 80, true, "MonitoringIdStr"),
				new ColumnSettings("AF51BDDD-2820-4106-B0A6-534F3DE356C4", "Скорость", 100, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.MaxSpeed)),
                new ColumnSettings("4D6D2D88-2675-43BF-9068-A49C5250C16D", "Разрешено", 100, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.MaxLimitSpeed)),
                new ColumnSettings("0E3ACFF2-4915-48E8-8520-C7D247B35937", "Превышено", 100, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.DifferenceSpeed)),
                new ColumnSettings("3883A840-4B01-401E-8B7C-494E8A50B44B", "Сумма", 90, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.CalculationSum)),
                new ColumnSettings("490A4C12-8E46-4DA3-A0E6-B9174A81C80A", "Оплата клиента", 130, true, nameof(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv.PaymentInternalStatus))
            };
        }

        /// <summary>
        /// Строит строку таблицы
        /// </summary>
        /// <param name="currentUser">Текущий пользователь</param>
        /// <param name="personalDataAccessLevel">Уровень доступа к персональной информации</param>
        /// <param name="obj">Объект</param>
        /// <param name="userFlags">Флаги пользователя</param>
        /// <returns>DTO строки</returns>
        public override TableRowDto RenderTableRow(Tortalor.Aquilon2.Core.User currentUser, CommonPermitionLevels personalDataAccessLevel, DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject obj, out IEnumerable<DRADELIN.Base.Flags.FlagInfo> userFlags)
        {
            // Precondition: obj must be a KenejdaSrv. Otherwise the cast yields null and the first
            // member access below throws NullReferenceException.
            DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv item = obj as DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv;
            // Row identity comes from the base-object id and name, not from the Id shown in the
            // first cell.
            TableRowDto ret = new TableRowDto()
            {
                Id = item.BaseObjectId,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>()
            };
            TableCellDto cell = null;

            cell = new TableCellDto();
            // Each cell's ColumnId must repeat the GUID of its column in GetColumns; a cell whose
            // GUID matches no column has no column to sit in.
            cell.ColumnId = "5210A27C-DF60-4E62-9298-31F4E9D23087";
            cell.CellType = TableCellTypes.Id;
            cell.Value = item.Id.ToString();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "F54B3311-8B62-4F72-9F82-89B2AB96EC78";
            cell.CellType = TableCellTypes.Text;
            // The date column shows BeginTime, formatted by CommonTools.GetSmartYearTimeString.
            cell.Value = CommonTools.GetSmartYearTimeString(item.BeginTime);
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9D5E9916-DD7C-42CC-A78D-0A67FB813101";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.AutoTitle;
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D0AAB8F4-7D4A-44C2-BAF2-B091A153AAA2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ClientPoint.ToString();
            // Highlights high scores: a ClientPoint of 3 or more gets a pink background, while 2
            // or less gets the system window colour. Both are converted to hex strings.
            cell.BackColor = item.ClientPoint > 2 ? System.Drawing.Color.Pink.ConvertColorToHex() : System.Drawing.SystemColors.Window.ConvertColorToHex();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "FAD92391-8F74-4F20-801F-12DB2006D0E2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ContractTitle;
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "25AA14E3-AB49-41EC-89BC-2E549F43E15C";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ContractClientFio;
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "761D490F-58BC-4432-B6D2-EB78432C55DD";
            cell.CellType = TableCellTypes.Text;
            // Shows "Да"/"Нет" (yes/no) and colours the in-city case pink, so in-city violations
            // stand out the same way as high scores.
            cell.Value = item.IsInCity ? "Да" : "Нет";
            cell.BackColor = item.IsInCity ? System.Drawing.Color.Pink.ConvertColorToHex() : System.Drawing.SystemColors.Window.ConvertColorToHex();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "AE6C44B0-3644-4815-9150-663C6BBBDBE2";
            cell.CellType = TableCellTypes.Text;
            // MonitoringId is passed through as the cell text without any formatting.
            cell.Value = item.MonitoringId;
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "AF51BDDD-2820-4106-B0A6-534F3DE356C4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.MaxSpeed.ToString();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4D6D2D88-2675-43BF-9068-A49C5250C16D";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.MaxLimitSpeed.ToString();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "0E3ACFF2-4915-48E8-8520-C7D247B35937";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.DifferenceSpeed.ToString();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3883A840-4B01-401E-8B7C-494E8A50B44B";
            cell.CellType = TableCellTypes.Text;
            // The sum is formatted with FormatSumm rather than ToString, unlike the speed cells
            // above.
            cell.Value = item.CalculationSum.FormatSumm();
            ret.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "490A4C12-8E46-4DA3-A0E6-B9174A81C80A";
            cell.CellType = TableCellTypes.Text;
            // The coalesce turns a null status string into an empty cell value, so the cell never
            // carries null.
            cell.Value = item.GetPaymentInternalStatusViewString() ?? "";
            ret.Cells.Add(cell);

            // No per-row flags are produced; the out parameter still has to be assigned before
            // returning.
            userFlags = null;
            return ret;
        }
    }

    /// <summary>
    /// Lite DTO for a KenejdaSrv record; it adds nothing and forwards the item and user profile to
    /// BaseGeovizorDto along with a fixed view type.
    /// </summary>
    public class LiteViewGeovizorDto : BaseGeovizorDto
    {
        public LiteViewGeovizorDto(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile) :
            base(item, DtoObjectViewType.ContexView, userProfile)
        { }
    }

    /// <summary>
    /// Primary DTO for a KenejdaSrv record; like the lite DTO, it only forwards the item, user
    /// profile and a fixed view type to BaseGeovizorDto.
    /// </summary>
    public class PrimaryGeovizorDto : BaseGeovizorDto
    {
        public PrimaryGeovizorDto(DRADELIN.Base.Geovisor.Kenejda.KenejdaSrv item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile) :
            base(item, DtoObjectViewType.ContexView, userProfile)
        { }
    }
}
