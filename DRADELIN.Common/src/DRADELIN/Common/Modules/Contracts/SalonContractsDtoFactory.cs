/*
 * Supplies the salon contract list with its filter form, its column set and one row of cells per
 * contract, on top of the common contracts factory. GetFilter takes the base filter and appends
 * the salon fields after it, in the order shown. GetColumns places the salon columns between the
 * common first and last column groups. RenderTableRow builds its cells in that same order and tags
 * each cell with the matching column id string from GetColumns, so a changed id has to be changed
 * in both places. DefaultSortColumn points at the "В продаже" column id.
 */
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using System;
using System.Collections.Generic;
using System.Drawing;
using static DRADELIN.Base.Config;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Flags;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using OBBELOR.Libs;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using Config = DRADELIN.Base.Config;

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Фабрика отдачи инфы по договорам салона
    /// </summary>
    public class SalonContractsDtoFactory : CommonContractsBaseFactory
    {

        #region GetFilter

        /// <summary>
        /// Starts from the base filter and appends each salon field to PrimaryFields, so the order
        /// of the Add calls below is the order the fields reach the client.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<DRADELIN.Base.Filials.FilialSimpleDTO> currentFilials, List<DRADELIN.Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base fields come first; everything added below follows them.
            FilterDto filter = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both variables are reused for every field. Each Add stores the current object, so
            // assigning a new object afterwards leaves the fields already added unchanged.
            FilterFieldDto field = null;
            FilterFieldDto subField = null;

            #region Филиалы

            // The filial selector is built from the filials passed in and the current values; the
            // three flags go to the base helper as given.
            field = GetUserFilialsField("ddlFilials", currentFilials, currentValues, true, false, false);

            filter.PrimaryFields.Add(field);

            #endregion Филиалы

            #region Компании

            field = GetCompanyCheckedList("ddlCompanies", "Компания", currentCompanies);

            filter.PrimaryFields.Add(field);

            #endregion Компании

            #region Даты открытия

            // This is a composite field whose id joins the ids of its two date sub-items. It is
            // added to PrimaryFields before its SubItems are filled, and the sub-items still
            // appear because the list holds the same object.
            field = new FilterFieldDto();
            field.FieldTitle = "Дата открытия";
            field.FieldId = "subField-dateOpenBegin-dateOpenEnd";
            field.SubItems = new List<FilterFieldDto>();

            filter.PrimaryFields.Add(field);


            // Both date bounds start disabled with an empty default, so the open-date range is not
            // applied until they are enabled.
            subField = new FilterFieldDto();
            subField.FieldTitle = "с";
            subField.FieldId = "dateOpenBegin";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";
            field.SubItems.Add(subField);

            subField = new FilterFieldDto();
            subField.FieldTitle = "по";
            subField.FieldId = "dateOpenEnd";
            subField.Disabled = true;
            subField.FieldType = FilterFieldTypes.Date;
            subField.DefaultValue = "";
            field.SubItems.Add(subField);


            #endregion Даты открытия

            #region Типы договоров

            field = GetContractTypeCombo("ddlContractType", "Тип договора");

            filter.PrimaryFields.Add(field);

            #endregion Типы договоров

            #region Пакет документов

            field = GetContractDocTypeCombo("ddlContractDocType", "Пакет документов", true, true);

            filter.PrimaryFields.Add(field);

            #endregion Пакет документов

            #region События мониторинга

            // A checkbox whose default value is the string "0".
            field = new FilterFieldDto();
            field.FieldTitle = "События мониторинга";
            field.FieldType = FilterFieldTypes.CheckBox;
            field.FieldId = "chbCircleCheckFlag";
            field.DefaultValue = "0";
            filter.PrimaryFields.Add(field);

            #endregion

            #region Изменения с даты

            // A single date field, not a range. It has an empty default and is not disabled,
            // unlike the open-date bounds.
            field = new FilterFieldDto();
            field.FieldTitle = "Изменения с даты";
            field.FieldType = FilterFieldTypes.Date;
            field.FieldId = "dateCircleCheckFrom";
            field.DefaultValue = "";
            filter.PrimaryFields.Add(field);
        
            #endregion

            #region Юридические статусы

            // The legal status and loyalty selectors are built for BaseObjectTypes.Contract and
            // receive the current values so earlier selections carry over.
            field = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Contract, currentValues);

            filter.PrimaryFields.Add(field);

            #endregion Юридические статусы

            #region Уровень лояльности

            field = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Contract, currentValues);

            filter.PrimaryFields.Add(field);

            #endregion Уровень лояльности

            #region Флаги

            // The flags selector uses BaseObjectTypes.Client, so it lists client flags rather than
            // contract flags.
            field = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Client, currentValues, false);

            filter.PrimaryFields.Add(field);

            #endregion Флаги

            return filter;
        }

        #endregion GetFilter

        #region GetColumns

        public override string DefaultSortColumn
        {
            // This is the id of the "В продаже" column in GetColumns. Combined with DESC, the list
            // is sorted by that column, newest first, unless the user picks another sort.
            get { return "0450cb60-d2da-4064-a63d-b684a36a7bb0"; }
        }

        /// <summary>
        /// Дефолтное направление сортировки
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get { return SortModes.DESC; }
        }

        /// <summary>
        /// Builds the column list as common first columns, then the salon columns, then the common
        /// last columns. RenderTableRow must emit cells in the same grouping.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            List<ColumnSettings> listRet = new List<ColumnSettings>();

            listRet.AddRange(GetFirstCommonSettings());

            // Each entry gives an id, a title, a width, a flag and a field key, mostly taken via
            // nameof from ColumnIds. Entries with IsUsage = false are still listed, and
            // RenderTableRow still fills their cells.
            listRet.AddRange(new List<ColumnSettings>
            {
                new ColumnSettings("317F0DB9-432F-40AB-84BB-83F5840ABDFA", "Открыт", 100, true, (-4L).ToString()),
                new ColumnSettings("0450cb60-d2da-4064-a63d-b684a36a7bb0", "В продаже", 100, true, nameof(ColumnIds.MoveToRealisationDateSt)),
                new ColumnSettings("ea7298d3-100d-4a33-a85e-c27f6d2be9ad","Клиент",  250, true, "fullClientFIO"),
                
                new ColumnSettings("5497A4BD-86E5-4255-A8E1-D330CCB4E5F7","Сальдо", 70, true, nameof(ColumnIds.BalanceBaseSumSt)),
                new ColumnSettings("dbfed119-588d-465a-a60d-fbb96363ed1f", "Вход", 70, true, nameof(ColumnIds.InSalonSumSt)),
                new ColumnSettings("D342CC31-A85E-42FC-B6F6-944620E12F35", "До оплаты",100, true, nameof(ColumnIds.DaysToPaymentSt)),
                new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9", "Оценка залога", 70, true, "CollateralAssessedCost"){IsUsage = false},
                new ColumnSettings("8DF64940-F8C4-421B-802D-DDE96FBC4327","Оценка" , 70, true, nameof(ColumnIds.PreSaleSummSt)),
                new ColumnSettings("8CF6A197-2656-489D-AFDF-A8B6D39577F1", "Продан.Сумма", 70, true, nameof(ColumnIds.SaleSummSt)){IsUsage = false},
                new ColumnSettings("544ca223-1a80-49e3-9e0b-a223f1b4091f", "Доход", 70, true, nameof(ColumnIds.ProfitInSt)){IsUsage = false},
                new ColumnSettings("d385f052-dbe4-4b63-ac04-7f93f3d583f4", "Расход", 70, true, nameof(ColumnIds.ProfitOutSt)){IsUsage = false},
                new ColumnSettings("ca711fda-01ce-41bb-8d2b-d6899118d816", "Прибыль", 70, true, nameof(ColumnIds.TotalProfitSt)){IsUsage = false},
                new ColumnSettings("19d93b1b-101b-4d35-a4b8-4194772f4f0e", "Покупатель предмета залога", 250, true, nameof(ColumnIds.RealisationClientFio)){IsUsage = false},
                new ColumnSettings("bcd3065d-0261-41ec-9870-6c31da37bf7c", "ПЛ.Рассрочка.Мес", 120, true, nameof(ColumnIds.LeasingAvansesCountMonth)){IsUsage = false},
                new ColumnSettings("105febb1-1900-4cdd-ae5b-4379ebf72cee", "ПЛ.Дата акта", 100, true, nameof(ColumnIds.LeasingActDate)){IsUsage = false},
                new ColumnSettings("3175e31a-86df-4a01-b20d-3d6a3dc1c957","ПЛ.Сумма финансирования", 150, true, nameof(ColumnIds.LeasingAmountOfFinancing)){IsUsage = false},

            });

            // The common trailing columns go last, matching RenderCommonTableRowLast at the end of
            // RenderTableRow.
            listRet.AddRange(GetLastCommonSettings());

            return listRet;
        }

        /// <summary>
        /// Отрисовка одной строки таблицы
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // obj must be a DogovorInfo; all salon cell values below are read from the module dto
            // it is converted to.
            XLContractModuleDto dto = (obj as DogovorInfo).ToModuleDto();

            #region Конструируем ответ

            // The row's Id and Title come from the contract's base object id and name, and its
            // cell list starts empty.
            TableRowDto row = new TableRowDto() { Id = dto.BaseObjectId, Title = dto.BaseObjectName, Cells = new List<TableCellDto>() };

            // The common leading cells come first. userFlags is assigned here and again by the
            // trailing call, so the caller receives the value from the last call.
            TableRowDto tableRow_1 = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);

            row.Cells.AddRange(tableRow_1.Cells);

            TableCellDto cell = null;

            cell = new TableCellDto();
            cell.ColumnId = "317F0DB9-432F-40AB-84BB-83F5840ABDFA";
            cell.CellType = TableCellTypes.Text;
            // Dates are formatted with Config.DefaultDateFormat.
            cell.Value = dto.CreationDate.ToString(Config.DefaultDateFormat);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "0450cb60-d2da-4064-a63d-b684a36a7bb0";
            cell.CellType = TableCellTypes.Text;
            // The realisation date uses the same format as the opening date.
            cell.Value = dto.MoveToRealisationDateSt.ToString(Config.DefaultDateFormat);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ea7298d3-100d-4a33-a85e-c27f6d2be9ad";
            cell.CellType = TableCellTypes.Text;
            cell.Value = dto.ClientFIO;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "5497A4BD-86E5-4255-A8E1-D330CCB4E5F7";
            cell.CellType = TableCellTypes.Text;
            // Money values go through CommonTools.FormatSumm.
            cell.Value = CommonTools.FormatSumm(dto.BalanceBaseSumSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "dbfed119-588d-465a-a60d-fbb96363ed1f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.InSalonSumSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D342CC31-A85E-42FC-B6F6-944620E12F35";
            cell.CellType = TableCellTypes.Text;
            // During a ban period the cell is left empty. Otherwise the number is followed by a
            // day word chosen for it, e.g. DaysToPaymentSt = 5 gives "5 " plus
            // GetDaysCountString(5).
            cell.Value = (dto.IsBanPeriod) ? "" : (dto.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(dto.DaysToPaymentSt));
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
            cell.CellType = TableCellTypes.Text;
            // The collateral assessment is filled even though its column is created with IsUsage =
            // false.
            cell.Value = CommonTools.FormatSumm(dto.CollateralAssessedCost);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8DF64940-F8C4-421B-802D-DDE96FBC4327";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.PreSaleSummSt);
            // An assessment whose absolute value is below Double.Epsilon counts as zero. For
            // example, 0.0 gets a pink background with black text, while 0.01 keeps the default
            // colours.
            if (Math.Abs(dto.PreSaleSummSt) < Double.Epsilon)
            {
                cell.TextColor = ColorUtils.ConvertColorToHex(Color.Black);
                cell.BackColor = ColorUtils.ConvertColorToHex(Color.Pink);
            }
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8CF6A197-2656-489D-AFDF-A8B6D39577F1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.SaleSummSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "544ca223-1a80-49e3-9e0b-a223f1b4091f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.ProfitInSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d385f052-dbe4-4b63-ac04-7f93f3d583f4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.ProfitOutSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ca711fda-01ce-41bb-8d2b-d6899118d816";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.TotalProfitSt);
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ca711fda-01ce-41bb-8d2b-d6899118d816";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(dto.TotalProfitSt);
            row.Cells.Add(cell);

            // The buyer's name is placed as is, without formatting.
            cell = new TableCellDto();
            cell.ColumnId = "19d93b1b-101b-4d35-a4b8-4194772f4f0e";
            cell.CellType = TableCellTypes.Text;
            cell.Value = dto.RealisationClientFio;
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "bcd3065d-0261-41ec-9870-6c31da37bf7c";
            cell.CellType = TableCellTypes.Text;
            // The month count is turned into a string and then passed through FormatSumm like the
            // money values.
            cell.Value = CommonTools.FormatSumm(dto.LeasingAvansesCountMonth.ToString());
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "105febb1-1900-4cdd-ae5b-4379ebf72cee";
            cell.CellType = TableCellTypes.Text;
            // The act date is shown only when it is later than DateTime2.MinSystemDate; a date at
            // or before that bound gives an empty cell.
            cell.Value = dto.LeasingActDate > DateTime2.MinSystemDate ? dto.LeasingActDate.ToString(Config.DefaultDateFormat) : "";
            row.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3175e31a-86df-4a01-b20d-3d6a3dc1c957";
            cell.CellType = TableCellTypes.Text;
            // The financing amount is converted to a string before FormatSumm, the same way as the
            // month count above.
            cell.Value = CommonTools.FormatSumm(dto.LeasingAmountOfFinancing.ToString());
            row.Cells.Add(cell);

            // The common trailing cells are appended last, which overwrites userFlags with this
            // call's value.
            TableRowDto tableRow_2 = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);

            row.Cells.AddRange(tableRow_2.Cells);

            #endregion Конструируем ответ

            // The finished row holds the leading common cells, the salon cells in the order built
            // above, and the trailing common cells.
            return row;
        }

        #endregion GetColumns
    }
}
