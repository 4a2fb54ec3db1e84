/*
 * Builds the view objects, filter, columns and table rows for the warehouse balance list.
 * GetDtoObject picks one of three thin view classes by view type. Each passes a fixed view type to
 * a shared base that adds a proxy reference to the balance. GetFilter adds a warehouse checklist,
 * an in-stock checkbox and a from/to quantity range to the base filter. GetColumns and
 * RenderTableRow are linked only by matching column id strings, so an id changed in one must be
 * changed in the other.
 */
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Warehouse;

namespace DRADELIN.Base.Modules.DtoFactory.WarehouseBalance
{
    /// <summary>
    /// Holds what the three balance views share: the base view data plus a proxy that identifies
    /// the balance by id, object type and display name.
    /// </summary>
    internal class BaseWarehouseBalanceDto : BaseObjectViewDto
    {
        public BaseObjectProxy WarehouseBalance { get; set; }

        public BaseWarehouseBalanceDto(DRADELIN.Base.WarehouseBalance.WarehouseBalance item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // The proxy reads Id and BaseObjectName from the balance, so item must not be null
            // when any of the derived views is built.
            WarehouseBalance = new BaseObjectProxy(item.Id, BaseObjectTypes.WarehouseBalance, item.BaseObjectName);
        }
    }

    /// <summary>
    /// Adds nothing of its own and only fixes the view type to ContexView for the base constructor.
    /// </summary>
    internal class ContextViewWarehouseBalanceDto : BaseWarehouseBalanceDto
    {
        public ContextViewWarehouseBalanceDto(DRADELIN.Base.WarehouseBalance.WarehouseBalance item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    /// <summary>
    /// Adds nothing of its own and only fixes the view type to LiteView.
    /// </summary>
    internal class LiteViewWarehouseBalanceDto : BaseWarehouseBalanceDto
    {
        public LiteViewWarehouseBalanceDto(DRADELIN.Base.WarehouseBalance.WarehouseBalance item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    /// <summary>
    /// Adds nothing of its own and only fixes the view type to PrimaryView.
    /// </summary>
    internal class PrimaryWarehouseBalanceDto : BaseWarehouseBalanceDto
    {
        public PrimaryWarehouseBalanceDto(DRADELIN.Base.WarehouseBalance.WarehouseBalance item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }

    /// <summary>
    /// Фабрика для представлений объекта баланса склада.
    /// </summary>
    internal class WarehouseBalanceDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Получить представление объекта.
        /// </summary>
        /// <param name="dtoViewType">Тип представления объекта.</param>
        /// <param name="item">Объект баланса склада.</param>
        /// <param name="userProfile">Профиль текущего пользователя.</param>
        /// <returns>Уменьшенное представление объекта.</returns>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // A null item gives a null view instead of reaching the constructors, which would read
            // its Id.
            if (item == null)
            {
                return null;
            }

            BaseObjectViewDto result = null;

            // The as-cast yields null for any object that is not a WarehouseBalance, so callers
            // must pass only balances for the view to be built.
            var warehouseBalance = item as DRADELIN.Base.WarehouseBalance.WarehouseBalance;

            // Only the context, primary and lite view types are mapped. Any other type leaves
            // result null. customViewName and filter are not consulted.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewWarehouseBalanceDto(warehouseBalance, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryWarehouseBalanceDto(warehouseBalance, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewWarehouseBalanceDto(warehouseBalance, userProfile);
                    break;
            }

            return result;
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first, and the balance-specific fields are appended to its
            // PrimaryFields after whatever the base placed there.
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto field;
            FilterFieldDto subField;

            field = new FilterFieldDto();
            field.FieldTitle = "Склад";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlWarehouse";
            field.Values = new List<FilterFieldValueDto>();
            // The "-1" entry, titled "doesn't matter", is also set as the default value below, so
            // the checklist starts on it.
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });

            var warehouseConfigFactory = new WarehouseConfigFactory();
            // Options come from the warehouse config factory's GetAllFromCacheInUse list, in the
            // order it returns them.
            var warehouses = warehouseConfigFactory.GetAllFromCacheInUse();
            foreach (var warehouse in warehouses)
            {
                // Each option's value is the warehouse ItemID as text, for example ItemID 12
                // becomes "12", and its title is the warehouse name.
                field.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", warehouse.ItemID), Title = warehouse.Name });
            }

            field.DefaultValue = "-1";

            result.PrimaryFields.Add(field);
            // The in-stock checkbox carries its state as a string and starts at "0".
            field = new FilterFieldDto();
            field.FieldTitle = "Есть в наличии";
            field.FieldType = FilterFieldTypes.CheckBox;
            field.FieldId = "chbGreateFromZero";
            field.DefaultValue = "0";

            result.PrimaryFields.Add(field);

            // A group field with no type of its own. Its id joins the "subField" prefix with the
            // ids of the two text boxes placed in its SubItems.
            field = new FilterFieldDto();
            field.FieldTitle = "Кол-во";
            field.FieldId = "subField-txtCountFrom-txtCountTo";
            field.SubItems = new List<FilterFieldDto>();
            // It is added to the filter before its sub-items exist. This works because the list
            // holds the same object, which is filled in below.
            result.PrimaryFields.Add(field);

            subField = new FilterFieldDto();
            subField.FieldTitle = "от";
            subField.FieldId = "txtCountFrom";
            // Both quantity bounds start disabled and empty, like the range fields of the document
            // filter.
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Text;
            subField.DefaultValue = string.Empty;
            field.SubItems.Add(subField);

            subField = new FilterFieldDto();
            subField.FieldTitle = "по";
            subField.FieldId = "txtCountTo";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Text;
            subField.DefaultValue = string.Empty;
            field.SubItems.Add(subField);
            return result;
        }

