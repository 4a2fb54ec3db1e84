/*
 * Supplies the contract history list with everything it needs. It builds a view DTO for one
 * history item according to the requested view type, and extends the base filter with a date
 * range, a contract type combo and a state combo. It also defines the table columns with their
 * default sort, and renders each HistoryItem into a table row of text cells. The class holds no
 * state, so the methods can be called in any order and repeated freely. What ties them together
 * are the column id strings: the same id appears in DefaultSortColumn, in GetColumns and in
 * RenderTableRow, and these must be changed together.
 */
using OBBELOR.Libs;
using static RennoLio.Config;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using DRADELIN.Base;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using static DRADELIN.Base.Payments.Config;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Common.Contracts.ContractsHistory;
using DRADELIN.Common.Modules.Contracts;

namespace DRADELIN.Common.Modules.ContractHistory
{
    /// <summary>
    /// DTO-факторка договора для истории договоров
    /// </summary>
    public class ContractHistoryDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// Returns null for a null item and also for any view type other than Context, Primary or
        /// Lite, so callers must accept a null DTO.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
            DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile)
        {
            // A null item returns before any cast or switch, so the view type is never looked at
            // in that case; the caller gets the same null as for an unhandled view type.
            if (item == null)
            {
                return null;
            }

            // Starting at null is what makes every view type without a case below fall through to
            // a null result, because the switch has no default branch.
            BaseObjectViewDto dto = null;
            // The cast uses "as", so a non-HistoryItem item reaches the DTO constructors as null
            // rather than failing here.
            var hi = item as HistoryItem;

            // Each case passes the same pair, the cast item and the user profile, to a different
            // DTO type. The filter and customViewName are never passed on, so the DTO cannot vary
            // with them. Supporting another view type means adding a case here; otherwise the
            // caller gets null.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    dto = new ContextViewContractHistoryDto(hi, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    dto = new PrimaryContractHistoryDto(hi, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    dto = new LiteViewContractHistoryDto(hi, userProfile);
                    break;
            }
            return dto;
        }

        /// <summary>
        /// Adds three primary filter fields on top of those from the base filter: the history date
        /// range, the contract type and the contract state, in that order.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues,
                                            List<FilialSimpleDTO> currentFilials,
                                            List<DRADELIN.Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // The base filter comes first so these fields are appended after whatever primary
            // fields it already holds.
            var filterDto = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both locals are reassigned for each new field and sub-field. A field already added
            // to PrimaryFields or SubItems stays in that list by reference, so pointing the local
            // at a new object does not change fields that were added earlier.
            FilterFieldDto fieldDto;
            FilterFieldDto subFieldDto;

            //история
            fieldDto = new FilterFieldDto
            {
                FieldTitle = "История",
                FieldId = "subField-dateAccountBegin-dateAccountEnd",
                SubItems = new List<FilterFieldDto>()
            };
            // The parent field is added to the filter before its sub-items are filled; since the
            // same list object is referenced, the sub-items added afterwards still show up in the
            // filter.
            filterDto.PrimaryFields.Add(fieldDto);

            // Both date bounds start disabled with an empty default, so the date range is off
            // until enabled in the UI.
            subFieldDto = new FilterFieldDto { FieldTitle = "с", FieldId = "dateAccountBegin" };
            // currentValues is used only by the base filter call above. These sub-fields take
            // nothing from it here, so any value the user chose has to be applied outside this
            // method.
            subFieldDto.Disabled = true;
            // The Date type makes both bounds date inputs, and they carry no Values list; the
            // state field below uses Combobox with explicit Values instead.
            subFieldDto.FieldType = FilterFieldTypes.Date;
            subFieldDto.DefaultValue = "";
            // The order of the Add calls is the order of the sub-items: "с" (from) comes first and
            // "по" (to) second.
            fieldDto.SubItems.Add(subFieldDto);

            // The parent FieldId combines both sub-field ids joined by "subField-", which links it
            // to "dateAccountBegin" and "dateAccountEnd"; keep them in step if either id changes.
            subFieldDto = new FilterFieldDto { FieldTitle = "по", FieldId = "dateAccountEnd" };
            subFieldDto.Disabled = true;
            subFieldDto.FieldType = FilterFieldTypes.Date;
            subFieldDto.DefaultValue = "";
            // After this line the history field holds exactly two sub-items, the begin bound and
            // then the end bound, both of type Date.
            fieldDto.SubItems.Add(subFieldDto);
            
            //ddlContractType
            fieldDto = CommonContractsBaseFactory.GetContractTypeCombo("ddlContractType", "Тип договора");
            // Only the id ddlContractType and the title are fixed here. The values and the default
            // of this combo come from CommonContractsBaseFactory, so a change to the contract type
            // list is made in that helper rather than here.
            filterDto.PrimaryFields.Add(fieldDto);

            // состояние договора (неважно / открытые / реализация)
            fieldDto = new FilterFieldDto
            {
                FieldTitle = "Пакет документов",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlCurrentContractsState",
                Values = new List<FilterFieldValueDto>()
            };
            // The Value strings are what gets stored in the filter values, while Title is only
            // shown; code reading this filter compares against Value, so Value must not be edited
            // for display.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "не важно", Title = "Неважно" });
            // There are three options in all, and the order in which they are added is the order
            // in which they are listed in the combo.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "открытые", Title = "Открытие" });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "реализация", Title = "Реализация" });
            // The default must equal one of the Value strings above, here the first, so the filter
            // starts with no state restriction.
            fieldDto.DefaultValue = "не важно";
            // The values and the default are set before this Add, so the field is complete when it
            // joins the filter. Unlike the history field, nothing is changed after it has been
            // added.
            filterDto.PrimaryFields.Add(fieldDto);
            
            // The FilterDto returned is the same object the base class built, now with three more
            // primary fields at its end; everything else in it is as the base left it.
            return filterDto;
        }

        /// <summary>
        /// The default sort column id is the id of the "Дата записи" column below, and together
        /// with the descending direction the newest records come first; changing either id alone
        /// breaks the default sort.
        /// </summary>
        public override string DefaultSortColumn { get { return "DF5F52EA-7482-46BE-8E34-B5CFCE210F82"; } }
        public override SortModes DefaultSortDirection { get { return SortModes.DESC; } }
        /// <summary>
        /// Each column is keyed by its id string; RenderTableRow fills cells by the same ids, and
        /// stored table settings are likely tied to them, so ids must not change. Columns with
        /// IsUsage = false are defined but switched off by default.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            // A new list is built on each call, so a caller may change the returned settings
            // without affecting later calls. A field name can appear twice: "Филиал" and "Регион"
            // both name FilialRegionName, and "Займ" and "Оценка" both name OriginalContractSumSt.
            // The field name is therefore not a unique key; the id is. The ten custom attribute
            // titles are read from configuration on every call, so renamed titles take effect on
            // the next call.
            return new List<ColumnSettings>
                       {
                           new ColumnSettings("DF5F52EA-7482-46BE-8E34-B5CFCE210F82", "Дата записи", 120, true, "AccountDate"),
                           
                           new ColumnSettings("2E4E0173-5227-41B9-8958-02CA7A391F29", "Филиал", 120, false, "FilialRegionName") { IsUsage = false },
                           new ColumnSettings("E45F257B-6CED-41B3-96E2-8ABC236EADE6", "Регион", 120, false, "FilialRegionName") { IsUsage = false },
                           new ColumnSettings("A6885429-9246-4647-A201-3B73DCCC3664", "Компания", 120, false, "CompanyId") { IsUsage = false },

                           new ColumnSettings("39B5A5EB-5C5F-4EF3-B2A1-2F0F30DC16C3", "Код договора", 110, false, "ContractId"),
                           new ColumnSettings("7944B977-ABA2-4B91-B474-45F503DE3470", "Номер договора", 140, true, "ContractNumber"),
                           
                           new ColumnSettings("D9869B60-DA1E-42B1-85C9-80B0770F7379", "Пакет документов", 140, true, "PackTitle"),
                           new ColumnSettings("806F42DB-EA4F-406E-A421-391D856468B2", "Тип договора", 140, true, "FamilyCode"),
                           
                           new ColumnSettings("66B90649-C5F5-4A9E-919F-F13B950368A5", "Открыт", 100, true, "CreationDate"),
                           new ColumnSettings("680EEB11-8D85-438B-9C39-B71C3C5125EE", "Оплата", 100, true, "PaymentDateSt"),
                           new ColumnSettings("d1d13548-c3fb-4756-a1ed-97d1d18282c0", "До оплаты", 100, true, "DaysToPaymentSt"),
                           new ColumnSettings("28af8098-24c0-43e2-8a35-3bf33266a7e8", "График", 150, true, "PaymentGraphType") { IsUsage = false },
                           new ColumnSettings("14520a3e-9a94-4fac-b9fb-73c1979c8233", "Скидка", 70, true, "PercentDiscount") { IsUsage = false },
                           new ColumnSettings("c034f757-c31f-4bf0-a7e5-a1216001ba16", "ПДП", 70, true, "FullCloseMinMonth") { IsUsage = false },
                           new ColumnSettings("fc1a7cdc-1c9e-429a-b527-f9650ff16c43", "Дней", 70, true, "CountOpenedDaysSt") { IsUsage = false },

                           new ColumnSettings("534D553B-9897-41AF-95F8-D8F4A0EF7902", "Код клиента", 100, false, "ContractClientId"),
                           new ColumnSettings("C4FFF40D-0FB0-44F2-835E-736093C39495", "Клиент", 250, true, "ContractClientName"),
                           
                           new ColumnSettings("7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0", "Займ", 70, true, "OriginalContractSumSt"),
                           new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332", "Инвест.Сумма", 70, true, "InvestedSumm") { IsUsage = false },
                           new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9", "Оценка", 70, true, "OriginalContractSumSt") { IsUsage = false },
                           new ColumnSettings("4f852b52-f53c-4bd6-a65e-9e0cee351d0b", "Проценты", 70, true, "OriginalPercentSumSt") { IsUsage = false },

                           new ColumnSettings("4ad646f5-fb6e-4386-b8b0-5f2d84884b51", "Нач.ПоГраф.Т+П", 90, true, "TotalSumByGraphSt") { IsUsage = false },
                           new ColumnSettings("646f20aa-193c-4a39-bbff-842e64c65d3e", "Нач.ПоГраф.Тело", 90, true, "BaseSumByGraphSt") { IsUsage = false },
                           new ColumnSettings("79949787-d3b1-402b-82cf-bd4b923779ef", "Нач.ПоГраф.Процент", 90, true, "PercentSumByGraphSt") { IsUsage = false },

                           new ColumnSettings("bb4678b9-c179-41e0-9e45-2bb6385d3255", "Нач.Всего", 90, true, "CurrentToPaymentTotalSumSt") { IsUsage = false },
                           new ColumnSettings("2ab691c7-4b72-4d06-a342-99c95a19059a", "Нач.Т+П", 90, true, "CurrentToPaymentBaseAndPercentSumSt") { IsUsage = false },
                           new ColumnSettings("9c9f59cb-c005-4c8d-999d-0b1d79f881f0", "Нач.Тело", 90, true, "CurrentToPaymentBaseSumSt") { IsUsage = false },
                           new ColumnSettings("2686362e-14ce-4415-99b8-c402b9d19860", "Нач.Проценты", 90, true, "CurrentToPaymentPercentSumSt") { IsUsage = false },
                           new ColumnSettings("b77fd477-79b5-4f30-8798-208360ea1f05", "Нач.Пени", 90, true, "CurrentToPaymentPenySumSt") { IsUsage = false },
                           new ColumnSettings("783df20d-517b-47e1-a211-9ee404fe5a58", "Нач.ДП", 90, true, "CurrentToPaymentAdditionalServicesSumSt") { IsUsage = false },

                           new ColumnSettings("586704ac-e596-4abe-825a-71e3cd8959b9", "Сальдо", 70, true, "BalanceBaseSumSt"),
                           new ColumnSettings("4054e43d-684d-4fdc-a34d-da273834480a", "Резервы", 70, true, "BaseSumReserved") { IsUsage = false },
                           new ColumnSettings("d60d4dfc-a481-4836-bc8d-a383a5abf06a", "Баланс", 70, true, "TotalBalanceSumSt"),
                           new ColumnSettings("cefb7f2b-d2a2-4afb-ab72-19016e17b3af", "Оплата.П", 120, true, "LastPaymentDateTime") { IsUsage = false },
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

                           new ColumnSettings("f6a99f3e-9c51-4e3b-a2a0-d304d2b0358f", "Доверенность", 70, true, "conc_EmptyAttorney") { IsUsage = false },
                           new ColumnSettings("cfa1a5a1-3634-41d5-9fbc-cde1778c6a07", "Срок", 40, true, "conc_TarifLen") { IsUsage = false },
                           new ColumnSettings("73a8142a-fb0d-48fd-bcc2-f01a4272a5c6", "Протяженность", 40, true, "conc_TotalMonths") { IsUsage = false },
                           new ColumnSettings("20BD3833-1ED6-4F13-AEE6-F3244AE10762", "Ставка", 50, true, "TarifPercent") { IsUsage = false },

                           new ColumnSettings("F0D6E22D-B698-4F24-BBF8-798FD8F4CAB4", "Атрибут 1", 200, true, "CollateralField2"),
                           new ColumnSettings("0F3F821C-C794-4E75-BE00-018364CEE263", "Атрибут 2", 90, false, "c_CollateralField3"),
                           new ColumnSettings("14650536-c7b5-46fd-9d49-aae1d8554439", "Атрибут 3", 90, false, "c_CollateralField1"),
                           new ColumnSettings("0ec5eba8-b985-4de0-a5b5-340a2dfcc0d1", "Атрибут 6", 90, false, "c_CollateralField6") { IsUsage = false },
                           new ColumnSettings("5d78654c-87d2-4955-ae74-11b35ca01aad", "Атрибут 7", 90, false, "c_CollateralField7") { IsUsage = false },

                           new ColumnSettings("2b532fb7-071c-498a-a5e2-f46b065b19c5", "Доп. Атрибут 1", 90, false, "c_SubAttr1") { IsUsage = false },
                           new ColumnSettings("0d286291-9c2d-4a92-b59f-3fdbebe4085e", "Доп. Атрибут 2", 90, false, "c_SubAttr2") { IsUsage = false },
                           new ColumnSettings("22f73c18-698f-4096-8f0a-bf82982f113b", "Доп. Атрибут 3", 90, false, "c_SubAttr3") { IsUsage = false },
                           
                           new ColumnSettings("34E0F62E-60D4-482A-A7D9-52A8B0847517", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle1, 150, true, "CustomAttribute1") { IsUsage = false },
                           new ColumnSettings("D0F23A91-1E28-4DA2-A6FC-B410E6D7B576", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle2, 150, true, "CustomAttribute2") { IsUsage = false },
                           new ColumnSettings("36709D2B-F358-4F9C-8E82-17E1AD7FFE40", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle3, 150, true, "CustomAttribute3") { IsUsage = false },
                           new ColumnSettings("D6AE0F8F-F0FA-4DF5-A7F3-BAADC8A7FD0D", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle4, 150, true, "CustomAttribute4") { IsUsage = false },
                           new ColumnSettings("B5D5DD3A-6B2B-4939-A90B-7389C95B4680", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle5, 150, true, "CustomAttribute5") { IsUsage = false },
                           new ColumnSettings("F28A13EB-8E0B-4448-A045-4827C4F3BCB1", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle6, 150, true, "CustomAttribute6") { IsUsage = false },
                           new ColumnSettings("E053D0A5-7A75-4DA9-83C7-286906953FCC", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle7, 150, true, "CustomAttribute7") { IsUsage = false },
                           new ColumnSettings("AA17AD02-0892-4A52-84A0-43A54FF17E9D", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle8, 150, true, "CustomAttribute8") { IsUsage = false },
                           new ColumnSettings("4FEE7B7D-1C60-4DFC-B2FF-46C79DF078FE", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle9, 150, true, "CustomAttribute9") { IsUsage = false },
                           new ColumnSettings("B6963968-8D4D-4D84-8CF9-CF147C07DB06", DRADELIN.Base.Payments.Config.InterafaceSettings.ContractAttributeTitle10, 150, true, "CustomAttribute10") { IsUsage = false },
                           
                           new ColumnSettings("5fcaa75d-80a1-4bde-98ca-696a03fac311", "Код 1", 200, true, "CustomCode1"),
                           new ColumnSettings("b37f6c9f-8a00-4f86-b3d1-d279fa53350f", "Код 2", 200, true, "CustomCode2"),
                           
                           new ColumnSettings("16df57b4-b57c-4f1b-be57-63082854b109", "Источник", 170, true, "ContractSource") { IsUsage = false },
                           
                           new ColumnSettings("71CD97E0-D3DC-479B-8F1D-48480875A8AB", "Статус", 100, true, "ContractState"),
                       };
        }

        /// <summary>
        /// The column set written here must match GetColumns by id: each cell's ColumnId is the key
        /// that ties it to a column, so a column added there needs a cell with the same id here,
        /// and renaming an id on one side alone leaves that column empty.
        /// </summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The object is cast with "as" and then dereferenced at once, so anything other than a
            // HistoryItem, or null, ends in a NullReferenceException on the next statement rather
            // than in a null row.
            var cc = obj as HistoryItem;
            // Id and Title come from the item's base object fields, so the row is keyed by
            // BaseObjectId. The Cells list starts empty, and each block below appends exactly one
            // cell to it.
            var row = new TableRowDto
                            {
                                Id = cc.BaseObjectId,
                                Title = cc.BaseObjectName,
                                Cells = new List<TableCellDto>()
                            };

            // One cell variable is reused throughout. Each block assigns a fresh TableCellDto
            // before setting fields, so cells already added are not changed by later blocks. A
            // block that skipped the new TableCellDto() would overwrite the previous cell and add
            // the same object a second time.
            TableCellDto cell;

            cell = new TableCellDto();
            // This is the same string as DefaultSortColumn and the first entry in GetColumns; all
            // three must be edited together.
            cell.ColumnId = "DF5F52EA-7482-46BE-8E34-B5CFCE210F82";
            // Every cell in this row uses TableCellTypes.Text, so dates, counts and sums are all
            // sent as strings that are already formatted here.
            cell.CellType = TableCellTypes.Text;
            // Both the date text and the highlight use AccountDate; the default back colour is set
            // first so that only rows dated yesterday differ.
            cell.Value = cc.AccountDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            cell.BackColor = ColorUtils.ConvertColorToHex(SystemColors.Window);
            // Compares calendar dates only, on local time, so any record from yesterday gets the
            // highlight whatever its time of day.
            if (cc.AccountDate.Date == DateTime.Now.AddDays(-1).Date)
                cell.BackColor = ColorUtils.ConvertColorToHex(Color.Aquamarine);
            // With today as day D, a record stamped 23:59 on day D-1 is highlighted, while records
            // on day D or day D-2 keep the window colour. The test runs per row at render time, so
            // the same record loses its highlight a day later.
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "2E4E0173-5227-41B9-8958-02CA7A391F29";
            cell.CellType = TableCellTypes.Text;
            // Filial and Company may be null; the null-conditional leaves the cell value null
            // instead of throwing.
            cell.Value = cc.Filial?.Title;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            // This cell is keyed to the "Регион" column, yet carries the company name, the same
            // value as the next cell.
            cell.ColumnId = "E45F257B-6CED-41B3-96E2-8ABC236EADE6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.Company?.CompanyName;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "A6885429-9246-4647-A201-3B73DCCC3664";
            cell.CellType = TableCellTypes.Text;
            // Company is read with ?. here too, so a missing company leaves both this cell and the
            // previous one with a null value.
            cell.Value = cc.Company?.CompanyName;
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "39B5A5EB-5C5F-4EF3-B2A1-2F0F30DC16C3";
            cell.CellType = TableCellTypes.Text;
            // ContractId is printed through plain ToString with no format string, so it appears in
            // the default form of its type, without padding or grouping.
            cell.Value = cc.ContractId.ToString();
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "7944B977-ABA2-4B91-B474-45F503DE3470";
            cell.CellType = TableCellTypes.Text;
            // Text fields such as ContractNumber are copied as they are, so a null stays null in
            // the cell. The numeric cells further down instead append an empty string.
            cell.Value = cc.ContractNumber;
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "D9869B60-DA1E-42B1-85C9-80B0770F7379";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PackTitle;
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "806F42DB-EA4F-406E-A421-391D856468B2";
            cell.CellType = TableCellTypes.Text;
            // FamilyCode is shown raw under the "Тип договора" column. No title lookup happens
            // here, so the code itself is what the user sees.
            cell.Value = cc.FamilyCode;
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "66B90649-C5F5-4A9E-919F-F13B950368A5";
            cell.CellType = TableCellTypes.Text;
            // CreationDate has no MinSystemDate check, unlike the two payment dates, so whatever
            // value it holds is printed in DefaultDateFormat.
            cell.Value = cc.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "680EEB11-8D85-438B-9C39-B71C3C5125EE";
            // Exact equality with MinSystemDate decides the blank here. The last-payment cell
            // further down blanks anything at or before that date instead, so a date earlier than
            // MinSystemDate would print in this cell but not in that one.
            cell.CellType = TableCellTypes.Text;
            // DateTime2.MinSystemDate marks a missing payment date, shown as an empty cell rather
            // than as that date.
            cell.Value = cc.PaymentDateSt == DateTime2.MinSystemDate
                ? ""
                : cc.PaymentDateSt.ToString(DRADELIN.Base.Config.DefaultDateFormat);
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "d1d13548-c3fb-4756-a1ed-97d1d18282c0";
            cell.CellType = TableCellTypes.Text;
            // Concatenating with an empty string turns the value into text and gives an empty
            // string when it is null.
            cell.Value = cc.DaysToPaymentSt + "";
            // Custom day colours apply only when the setting is exactly the string "1"; otherwise
            // no back colour is set for this cell.
            if (RennoLio.Config.InterafaceSettings.EnableCustomDayColors == "1")
            {
                // The colour is derived from the same DaysToPaymentSt value that the cell shows,
                // through GetDayColor. When the setting is off, BackColor stays at whatever a new
                // TableCellDto starts with, not at the window colour used for the record date
                // cell.
                cell.BackColor = ColorUtils.ConvertColorToHex(RennoLio.Config.InterafaceSettings.GetDayColor(cc.DaysToPaymentSt));
            }
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "28af8098-24c0-43e2-8a35-3bf33266a7e8";
            cell.CellType = TableCellTypes.Text;
            // Graph type titles can be overridden through the custom names from configuration.
            cell.Value = DRADELIN.Base.FinTech.PaymentGraph.Utils.GetPaymentGraphTypeTitleByType(cc.PaymentGraphType, RennoLio.Config.PaymentGraph.CustomNames);
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "14520a3e-9a94-4fac-b9fb-73c1979c8233";
            cell.CellType = TableCellTypes.Text;
            // PercentDiscount, FullCloseMinMonth and CountOpenedDaysSt are all turned into text
            // with + "" and no format string. A fractional value therefore takes the decimal
            // separator of the current culture.
            cell.Value = cc.PercentDiscount + "";
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "c034f757-c31f-4bf0-a7e5-a1216001ba16";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.FullCloseMinMonth + "";
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "fc1a7cdc-1c9e-429a-b527-f9650ff16c43";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CountOpenedDaysSt + "";
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "534D553B-9897-41AF-95F8-D8F4A0EF7902";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.ContractClientId.ToString();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "C4FFF40D-0FB0-44F2-835E-736093C39495";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.ContractClientName;
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0";
            cell.CellType = TableCellTypes.Text;
            // All sums go through FormatSumm so money columns share one display format.
            cell.Value = cc.OriginalContractSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // This cell belongs to the "Оценка" column and holds the assessed collateral cost,
            // while GetColumns maps that column to OriginalContractSumSt.
            cell.ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralAssessedCost.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "4f852b52-f53c-4bd6-a65e-9e0cee351d0b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.OriginalPercentSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // The next three cells show TotalSumByGraphSt, BaseSumByGraphSt and
            // PercentSumByGraphSt, each as stored. Nothing here checks that the first equals the
            // other two added together.
            cell.ColumnId = "4ad646f5-fb6e-4386-b8b0-5f2d84884b51";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.TotalSumByGraphSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "646f20aa-193c-4a39-bbff-842e64c65d3e";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.BaseSumByGraphSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "79949787-d3b1-402b-82cf-bd4b923779ef";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PercentSumByGraphSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // Each of the six "Нач." cells from here on shows one stored sum. None of them is
            // computed from another in this method, so a total that differs from its parts is
            // displayed as it is.
            cell.ColumnId = "bb4678b9-c179-41e0-9e45-2bb6385d3255";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentTotalSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "2ab691c7-4b72-4d06-a342-99c95a19059a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentBaseAndPercentSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "9c9f59cb-c005-4c8d-999d-0b1d79f881f0";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentBaseSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "2686362e-14ce-4415-99b8-c402b9d19860";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentPercentSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "b77fd477-79b5-4f30-8798-208360ea1f05";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentPenySumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "783df20d-517b-47e1-a211-9ee404fe5a58";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentToPaymentAdditionalServicesSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // "Сальдо", "Баланс" and "Долг" are among the money columns switched on by default in
            // GetColumns. Their cells are built exactly like the hidden ones, so every cell is
            // filled even when its column is off.
            cell.ColumnId = "586704ac-e596-4abe-825a-71e3cd8959b9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.BalanceBaseSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "4054e43d-684d-4fdc-a34d-da273834480a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.BaseSumReserved.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "d60d4dfc-a481-4836-bc8d-a383a5abf06a";
            cell.CellType = TableCellTypes.Text;
            // TotalBalanceSumSt and BalanceBaseSumSt fill separate columns; neither is derived
            // from the other here.
            cell.Value = cc.TotalBalanceSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "cefb7f2b-d2a2-4afb-ab72-19016e17b3af";
            cell.CellType = TableCellTypes.Text;
            // Only dates later than MinSystemDate are shown; MinSystemDate itself and anything
            // earlier mean no payment yet and give an empty cell.
            cell.Value = cc.LastPaymentDateTime > DateTime2.MinSystemDate
                ? cc.LastPaymentDateTime.ToString(DRADELIN.Base.Config.DefaultDateFormat)
                : "";
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "b1d80f42-3cf3-4ff9-8013-b7f90956acd2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.TotalCloseSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "14286c35-a92c-4736-bb29-ae5d16805a67";
            cell.CellType = TableCellTypes.Text;
            // OperationBalanceSumSt fills the default-on "Долг" column. All the debit cells that
            // follow it fill columns that are off by default.
            cell.Value = cc.OperationBalanceSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // "Долг.Оплата" reads CurrentCalculationsDebitSumSt. The five cells after it read the
            // Debit* sums for total, body, percent, penalty and services, in the same order as
            // their columns.
            cell.ColumnId = "3c243606-ab69-466a-8082-82f9440ccd4c";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CurrentCalculationsDebitSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.DebitTotalSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "30f7d434-bae1-46ae-8f3e-453f5564dd31";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.DebitBaseSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.DebitPercentSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "886bf30d-b884-4523-be0c-b9ecb7e00bb7";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.DebitPenySumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "67b96d0b-4b46-417d-9f41-f561a76547f1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.DebitAdditionalServicesSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // The paid-sum cells use the Payd* fields, one per column from body to total. The
            // total cell shows PaydTotalSumSt as stored and is not summed from the cells before
            // it.
            cell.ColumnId = "56377127-39c7-4dd0-abd4-1692cafa8e5d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydBaseSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "0144bc94-fd13-4ec6-bd64-fad6587916a5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydPercentSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "d9344c60-68eb-46ed-9724-be52b0238a5d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydPenySumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "9eeca953-95dd-4e5f-877b-74ea7a899ca5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydFineSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydAddServicesSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "e08810bb-374f-4bab-a1b7-ccdd109c4c5f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.PaydTotalSumSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // Income, expense and profit each come from their own field; TotalProfitSt is not
            // derived here from ProfitInSt and ProfitOutSt.
            cell.ColumnId = "efd4d6a0-d0a2-4ea4-836c-097558843357";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.ProfitInSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "8a7be655-ec4d-44dd-a38c-5eea1751096f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.ProfitOutSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "391775d5-18f1-4152-b035-12a1e449705d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.TotalProfitSt.FormatSumm();
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "f6a99f3e-9c51-4e3b-a2a0-d304d2b0358f";
            cell.CellType = TableCellTypes.Text;
            // The flag is inverted for display: an empty attorney shows "Нет", any other shows
            // "Да".
            cell.Value = cc.IsEmptyAttorney ? "Нет" : "Да";
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "cfa1a5a1-3634-41d5-9fbc-cde1778c6a07";
            cell.CellType = TableCellTypes.Text;
            // TarifLen, and TotalMonths below, go to columns whose field names in GetColumns carry
            // a conc_ prefix. The cell ids link them, not those field names, so the prefix plays
            // no part here.
            cell.Value = cc.TarifLen + "";
            row.Cells.Add(cell);
            //--
            cell = new TableCellDto();
            cell.ColumnId = "73a8142a-fb0d-48fd-bcc2-f01a4272a5c6";
            cell.CellType = TableCellTypes.Text;
            // TotalMonths is turned into text with + "", in the same way as TarifLen.
            cell.Value = cc.TotalMonths + "";
            row.Cells.Add(cell);
            //------
            cell = new TableCellDto();
            cell.ColumnId = "20BD3833-1ED6-4F13-AEE6-F3244AE10762";
            cell.CellType = TableCellTypes.Text;
            // "F2" always gives two decimals, for example 12.5 becomes "12.50", with the decimal
            // separator of the current culture.
            cell.Value = cc.TarifPercent.ToString("F2");
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "F0D6E22D-B698-4F24-BBF8-798FD8F4CAB4";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralField2;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            // "Атрибут 2" is filled from CollateralField3 and "Атрибут 3" from CollateralField1,
            // matching the field names in GetColumns.
            cell.ColumnId = "0F3F821C-C794-4E75-BE00-018364CEE263";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralField3;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "14650536-c7b5-46fd-9d49-aae1d8554439";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralField1;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "0ec5eba8-b985-4de0-a5b5-340a2dfcc0d1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralField6;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "5d78654c-87d2-4955-ae74-11b35ca01aad";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CollateralField7;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "2b532fb7-071c-498a-a5e2-f46b065b19c5";
            cell.CellType = TableCellTypes.Text;
            // SubAttr1 to SubAttr3 are copied as they are, so a null attribute leaves the cell
            // value null.
            cell.Value = cc.SubAttr1;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "0d286291-9c2d-4a92-b59f-3fdbebe4085e";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.SubAttr2;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "22f73c18-698f-4096-8f0a-bf82982f113b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.SubAttr3;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            // The ten custom attribute cells pair CustomAttributeN with the column whose title is
            // ContractAttributeTitleN from configuration. The titles can differ per setup, but the
            // ids and the N pairing must stay aligned on both sides.
            cell.ColumnId = "34E0F62E-60D4-482A-A7D9-52A8B0847517"; // Доп атрибут - значение "CustomAttribute1"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute1;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "D0F23A91-1E28-4DA2-A6FC-B410E6D7B576"; // Доп атрибут - значение "CustomAttribute2"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute2;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "36709D2B-F358-4F9C-8E82-17E1AD7FFE40"; // Доп атрибут - "CustomAttribute3"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute3;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "D6AE0F8F-F0FA-4DF5-A7F3-BAADC8A7FD0D"; // Доп атрибут - значение "CustomAttribute4"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute4;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "B5D5DD3A-6B2B-4939-A90B-7389C95B4680"; // Доп атрибут - значение "CustomAttribute5"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute5;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "F28A13EB-8E0B-4448-A045-4827C4F3BCB1"; // Доп атрибут - значение "CustomAttribute6"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute6;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "E053D0A5-7A75-4DA9-83C7-286906953FCC"; // Доп атрибут - значение "CustomAttribute7"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute7;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "AA17AD02-0892-4A52-84A0-43A54FF17E9D"; // Доп атрибут - значение "CustomAttribute8"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute8;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "4FEE7B7D-1C60-4DFC-B2FF-46C79DF078FE"; // Доп атрибут - значение "CustomAttribute9"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute9;
            row.Cells.Add(cell);
            //-------
            cell = new TableCellDto();
            cell.ColumnId = "B6963968-8D4D-4D84-8CF9-CF147C07DB06"; // Доп атрибут - значение "CustomAttribute10"
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomAttribute10;
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "5fcaa75d-80a1-4bde-98ca-696a03fac311";
            cell.CellType = TableCellTypes.Text;
            // CustomCode1 and CustomCode2 are columns switched on by default in GetColumns, and
            // both are copied without any formatting.
            cell.Value = cc.CustomCode1;
            row.Cells.Add(cell);
            //доп. код контракта
            cell = new TableCellDto();
            cell.ColumnId = "b37f6c9f-8a00-4f86-b3d1-d279fa53350f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = cc.CustomCode2;
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            cell.ColumnId = "16df57b4-b57c-4f1b-be57-63082854b109";
            cell.CellType = TableCellTypes.Text;
            // ContractSource is copied as text. Its column is off by default, but the cell is
            // still filled.
            cell.Value = cc.ContractSource;
            row.Cells.Add(cell);
            //-----
            cell = new TableCellDto();
            // The state cell is the last one added, and its id matches the last column in
            // GetColumns.
            cell.ColumnId = "71CD97E0-D3DC-479B-8F1D-48480875A8AB";
            cell.CellType = TableCellTypes.Text;
            // The state is shown through ToString, so the enum member name appears rather than a
            // localized title.
            cell.Value = cc.ContractState.ToString();
            row.Cells.Add(cell);

            // No user flags are produced for history rows.
            userFlags = null;
            // userFlags is null rather than an empty sequence, so a caller that enumerates it
            // without a null check will throw.
            return row;
        }
    }
}
