/*
 * Builds the filter panel, the column set and the per-contract table rows for a list of leasing
 * contracts, on top of a common contracts factory base. GetFilter starts from the base filter and
 * appends this list's own fields in display order. GetColumns puts this list's columns between the
 * base's first and last common column sets. RenderTableRow follows the same three-part order and
 * ties each cell to its column by the same GUID string. A column id changed in one method has to
 * be changed in the other, and in DefaultSortColumn, for cells and sorting to stay in step.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;

using OBBELOR.Libs;

using static RennoLio.Config;
using static RennoLio.Dogovor;

using Tortalor.Aquilon2.Core;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Utils;

using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;

#endregion

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Overrides the filter, column, row and default-sort members of CommonContractsBaseFactory and
    /// builds all three outputs from base-class helpers plus literal field and column definitions.
    /// </summary>
    public class PlainLeasingContractsDtoFactory : CommonContractsBaseFactory
    {
        #region Methods

        /// <summary>
        /// Gets the base filter, then adds fields to its PrimaryFields in a fixed order and returns
        /// that same instance. currentValues, currentFilials and currentCompanies are only passed
        /// on to the base and to helper builders; this method does not read them itself.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // Fields added below are appended after whatever the base call has already put into
            // PrimaryFields, so base fields stay at the front of the panel.
            var filterDto = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both variables are scratch references. Each one is pointed at a new FilterFieldDto
            // or helper result before it is added, so every added entry is a distinct object.
            FilterFieldDto field1      = null;
            FilterFieldDto subField1 = null;

            // Список фильтров
            field1 = this.GetUserFilialsField("ddlFilials", currentFilials, currentValues, true, false, false);
            // The filial selector is the first field this method adds, followed by the company
            // combo.
            filterDto.PrimaryFields.Add(field1);

            field1 = this.GetCompanyComboBox("ddlCompany", "Компания", currentCompanies);
            filterDto.PrimaryFields.Add(field1);

            // Даты открытия
            field1                  = new FilterFieldDto();
            // A group field has no FieldType of its own. It only holds the "from" and "to" date
            // inputs in SubItems.
            field1.FieldTitle       = "Дата открытия";
            // The group id is "subField-" followed by its child ids in order: here dateOpenBegin,
            // then dateOpenEnd.
            field1.FieldId          = "subField-dateOpenBegin-dateOpenEnd";
            // SubItems has to exist before children are added. The group is added to PrimaryFields
            // before it is filled, which still works because the list stores the same object
            // reference.
            field1.SubItems         = new List<FilterFieldDto>();
            filterDto.PrimaryFields.Add(field1);

            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "с";
            subField1.FieldId       = "dateOpenBegin";
            // Every sub-field in this method is created with Disabled set to true, while the
            // top-level fields built here leave Disabled unset.
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.Date;
            // An empty default leaves the date input blank, so no date limit is preset.
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);
            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "по";
            subField1.FieldId       = "dateOpenEnd";
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.Date;
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);

            // Даты оплат
            field1                  = new FilterFieldDto();
            field1.FieldTitle       = "Дата оплаты";
            // Same two-date layout as the open-date group, with ids datePaymentBegin and
            // datePaymentEnd inside the group id.
            field1.FieldId          = "subField-datePaymentBegin-datePaymentEnd";
            field1.SubItems         = new List<FilterFieldDto>();
            filterDto.PrimaryFields.Add(field1);

            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "с";
            subField1.FieldId       = "datePaymentBegin";
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.Date;
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);
            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "по";
            subField1.FieldId       = "datePaymentEnd";
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.Date;
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);

            // Пакет документов
            field1 = GetContractDocTypeCombo("ddlCurrentContractsType", "Пакет документов", false, false);
            // The contract document package selector comes from the base helper. Its two boolean
            // arguments are passed as false.
            filterDto.PrimaryFields.Add(field1);

            // Просрочка по оплате
            field1                  = new FilterFieldDto();
            field1.FieldTitle       = "Просрочка по оплате";
            // This group holds three children in this order: the overdue checkbox, the "from" days
            // box and the "to days" box. The group id lists all three.
            field1.FieldId          = "subField-chbIsOverdueContracts-txtOverdueDaysFrom-txtOverdueDaysTo";
            field1.SubItems         = new List<FilterFieldDto>();
            filterDto.PrimaryFields.Add(field1);

            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "";
            // The checkbox has an empty title, so the group title serves as its label.
            subField1.FieldId       = "chbIsOverdueContracts";
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.CheckBox;
            // "0" is the unchecked default string. The monitoring checkbox below uses the same
            // value.
            subField1.DefaultValue  = "0";
            field1.SubItems.Add(subField1);
            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "от";
            subField1.FieldId       = "txtOverdueDaysFrom";
            subField1.Disabled      = true;
            // Day bounds are free text fields. This method does no number parsing or range
            // checking, and either bound may be left empty.
            subField1.FieldType     = FilterFieldTypes.Text;
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);
            subField1               = new FilterFieldDto();
            subField1.FieldTitle    = "до дней";
            subField1.FieldId       = "txtOverdueDaysTo";
            subField1.Disabled      = true;
            subField1.FieldType     = FilterFieldTypes.Text;
            subField1.DefaultValue  = "";
            field1.SubItems.Add(subField1);

            // Мониторинг
            field1                  = new FilterFieldDto();
            // The monitoring checkbox and the "changes since" date are two standalone top-level
            // fields, not a SubItems group.
            field1.FieldTitle       = "События мониторинга";
            field1.FieldType        = FilterFieldTypes.CheckBox;
            field1.FieldId          = "chbCircleCheckFlag";
            field1.DefaultValue     = "0";
            filterDto.PrimaryFields.Add(field1);

            field1                  = new FilterFieldDto();
            field1.FieldTitle       = "Изменения с даты";
            field1.FieldType        = FilterFieldTypes.Date;
            // Empty default means no start date for monitoring changes is preset.
            field1.FieldId          = "dateCircleCheckFrom";
            field1.DefaultValue     = "";
            filterDto.PrimaryFields.Add(field1);

            // Юр. статус
            field1 = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Contract, currentValues);
            // Legal status and loyalty level selectors are built for BaseObjectTypes.Contract. The
            // flag and employee selectors below pass BaseObjectTypes.UserProxy instead.
            filterDto.PrimaryFields.Add(field1);
            field1 = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Contract, currentValues);
            filterDto.PrimaryFields.Add(field1);

            // Флаги
            field1 = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.UserProxy, currentValues, false);
            // The same helper builds both flag selectors. The include list (ddlFlags) passes false
            // as the last argument and the excluding list (ctrlExcludingFlags) passes true.
            filterDto.PrimaryFields.Add(field1);
            field1 = GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", BaseObjectTypes.UserProxy, currentValues, true);
            filterDto.PrimaryFields.Add(field1);

            // Сотрудники ответственные за договор
            field1 = GetUserMultySelect("ddlUsers", "Сотрудник", BaseObjectTypes.UserProxy, currentValues);
            // The employee multi-select receives currentValues like the other multi-selects, while
            // the employee-type combo that follows is built without it.
            filterDto.PrimaryFields.Add(field1);

            // Роли ответственных
            field1 = GetUserTypesCombo("ddlUserType", "Тип сотрудника");
            filterDto.PrimaryFields.Add(field1);

            // Дебиторка
            field1                  = new FilterFieldDto();
            // Debt bounds are two plain text fields, txtBalanceStart and txtBalanceEnd. They are
            // not grouped, and nothing here checks that start is below end.
            field1.FieldTitle       = "Долг от";
            field1.FieldType        = FilterFieldTypes.Text;
            field1.FieldId          = "txtBalanceStart";
            field1.DefaultValue     = "";
            filterDto.PrimaryFields.Add(field1);

            field1                  = new FilterFieldDto();
            field1.FieldTitle       = "Долг до";
            field1.FieldType        = FilterFieldTypes.Text;
            field1.FieldId          = "txtBalanceEnd";
            field1.DefaultValue     = "";
            filterDto.PrimaryFields.Add(field1);

            // The returned object is the one from base.GetFilter, now extended with the fields
            // above.
            return filterDto;
        }

        /// <summary>
        /// Builds the column list in three blocks: the base's first common columns, then this
        /// list's own columns, then the base's last common columns. RenderTableRow adds cells in
        /// the same three blocks.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // A fresh list is built on every call, so callers may change the result without
            // affecting later calls.
            var columns = new List<ColumnSettings>();

            // Основные колонки
            var commonColumns = GetFirstCommonSettings();
            columns.AddRange(commonColumns);

            // Each entry passes an id string, a title, a width, a boolean and a key string. Ids
            // must match the ColumnId values set in RenderTableRow. Keys are property names,
            // numeric strings or empty, and (-3L).ToString() and (-4L).ToString() produce "-3" and
            // "-4". Entries with IsUsage = false have that flag cleared explicitly; the rest keep
            // the ColumnSettings default.
            columns.AddRange(
                new List<ColumnSettings>
                {
                    new ColumnSettings("CB77E5B3-BBA0-4ABD-B184-827DAB1E89ED", "Филиал", 120, false, "52") { IsUsage = false },
                    new ColumnSettings("2928AC43-ED0A-4459-BD28-7CC6EABD894A", "Номер", 120, true, "133"),
                    new ColumnSettings("AD000FB1-29A6-4B7F-AA4B-E7A109A1861D", "Обратная связь", 140, false, "feedBackReminderTime") { IsUsage = false },
                    new ColumnSettings("8e24a393-5b5b-4049-bfa8-755a8c5d6a08", "Код", 80, false, ""),
                    new ColumnSettings("EC712B69-618C-427F-8A11-6BF2662CBC0F", "Пакет документов", 140, true, (-3L).ToString()),
                    new ColumnSettings("66B90649-C5F5-4A9E-919F-F13B950368A5", "Открыт", 100, true, (-4L).ToString()),
                    new ColumnSettings("680EEB11-8D85-438B-9C39-B71C3C5125EE", "Оплата", 100, true, "PaymentDateSt"),
                    new ColumnSettings("D342CC31-A85E-42FC-B6F6-944620E12F35", "До оплаты", 100, true, "DaysToPaymentSt"),
                    new ColumnSettings("F8659BBE-05BD-484E-A7FA-0521434129DB", "Тариф", 150, true, ""),
                    new ColumnSettings("c034f757-c31f-4bf0-a7e5-a1216001ba16", "ПДП", 70, true, "FullCloseMinMonth") { IsUsage = false },
                    new ColumnSettings("fc1a7cdc-1c9e-429a-b527-f9650ff16c43", "Дней", 70, true, "CountOpenedDaysSt") { IsUsage = false },
                    new ColumnSettings("C4FFF40D-0FB0-44F2-835E-736093C39495", "Клиент", 250, true, "fullClientFIO"),
                    new ColumnSettings("6B23E8AC-16C3-4794-A371-3981143EE159", "Телефон", 110, false, "") { IsUsage = false },
                    new ColumnSettings("7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0", "Займ", 70, true, "OriginalContractSumSt"),
                    new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332", "Инвест.Сумма", 70, true, "InvestedSumm") { IsUsage = false },
                    new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9", "Оценка", 70, true, "CollateralAssessedCost") { IsUsage = false },
                    new ColumnSettings("4f852b52-f53c-4bd6-a65e-9e0cee351d0b", "Проценты", 70, true, "OriginalPercentSumSt") { IsUsage = false },
                    new ColumnSettings("bb4678b9-c179-41e0-9e45-2bb6385d3255", "Нач.Всего", 90, true, "CurrentToPaymentTotalSumSt") { IsUsage = false },
                    new ColumnSettings("2ab691c7-4b72-4d06-a342-99c95a19059a", "Нач.Т+П", 90, true, "CurrentToPaymentBaseAndPercentSumSt") { IsUsage = false },
                    new ColumnSettings("9c9f59cb-c005-4c8d-999d-0b1d79f881f0", "Нач.Тело", 90, true, "CurrentToPaymentBaseSumSt") { IsUsage = false },
                    new ColumnSettings("2686362e-14ce-4415-99b8-c402b9d19860", "Нач.Проценты", 90, true, "CurrentToPaymentPercentSumSt") { IsUsage = false },
                    new ColumnSettings("b77fd477-79b5-4f30-8798-208360ea1f05", "Нач.Пени", 90, true, "CurrentToPaymentPenySumSt") { IsUsage = false },
                    new ColumnSettings("783df20d-517b-47e1-a211-9ee404fe5a58", "Нач.ДП", 90, true, "CurrentToPaymentAdditionalServicesSumSt") { IsUsage = false },
                    new ColumnSettings("586704ac-e596-4abe-825a-71e3cd8959b9", "Сальдо", 70, true, "BalanceBaseSumSt"),
                    new ColumnSettings("d60d4dfc-a481-4836-bc8d-a383a5abf06a", "Баланс", 70, true, "TotalBalanceSumSt"),
                    new ColumnSettings("b1d80f42-3cf3-4ff9-8013-b7f90956acd2", "Закрытие", 70, true, "TotalCloseSumSt") { IsUsage = false },
                    new ColumnSettings("14286c35-a92c-4736-bb29-ae5d16805a67", "Долг", 70, true, "OperationBalanceSumSt"),
                    new ColumnSettings("3c243606-ab69-466a-8082-82f9440ccd4c", "Долг.Оплата", 90, true, "CurrentCalculationsDebitSumSt") { IsUsage = false },
                    new ColumnSettings("8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2", "Долг.Начислен", 90, true, "DebitTotalSumSt") { IsUsage = false },
                    new ColumnSettings("30f7d434-bae1-46ae-8f3e-453f5564dd31", "Долг.Н.Тело", 90, true, "DebitBaseSumSt") { IsUsage = false },
                    new ColumnSettings("f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d", "Долг.Н.Проценты", 90, true, "DebitPercentSumSt") { IsUsage = false },
                    new ColumnSettings("886bf30d-b884-4523-be0c-b9ecb7e00bb7", "Долг.Н.Пени", 90, true, "DebitPenySumSt") { IsUsage = false },
                    new ColumnSettings("67b96d0b-4b46-417d-9f41-f561a76547f1", "Долг.Н.Услуги", 90, true, "DebitAdditionalServicesSumSt") { IsUsage = false },
                    new ColumnSettings("56377127-39c7-4dd0-abd4-1692cafa8e5d", "Тело.О", 70, true, "PaydBaseSumSt") { IsUsage = false },
                    new ColumnSettings("0144bc94-fd13-4ec6-bd64-fad6587916a5", "Проценты.О", 70, true, "PaydPercentSumSt") { IsUsage = false },
                    new ColumnSettings("d9344c60-68eb-46ed-9724-be52b0238a5d", "Пени.О", 70, true, "PaydPenySumSt") { IsUsage = false },
                    new ColumnSettings("9eeca953-95dd-4e5f-877b-74ea7a899ca5", "Штрафы.О", 70, true, "PaydFineSumSt") { IsUsage = false },
                    new ColumnSettings("2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d", "Услуги.О", 70, true, "PaydAddServicesSumSt") { IsUsage = false },
                    new ColumnSettings("e08810bb-374f-4bab-a1b7-ccdd109c4c5f", "Всего.О", 70, true, "PaydTotalSumSt") { IsUsage = false },
                    new ColumnSettings("efd4d6a0-d0a2-4ea4-836c-097558843357", "Доход", 70, true, "ProfitInSt") { IsUsage = false },
                    new ColumnSettings("8a7be655-ec4d-44dd-a38c-5eea1751096f", "Расход", 70, true, "ProfitOutSt") { IsUsage = false },
                    new ColumnSettings("391775d5-18f1-4152-b035-12a1e449705d", "Прибыль", 70, true, "TotalProfitSt") { IsUsage = false },
                    new ColumnSettings("ca849c12-5ed9-4a86-952e-7d7d4d96e97d", "ПЛ.ДКП.Цена покупки", 70, true, "LeasingDKPSum") { IsUsage = false },
                    new ColumnSettings("c88830f0-c27d-4ac5-9890-81e792cb2f83", "ПЛ.Аванс", 70, true, "LeasingAvansesSum") { IsUsage = false },
                    new ColumnSettings("45fc3f9a-8647-4ab3-a705-987d89977343", "ПЛ.Первый платеж по авансу", 70, true, "LeasingAvansesFirstPay") { IsUsage = false },
                    new ColumnSettings("52bbe87b-9ea9-4a78-96bb-b7d07a6dcc82", "ПЛ.Сформированная стоимость", 70, true, "LeasingDkpFormedSum") { IsUsage = false },
                    new ColumnSettings("29f2830c-a36e-4253-a44e-97d591f4a08b", "ПЛ.Рынок", 70, true, "LeasingMarketSum") { IsUsage = false },
                    new ColumnSettings("19d93b1b-101b-4d35-a4b8-4194772f4f0e", "Покупатель предмета залога", 250, true, "RealisationClientFio") { IsUsage = false },
                });

            // Дополнительные колонки
            var additionalColumns = GetLastCommonSettings();
            // Base-supplied trailing columns go last, matching the cells RenderTableRow takes from
            // RenderCommonTableRowLast.
            columns.AddRange(additionalColumns);

            // The returned list holds 48 columns from this class, between the two base-provided
            // sets.
            return columns;
        }

        /// <summary>
        /// Turns one contract into a table row. It converts obj to a module DTO, then appends
        /// cells: first the base's leading cells, then one cell per own column in the GetColumns
        /// order, then the base's trailing cells. Every own cell is Text-typed and carries its
        /// column's GUID.
        /// </summary>
        public override DRADELIN.Base.Modules.DtoFactory.Classes.TableRowDto RenderTableRow(User currentUser, DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The as-cast yields null when obj is not a DogovorInfo. That result goes straight to
            // the helper on the next line.
            var dogovorInfo = obj as DogovorInfo;
            // All later values come from this module DTO, not from obj, except for the two
            // base-row calls, which receive obj itself.
            var contractModel = XLContractModuleHelper.ToModuleDto(dogovorInfo);

            // The row id and title are the contract's base object id and name. Cells starts empty
            // and is filled in column order below.
            var objInformation = new TableRowDto
            {
                Id = contractModel.BaseObjectId,
                Title = contractModel.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            // userFlags is assigned here and assigned again by RenderCommonTableRowLast at the
            // end. The caller receives the value from that second call.
            var ownerInformation = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);

            // Only the Cells of the base row are copied. Its id and title are not used.
            objInformation.Cells.AddRange(ownerInformation.Cells);

            // A single variable is reused, but each column gets a new TableCellDto, so no cell
            // object is shared between columns.
            TableCellDto cell = null;

            // Филиал
            cell = new TableCellDto();
            // This id must equal the "Филиал" id in GetColumns for the cell to land in that
            // column.
            cell.ColumnId = "CB77E5B3-BBA0-4ABD-B184-827DAB1E89ED";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.Filial.Title;
            objInformation.Cells.Add(cell);

            // Номер
            cell = new TableCellDto();
            cell.ColumnId = "2928AC43-ED0A-4459-BD28-7CC6EABD894A";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.StringNumber;
            objInformation.Cells.Add(cell);

            // Обратная связь
            cell = new TableCellDto();
            cell.ColumnId = "AD000FB1-29A6-4B7F-AA4B-E7A109A1861D";
            cell.CellType = TableCellTypes.Text;
            // The reminder text appears only when the stored time is after MinSystemDate, converts
            // to local time before MaxSystemDate, and is not MaxSystemDate itself. Otherwise the
            // cell is empty. For example, a reminder set to MaxSystemDate renders "".
            cell.Value = contractModel.FeedBackReminderTime > DateTime2.MinSystemDate && contractModel.FeedBackReminderTime.ToLocalTime() < DateTime2.MaxSystemDate && contractModel.FeedBackReminderTime != DateTime2.MaxSystemDate ? CommonTools.GetSmartTimeString(contractModel.FeedBackReminderTime.ToLocalTime()) : "";
            // Uses the same condition as the value. When a reminder is shown, the cell is
            // Aquamarine if the stored time is later than DateTime.UtcNow and Yellow otherwise.
            // Reminders that are not shown get SystemColors.Window. Example: a reminder one hour
            // ahead gives Aquamarine, one hour past gives Yellow. Both condition copies must
            // change together.
            cell.BackColor = ColorUtils.ConvertColorToHex(contractModel.FeedBackReminderTime > DateTime2.MinSystemDate && contractModel.FeedBackReminderTime.ToLocalTime() < DateTime2.MaxSystemDate && contractModel.FeedBackReminderTime != DateTime2.MaxSystemDate ? (contractModel.FeedBackReminderTime > DateTime.UtcNow ? Color.Aquamarine : Color.Yellow) : SystemColors.Window);
            objInformation.Cells.Add(cell);

            // Код
            cell = new TableCellDto();
            cell.ColumnId = "8e24a393-5b5b-4049-bfa8-755a8c5d6a08";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.InternalCode;
            objInformation.Cells.Add(cell);

            // Пакет документов
            cell = new TableCellDto();
            cell.ColumnId = "EC712B69-618C-427F-8A11-6BF2662CBC0F";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.PackTitle;
            objInformation.Cells.Add(cell);

            // Открыт
            cell = new TableCellDto();
            cell.ColumnId = "66B90649-C5F5-4A9E-919F-F13B950368A5";
            cell.CellType = TableCellTypes.Text;
            // The creation date uses Base.Config.DefaultDateFormat, the same format as the payment
            // date below.
            cell.Value = contractModel.CreationDate.ToString(Base.Config.DefaultDateFormat);
            objInformation.Cells.Add(cell);

            // Оплата
            cell = new TableCellDto();
            cell.ColumnId = "680EEB11-8D85-438B-9C39-B71C3C5125EE";
            cell.CellType = TableCellTypes.Text;
            // MinSystemDate is treated as "no payment date" and renders as an empty cell instead
            // of a formatted date.
            cell.Value = contractModel.PaymentDateSt == DateTime2.MinSystemDate ? "" : contractModel.PaymentDateSt.ToString(Base.Config.DefaultDateFormat);
            objInformation.Cells.Add(cell);

            // До оплаты
            cell = new TableCellDto();
            cell.ColumnId = "D342CC31-A85E-42FC-B6F6-944620E12F35";
            cell.CellType = TableCellTypes.Text;
            // Outside a ban period the text is the day count, a space, and the word from
            // GetDaysCountString, e.g. 5 followed by that helper's wording for 5. During a ban
            // period the text is empty.
            cell.Value = !contractModel.IsBanPeriod ? (contractModel.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(contractModel.DaysToPaymentSt)) : "";
            // Custom colors are on only when the setting is exactly the string "1". The color is
            // based on DaysToPaymentSt even when the ban period has left the text empty.
            if (InterafaceSettings.EnableCustomDayColors == "1")
            {
                cell.BackColor = ColorUtils.ConvertColorToHex(InterafaceSettings.GetDayColor(contractModel.DaysToPaymentSt));
            }
            objInformation.Cells.Add(cell);

            // Тариф
            cell = new TableCellDto();
            cell.ColumnId = "F8659BBE-05BD-484E-A7FA-0521434129DB";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.TarifTitleSt;
            objInformation.Cells.Add(cell);

            // ПДП
            cell = new TableCellDto();
            cell.ColumnId = "c034f757-c31f-4bf0-a7e5-a1216001ba16";
            cell.CellType = TableCellTypes.Text;
            // The numeric value is written with plain ToString, not FormatSumm, as is the
            // opened-days count below.
            cell.Value = contractModel.FullCloseMinMonth.ToString();
            objInformation.Cells.Add(cell);

            // Дней
            cell = new TableCellDto();
            cell.ColumnId = "fc1a7cdc-1c9e-429a-b527-f9650ff16c43";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.CountOpenedDaysSt.ToString();
            objInformation.Cells.Add(cell);

            // Клиент
            cell = new TableCellDto();
            cell.ColumnId = "C4FFF40D-0FB0-44F2-835E-736093C39495";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractModel.ClientFIO;
            objInformation.Cells.Add(cell);

            // Телефон
            cell = new TableCellDto();
            cell.ColumnId = "6B23E8AC-16C3-4794-A371-3981143EE159";
            cell.CellType = TableCellTypes.Text;
            // Phone display goes through RenderPhone with the caller's personal-data access level,
            // so the shown text depends on that level.
            cell.Value = RenderPhone(personalDataAccessLevel, contractModel.MainPhone);
            objInformation.Cells.Add(cell);

            // Займ
            cell = new TableCellDto();
            cell.ColumnId = "7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0";
            cell.CellType = TableCellTypes.Text;
            // Every money column from here on is formatted by CommonTools.FormatSumm, so all sums
            // in the row share one format.
            cell.Value = CommonTools.FormatSumm(contractModel.OriginalContractSumSt);
            objInformation.Cells.Add(cell);

            // Инвест.Сумма
            cell = new TableCellDto();
            cell.ColumnId = "E1AD7D90-9A82-429C-858E-BD7EEEEF0332";
            cell.CellType = TableCellTypes.Text;
            // The invested, assessed, percent, accrued, debt and paid sum cells all follow this
            // pattern: the GUID from GetColumns plus FormatSumm of one DTO property.
            cell.Value = CommonTools.FormatSumm(contractModel.InvestedSumm);
            objInformation.Cells.Add(cell);

            // Оценка
            cell = new TableCellDto();
            cell.ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CollateralAssessedCost);
            objInformation.Cells.Add(cell);

            // Проценты
            cell = new TableCellDto();
            cell.ColumnId = "4f852b52-f53c-4bd6-a65e-9e0cee351d0b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.OriginalPercentSumSt);
            objInformation.Cells.Add(cell);

            // Нач.Всего
            cell = new TableCellDto();
            cell.ColumnId = "bb4678b9-c179-41e0-9e45-2bb6385d3255";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentTotalSumSt);
            objInformation.Cells.Add(cell);

            // Нач.Т+П
            cell = new TableCellDto();
            cell.ColumnId = "2ab691c7-4b72-4d06-a342-99c95a19059a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentBaseAndPercentSumSt);
            objInformation.Cells.Add(cell);

            // Нач.Тело
            cell = new TableCellDto();
            cell.ColumnId = "9c9f59cb-c005-4c8d-999d-0b1d79f881f0";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentBaseSumSt);
            objInformation.Cells.Add(cell);

            // Нач.Проценты
            cell = new TableCellDto();
            cell.ColumnId = "2686362e-14ce-4415-99b8-c402b9d19860";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentPercentSumSt);
            objInformation.Cells.Add(cell);

            // Нач.Пени
            cell = new TableCellDto();
            cell.ColumnId = "b77fd477-79b5-4f30-8798-208360ea1f05";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentPenySumSt);
            objInformation.Cells.Add(cell);

            // Нач.Услуги
            cell = new TableCellDto();
            cell.ColumnId = "783df20d-517b-47e1-a211-9ee404fe5a58";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentToPaymentAdditionalServicesSumSt);
            objInformation.Cells.Add(cell);

            // Сальдо
            cell = new TableCellDto();
            cell.ColumnId = "586704ac-e596-4abe-825a-71e3cd8959b9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.BalanceBaseSumSt);
            objInformation.Cells.Add(cell);

            // Баланс
            cell = new TableCellDto();
            cell.ColumnId = "d60d4dfc-a481-4836-bc8d-a383a5abf06a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.TotalBalanceSumSt);
            objInformation.Cells.Add(cell);

            // Закрытие
            cell = new TableCellDto();
            cell.ColumnId = "b1d80f42-3cf3-4ff9-8013-b7f90956acd2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.TotalCloseSumSt);
            objInformation.Cells.Add(cell);

            // Долг
            cell = new TableCellDto();
            cell.ColumnId = "14286c35-a92c-4736-bb29-ae5d16805a67";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.OperationBalanceSumSt);
            objInformation.Cells.Add(cell);

            // Долг.Оплата
            cell = new TableCellDto();
            cell.ColumnId = "3c243606-ab69-466a-8082-82f9440ccd4c";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.CurrentCalculationsDebitSumSt);
            objInformation.Cells.Add(cell);

            // Долг.Начислен
            cell = new TableCellDto();
            cell.ColumnId = "8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.DebitTotalSumSt);
            objInformation.Cells.Add(cell);

            // Долг.Н.Тело
            cell = new TableCellDto();
            cell.ColumnId = "30f7d434-bae1-46ae-8f3e-453f5564dd31";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.DebitBaseSumSt);
            objInformation.Cells.Add(cell);

            // Долг.Н.Проценты
            cell = new TableCellDto();
            cell.ColumnId = "f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.DebitPercentSumSt);
            objInformation.Cells.Add(cell);

            // Долг.Н.Пени
            cell = new TableCellDto();
            cell.ColumnId = "886bf30d-b884-4523-be0c-b9ecb7e00bb7";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.DebitPenySumSt);
            objInformation.Cells.Add(cell);

            // Долг.Н.Услуги
            cell = new TableCellDto();
            cell.ColumnId = "67b96d0b-4b46-417d-9f41-f561a76547f1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.DebitAdditionalServicesSumSt);
            objInformation.Cells.Add(cell);

            // Тело.О
            cell = new TableCellDto();
            cell.ColumnId = "56377127-39c7-4dd0-abd4-1692cafa8e5d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydBaseSumSt);
            objInformation.Cells.Add(cell);

            // Проценты.О
            cell = new TableCellDto();
            cell.ColumnId = "0144bc94-fd13-4ec6-bd64-fad6587916a5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydPercentSumSt);
            objInformation.Cells.Add(cell);

            // Пени.О
            cell = new TableCellDto();
            cell.ColumnId = "d9344c60-68eb-46ed-9724-be52b0238a5d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydPenySumSt);
            objInformation.Cells.Add(cell);

            // Штрафы.О
            cell = new TableCellDto();
            cell.ColumnId = "9eeca953-95dd-4e5f-877b-74ea7a899ca5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydFineSumSt);
            objInformation.Cells.Add(cell);

            // Услуги.О
            cell = new TableCellDto();
            cell.ColumnId = "2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydAddServicesSumSt);
            objInformation.Cells.Add(cell);

            // Всего.О
            cell = new TableCellDto();
            cell.ColumnId = "e08810bb-374f-4bab-a1b7-ccdd109c4c5f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.PaydTotalSumSt);
            objInformation.Cells.Add(cell);

            // Доход
            cell = new TableCellDto();
            cell.ColumnId = "efd4d6a0-d0a2-4ea4-836c-097558843357";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.ProfitInSt);
            objInformation.Cells.Add(cell);

            // Расход
            cell = new TableCellDto();
            cell.ColumnId = "8a7be655-ec4d-44dd-a38c-5eea1751096f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.ProfitOutSt);
            objInformation.Cells.Add(cell);

            // Прибыль
            cell = new TableCellDto();
            cell.ColumnId = "391775d5-18f1-4152-b035-12a1e449705d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.TotalProfitSt);
            objInformation.Cells.Add(cell);

            // Цена покупки
            cell = new TableCellDto();
            cell.ColumnId = "ca849c12-5ed9-4a86-952e-7d7d4d96e97d";
            cell.CellType = TableCellTypes.Text;
            // The five leasing sum cells keep the same order as the "ПЛ." columns in GetColumns.
            cell.Value = CommonTools.FormatSumm(contractModel.LeasingDKPSum);
            objInformation.Cells.Add(cell);

            // Аванс
            cell = new TableCellDto();
            cell.ColumnId = "c88830f0-c27d-4ac5-9890-81e792cb2f83";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.LeasingAvansesSum);
            objInformation.Cells.Add(cell);

            // Первый платеж аванса
            cell = new TableCellDto();
            cell.ColumnId = "45fc3f9a-8647-4ab3-a705-987d89977343";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.LeasingAvansesFirstPay);
            objInformation.Cells.Add(cell);

            // Сформированная стоимость
            cell = new TableCellDto();
            cell.ColumnId = "52bbe87b-9ea9-4a78-96bb-b7d07a6dcc82";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.LeasingDkpFormedSum);
            objInformation.Cells.Add(cell);

            // Текущая рыночная цена
            cell = new TableCellDto();
            cell.ColumnId = "29f2830c-a36e-4253-a44e-97d591f4a08b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractModel.LeasingMarketSum);
            objInformation.Cells.Add(cell);

            // Покупатель предмета залога
            cell = new TableCellDto();
            cell.ColumnId = "19d93b1b-101b-4d35-a4b8-4194772f4f0e";
            cell.CellType = TableCellTypes.Text;
            // The buyer name is copied as is, without formatting, and is the last own cell,
            // matching the last own column.
            cell.Value = contractModel.RealisationClientFio;
            objInformation.Cells.Add(cell);

            // Trailing base cells are appended after all own cells, mirroring
            // GetLastCommonSettings at the end of GetColumns.
            var additionalInformation = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);
            objInformation.Cells.AddRange(additionalInformation.Cells);

            // The returned row holds the base leading cells, 48 own cells and the base trailing
            // cells, in the same order as GetColumns.
            return objInformation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Default sorting uses the "Открыт" column id from GetColumns. Changing that column's id
        /// there without changing it here leaves the default sort pointing at a column id that is
        /// not in the list.
        /// </summary>
        public override string DefaultSortColumn
        {
            get { return "66B90649-C5F5-4A9E-919F-F13B950368A5"; }
        }

        public override SortModes DefaultSortDirection
        {
            // Descending order puts contracts with the latest value in the default sort column
            // first.
            get { return SortModes.DESC; }
        }

        #endregion
    }
}
