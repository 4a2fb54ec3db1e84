/*
 * Builds the filter panel, the column layout and the table rows for a list of sold contracts, on
 * top of the shared contract-list factory it inherits from. GetFilter starts from the base filter
 * and appends this list's primary fields in a fixed order. GetColumns places this list's own
 * columns between the common first and last column sets. RenderTableRow fills cells in that same
 * order: common first cells, then this list's cells, then common last cells. The default sort is
 * by sale date, descending.
 */
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using static RennoLio.Dogovor;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;

namespace  DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Фабрика для DtoFactory для списка реализованных догоров
    /// </summary>
    public class SaledContractsDtoFactory : CommonContractsBaseFactory
    {
        #region Фильтр

        /// <summary>
        /// Возвращает Dto-обьект фильтров в списке
        /// </summary>
        /// <param name="currentValues">Дополнительные данные формы</param>
        /// <param name="currentFilials">Филиалы, доступные текущему пользователю</param>
        /// <param name="currentCompanies">Компании, доступные текущему пользователю</param>
        /// <returns>Массив обьектов, которые отображаются в фильтрах</returns>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Base.Filials.FilialSimpleDTO> currentFilials, List<Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter is built first, so every field added below comes after whatever the
            // base placed in PrimaryFields.
            FilterDto result = base.GetFilter(currentValues, currentFilials, currentCompanies);

            //Заполняем основные фильтры

            FilterFieldDto dtoUserFilialsCB = null;
            // dtoUserFilialsCB is reused to hold each top-level field in turn, and dtoTemp holds
            // each date sub-field. Reassigning either variable after an Add leaves the earlier
            // object in the list, because the list keeps its own reference.
            FilterFieldDto dtoTemp = null;

            //Филиалы
            dtoUserFilialsCB = GetUserFilialsField("ddlFilials", currentFilials, currentValues, true, false, false);
            // The order of the Add calls in this method is the order of the primary fields in the
            // filter.
            result.PrimaryFields.Add(dtoUserFilialsCB);

            //Компания
            dtoUserFilialsCB = GetCompanyComboBox("ddlCompany", "Компания", currentCompanies);
            result.PrimaryFields.Add(dtoUserFilialsCB);

            // A date range is a parent field with two children in SubItems. The parent's FieldId
            // joins "subField-" to both child ids with dashes. The parent is added to
            // PrimaryFields before its children are filled, which works because SubItems is the
            // same list object the parent holds.
            dtoUserFilialsCB = new FilterFieldDto();
            dtoUserFilialsCB.FieldTitle = "Дата открытия";
            dtoUserFilialsCB.FieldId = "subField-dateOpenBegin-dateOpenEnd";
            dtoUserFilialsCB.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(dtoUserFilialsCB);
            dtoTemp = new FilterFieldDto();
            dtoTemp.FieldTitle = "с";
            dtoTemp.FieldId = "dateOpenBegin";
            // Both bounds of the range start disabled and with an empty default value, so no
            // opening-date limit is set initially.
            dtoTemp.Disabled = true;
            dtoTemp.FieldType = FilterFieldTypes.Date;
            dtoTemp.DefaultValue = "";
            dtoUserFilialsCB.SubItems.Add(dtoTemp);
            dtoTemp = new FilterFieldDto();
            dtoTemp.FieldTitle = "по";
            dtoTemp.FieldId = "dateOpenEnd";
            dtoTemp.Disabled = true;
            dtoTemp.FieldType = FilterFieldTypes.Date;
            dtoTemp.DefaultValue = "";
            dtoUserFilialsCB.SubItems.Add(dtoTemp);

            // The same parent-and-two-children pattern as the opening date, built for the
            // sale-date range.
            dtoUserFilialsCB = new FilterFieldDto();
            dtoUserFilialsCB.FieldTitle = "Дата продажи";
            dtoUserFilialsCB.FieldId = "subField-dateSaleBegin-dateSaleEnd";
            dtoUserFilialsCB.SubItems = new List<FilterFieldDto>();
            result.PrimaryFields.Add(dtoUserFilialsCB);
            dtoTemp = new FilterFieldDto();
            dtoTemp.FieldTitle = "с";
            dtoTemp.FieldId = "dateSaleBegin";
            dtoTemp.Disabled = true;
            dtoTemp.FieldType = FilterFieldTypes.Date;
            dtoTemp.DefaultValue = "";
            dtoUserFilialsCB.SubItems.Add(dtoTemp);
            dtoTemp = new FilterFieldDto();
            dtoTemp.FieldTitle = "по";
            dtoTemp.FieldId = "dateSaleEnd";
            dtoTemp.Disabled = true;
            dtoTemp.FieldType = FilterFieldTypes.Date;
            dtoTemp.DefaultValue = "";
            dtoUserFilialsCB.SubItems.Add(dtoTemp);

            // These are combo boxes for contract type and document package. Their ids and titles
            // are passed straight to the inherited builders.
            dtoUserFilialsCB = GetContractTypeCombo("ddlContractType", "Тип договора");
            result.PrimaryFields.Add(dtoUserFilialsCB);
            dtoUserFilialsCB = GetContractDocTypeCombo("ddlContractDocType", "Пакет документов", true, true);
            result.PrimaryFields.Add(dtoUserFilialsCB);


            // The legal-status and loyalty-level selectors are built for the Client object type
            // and receive currentValues from the form.
            dtoUserFilialsCB = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            result.PrimaryFields.Add(dtoUserFilialsCB);

            dtoUserFilialsCB = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            result.PrimaryFields.Add(dtoUserFilialsCB);


            // The two flag selectors both target the Contract object type. They differ only in
            // their id and in the final boolean: false here, true for the excluding-flags field.
            dtoUserFilialsCB = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Contract, currentValues, false);
            result.PrimaryFields.Add(dtoUserFilialsCB);

            dtoUserFilialsCB = GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", BaseObjectTypes.Contract, currentValues, true);
            result.PrimaryFields.Add(dtoUserFilialsCB);


            return result;
        }

        #endregion

        #region Столбцы

        /// <summary>
        /// Возвращает столбец, по умолчанию, для сортировки
        /// </summary>
        public override string DefaultSortColumn
        {
            // The default sort uses the sale-date column, and it is paired with the descending
            // direction below.
            get { return ColumnIds.SaledDateSt; }
        }

        /// <summary>
        /// Возвращает режим, по умолчанию, для обратной сортировки
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            get
            {
                return SortModes.DESC;
            }
        }

        /// <summary>
        /// Column order here must match the cell order in RenderTableRow, because each row is built
        /// as common-first cells, this list's cells, then common-last cells.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            List<ColumnSettings> result = new List<ColumnSettings>();

            result.AddRange(GetFirstCommonSettings());

            // Each ColumnSettings takes a column id, a header, a width, a boolean and a string
            // key. Columns with IsUsage = false still have a cell filled in every row. The key
            // does not always equal the id. For example, ProfitRSt uses "SaleProfitSt", ProfitDSt
            // uses "TotalProfitSt", and ClosedDatenSt uses the text of -4.
            result.AddRange(new List<ColumnSettings>()
                                {
                                    new ColumnSettings(ColumnIds.ClosedDatenSt, "Открыт", 100, true, (-4L).ToString())
                                    , new ColumnSettings(ColumnIds.FullClientFI, "Клиент", 250, true, "fullClientFIO")
                                    , new ColumnSettings(ColumnIds.MoveToRealisationDateSt, "В продаже", 100, true, "MoveToRealisationDateSt")   
                                    , new ColumnSettings(ColumnIds.SaledDateSt, "Продан", 100, true, "SaledDateSt")
                                    , new ColumnSettings(ColumnIds.BalanceBaseSumSt, "Сальдо", 70, true, "BalanceBaseSumSt")                                   
                                    , new ColumnSettings(ColumnIds.OriginalPercentSumSt, "Проценты", 70, true, "OriginalPercentSumSt") { IsUsage = false }
                                    , new ColumnSettings(ColumnIds.InSalonSumSt, "Вход", 70, true, "InSalonSumSt")
                                    , new ColumnSettings(ColumnIds.CollateralAssessedCost, "Оценка залога", 70, true, "CollateralAssessedCost") { IsUsage = false }
                                    , new ColumnSettings(ColumnIds.PreSaleSummSt, "Оценка", 70, true, "PreSaleSummSt") {IsUsage = false}
                                    , new ColumnSettings(ColumnIds.SaleSummSt, "Продано", 70, true, "SaleSummSt")
                                    , new ColumnSettings(ColumnIds.FactSaleProfitSt, "Доход", 70, true, "FactSaleProfitSt")
                                    , new ColumnSettings(ColumnIds.AutoExpensesSt, "Расходы.Р", 90, true, "AutoExpensesSt")
                                    , new ColumnSettings(ColumnIds.OtherExpensesSt, "Расходы.Д", 90, true, "OtherExpensesSt")
                                    , new ColumnSettings(ColumnIds.ProfitRSt, "Прибыль.Р", 90, true, "SaleProfitSt")
                                    , new ColumnSettings(ColumnIds.ProfitDSt, "Прибыль.Д", 90, true, "TotalProfitSt")
                                    , new ColumnSettings(ColumnIds.RealisationClientFio, "Покупатель предмета залога", 250, true, "RealisationClientFio") {IsUsage = false}
                                    , new ColumnSettings(ColumnIds.LeasingAvansesCountMonth, "ПЛ.Рассрочка.Мес", 120, true, "LeasingAvansesCountMonth") {IsUsage = false}
                                    , new ColumnSettings(ColumnIds.LeasingActDate, "ПЛ.Дата акта", 100, true, "LeasingActDate") {IsUsage = false}
                                    , new ColumnSettings(ColumnIds.LeasingAmountOfFinancing, "ПЛ.Сумма финансирования", 150, true, "LeasingAmountOfFinancing") {IsUsage = false}
                                });
            // The common tail columns are appended last, matching RenderCommonTableRowLast at the
            // end of RenderTableRow.
            result.AddRange(GetLastCommonSettings());

            return result;
        }

        /// <summary>
        /// Преобразует обьект договора в объект, который можно выводить в таблице
        /// </summary>
        /// <param name="currentUser">Текущий пользователь</param>
        /// <param name="personalDataAccessLevel">Настройки конкретной роли пользователя</param>
        /// <param name="obj">Договор</param>
        /// <param name="userFlags">Отдает флаги доступные пользователю</param>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<Base.Flags.FlagInfo> userFlags)
        {
            // obj is expected to be a DogovorInfo. With the as-cast, any other type becomes null
            // before it reaches ToModuleDto. Every cell value below comes from this converted dto
            // rather than from obj directly.
            var dto = XLContractModuleHelper.ToModuleDto(obj as DogovorInfo);

            // The row's Id and Title come from the converted dto. Cells starts empty and is filled
            // strictly in column order.
            TableRowDto result = new TableRowDto()
            {
                Id = dto.BaseObjectId,
                Title = dto.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            
            // userFlags is assigned here and again by RenderCommonTableRowLast. The second
            // assignment replaces this one, so the caller receives the flags from the last call.
            TableRowDto commonRow = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);
            result.Cells.AddRange(commonRow.Cells);

            TableCellDto dtoTemp = null;

            // The column headed "Открыт" uses the ClosedDatenSt id but is filled from the
            // contract's CreationDate.
            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.ClosedDatenSt;
            dtoTemp.CellType = TableCellTypes.Text;
            // All date cells in this method are formatted with Base.Config.DefaultDateFormat.
            dtoTemp.Value = dto.CreationDate.ToString(Base.Config.DefaultDateFormat);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.FullClientFI;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = dto.ClientFIO;
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.MoveToRealisationDateSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = dto.MoveToRealisationDateSt.ToString(Base.Config.DefaultDateFormat);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.SaledDateSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = dto.SaledDateSt.ToString(Base.Config.DefaultDateFormat);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.BalanceBaseSumSt;
            dtoTemp.CellType = TableCellTypes.Text;
            // Money values go through CommonTools.FormatSumm, so the cell holds display text
            // rather than a number.
            dtoTemp.Value = CommonTools.FormatSumm(dto.BalanceBaseSumSt);
            result.Cells.Add(dtoTemp);
            
            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.OriginalPercentSumSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.OriginalPercentSumSt);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.InSalonSumSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.InSalonSumSt);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.CollateralAssessedCost;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.CollateralAssessedCost);
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.PreSaleSummSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.PreSaleSummSt);
            // double.Epsilon is the smallest positive double, so only an exact zero (or negative
            // zero) passes this check. For example, a pre-sale estimate of 0.0 gets black text on
            // a pink background, while 0.01 is shown normally.
            if (Math.Abs(dto.PreSaleSummSt) < double.Epsilon)
            {
                dtoTemp.TextColor = ColorUtils.ConvertColorToHex(System.Drawing.Color.Black);
                dtoTemp.BackColor = ColorUtils.ConvertColorToHex(System.Drawing.Color.Pink);
            }
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.SaleSummSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.SaleSummSt);
            result.Cells.Add(dtoTemp);
            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.FactSaleProfitSt;
            dtoTemp.CellType = TableCellTypes.Text;
            // The column with the FactSaleProfitSt id, headed "Доход", is filled from SaleIncomeSt
            // rather than from a field of the same name.
            dtoTemp.Value = CommonTools.FormatSumm(dto.SaleIncomeSt);
            result.Cells.Add(dtoTemp);


            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.AutoExpensesSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.AutoExpensesSt);
            result.Cells.Add(dtoTemp);
            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.OtherExpensesSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.OtherExpensesSt);
            result.Cells.Add(dtoTemp);
            dtoTemp = new TableCellDto();
            // ProfitRSt is filled from SaleProfitSt and ProfitDSt from TotalProfitSt. These match
            // the string keys those columns declare in GetColumns.
            dtoTemp.ColumnId = ColumnIds.ProfitRSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.SaleProfitSt);
            result.Cells.Add(dtoTemp);
            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.ProfitDSt;
            dtoTemp.CellType = TableCellTypes.Text;
            dtoTemp.Value = CommonTools.FormatSumm(dto.TotalProfitSt);
            result.Cells.Add(dtoTemp);


            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.RealisationClientFio;
            dtoTemp.CellType = TableCellTypes.Text;
            // The buyer's name is placed as-is, with no formatting applied.
            dtoTemp.Value = dto.RealisationClientFio;
            result.Cells.Add(dtoTemp);


            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.LeasingAvansesCountMonth;
            dtoTemp.CellType = TableCellTypes.Text;
            // The month count is turned into a string first and then passed through FormatSumm,
            // the same as the money cells.
            dtoTemp.Value = CommonTools.FormatSumm(dto.LeasingAvansesCountMonth.ToString());
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.LeasingActDate;
            dtoTemp.CellType = TableCellTypes.Text;
            // Dates not later than DateTime2.MinSystemDate are shown as an empty string. For
            // example, a leasing act date equal to MinSystemDate renders blank, and a later date
            // renders in the default format.
            dtoTemp.Value = dto.LeasingActDate > DateTime2.MinSystemDate ? dto.LeasingActDate.ToString(Base.Config.DefaultDateFormat) : "";
            result.Cells.Add(dtoTemp);

            dtoTemp = new TableCellDto();
            dtoTemp.ColumnId = ColumnIds.LeasingAmountOfFinancing;
            dtoTemp.CellType = TableCellTypes.Text;
            // The financing amount is converted with ToString before FormatSumm, the same way as
            // the month count above.
            dtoTemp.Value = CommonTools.FormatSumm(dto.LeasingAmountOfFinancing.ToString());
            result.Cells.Add(dtoTemp);

            // The common tail cells are appended last, mirroring GetLastCommonSettings in
            // GetColumns.
            TableRowDto commonRowLast = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);
            result.Cells.AddRange(commonRowLast.Cells);

            // Between the two common blocks, the row holds 19 cells in the same order as the 19
            // list-specific columns in GetColumns. Adding or moving a column there needs the
            // matching cell here.
            return result;
        }
        #endregion
    }
}
