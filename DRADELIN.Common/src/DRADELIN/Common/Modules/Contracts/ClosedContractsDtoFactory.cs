/*
 * Builds the filter panel, the column layout and the per-row cells of a contract table whose
 * filter and columns centre on the closing date. GetFilter starts from the base filter and appends
 * its own primary fields in a fixed order. GetColumns places this table's columns between the
 * common first and last column sets. RenderTableRow converts the object to an XLContractModuleDto
 * and fills its cells in the same three-part pattern. Column identifiers are repeated as literal
 * strings in GetColumns and RenderTableRow, so renaming, adding or reordering a column means
 * changing both methods together.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using System.Collections.Generic;

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Фабрика таблицы просмотра списка договоров
    /// </summary>
    public class ClosedContractsDtoFactory : CommonContractsBaseFactory
    {
        /// <see cref="DRADELIN.Base.IntegrationApi.IModuleDtoFactory.GetFilter"/>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<DRADELIN.Base.Filials.FilialSimpleDTO> currentFilials, List<DRADELIN.Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter comes first, and every field below is appended to its PrimaryFields,
            // so the order of the Add calls is the order of fields in the result.
            FilterDto retVal = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both variables are reused for each field. Every assignment below stores a new
            // FilterFieldDto before it is added, so no two entries share an object.
            FilterFieldDto filter = null;
            FilterFieldDto subFilter = null;

            // The filial field receives both the caller's current filials and the current values,
            // while the company combo below receives only the current companies.
            filter = GetUserFilialsField("ddlFilials", currentFilials, currentValues);
            retVal.PrimaryFields.Add(filter);

            filter = GetCompanyComboBox("ddlCompany", "Компания", currentCompanies);
            retVal.PrimaryFields.Add(filter);

            // The parent field's id is the prefix "subField" joined with the ids of its two date
            // sub-items. It is added to PrimaryFields before its SubItems are filled, which works
            // because the list keeps a reference to the same object that the next lines modify.
            filter = new FilterFieldDto();
            filter.FieldTitle = "Закрыт";
            filter.FieldId = "subField-dateClosedBegin-dateClosedEnd";
            filter.SubItems = new List<FilterFieldDto>();
            retVal.PrimaryFields.Add(filter);

            // Both date bounds are created disabled with an empty default, so by default no
            // closing-date range is applied.
            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "с даты";
            subFilter.FieldId = "dateClosedBegin";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);

            // "dateClosedEnd" is the second sub-item, and the order of the SubItems list matches
            // the order of ids in the parent's FieldId.
            subFilter = new FilterFieldDto();
            subFilter.FieldTitle = "по дату";
            subFilter.FieldId = "dateClosedEnd";
            subFilter.Disabled = true;
            subFilter.FieldType = FilterFieldTypes.Date;
            subFilter.DefaultValue = "";
            filter.SubItems.Add(subFilter);

            // The contract-type and document-package combos are static helpers on
            // CommonContractsBaseFactory and, unlike the multi-selects below, take no current
            // values.
            filter = CommonContractsBaseFactory.GetContractTypeCombo("ddlContractType", "Тип договора");
            retVal.PrimaryFields.Add(filter);

            filter = CommonContractsBaseFactory.GetContractDocTypeCombo("ddlContractDocType", "Пакет документов");
            retVal.PrimaryFields.Add(filter);

            // The legal-status and loyalty multi-selects are built for BaseObjectTypes.Client,
            // while the flag and user multi-selects further down use BaseObjectTypes.Contract.
            filter = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            retVal.PrimaryFields.Add(filter);

            filter = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            retVal.PrimaryFields.Add(filter);

            // The same helper is called twice for contract flags. Only the isExcludingMultySelect
            // argument and the field id separate this inclusive field from the excluding one that
            // follows.
            filter = GetFlagsMultySelect("ddlFlags", "Флаги", DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Contract, currentValues);
            retVal.PrimaryFields.Add(filter);

            filter = GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Contract, currentValues, isExcludingMultySelect: true);
            retVal.PrimaryFields.Add(filter);

            // The user multi-select receives current values, but the user-type combo after it is
            // built without them.
            filter = GetUserMultySelect("ddlUsers", "Сотрудник", DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Contract, currentValues);
            retVal.PrimaryFields.Add(filter);

            filter = GetUserTypesCombo("ddlUserType", "Тип сотрудника");
            retVal.PrimaryFields.Add(filter);

            // A plain checkbox field is built inline instead of through a helper, so its title,
            // type, id and default are all set here.
            filter = new FilterFieldDto();
            filter.FieldTitle = "Перезалог после закрытия";
            filter.FieldType = Base.Modules.DtoFactory.Classes.Filters.FilterFieldTypes.CheckBox;
            filter.FieldId = "chbIsSecondLoad";
            // The default is the string "0", in the same string form used by the other fields'
            // DefaultValue.
            filter.DefaultValue = "0";
            retVal.PrimaryFields.Add(filter);

            // The investor and partner multi-selects are the last primary fields and, like the
            // combos above, are built without current values.
            filter = GetInvestorMultySelect("ddlInvestor", "Инвестор");
            retVal.PrimaryFields.Add(filter);

            filter = GetContractPartnerMultySelect("ddlContractPartner", "Партнер");
            retVal.PrimaryFields.Add(filter);
            
            // The returned FilterDto is the one produced by the base call, now holding the base
            // fields followed by the fields appended here.
            return retVal;
        }

        /// <see cref="DRADELIN.Base.IntegrationApi.IModuleDtoFactory.DefaultSortColumn"/>
        public override string DefaultSortColumn
        {
            // The default sort column is given by this identifier string. It does not match any of
            // the ids listed in GetColumns below.
            get { return "CD23BC84-811E-40D0-AD07-35F10A1966CA"; }
        }

        /// <see cref="DRADELIN.Base.IntegrationApi.IModuleDtoFactory.DefaultSortDirection"/>
        public override SortModes DefaultSortDirection
        {
            // Sorting is descending by default when no other order is chosen.
            get { return SortModes.DESC; }
        }
        
        /// <see cref="DRADELIN.Base.IntegrationApi.IModuleDtoFactory.GetColumns"/>
        public override List<ColumnSettings> GetColumns()
        {
            // The columns are assembled in three blocks: the common first settings, this table's
            // own columns, then the common last settings. RenderTableRow appends cells in the same
            // three blocks.
            List<ColumnSettings> retVal = new List<ColumnSettings>();

            retVal.AddRange(GetFirstCommonSettings());

            // Each entry below has a cell with the same ColumnId in RenderTableRow, added in the
            // same order. Entries with only an id, title and width use the shorter constructor,
            // and most entries are created with IsUsage set to false.
            retVal.AddRange(new List<ColumnSettings>()
            {
                new ColumnSettings("AA60C5CF-4B67-4A66-939B-A11F7CB2050E", "Открыт", 130, false, "-4"),
                new ColumnSettings("282B859D-822D-46C4-8C58-6DBE8073A7ED", "Закрыт", 100, false, "78"),
                new ColumnSettings("fc1a7cdc-1c9e-429a-b527-f9650ff16c43", "Дней", 70, false, "CountOpenedDaysSt") { IsUsage = false } ,
                new ColumnSettings("0ED714DD-0AF9-4980-A263-566EDDD0CA20", "Тариф", 150),
                new ColumnSettings("14520a3e-9a94-4fac-b9fb-73c1979c8233", "Скидка", 70, false, "PercentDiscount") { IsUsage = false },
                new ColumnSettings("c034f757-c31f-4bf0-a7e5-a1216001ba16", "ПДП", 70, false, "FullCloseMinMonth") { IsUsage = false },
                new ColumnSettings("5E268FC3-3A1E-44D9-92D8-05A8FC1DAF79", "Клиент", 250, false, "fullClientFIO"),
                new ColumnSettings("6B23E8AC-16C3-4794-A371-3981143EE159", "Телефон", 110) { IsUsage = false },
                new ColumnSettings("2FF8D93E-FC23-4F6C-9115-786C1A0F8D2C", "Займ", 70, false, "OriginalContractSumSt"),
                new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332", "Инвест.Сумма", 70, false, "InvestedSumm") { IsUsage = false },
                new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9", "Оценка", 70, false, "CollateralAssessedCost") { IsUsage = false },
                new ColumnSettings("4b12f3b0-dc86-496e-81e1-d7d19d89552a", "Проценты.Нач", 70, false, "OriginalPercentSumSt") { IsUsage = false },
                new ColumnSettings("9254c0eb-01ee-4b40-affd-7207559ffacf", "Сальдо", 70, false, "BalanceBaseSumSt"),
                new ColumnSettings("4508e86d-44da-4103-85b6-9dc21e4f9da7", "Тело.Опл", 70, false, "PaydBaseSumSt") { IsUsage = false },
                new ColumnSettings("a94c171e-c85c-4c28-9ecf-5aa4da57e731", "Проценты.Опл", 70, false, "PaydPercentSumSt" ) { IsUsage = false },
                new ColumnSettings("9de7162a-2506-4a16-8102-b1d069bef56b", "Пени.Опл", 70, false, "PaydPenySumSt") { IsUsage = false },
                new ColumnSettings("ae86d085-a447-4422-b6e3-c077b1bf8588", "Штрафы", 70, false, "PaydFineSumSt") { IsUsage = false },
                new ColumnSettings("ada7292f-6b9f-48ff-be1b-acc7e17f9a24", "Услуги", 70, false, "PaydAddServicesSumSt") { IsUsage = false },
                new ColumnSettings("a3821f62-0809-4aaf-a038-e99a1440d6aa", "Всего", 70, false, "PaydTotalSumSt") { IsUsage = false },
                new ColumnSettings("6f803cfc-6fb3-4aad-9c1b-7483b24f20f6", "Доход", 70, false, "ProfitInSt") { IsUsage = false },
                new ColumnSettings("b0096fc6-edf0-4f17-aba0-f673c75e627d", "Расход", 70, false, "ProfitOutSt") { IsUsage = false },
                new ColumnSettings("3536671e-da76-4c8b-b764-01e81ef0f886", "Прибыль", 70, false, "TotalProfitSt") { IsUsage = false },
                new ColumnSettings("f17a05b6-a06c-42fc-b4b1-3f48bce5e80b", "Дата перезалога", 100, false, "SecondLoanDate") { IsUsage = false },
                new ColumnSettings("d86bcc03-b4c2-4e9f-a5bb-4013ae84ed59", "Компании перезалога", 150) { IsUsage = false },
                new ColumnSettings("bcd3065d-0261-41ec-9870-6c31da37bf7c", "ПЛ.Рассрочка.Мес", 120, false, "LeasingAvansesCountMonth") { IsUsage = false },
                new ColumnSettings("105febb1-1900-4cdd-ae5b-4379ebf72cee", "ПЛ.Дата акта", 100, false, "LeasingActDate") { IsUsage = false },
                new ColumnSettings("3175e31a-86df-4a01-b20d-3d6a3dc1c957", "ПЛ.Сумма финансирования", 150, false, "LeasingAmountOfFinancing") { IsUsage = false }

            });

            // The common trailing columns are appended last, mirroring RenderCommonTableRowLast at
            // the end of RenderTableRow.
            retVal.AddRange(GetLastCommonSettings());

            return retVal;
        }

        /// <see cref="DRADELIN.Base.IntegrationApi.IModuleDtoFactory.RenderTableRow"/>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The object is converted with an "as" cast, which yields null for any type other than
            // DogovorInfo. The row is therefore built for contract objects only.
            XLContractModuleDto objToRender = XLContractModuleHelper.ToModuleDto(obj as RennoLio.Dogovor.DogovorInfo);

            // Id and Title come from the converted DTO, and the cell list starts empty so that the
            // three blocks can be appended in order.
            TableRowDto retVal = new TableRowDto()
            {
                Id = objToRender.BaseObjectId,
                Title = objToRender.BaseObjectName,
                Cells = new List<TableCellDto>()
            };


            // The common leading cells are taken from the returned row's Cells and copied into
            // this row, which keeps them ahead of the table-specific cells.
            TableRowDto commonCellsInfo = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);
            retVal.Cells.AddRange(commonCellsInfo.Cells);

            TableCellDto info = null;

            // Every cell in this block is of type Text. Dates are formatted with
            // Config.DefaultDateFormat, and monetary values go through FormatSumm.
            info = new TableCellDto();
            info.ColumnId = "AA60C5CF-4B67-4A66-939B-A11F7CB2050E";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "282B859D-822D-46C4-8C58-6DBE8073A7ED";
            info.CellType = TableCellTypes.Text;
            // A closing date that is not later than DateTime2.MinSystemDate is shown as "---". For
            // example, a contract whose FactClosedDate equals the minimum system date displays
            // "---" rather than that date.
            info.Value = (objToRender.FactClosedDate > DateTime2.MinSystemDate ? objToRender.FactClosedDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) : "---");
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "fc1a7cdc-1c9e-429a-b527-f9650ff16c43";
            info.CellType = TableCellTypes.Text;
            // CountOpenedDaysSt is shown with plain ToString and no sum formatting, as are the
            // discount and minimum-month values below.
            info.Value = objToRender.CountOpenedDaysSt.ToString();
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "0ED714DD-0AF9-4980-A263-566EDDD0CA20";
            info.CellType = TableCellTypes.Text;
            // The tariff title is shown only when the contract's Family is DogovorFamily.Loan, and
            // any other family shows "---".
            info.Value = objToRender.Family == DogovorFamily.Loan ? objToRender.TarifTitleSt : "---";
            retVal.Cells.Add(info);
            
            info = new TableCellDto();
            info.ColumnId = "14520a3e-9a94-4fac-b9fb-73c1979c8233";
            info.CellType = TableCellTypes.Text;
            info.Value = objToRender.PercentDiscount.ToString();
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "c034f757-c31f-4bf0-a7e5-a1216001ba16";
            info.CellType = TableCellTypes.Text;
            info.Value = objToRender.FullCloseMinMonth.ToString();
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "5E268FC3-3A1E-44D9-92D8-05A8FC1DAF79";
            info.CellType = TableCellTypes.Text;
            // The client name is placed as-is, with no check against personalDataAccessLevel,
            // whereas the phone cell next is passed through RenderPhone together with that level.
            info.Value = (objToRender.ClientFIO);
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "6B23E8AC-16C3-4794-A371-3981143EE159";
            info.CellType = TableCellTypes.Text;
            // RenderPhone receives the access level together with MainPhone, so what this cell
            // shows depends on the caller's personal-data access.
            info.Value = RenderPhone(personalDataAccessLevel, objToRender.MainPhone);
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "2FF8D93E-FC23-4F6C-9115-786C1A0F8D2C";
            info.CellType = TableCellTypes.Text;
            // The loan amount and each sum cell that follows, through total profit, take their
            // value from FormatSumm applied to the matching DTO property.
            info.Value = (objToRender.OriginalContractSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "E1AD7D90-9A82-429C-858E-BD7EEEEF0332";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.InvestedSumm.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.CollateralAssessedCost.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "4b12f3b0-dc86-496e-81e1-d7d19d89552a";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.OriginalPercentSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "9254c0eb-01ee-4b40-affd-7207559ffacf";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.BalanceBaseSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "4508e86d-44da-4103-85b6-9dc21e4f9da7";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydBaseSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "a94c171e-c85c-4c28-9ecf-5aa4da57e731";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydPercentSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "9de7162a-2506-4a16-8102-b1d069bef56b";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydPenySumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "ae86d085-a447-4422-b6e3-c077b1bf8588";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydFineSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "ada7292f-6b9f-48ff-be1b-acc7e17f9a24";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydAddServicesSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "a3821f62-0809-4aaf-a038-e99a1440d6aa";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.PaydTotalSumSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "6f803cfc-6fb3-4aad-9c1b-7483b24f20f6";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.ProfitInSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "b0096fc6-edf0-4f17-aba0-f673c75e627d";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.ProfitOutSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "3536671e-da76-4c8b-b764-01e81ef0f886";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.TotalProfitSt.FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "f17a05b6-a06c-42fc-b4b1-3f48bce5e80b";
            info.CellType = TableCellTypes.Text;
            // Unlike the closing-date cell, a second-loan date that is not later than
            // DateTime2.MinSystemDate becomes an empty string rather than "---". The leasing act
            // date below follows the same rule.
            info.Value = (objToRender.SecondLoanDate > DateTime2.MinSystemDate ? objToRender.SecondLoanDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) : "");
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "d86bcc03-b4c2-4e9f-a5bb-4013ae84ed59";
            info.CellType = TableCellTypes.Text;
            // The second-loan companies text is placed unformatted.
            info.Value = (objToRender.SecondLoanCompanies);
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "bcd3065d-0261-41ec-9870-6c31da37bf7c";
            info.CellType = TableCellTypes.Text;
            // The month count is first converted to a string and FormatSumm is applied to that
            // string, whereas the sum cells above call FormatSumm on the property directly.
            info.Value = (objToRender.LeasingAvansesCountMonth.ToString().FormatSumm());
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "105febb1-1900-4cdd-ae5b-4379ebf72cee";
            info.CellType = TableCellTypes.Text;
            info.Value = (objToRender.LeasingActDate > DateTime2.MinSystemDate ? objToRender.LeasingActDate.ToString(DRADELIN.Base.Config.DefaultDateFormat) : "");
            retVal.Cells.Add(info);

            info = new TableCellDto();
            info.ColumnId = "3175e31a-86df-4a01-b20d-3d6a3dc1c957";
            info.CellType = TableCellTypes.Text;
            // The financing amount follows the same string-then-FormatSumm path as the month count
            // above.
            info.Value = (objToRender.LeasingAmountOfFinancing.ToString().FormatSumm());
            retVal.Cells.Add(info);


            // This second call assigns the out parameter userFlags again, so the caller receives
            // the flags set by RenderCommonTableRowLast and not those from the first call. Its
            // cells are appended last, matching GetLastCommonSettings in GetColumns.
            TableRowDto commonCellsInfoLast = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);
            retVal.Cells.AddRange(commonCellsInfoLast.Cells);

            return retVal;
        }

        
    }
}