        /// <summary>
        /// Reuses the id of the "Номер" column, so the table sorts by balance Id by default.
        /// </summary>
        public override string DefaultSortColumn
        {
            get { return "3B791299-109D-4BF1-9415-134DEDA7EC0C"; }
        }
        public override SortModes DefaultSortDirection
        {
            // Together with the column above, the default order is by Id in descending direction.
            get { return SortModes.DESC; }
        }

        public override List<ColumnSettings> GetColumns()
        {
            // Each entry ties a column id to a title, a width, a flag and a field name. The last
            // five (contract, client, related object, last contract, last client) are created with
            // IsUsage set to false.
            var result = new List<ColumnSettings>() 
        { 
            new ColumnSettings("3B791299-109D-4BF1-9415-134DEDA7EC0C", "Номер", 70, true, "Id"),
            new ColumnSettings("A4079BC5-700F-4D70-A01C-585A998B0638", "Склад", 200, true, "WarehouseName"),
            new ColumnSettings("42F4462A-51C9-4745-8BDF-7388B6A5085E", "Группа номенклатуры", 200, true, "GroupName"),
            new ColumnSettings("D8914536-65DA-405E-BB67-97261321CB9B", "Артикул", 120, true, "vendorCode"),
            new ColumnSettings("7AB03232-FCF2-44CA-9512-D16EFF3EB5F9", "Номенклатура", 400, true, "NomenclatureName"),
            new ColumnSettings("7A38C286-8B4E-4D85-89B7-6A55FEC9F06C", "Кол-во", 90, true, "RealCount"),
            new ColumnSettings("A94FEE4A-07D6-4A5A-AE52-7722A16C0C57", "Договор", 150, true, "contractNumber") { IsUsage = false },
            new ColumnSettings("F5BCE725-0006-4B38-932A-9932A82A2F41", "Клиент", 250, true, "ContractClientFio") { IsUsage = false },
            new ColumnSettings("FB969B7E-5FFF-4B1B-BB08-A3E0C8E9D38B", "Связано с объектом", 180, true, "RelativeObjectName") { IsUsage = false },
            new ColumnSettings("C212F534-C5D0-4D10-9BDE-EAB09E0F4066", "П. договор", 150, true, "LastContractNumber") { IsUsage = false },
            new ColumnSettings("4A06CA72-4786-48A6-8CB1-A1DA11F5C2FA", "П. клиент", 250, true, "LastContractClientFio") { IsUsage = false }
        };

            return result;
        }

        /// <summary>
        /// Builds one table row for a balance. obj must be a WarehouseBalance, since the as-cast
        /// result is dereferenced at once. The row's Id and Title come from the balance, and cells
        /// follow in the same order as GetColumns, each keyed by a column id string.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            DRADELIN.Base.WarehouseBalance.WarehouseBalance item = obj as DRADELIN.Base.WarehouseBalance.WarehouseBalance;

            TableRowDto row = new TableRowDto()
            {
                Id = item.Id,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto cell;

            cell = new TableCellDto();
            cell.ColumnId = "3B791299-109D-4BF1-9415-134DEDA7EC0C";
            // Only the number cell uses TableCellTypes.Id, and its value is the balance Id as
            // text. The other cells use the Text type.
            cell.CellType = TableCellTypes.Id;
            cell.Value = item.Id.ToString();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "A4079BC5-700F-4D70-A01C-585A998B0638";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.WarehouseName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "42F4462A-51C9-4745-8BDF-7388B6A5085E";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.GroupName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D8914536-65DA-405E-BB67-97261321CB9B";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.VendorCode;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "7AB03232-FCF2-44CA-9512-D16EFF3EB5F9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.NomenclatureName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "7A38C286-8B4E-4D85-89B7-6A55FEC9F06C";
            cell.CellType = TableCellTypes.Text;
            // The quantity goes through CommonTools.FormatSumm instead of a plain ToString, so it
            // is shown in that helper's number format.
            cell.Value = CommonTools.FormatSumm(item.RealCount);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "BEDEB0FD-3EB1-4134-AE9D-100439F829A7";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(item.RealPrice);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "A94FEE4A-07D6-4A5A-AE52-7722A16C0C57";
            cell.CellType = TableCellTypes.Text;
            // The contract and client cells are filled even though their columns start with
            // IsUsage false.
            cell.Value = item.ContractNumber;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "F5BCE725-0006-4B38-932A-9932A82A2F41";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.ContractClientFio;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "FB969B7E-5FFF-4B1B-BB08-A3E0C8E9D38B";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.RelativeObjectName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "C212F534-C5D0-4D10-9BDE-EAB09E0F4066";
            cell.CellType = TableCellTypes.Text;
            // The last contract and last client cells are keyed to the last two ids in the column
            // list.
            cell.Value = item.LastContractNumber;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4A06CA72-4786-48A6-8CB1-A1DA11F5C2FA";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.LastContractClientFio;
            row.Cells.Add(cell);

            // Balance rows produce no flags, so callers receive null through userFlags and must
            // handle that.
            userFlags = null;

            return row;

        }
    }
}
