/*
 * Builds the view DTOs, filter panel, table columns and table rows used to show payment orders in
 * lists and views. GetDtoObject picks one of three wrapper classes by view type, and each wrapper
 * passes that type on to BasePaymentOrderDto. GetFilter extends the base filter with the fields
 * specific to payment orders. GetColumns, DefaultSortColumn and RenderTableRow share the same
 * string column ids. A cell only lands in the right column when its id matches one declared in
 * GetColumns, so the three places must be kept in step.
 */
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.PaymentOrders;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Integration.PaymentOrders;

namespace DRADELIN.Base.Modules.DtoFactory.PaymentOrders
{
    public class PaymentOrderDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Returns null for a null item. customViewName and filter are accepted for the override
        /// signature but are not read here.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, Users.Dto.UserProfileDto userProfile)
        {
            if (item == null)
            {
                return null;
            }

            // The as cast gives null for any IBaseObject that is not a PaymentOrderItem, and that
            // null is what reaches the wrapper constructors.
            PaymentOrderItem paymentOrderItem = item as PaymentOrderItem;

            BaseObjectViewDto res = null;

            // Only ContexView, PrimaryView and LiteView produce a DTO. Any other view type skips
            // every case and returns the initial null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    {
                        res = new ContextViewPaymentOrderDto(paymentOrderItem, userProfile);
                        break;
                    }
                case DtoObjectViewType.PrimaryView:
                    {
                        res = new PrimaryPaymentOrderDto(paymentOrderItem, userProfile);
                        break;
                    }
                case DtoObjectViewType.LiteView:
                    {
                        res = new LiteViewPaymentOrderDto(paymentOrderItem, userProfile);
                        break;
                    }
            }

            return res;
        }

        /// <summary>
        /// Starts from the base filter and appends four primary fields in this order: the
        /// date-range group, the manager multi-select, the object-type combobox and the
        /// order-status multi-select.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            FilterDto res = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto field = null;
            FilterFieldDto subField = null;

            //даты
            field = new FilterFieldDto() { FieldTitle = "Дата", SubItems = new List<FilterFieldDto>() };
            // The group id joins the ids of its two sub-fields, dateFrom and dateTo, which are
            // added as SubItems below rather than as primary fields.
            field.FieldId = "subField-dateFrom-dateTo";
            res.PrimaryFields.Add(field);

            // Both date bounds are created disabled with an empty default, so no date range
            // applies unless something enables and fills them.
            subField = new FilterFieldDto()
            {
                FieldTitle = "с",
                FieldId = "dateFrom",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            field.SubItems.Add(subField);

            subField = new FilterFieldDto()
            {
                FieldTitle = "по",
                FieldId = "dateTo",
                Disabled = true,
                FieldType = FilterFieldTypes.Date,
                DefaultValue = ""
            };
            field.SubItems.Add(subField);

            // The field variable is reused. The date group was already added to PrimaryFields, so
            // overwriting the local reference does not affect it.
            field = GetUserMultySelect("ddlUsers", "Менеджер", BaseObjectTypes.PaymentOrder, currentValues);
            res.PrimaryFields.Add(field);

            field = new FilterFieldDto()
            {
                FieldTitle = "Тип объекта",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlObjectType",
                Values = new List<FilterFieldValueDto>()
                {
                    new FilterFieldValueDto()
                    {
                        // The D format writes the enum's integer value as a decimal string, not
                        // its member name, so the combobox values are numbers. The None entry is
                        // the default and sits beside a single VehicleFine choice.
                        Value = $"{BaseObjectTypes.None:D}",
                        Title = "Неважно"
                    },
                    new FilterFieldValueDto()
                    {
                        Value = $"{BaseObjectTypes.VehicleFine:D}",
                        Title = BaseObjectTypes.VehicleFine.ToBaseViewRepresentation()
                    }
                },
                DefaultValue = $"{BaseObjectTypes.None:D}"
            };
            res.PrimaryFields.Add(field);

            field = GetPaymentOrderStatusMultySelect("ddlPayOrderStatus", "Статус платежки");
            res.PrimaryFields.Add(field);

            return res;
        }

        /// <summary>
        /// Must equal the creation-time column id in GetColumns and RenderTableRow. With DESC, rows
        /// start from the newest creation time.
        /// </summary>
        public override string DefaultSortColumn => "154b89aa-ce98-40fa-81ed-f0688a370693";

        public override SortModes DefaultSortDirection => SortModes.DESC;

        /// <summary>
        /// Declares nine columns in display order. The employee-number and object-number columns
        /// are built with IsUsage = false, while their cells are still filled in RenderTableRow.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            return new List<ColumnSettings>
            {
                new ColumnSettings("154b89aa-ce98-40fa-81ed-f0688a370693", "Дата создания", 140, true,
                    "creationtime"),
                new ColumnSettings("d169990d-ba75-4c38-b932-c47ff02ce706", "Статус", 100, true,
                    "OrderStatus"),
                new ColumnSettings("84699474-ed48-4ae5-b680-90de3af187e6", "Номер поручения", 140, true, ""),
                new ColumnSettings("f256dfec-8c2d-4720-866e-545ea677a06d", "Сумма", 90, true, ""),
                new ColumnSettings("66ab7f9a-62cf-41bf-bf44-622a8da2fa87", "Номер сотрудника", 180, true, "") { IsUsage = false },
                new ColumnSettings("28d1e15d-6317-472e-9388-496c04b77f4c", "Сотрудник", 140, true, "ManagerName"),
                new ColumnSettings("47350cd9-1e94-4b0f-844a-c2cfa7e9301d", "Номер объекта", 100, true, "")
                    { IsUsage = false },
                new ColumnSettings("86899b62-179c-4887-abea-1a3b94645099", "Связанный объект", 180, true, ""),
                new ColumnSettings("d42f9814-eb1a-49c8-9ec4-2a356efc3c62", "Тип связанного объекта", 180, true,
                    "LinkedObjectType")
            };
        }

        /// <summary>
        /// Emits one text cell for each column from GetColumns, in the same order and with the same
        /// ids, using values read straight from the PaymentOrderItem.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            var item = obj as PaymentOrderItem;

            // The row Id and Title come from the item itself, matching what BasePaymentOrderDto
            // puts into its Payment proxy.
            TableRowDto res = new TableRowDto()
            {
                Id = item.Id,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto cell = null;

            cell = new TableCellDto();
            cell.ColumnId = "154b89aa-ce98-40fa-81ed-f0688a370693";
            cell.CellType = TableCellTypes.Text;
            // The creation time goes through CommonTools.GetSmartTimeString rather than a fixed
            // date format.
            cell.Value = CommonTools.GetSmartTimeString(item.CreationTime);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d169990d-ba75-4c38-b932-c47ff02ce706";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.OrderStatus.ToBaseViewRepresentation();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "84699474-ed48-4ae5-b680-90de3af187e6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ExternalNumber;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "f256dfec-8c2d-4720-866e-545ea677a06d";
            cell.CellType = TableCellTypes.Text;
            // The amount is turned into a string with default ToString and only then passed to
            // FormatSumm, so FormatSumm receives the culture-formatted text.
            cell.Value = item.Summ.ToString().FormatSumm();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "66ab7f9a-62cf-41bf-bf44-622a8da2fa87";
            cell.CellType = TableCellTypes.Text;
            // The raw ManagerId is written with ToString; this cell belongs to one of the IsUsage
            // = false columns.
            cell.Value = item.ManagerId.ToString();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "28d1e15d-6317-472e-9388-496c04b77f4c";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ManagerName;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "47350cd9-1e94-4b0f-844a-c2cfa7e9301d";
            cell.CellType = TableCellTypes.Text;
            // The raw LinkedObjectId is written with ToString for the other IsUsage = false
            // column.
            cell.Value = item.LinkedObjectId.ToString();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "86899b62-179c-4887-abea-1a3b94645099";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.LinkedObjectName;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d42f9814-eb1a-49c8-9ec4-2a356efc3c62";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.LinkedObjectType.ToBaseViewRepresentation();
            res.Cells.Add(cell);

            // The out parameter must be assigned before returning; this factory always reports no
            // flags.
            userFlags = null;

            return res;
        }
    }

    /// <summary>
    /// The PrimaryView wrapper that GetDtoObject creates. It adds nothing beyond the base
    /// constructor and the Payment proxy.
    /// </summary>
    public class PrimaryPaymentOrderDto : BasePaymentOrderDto
    {
        public PrimaryPaymentOrderDto(DRADELIN.Base.PaymentOrders.PaymentOrderItem item, Users.Dto.UserProfileDto userProfile) 
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
