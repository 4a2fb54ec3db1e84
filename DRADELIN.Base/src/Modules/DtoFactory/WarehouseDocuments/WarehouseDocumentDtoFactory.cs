/*
 * Builds the view objects, filter, columns and table rows for the warehouse document list.
 * GetDtoObject maps the context, primary and lite view types to three thin view classes. They
 * share one base that carries a proxy reference to the document. GetFilter adds an accounting date
 * range and a document type checklist built from the WarehouseDocumentType enum. GetColumns and
 * RenderTableRow are matched only by column id strings. The default sort is the accounting date
 * column, descending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using DRADELIN.Base.WarehouseDocument;

namespace DRADELIN.Base.Modules.DtoFactory.WarehouseDocuments
{
    /// <summary>
    /// Holds what the three document views share: the base view data plus a proxy naming the
    /// document by id, object type and display name.
    /// </summary>
    internal class BaseWarehouseDocumentDto : BaseObjectViewDto
    {
        public BaseObjectProxy WarehouseDocument { get; set; }

        public BaseWarehouseDocumentDto(DRADELIN.Base.WarehouseDocument.WarehouseDocument item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            // Reads Id and BaseObjectName from the document, so item must not be null.
            WarehouseDocument = new BaseObjectProxy(item.Id, BaseObjectTypes.WarehouseDocument, item.BaseObjectName);
        }
    }

    /// <summary>
    /// Only fixes the view type to ContexView.
    /// </summary>
    internal class ContextViewWarehouseDocumentDto : BaseWarehouseDocumentDto
    {
        public ContextViewWarehouseDocumentDto(DRADELIN.Base.WarehouseDocument.WarehouseDocument item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    /// <summary>
    /// Only fixes the view type to LiteView.
    /// </summary>
    internal class LiteViewWarehouseDocumentDto : BaseWarehouseDocumentDto
    {
        public LiteViewWarehouseDocumentDto(DRADELIN.Base.WarehouseDocument.WarehouseDocument item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    /// <summary>
    /// Only fixes the view type to PrimaryView.
    /// </summary>
    internal class PrimaryWarehouseDocumentDto : BaseWarehouseDocumentDto
    {
        public PrimaryWarehouseDocumentDto(DRADELIN.Base.WarehouseDocument.WarehouseDocument item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }

    /// <summary>
    /// Фабрика для представлений объекта документ склада.
    /// </summary>
    public class WarehouseDocumentDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Получить представление объекта.
        /// </summary>
        /// <param name="dtoViewType">Тип представления объекта.</param>
        /// <param name="item">Объект документ склада.</param>
        /// <param name="userProfile">Профиль текущего пользователя.</param>
        /// <returns>Уменьшенное представление объекта.</returns>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, IBaseObject item, UserProfileDto userProfile)
        {
            // A null item returns a null view before any constructor dereferences it.
            if (item == null)
            {
                return null;
            }

            BaseObjectViewDto result = null;

            // The as-cast yields null for a non-document object, so only WarehouseDocument
            // instances should reach this method.
            var warehouseDocument = item as DRADELIN.Base.WarehouseDocument.WarehouseDocument;

            // View types other than context, primary and lite leave result null. customViewName
            // and filter are unused.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    result = new ContextViewWarehouseDocumentDto(warehouseDocument, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    result = new PrimaryWarehouseDocumentDto(warehouseDocument, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    result = new LiteViewWarehouseDocumentDto(warehouseDocument, userProfile);
                    break;
            }

            return result;
        }

        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            FilterFieldDto field;
            FilterFieldDto subField;

            field = new FilterFieldDto();
            field.FieldTitle = "Учетная дата";
            // A group field whose id joins the "subField" prefix with the ids of its two date
            // sub-fields. It is added to PrimaryFields first and filled afterwards through the
            // same reference.
            field.FieldId = "subField-dateOperationsBegin-dateOperationsEnd";
            field.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(field);

            subField = new FilterFieldDto();
            subField.FieldTitle = "с";
            subField.FieldId = "dateOperationsBegin";
            // Both date bounds start disabled and empty.
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = string.Empty;
            field.SubItems.Add(subField);

            subField = new FilterFieldDto();
            subField.FieldTitle = "по";
            subField.FieldId = "dateOperationsEnd";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = string.Empty;
            field.SubItems.Add(subField);

            field = new FilterFieldDto();
            field.FieldTitle = "Тип документа";
            field.FieldType = FilterFieldTypes.CheckedList;
            field.FieldId = "ddlDocumentTypes";
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            // Options are generated from the enum, so a new WarehouseDocumentType member appears
            // here without code changes. Enum.GetValues returns members in ascending order of
            // their numeric values.
            foreach (WarehouseDocumentType type in Enum.GetValues(typeof(WarehouseDocumentType)).Cast<WarehouseDocumentType>())
            {
                // None is not offered as a choice; the "-1" entry above stands for no restriction.
                if (type == WarehouseDocumentType.None)
                    continue;

                // The option value is the member's numeric value cast to long, for example a
                // member with value 3 gives "3", and the title comes from
                // ToBaseViewRepresentation.
                field.Values.Add(new FilterFieldValueDto() { Value = string.Format("{0}", (long)type), Title = type.ToBaseViewRepresentation() });
            }

            field.DefaultValue = "-1";

            result.PrimaryFields.Add(field);

            return result;
        }

        public override string DefaultSortColumn
        {
            // Sorts by the accounting date column rather than by the number column used as the row
            // id.
            get { return "9DBF552C-8EC7-4F66-A29A-23BC25D393D3"; }
        }
        public override SortModes DefaultSortDirection
        {
            get { return SortModes.DESC; }
        }

        public override List<ColumnSettings> GetColumns()
        {
            // The contract and related object columns start with IsUsage false. The client and
            // comment columns keep the default set by ColumnSettings.
            var result = new List<ColumnSettings>() 
        { 
            new ColumnSettings("44913850-6F3B-461C-BBDA-DC6EAEB23EE3", "Номер", 70, true, "Id"),
            new ColumnSettings("9DBF552C-8EC7-4F66-A29A-23BC25D393D3", "Учетная дата", 120, true, "operationDate"),
            new ColumnSettings("0479A79F-D53D-4998-B6AB-6A8A09BFC422", "Тип документа", 200, true, "DocumentType"),
            new ColumnSettings("142760A4-55D3-4512-A9F0-CBB0EEF6ED92", "Автор", 250, true, "DogovorAuthorFio"),
            new ColumnSettings("48B981E2-9BF3-4045-96F6-C4256EF59D27", "Сумма", 90, true, "SumDoc"),
            new ColumnSettings("670E76C2-9CD2-4082-82D9-0D4DDED03D0A", "Договор", 150, true, "contractNumber") { IsUsage = false },
            new ColumnSettings("9B4A6A86-A000-4B27-87CD-758EE003E738", "Связано с объектом", 180, true, "RelativeObjectName") { IsUsage = false },
            new ColumnSettings("8693EDC8-EB12-4A56-8DAC-954728AA725F", "Клиент", 250, true, "dogovorClientFio"),
            new ColumnSettings("478AF5FD-E707-434D-842C-F315C40DBA80", "Комментарий", 250, true, "resultComment")
        };

            return result;
        }

        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            DRADELIN.Base.WarehouseDocument.WarehouseDocument item = obj as DRADELIN.Base.WarehouseDocument.WarehouseDocument;

            TableRowDto row = new TableRowDto()
            {
                Id = item.Id,
                Title = item.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            TableCellDto cell;

            cell = new TableCellDto();
            cell.ColumnId = "44913850-6F3B-461C-BBDA-DC6EAEB23EE3";
            cell.CellType = TableCellTypes.Id;
            // The row id cell holds the document Id as text.
            cell.Value = item.Id.ToString();
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9DBF552C-8EC7-4F66-A29A-23BC25D393D3";
            cell.CellType = TableCellTypes.Text;
            // The accounting date is rendered as text through CommonTools.GetSmartYearTimeString,
            // so sorting and display rely on that helper's format.
            cell.Value = CommonTools.GetSmartYearTimeString(item.AccountingDate);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "0479A79F-D53D-4998-B6AB-6A8A09BFC422";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.DocumentTypeTitle;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "142760A4-55D3-4512-A9F0-CBB0EEF6ED92";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.DogovorAuthorFio;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "48B981E2-9BF3-4045-96F6-C4256EF59D27";
            cell.CellType = TableCellTypes.Text;
            // The sum is shown with two decimals using the current culture, for example 1234.5
            // becomes "1234.50".
            cell.Value = item.Sum.ToString("F2");
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "670E76C2-9CD2-4082-82D9-0D4DDED03D0A";
            cell.CellType = TableCellTypes.Id;
            cell.Value = item.ContractNumber;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9B4A6A86-A000-4B27-87CD-758EE003E738";
            cell.CellType = TableCellTypes.Text;
            cell.Value = item.RelativeObjectName;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8693EDC8-EB12-4A56-8DAC-954728AA725F";
            cell.CellType = TableCellTypes.Text;
            // The client cell is keyed to the column titled "Клиент" in GetColumns.
            cell.Value = item.DogovorClientFio;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "478AF5FD-E707-434D-842C-F315C40DBA80";
            cell.CellType = TableCellTypes.Text;
            // The comment text is passed through unchanged.
            cell.Value = item.ResultComment;
            row.Cells.Add(cell);

            // Document rows produce no flags, and userFlags is returned as null.
            userFlags = null;

            return row;

        }
    }
}
