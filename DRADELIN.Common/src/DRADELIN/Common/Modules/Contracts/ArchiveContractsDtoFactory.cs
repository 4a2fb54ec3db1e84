/*
 * Builds the pieces of the archived-contracts list screen: the filter panel, the column set and
 * one table row per contract, on top of the shared contract factory. Column ids tie these
 * together. GetColumns declares each column by id, and RenderTableRow fills cells with the same
 * ids between the base class's first and last common cells. The default sort also points at the
 * opening-date column id.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Clients;
using System.Data.SqlClient;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Класс фабрики DTO для архива договоров.
    /// </summary>
    public class ArchiveContractsDtoFactory : CommonContractsBaseFactory
    {
        /// <summary>
        /// Starts from the base filter and appends primary fields in display order: filials,
        /// company, an opening-date range group, contract type, document package, client legal
        /// status, loyalty level and contract flags. Legal status and loyalty are built for client
        /// objects, while flags are built for contract objects.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            var result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // ff and ffSub are reused for every field; each field is added to the result before
            // the variable is reassigned, so earlier fields are kept.
            FilterFieldDto ff = null;
            FilterFieldDto ffSub = null;

            ff = GetUserFilialsField("ddlFilials", currentFilials, currentValues, true);

            result.PrimaryFields.Add(ff);

            ff = GetCompanyComboBox("ddlCompany", "Компания", currentCompanies);

            result.PrimaryFields.Add(ff);

            ff = new FilterFieldDto();
            ff.FieldTitle = "Открыт";
            ff.FieldId = "subField-dateOpenBegin-dateOpenEnd";
            ff.SubItems = new List<FilterFieldDto>();

            // The group is added before its sub-items exist. This works because the list holds the
            // same object, so ff must keep pointing at the group until both date sub-fields below
            // are added.
            result.PrimaryFields.Add(ff);

            ffSub = new FilterFieldDto();
            ffSub.FieldTitle = "с даты";
            ffSub.FieldId = "dateOpenBegin";
            ffSub.Disabled = true;
            ffSub.FieldType = FilterFieldTypes.Date;
            ffSub.DefaultValue = "";

            ff.SubItems.Add(ffSub);

            ffSub = new FilterFieldDto();
            ffSub.FieldTitle = "по дату";
            ffSub.FieldId = "dateOpenEnd";
            ffSub.Disabled = true;
            ffSub.FieldType = FilterFieldTypes.Date;
            ffSub.DefaultValue = "";

            ff.SubItems.Add(ffSub);

            ff = GetContractTypeCombo("ddlContractType", "Тип договора");

            result.PrimaryFields.Add(ff);

            ff = GetContractDocTypeCombo("ddlContractDocType", "Пакет документов", true, true);

            result.PrimaryFields.Add(ff);

            ff = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);

            result.PrimaryFields.Add(ff);

            ff = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Client, currentValues);

            result.PrimaryFields.Add(ff);

            ff = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Contract, currentValues, false);

            result.PrimaryFields.Add(ff);

            return result;
        }

        /// <summary>
        /// This id is the same as the opening-date column in GetColumns and its cell in
        /// RenderTableRow; changing one without the others leaves the default sort on a column that
        /// is never declared.
        /// </summary>
        public override string DefaultSortColumn
        {
            get
            {
                return "CD23BC84-811E-40D0-AD07-35F10A1966CA";
            }
        }

        public override SortModes DefaultSortDirection
        {
            get
            {
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// Module-specific columns sit between the base class's shared first and last column sets,
        /// and RenderTableRow emits cells in the same arrangement.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            var result = new List<ColumnSettings>();

            result.AddRange(GetFirstCommonSettings());

            // The invested sum and phone columns are declared with IsUsage set to false, yet
            // RenderTableRow still renders their cells for every row.
            result.AddRange(new List<ColumnSettings>
            {
                new ColumnSettings("CD23BC84-811E-40D0-AD07-35F10A1966CA", "Дата открытия", 130, true, "-4"),
                new ColumnSettings("4E609BFE-0254-4230-9ABF-B1699D7F03B4", "Сумма", 70, true, "OriginalContractSumSt"),
                new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332", "Инвест.Сумма", 70, true, "InvestedSumm") { IsUsage = false },
                new ColumnSettings("8306EADC-7EF2-4791-9411-6A3B95B7FD9D", "Тариф", 150, true, ""),
                new ColumnSettings("C4FFF40D-0FB0-44F2-835E-736093C39495", "Клиент", 250, true, "fullClientFIO"),
                new ColumnSettings("6B23E8AC-16C3-4794-A371-3981143EE159", "Телефон", 110, false, "") { IsUsage = false }
            });

            result.AddRange(GetLastCommonSettings());

            return result;
        }

        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<DRADELIN.Base.Flags.FlagInfo> userFlags)
        {
            // obj is cast with as, so any object that is not a DogovorInfo reaches ToModuleDto as
            // null.
            XLContractModuleDto contractDto = XLContractModuleHelper.ToModuleDto(obj as RennoLio.Dogovor.DogovorInfo);

            TableRowDto result = new TableRowDto()
            {
                Id = contractDto.BaseObjectId,
                Title = contractDto.BaseObjectName,
                Cells = new List<DRADELIN.Base.Modules.DtoFactory.Classes.TableCellDto>()
            };
            //Общие первые колонки
            TableRowDto firstCommonDto = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);
            // Only the cells of the first common row are used; its Id and Title are dropped in
            // favour of the ones taken from contractDto.
            result.Cells.AddRange(firstCommonDto.Cells);

            TableCellDto currentCellViewDto = null;

            //Дата открытия
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "CD23BC84-811E-40D0-AD07-35F10A1966CA";
            currentCellViewDto.CellType = TableCellTypes.Text;
            // The opening date is formatted with the format string from Config rather than a
            // format chosen here.
            currentCellViewDto.Value = contractDto.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            result.Cells.Add(currentCellViewDto);

            //Сумма
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "4E609BFE-0254-4230-9ABF-B1699D7F03B4";
            currentCellViewDto.CellType = TableCellTypes.Text;
            // Both sums go through CommonTools.FormatSumm, so they are shown with the same
            // formatting.
            currentCellViewDto.Value = CommonTools.FormatSumm(contractDto.OriginalContractSumSt);
            result.Cells.Add(currentCellViewDto);

            //Инвест. сумма
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "E1AD7D90-9A82-429C-858E-BD7EEEEF0332";
            currentCellViewDto.CellType = TableCellTypes.Text;
            currentCellViewDto.Value = CommonTools.FormatSumm(contractDto.InvestedSumm);
            result.Cells.Add(currentCellViewDto);

            //Тариф
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "8306EADC-7EF2-4791-9411-6A3B95B7FD9D";
            currentCellViewDto.CellType = TableCellTypes.Text;
            // Only loan-family contracts show a tariff title; every other family shows three
            // dashes.
            currentCellViewDto.Value = contractDto.Family == DogovorFamily.Loan ? contractDto.TarifTitleSt : "---";
            result.Cells.Add(currentCellViewDto);

            //Клиент
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "C4FFF40D-0FB0-44F2-835E-736093C39495";
            currentCellViewDto.CellType = TableCellTypes.Text;
            currentCellViewDto.Value = contractDto.ClientFIO;
            result.Cells.Add(currentCellViewDto);

            //Телефон
            currentCellViewDto = new TableCellDto();
            currentCellViewDto.ColumnId = "6B23E8AC-16C3-4794-A371-3981143EE159";
            currentCellViewDto.CellType = TableCellTypes.Text;
            // The personal-data access level is passed along with the phone, so RenderPhone can
            // decide what this user sees.
            currentCellViewDto.Value = RenderPhone(personalDataAccessLevel, contractDto.MainPhone);
            result.Cells.Add(currentCellViewDto);

            //Общие последние колонки
            TableRowDto lastCommonDto = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);
            result.Cells.AddRange(lastCommonDto.Cells);

            return result;
        }
    }
}
