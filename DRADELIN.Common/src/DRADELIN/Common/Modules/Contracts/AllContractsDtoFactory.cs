/*
 * Builds a contract list screen in three parts: the filter panel, the column set with its default
 * sort, and one table row per contract. GetFilter starts from the base filter and appends its own
 * primary and secondary controls. GetColumns places this list's columns between the shared leading
 * and trailing column sets. RenderTableRow converts each contract to an XLContractModuleDto and
 * emits one text cell per column, also between the shared leading and trailing cells. The parts
 * are tied together only by string ids: each ColumnId in RenderTableRow repeats an id from
 * GetColumns in the same order, and DefaultSortColumn names one of them. Unset dates are detected
 * by comparing against DateTime2.MinSystemDate.
 */
using System.Collections.Generic;

using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using OBBELOR.Libs;
using static RennoLio.Config;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using Config = DRADELIN.Base.Config;

namespace DRADELIN.Common.Modules.Contracts
{
    /// <summary>
    /// Overrides five members of CommonContractsBaseFactory and declares no fields of its own, so
    /// each result is built only from the arguments, the passed contract and the base helpers. All
    /// filter, column and cell ids live in this class as string literals. When a column is added or
    /// removed, GetColumns and RenderTableRow must be edited together.
    /// </summary>
    public class AllContractsDtoFactory : CommonContractsBaseFactory
    {
        /// <summary>
        /// Returns the base filter extended with this list's controls. Each control is appended in
        /// call order, so the order of the Add calls below is the order in which fields reach
        /// PrimaryFields and SecondaryFields. Moving a call moves the control. currentValues goes
        /// to the helpers that accept it. currentFilials and currentCompanies feed only the filial
        /// and company pickers.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<DRADELIN.Base.Filials.FilialSimpleDTO> currentFilials, List<DRADELIN.Base.Companies.CompanySimpleDTO> currentCompanies)
        {
            // The filter from the base is extended in place and returned as the same instance.
            // Nothing below removes or replaces what the base already put into it.
            FilterDto filter = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both variables are reused for every control. Each new control is added to its list
            // before the variable is pointed at the next one, so reordering a pair of lines can
            // add the wrong object.
            FilterFieldDto field = null;
            FilterFieldDto subfield = null;
            // The filial picker gets both the filial list and currentValues, while the company
            // picker below gets only its company list.
            field = GetUserCheckedFilialsField("ddlCheckedFilials", "Текущие филиалы", currentFilials, currentValues);
            filter.PrimaryFields.Add(field);
            field = GetCompanyCheckedList("ddlCompanies", "Компания", currentCompanies);
            filter.PrimaryFields.Add(field);
            // Contract state combobox. Every option uses the same text for Value and Title, so the
            // value submitted is the visible label itself, and editing a label also changes the
            // value sent back. The only option with a distinct value is "-1", which also serves as
            // the default.
            field = new FilterFieldDto() { FieldTitle = "Текущий статус", FieldType = FilterFieldTypes.Combobox, FieldId = "ddlCurrentContractStates" };
            field.Values = new List<FilterFieldValueDto>();
            field.Values.Add(new FilterFieldValueDto() { Value = "-1", Title = "Неважно" });
            field.Values.Add(new FilterFieldValueDto() { Value = "открытые", Title = "открытые" });
            field.Values.Add(new FilterFieldValueDto() { Value = "закрытые", Title = "закрытые" });
            field.Values.Add(new FilterFieldValueDto() { Value = "реализация", Title = "реализация" });
            field.Values.Add(new FilterFieldValueDto() { Value = "продано", Title = "продано" });
            field.Values.Add(new FilterFieldValueDto() { Value = "дефолт", Title = "дефолт" });
            field.Values.Add(new FilterFieldValueDto() { Value = "отказ от сделки", Title = "отказ от сделки" });
            // DefaultValue has to equal one of the option values above. Here "-1" selects the
            // first option.
            field.DefaultValue = "-1";
            filter.PrimaryFields.Add(field);

            // Both flag controls come from the same base helper, with the same object type and
            // currentValues. Only the id, the title and the last boolean differ: false here and
            // true for the excluding control below. That argument alone tells the two controls
            // apart.
            field = base.GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Contract, currentValues, false);
            filter.PrimaryFields.Add(field);

            field = base.GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", BaseObjectTypes.Contract, currentValues, true);
            filter.PrimaryFields.Add(field);

            // Checkbox starting at "0". chbIsSecondLoad below uses the same default string.
            field = new FilterFieldDto() { FieldTitle = "Просрочка по оплате", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbIsOverdueContracts", DefaultValue = "0" };
            filter.PrimaryFields.Add(field);

            // Range group with an empty title. Its id is the prefix subField followed by the two
            // child ids joined with hyphens, the same pattern used by both date ranges further
            // down. If a child id is renamed, rename the group id the same way to keep the
            // pattern. The group is added before its children are attached. This works because
            // SubItems is a single list object that is filled afterwards.
            field = new FilterFieldDto() { FieldTitle = "", FieldId = "subField-txtOverdueDaysFrom-txtOverdueDaysTo", SubItems = new List<FilterFieldDto>() };
            filter.PrimaryFields.Add(field);
            // Both day bounds are plain text inputs with an empty default. No numeric check or
            // range check is applied here.
            subfield = new FilterFieldDto() { FieldTitle = "от", FieldType = FilterFieldTypes.Text, FieldId = "txtOverdueDaysFrom", DefaultValue = "" };
            field.SubItems.Add(subfield);
            subfield = new FilterFieldDto() { FieldTitle = "до", FieldType = FilterFieldTypes.Text, FieldId = "txtOverdueDaysTo", DefaultValue = "" };
            field.SubItems.Add(subfield);

            // The second-loan checkbox, the last primary control in this block. The contract type
            // combo added further down also goes to PrimaryFields, so that combo ends up after
            // this checkbox.
            field = new FilterFieldDto() { FieldTitle = "Перезалог после закрытия или отказа от сделки", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbIsSecondLoad", DefaultValue = "0" };
            filter.PrimaryFields.Add(field);



            // From here on, controls go to SecondaryFields, except for the contract type combo.
            // The employee picker is keyed to BaseObjectTypes.Contract and receives currentValues.
            field = base.GetUserMultySelect("ddlUsers", "Сотрудник", BaseObjectTypes.Contract, currentValues);
            filter.SecondaryFields.Add(field);

            // The employee type combo is built by the base class from only an id and a title. It
            // takes no object type and no current values, unlike the employee picker above.
            field = base.GetUserTypesCombo("ddlUserType", "Тип сотрудника");
            filter.SecondaryFields.Add(field);

            // Opening date range, using the same subField id pattern as the overdue days group.
            // Both date inputs are created with Disabled = true and an empty DefaultValue.
            field = new FilterFieldDto() { FieldTitle = "Дата открытия", FieldId = "subField-dateOpenBegin-dateOpenEnd", SubItems = new List<FilterFieldDto>() };
            filter.SecondaryFields.Add(field);
            subfield = new FilterFieldDto() { FieldTitle = "с", FieldId = "dateOpenBegin", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            field.SubItems.Add(subfield);
            subfield = new FilterFieldDto() { FieldTitle = "по", FieldId = "dateOpenEnd", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            field.SubItems.Add(subfield);

            // Closing date range, built exactly like the opening date range above and also
            // starting disabled and empty.
            field = new FilterFieldDto() { FieldTitle = "Дата закрытия", FieldId = "subField-dateClosedBegin-dateClosedEnd", SubItems = new List<FilterFieldDto>() };
            filter.SecondaryFields.Add(field);
            subfield = new FilterFieldDto() { FieldTitle = "с", FieldId = "dateClosedBegin", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            field.SubItems.Add(subfield);
            subfield = new FilterFieldDto() { FieldTitle = "по", FieldId = "dateClosedEnd", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            field.SubItems.Add(subfield);

            // Goes to PrimaryFields even though it is built among the secondary controls, so it
            // appears as the last primary control, after the second-loan checkbox.
            field = GetContractTypeCombo("ddlContractType", "Тип договора");
            filter.PrimaryFields.Add(field);

            // The two false arguments are passed straight to GetContractDocTypeCombo. How they
            // change the combo is decided there.
            field = GetContractDocTypeCombo("ddlCurrentContractsType", "Пакет документов", false, false);
            filter.SecondaryFields.Add(field);

            // The legal status and loyalty pickers are keyed to BaseObjectTypes.Client, not
            // Contract, and receive currentValues like the flag and employee pickers do.
            field = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            filter.SecondaryFields.Add(field);

            field = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            filter.SecondaryFields.Add(field);

            // The investor and partner pickers take only an id and a title, so they get no current
            // values from this method.
            field = GetInvestorMultySelect("ddlInvestor", "Инвестор");
            filter.SecondaryFields.Add(field);

            field = GetContractPartnerMultySelect("ddlContractPartner", "Партнер");
            filter.SecondaryFields.Add(field);
            return filter;
        }
        /// <summary>
        /// Id of the column sorted by default. It is the id of the opening date column declared in
        /// GetColumns, so both strings must stay identical, letter case included.
        /// </summary>
        public override string DefaultSortColumn
        {
            get { return "66B90649-C5F5-4A9E-919F-F13B950368A5"; }
        }

        /// <summary>
        /// The default sort on that column runs descending.
        /// </summary>
        public override Tortalor.Aquilon2.Core.SortModes DefaultSortDirection
        {
            get { return Tortalor.Aquilon2.Core.SortModes.DESC; }
        }

        /// <summary>
        /// Builds the column set in display order: the shared leading columns, then this list's 68
        /// columns, then the shared trailing columns. RenderTableRow emits cells with the same 68
        /// ids in the same order between its own shared leading and trailing cells.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            List<ColumnSettings> lstResult = new List<ColumnSettings>();
            // Shared leading columns come first. In RenderTableRow, RenderCommonTableRowFirst
            // supplies the cells for this position.
            lstResult.AddRange(GetFirstCommonSettings());
            // Each ColumnSettings receives an id, a title, a width and two more arguments. The id
            // is the key that RenderTableRow writes into ColumnId, so ids are copied there with
            // exact casing. Columns with IsUsage = false are still declared, and RenderTableRow
            // still fills a cell for each of them. Some last arguments are shared:
            // DaysToPaymentSt, TotalBalanceSumSt and TotalProfitSt each appear on two columns, and
            // several columns pass an empty string.
            lstResult.AddRange(new List<ColumnSettings>{
                                    new ColumnSettings("8e24a393-5b5b-4049-bfa8-755a8c5d6a08","Код",80,false,""),
                                    new ColumnSettings("EC712B69-618C-427F-8A11-6BF2662CBC0F","Пакет документов",140,true,"-3"),
                                    new ColumnSettings("66B90649-C5F5-4A9E-919F-F13B950368A5","Открыт",100,true,"-4"),
                                    new ColumnSettings("282B859D-822D-46C4-8C58-6DBE8073A7ED","Закрыт",100,true,"78"),
                                    new ColumnSettings("680EEB11-8D85-438B-9C39-B71C3C5125EE","Оплата",100,true,"PaymentDateSt"),
                                    new ColumnSettings("D342CC31-A85E-42FC-B6F6-944620E12F35","До оплаты",100,true,"DaysToPaymentSt"),
                                    new ColumnSettings("138975a1-1381-4d9c-bea3-816423c819b8","Просрочка",100,true,"DaysToPaymentSt"){IsUsage=false},
                                    new ColumnSettings("F8659BBE-05BD-484E-A7FA-0521434129DB","Тариф",150,true,""),
                                    new ColumnSettings("28af8098-24c0-43e2-8a35-3bf33266a7e8","График",150,true,"PaymentGraphType"){IsUsage=false},
                                    new ColumnSettings("ec9e879d-5a7c-4a33-aa1a-e9c7e67e1b0c","График.Знач1",150,true,"PaymentGraphVal1St"){IsUsage=false},
                                    new ColumnSettings("97f381f3-8cd4-43dc-93bd-ea481e04d3df","График.Знач2",150,true,"PaymentGraphVal2St"){IsUsage=false},
                                    new ColumnSettings("14520a3e-9a94-4fac-b9fb-73c1979c8233","Скидка",70,true,"PercentDiscount"){IsUsage=false},
                                    new ColumnSettings("c034f757-c31f-4bf0-a7e5-a1216001ba16","ПДП",70,true,"FullCloseMinMonth"){IsUsage=false},
                                    new ColumnSettings("fc1a7cdc-1c9e-429a-b527-f9650ff16c43","Дней",70,true,"CountOpenedDaysSt"){IsUsage=false},
                                    new ColumnSettings("61661ee7-0f42-49da-828b-911af58250d6","Код клиента",90,true,"clientId"),
                                    new ColumnSettings("C4FFF40D-0FB0-44F2-835E-736093C39495","Клиент",250,true,"fullClientFIO"),
                                    new ColumnSettings("6B23E8AC-16C3-4794-A371-3981143EE159","Телефон",110,false,""){IsUsage=false},
                                    new ColumnSettings("7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0","Займ",70,true,"OriginalContractSumSt"),
                                    new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332","Инвест.Сумма",70,true,"InvestedSumm"){IsUsage=false},
                                    new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9","Оценка",70,true,"CollateralAssessedCost"){IsUsage=false},
                                    new ColumnSettings("4f852b52-f53c-4bd6-a65e-9e0cee351d0b","Проценты",70,true,"OriginalPercentSumSt"){IsUsage=false},
                                    new ColumnSettings("bb4678b9-c179-41e0-9e45-2bb6385d3255","Нач.Всего",90,true,"CurrentToPaymentTotalSumSt"){IsUsage=false},
                                    new ColumnSettings("2ab691c7-4b72-4d06-a342-99c95a19059a","Нач.Т+П",90,true,"CurrentToPaymentBaseAndPercentSumSt"){IsUsage=false},
                                    new ColumnSettings("9c9f59cb-c005-4c8d-999d-0b1d79f881f0","Нач.Тело",90,true,"CurrentToPaymentBaseSumSt"){IsUsage=false},
                                    new ColumnSettings("2686362e-14ce-4415-99b8-c402b9d19860","Нач.Проценты",90,true,"CurrentToPaymentPercentSumSt"){IsUsage=false},
                                    new ColumnSettings("b77fd477-79b5-4f30-8798-208360ea1f05","Нач.Пени",90,true,"CurrentToPaymentPenySumSt"){IsUsage=false},
                                    new ColumnSettings("783df20d-517b-47e1-a211-9ee404fe5a58","Нач.ДП",90,true,"CurrentToPaymentAdditionalServicesSumSt"){IsUsage=false},
                                    new ColumnSettings("586704ac-e596-4abe-825a-71e3cd8959b9","Сальдо",70,true,"BalanceBaseSumSt"),
                                    new ColumnSettings("d60d4dfc-a481-4836-bc8d-a383a5abf06a","Баланс",70,true,"TotalBalanceSumSt"),
                                    new ColumnSettings("cefb7f2b-d2a2-4afb-ab72-19016e17b3af","Оплата.П",120,true,"TotalBalanceSumSt"){IsUsage=false},
                                    new ColumnSettings("b1d80f42-3cf3-4ff9-8013-b7f90956acd2","Закрытие",70,true,"TotalCloseSumSt"){IsUsage=false},
                                    new ColumnSettings("14286c35-a92c-4736-bb29-ae5d16805a67","Долг",70,true,"OperationBalanceSumSt"),
                                    new ColumnSettings("3c243606-ab69-466a-8082-82f9440ccd4c","Долг.Оплата",90,true,"CurrentCalculationsDebitSumSt"){IsUsage=false},
                                    new ColumnSettings("8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2","Долг.Начислен",90,true,"DebitTotalSumSt"){IsUsage=false},
                                    new ColumnSettings("30f7d434-bae1-46ae-8f3e-453f5564dd31","Долг.Н.Тело",90,true,"DebitBaseSumSt"){IsUsage=false},
                                    new ColumnSettings("f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d","Долг.Н.Проценты",90,true,"DebitPercentSumSt"){IsUsage=false},
                                    new ColumnSettings("886bf30d-b884-4523-be0c-b9ecb7e00bb7","Долг.Н.Пени",90,true,"DebitPenySumSt"){IsUsage=false},
                                    new ColumnSettings("67b96d0b-4b46-417d-9f41-f561a76547f1","Долг.Н.Услуги",90,true,"DebitAdditionalServicesSumSt"){IsUsage=false},
                                    new ColumnSettings("56377127-39c7-4dd0-abd4-1692cafa8e5d","Тело.О",70,true,"PaydBaseSumSt"){IsUsage=false},
                                    new ColumnSettings("0144bc94-fd13-4ec6-bd64-fad6587916a5","Проценты.О",70,true,"PaydPercentSumSt"){IsUsage=false},
                                    new ColumnSettings("d9344c60-68eb-46ed-9724-be52b0238a5d","Пени.О",70,true,"PaydPenySumSt"){IsUsage=false},
                                    new ColumnSettings("9eeca953-95dd-4e5f-877b-74ea7a899ca5","Штрафы.О",70,true,"PaydFineSumSt"){IsUsage=false},
                                    new ColumnSettings("2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d","Услуги.О",70,true,"PaydAddServicesSumSt"){IsUsage=false},
                                    new ColumnSettings("e08810bb-374f-4bab-a1b7-ccdd109c4c5f","Всего.О",70,true,"PaydTotalSumSt"){IsUsage=false},
                                    new ColumnSettings("efd4d6a0-d0a2-4ea4-836c-097558843357","Доход",70,true,"ProfitInSt"){IsUsage=false},
                                    new ColumnSettings("8a7be655-ec4d-44dd-a38c-5eea1751096f","Расход",70,true,"ProfitOutSt"){IsUsage=false},
                                    new ColumnSettings("391775d5-18f1-4152-b035-12a1e449705d","Прибыль",70,true,"TotalProfitSt"){IsUsage=false},
                                    new ColumnSettings("ca849c12-5ed9-4a86-952e-7d7d4d96e97d","ПЛ.ДКП.Цена покупки",70,true,"LeasingDKPSum"){IsUsage=false},
                                    new ColumnSettings("c88830f0-c27d-4ac5-9890-81e792cb2f83","ПЛ.Аванс",70,true,"LeasingAvansesSum"){IsUsage=false},
                                    new ColumnSettings("45fc3f9a-8647-4ab3-a705-987d89977343","ПЛ.Первый платеж по авансу",70,true,"LeasingAvansesFirstPay"){IsUsage=false},
                                    new ColumnSettings("52bbe87b-9ea9-4a78-96bb-b7d07a6dcc82","ПЛ.Сформированная стоимость",70,true,"LeasingDkpFormedSum"){IsUsage=false},
                                    new ColumnSettings("29f2830c-a36e-4253-a44e-97d591f4a08b","ПЛ.Рынок",70,true,"LeasingMarketSum"){IsUsage=false},
                                    new ColumnSettings("bcd3065d-0261-41ec-9870-6c31da37bf7c","ПЛ.Рассрочка.Мес",120,true,"LeasingAvansesCountMonth"){IsUsage=false},
                                    new ColumnSettings("105febb1-1900-4cdd-ae5b-4379ebf72cee","ПЛ.Дата акта",100,true,"LeasingActDate"){IsUsage=false},
                                    new ColumnSettings("3175e31a-86df-4a01-b20d-3d6a3dc1c957","ПЛ.Сумма финансирования",150,true,"LeasingAmountOfFinancing"){IsUsage=false},
                                    new ColumnSettings("0450cb60-d2da-4064-a63d-b684a36a7bb0","Салон.В продаже",100,true,"MoveToRealisationDateSt"){IsUsage=false},
                                    new ColumnSettings("dbfed119-588d-465a-a60d-fbb96363ed1f","Салон.Вход",70,true,"InSalonSumSt"),
                                    new ColumnSettings("8DF64940-F8C4-421B-802D-DDE96FBC4327","Салон.Оценка",70,true,"PreSaleSummSt"),
                                    new ColumnSettings("D88660AE-CFDF-46B9-B891-BC0B0C0D5EAB","Продан.Дата",100,true,"SaledDateSt"),
                                    new ColumnSettings("8CF6A197-2656-489D-AFDF-A8B6D39577F1","Продан.Сумма",70,true,"SaleSummSt"),
                                    new ColumnSettings("47BE2AA1-6792-4A89-A0ED-1D51D4656999","Продан.Доход",70,true,"FactSaleProfitSt"),
                                    new ColumnSettings("26e2a65d-e959-4861-a9bb-a590c03bac5d","Продан.Расходы.Р",90,true,"AutoExpensesSt"),
                                    new ColumnSettings("4e55e533-bee0-41b6-90d2-cbf62ee09cb8","Продан.Расходы.Д",90,true,"OtherExpensesSt"),
                                    new ColumnSettings("04c7a1b8-038e-4326-87eb-9ef82749a5bf","Продан.Прибыль.Р",90,true,"SaleProfitSt"),
                                    new ColumnSettings("09d93b1b-101b-4d35-a4b8-4194772f4f0e","Продан.Прибыль.Д",90,true,"TotalProfitSt"),
                                    new ColumnSettings("8908b10e-2f9e-4a29-9fee-ac49a39d9dd3","Дата перезалога",100,true,"SecondLoanDate"){IsUsage=false},
                                    new ColumnSettings("8f83f5ea-ec50-493c-a8dc-8ec83a0c74e5","Компании перезалога",150,true,""){IsUsage=false},
                                    new ColumnSettings("6e26e142-80fc-46d9-9116-1d3735147737","ПДН",70,false,"ClientPdnValue"){IsUsage=false}
                               });
            // Shared trailing columns go last, at the same position where RenderTableRow appends
            // the cells from RenderCommonTableRowLast.
            lstResult.AddRange(GetLastCommonSettings());
            return lstResult;
        }

        /// <summary>
        /// Builds one row for a contract. obj is cast with as to RennoLio.Dogovor.DogovorInfo and
        /// converted once to XLContractModuleDto, which supplies every contract value below. Cells
        /// are filled in three stages: shared leading cells, this list's 68 cells, then shared
        /// trailing cells. userFlags is an out parameter written by both shared helpers, so the
        /// caller receives the value from the second call.
        /// </summary>
        public override TableRowDto RenderTableRow(
            Tortalor.Aquilon2.Core.User currentUser,
            CommonPermitionLevels personalDataAccessLevel,
            IBaseObject obj,
            out IEnumerable<FlagInfo> userFlags)
        {

            // The as cast produces null for any obj that is not a DogovorInfo. Every line below
            // then depends on what ToModuleDto returns for that input.
            XLContractModuleDto contractDto = XLContractModuleHelper.ToModuleDto( obj as RennoLio.Dogovor.DogovorInfo);
            // Id and Title are taken from the converted DTO. Cells starts empty so the shared
            // leading cells can be appended first.
            TableRowDto result =
                new TableRowDto()
                {
                    Id = contractDto.BaseObjectId,
                    Title = contractDto.BaseObjectName,
                    Cells = new List<TableCellDto>()
                };
            // Only the Cells of this helper row are used, and its own Id and Title are not copied.
            // This call assigns userFlags for the first time.
            TableRowDto commonRows =
                RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);


            // Shared leading cells go before the contract cells, matching GetFirstCommonSettings
            // at the head of GetColumns.
            result.Cells.AddRange(commonRows.Cells);
            // cell is reused. Each block below creates a fresh TableCellDto, fills ColumnId,
            // CellType and Value, and adds it before the variable is replaced. Every cell here is
            // a Text cell, dates and sums included.
            TableCellDto cell = null;
            //8e24a393-5b5b-4049-bfa8-755a8c5d6a08	Код	80	
            cell = new TableCellDto();
            cell.ColumnId = "8e24a393-5b5b-4049-bfa8-755a8c5d6a08";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.InternalCode;
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "EC712B69-618C-427F-8A11-6BF2662CBC0F";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.PackTitle;
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "66B90649-C5F5-4A9E-919F-F13B950368A5";
            cell.CellType = TableCellTypes.Text;
            // The creation date is always formatted, with no MinSystemDate check, unlike the other
            // dates in this row. Config here resolves through the alias to DRADELIN.Base.Config.
            cell.Value = contractDto.CreationDate.ToString(Config.DefaultDateFormat);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "282B859D-822D-46C4-8C58-6DBE8073A7ED";
            cell.CellType = TableCellTypes.Text;
            // A closing date counts only when it is later than DateTime2.MinSystemDate. Otherwise
            // the cell shows "---". This is the only date cell in the row that uses a dash instead
            // of an empty string.
            cell.Value = contractDto.FactClosedDate > DateTime2.MinSystemDate ? contractDto.FactClosedDate.ToString(Config.DefaultDateFormat) : "---";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "680EEB11-8D85-438B-9C39-B71C3C5125EE";
            cell.CellType = TableCellTypes.Text;
            // The payment date is blank only when it equals MinSystemDate exactly. Any other
            // value, including one earlier than MinSystemDate, is formatted with the default date
            // format.
            cell.Value = contractDto.PaymentDateSt == DateTime2.MinSystemDate ? "" : contractDto.PaymentDateSt.ToString(Config.DefaultDateFormat);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D342CC31-A85E-42FC-B6F6-944620E12F35";
            cell.CellType = TableCellTypes.Text;
            // During a ban period the text is empty. Otherwise it is the day count, a space and
            // the word that GetDaysCountString returns for that count. For example, 5 becomes "5 "
            // followed by the word form returned for 5.
            cell.Value = !contractDto.IsBanPeriod ? contractDto.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(contractDto.DaysToPaymentSt) : "";
            // The colour is applied only when the setting equals the string "1" exactly.
            // GetDayColor picks the colour from the same DaysToPaymentSt, and ConvertColorToHex
            // turns it into hex. This check does not look at IsBanPeriod, so a ban-period cell
            // with empty text can still be coloured.
            if (InterafaceSettings.EnableCustomDayColors == "1")
            {
                cell.BackColor = ColorUtils.ConvertColorToHex(InterafaceSettings.GetDayColor(contractDto.DaysToPaymentSt));
            }




            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "138975a1-1381-4d9c-bea3-816423c819b8";
            cell.CellType = TableCellTypes.Text;
            // Overdue days are written as a plain number, so zero shows as "0" rather than a blank
            // cell.
            cell.Value = contractDto.OverdueDaysCountSt.ToString();
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "F8659BBE-05BD-484E-A7FA-0521434129DB";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.TarifTitleSt;
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "28af8098-24c0-43e2-8a35-3bf33266a7e8";
            cell.CellType = TableCellTypes.Text;
            // The schedule type becomes a title through the payment graph utilities, which are
            // given PaymentGraph.CustomNames together with the type.
            cell.Value = DRADELIN.Base.FinTech.PaymentGraph.Utils.GetPaymentGraphTypeTitleByType(contractDto.PaymentGraphType, PaymentGraph.CustomNames);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ec9e879d-5a7c-4a33-aa1a-e9c7e67e1b0c";
            cell.CellType = TableCellTypes.Text;
            // A schedule value is shown with two decimals only when it is positive. For example,
            // 12.5 gives "12.50", while 0 or a negative value leaves the cell empty. F2 uses the
            // current culture's decimal separator. The second value below follows the same rule.
            cell.Value = contractDto.PaymentGraphVal1St > 0 ? contractDto.PaymentGraphVal1St.ToString("F2") : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "97f381f3-8cd4-43dc-93bd-ea481e04d3df";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.PaymentGraphVal2St > 0 ? contractDto.PaymentGraphVal2St.ToString("F2") : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "14520a3e-9a94-4fac-b9fb-73c1979c8233";
            cell.CellType = TableCellTypes.Text;
            // PercentDiscount, FullCloseMinMonth and CountOpenedDaysSt use a plain ToString with
            // no positivity or sentinel check, so zeros are printed.
            cell.Value = contractDto.PercentDiscount.ToString();
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c034f757-c31f-4bf0-a7e5-a1216001ba16";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.FullCloseMinMonth.ToString();
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "fc1a7cdc-1c9e-429a-b527-f9650ff16c43";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.CountOpenedDaysSt.ToString();
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "61661ee7-0f42-49da-828b-911af58250d6";
            cell.CellType = TableCellTypes.Text;
            cell.Value = contractDto.ClientId.ToString();
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "C4FFF40D-0FB0-44F2-835E-736093C39495";
            cell.CellType = TableCellTypes.Text;
            // The client name is written directly. The phone in the next cell is the only value
            // here routed through the personal data access level.
            cell.Value = contractDto.ClientFIO;
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "6B23E8AC-16C3-4794-A371-3981143EE159";
            cell.CellType = TableCellTypes.Text;
            // RenderPhone receives personalDataAccessLevel together with the number, so that
            // method decides what this caller sees for the phone.
            cell.Value = RenderPhone(personalDataAccessLevel, contractDto.MainPhone);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0";
            cell.CellType = TableCellTypes.Text;
            // From here, most money values go through CommonTools.FormatSumm, so their display
            // format is set in one place rather than per cell.
            cell.Value = CommonTools.FormatSumm(contractDto.OriginalContractSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "E1AD7D90-9A82-429C-858E-BD7EEEEF0332";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.InvestedSumm);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CollateralAssessedCost);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4f852b52-f53c-4bd6-a65e-9e0cee351d0b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.OriginalPercentSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "bb4678b9-c179-41e0-9e45-2bb6385d3255";
            cell.CellType = TableCellTypes.Text;
            // Accrued amounts follow: the CurrentToPayment total, base plus percent, base,
            // percent, penalty and additional services. All are formatted the same way and shown
            // whatever the contract state.
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentTotalSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "2ab691c7-4b72-4d06-a342-99c95a19059a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentBaseAndPercentSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9c9f59cb-c005-4c8d-999d-0b1d79f881f0";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentBaseSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "2686362e-14ce-4415-99b8-c402b9d19860";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentPercentSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "b77fd477-79b5-4f30-8798-208360ea1f05";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentPenySumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "783df20d-517b-47e1-a211-9ee404fe5a58";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentToPaymentAdditionalServicesSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "586704ac-e596-4abe-825a-71e3cd8959b9";
            cell.CellType = TableCellTypes.Text;
            // BalanceBaseSumSt and TotalBalanceSumSt fill the next two cells, both formatted
            // unconditionally.
            cell.Value = CommonTools.FormatSumm(contractDto.BalanceBaseSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d60d4dfc-a481-4836-bc8d-a383a5abf06a";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.TotalBalanceSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "cefb7f2b-d2a2-4afb-ab72-19016e17b3af";
            cell.CellType = TableCellTypes.Text;
            // This cell shows the LastPaymentDateTime date. It stays blank unless that date is
            // later than MinSystemDate.
            cell.Value = contractDto.LastPaymentDateTime > DateTime2.MinSystemDate
                            ? contractDto.LastPaymentDateTime.ToString(Config.DefaultDateFormat)
                            : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "b1d80f42-3cf3-4ff9-8013-b7f90956acd2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.TotalCloseSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "14286c35-a92c-4736-bb29-ae5d16805a67";
            cell.CellType = TableCellTypes.Text;
            // OperationBalanceSumSt fills the debt column. The next six cells show
            // CurrentCalculationsDebitSumSt and then the Debit total, base, percent, penalty and
            // additional services values.
            cell.Value = CommonTools.FormatSumm(contractDto.OperationBalanceSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3c243606-ab69-466a-8082-82f9440ccd4c";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.CurrentCalculationsDebitSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.DebitTotalSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "30f7d434-bae1-46ae-8f3e-453f5564dd31";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.DebitBaseSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.DebitPercentSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "886bf30d-b884-4523-be0c-b9ecb7e00bb7";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.DebitPenySumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "67b96d0b-4b46-417d-9f41-f561a76547f1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.DebitAdditionalServicesSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "56377127-39c7-4dd0-abd4-1692cafa8e5d";
            cell.CellType = TableCellTypes.Text;
            // The paid amounts by component come next: base, percent, penalty, fine, additional
            // services and the paid total.
            cell.Value = CommonTools.FormatSumm(contractDto.PaydBaseSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "0144bc94-fd13-4ec6-bd64-fad6587916a5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PaydPercentSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d9344c60-68eb-46ed-9724-be52b0238a5d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PaydPenySumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "9eeca953-95dd-4e5f-877b-74ea7a899ca5";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PaydFineSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PaydAddServicesSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "e08810bb-374f-4bab-a1b7-ccdd109c4c5f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PaydTotalSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "efd4d6a0-d0a2-4ea4-836c-097558843357";
            cell.CellType = TableCellTypes.Text;
            // Income, expense and profit totals follow. TotalProfitSt is shown here for every
            // state, whereas the sold-profit cell near the end shows the same property only for
            // sold contracts.
            cell.Value = CommonTools.FormatSumm(contractDto.ProfitInSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8a7be655-ec4d-44dd-a38c-5eea1751096f";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.ProfitOutSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "391775d5-18f1-4152-b035-12a1e449705d";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.TotalProfitSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "ca849c12-5ed9-4a86-952e-7d7d4d96e97d";
            cell.CellType = TableCellTypes.Text;
            // Leasing amounts start here. They are filled for every contract, with no check on the
            // contract type.
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingDKPSum);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c88830f0-c27d-4ac5-9890-81e792cb2f83";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingAvansesSum);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "45fc3f9a-8647-4ab3-a705-987d89977343";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingAvansesFirstPay);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "52bbe87b-9ea9-4a78-96bb-b7d07a6dcc82";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingDkpFormedSum);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "29f2830c-a36e-4253-a44e-97d591f4a08b";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingMarketSum);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "bcd3065d-0261-41ec-9870-6c31da37bf7c";
            cell.CellType = TableCellTypes.Text;
            // The month count is turned into a string before being passed to FormatSumm, unlike
            // the numeric sums around it. LeasingAmountOfFinancing below is passed the same way.
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingAvansesCountMonth.ToString());
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "105febb1-1900-4cdd-ae5b-4379ebf72cee";
            cell.CellType = TableCellTypes.Text;
            // The leasing act date is blank unless it is later than MinSystemDate.
            cell.Value = contractDto.LeasingActDate > DateTime2.MinSystemDate
                ? contractDto.LeasingActDate.ToString(Config.DefaultDateFormat) : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3175e31a-86df-4a01-b20d-3d6a3dc1c957";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.LeasingAmountOfFinancing.ToString());
            result.Cells.Add(cell);



            cell = new TableCellDto();
            cell.ColumnId = "0450cb60-d2da-4064-a63d-b684a36a7bb0";
            cell.CellType = TableCellTypes.Text;
            // The date the contract moved to realisation is blank unless it is later than
            // MinSystemDate.
            cell.Value = contractDto.MoveToRealisationDateSt > DateTime2.MinSystemDate ?
                contractDto.MoveToRealisationDateSt.ToString(Config.DefaultDateFormat) : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "dbfed119-588d-465a-a60d-fbb96363ed1f";
            cell.CellType = TableCellTypes.Text;
            // Salon entry and pre-sale sums are formatted without any state check.
            cell.Value = CommonTools.FormatSumm(contractDto.InSalonSumSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8DF64940-F8C4-421B-802D-DDE96FBC4327";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.PreSaleSummSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D88660AE-CFDF-46B9-B891-BC0B0C0D5EAB";
            cell.CellType = TableCellTypes.Text;
            // The sale date is blank unless it is later than MinSystemDate. The sale sums that
            // follow are formatted unconditionally.
            cell.Value = contractDto.SaledDateSt > DateTime2.MinSystemDate
                            ? contractDto.SaledDateSt.ToString(Config.DefaultDateFormat)
                            : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8CF6A197-2656-489D-AFDF-A8B6D39577F1";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.SaleSummSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "47BE2AA1-6792-4A89-A0ED-1D51D4656999";
            cell.CellType = TableCellTypes.Text;
            // The cell under the sold income column takes SaleIncomeSt from the DTO.
            cell.Value = CommonTools.FormatSumm(contractDto.SaleIncomeSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "26e2a65d-e959-4861-a9bb-a590c03bac5d";
            cell.CellType = TableCellTypes.Text;
            // Auto and other expenses are shown for every state. Only the two profit cells after
            // them depend on the contract state.
            cell.Value = CommonTools.FormatSumm(contractDto.AutoExpensesSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4e55e533-bee0-41b6-90d2-cbf62ee09cb8";
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.FormatSumm(contractDto.OtherExpensesSt);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "04c7a1b8-038e-4326-87eb-9ef82749a5bf";
            cell.CellType = TableCellTypes.Text;
            // Sale profit is shown only for contracts in DogovorState.Sold. Every other state
            // shows a formatted zero, regardless of what SaleProfitSt holds.
            cell.Value = CommonTools.FormatSumm(contractDto.State == DogovorState.Sold
                                                    ? contractDto.SaleProfitSt
                                                    : 0);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "09d93b1b-101b-4d35-a4b8-4194772f4f0e";
            cell.CellType = TableCellTypes.Text;
            // Applies the same Sold-only rule to TotalProfitSt. For a contract in any other state
            // this cell shows a formatted zero, while the earlier profit column still shows the
            // stored TotalProfitSt.
            cell.Value = CommonTools.FormatSumm(contractDto.State == DogovorState.Sold
                                                            ? contractDto.TotalProfitSt
                                                            : 0);
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8908b10e-2f9e-4a29-9fee-ac49a39d9dd3";
            cell.CellType = TableCellTypes.Text;
            // The second-loan date is blank unless it is later than MinSystemDate, like the other
            // optional dates.
            cell.Value = contractDto.SecondLoanDate > DateTime2.MinSystemDate ?
                contractDto.SecondLoanDate.ToString(Config.DefaultDateFormat) : "";
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "8f83f5ea-ec50-493c-a8dc-8ec83a0c74e5";
            cell.CellType = TableCellTypes.Text;
            // SecondLoanCompanies goes into the cell as is, with no formatting or empty-value
            // handling.
            cell.Value = contractDto.SecondLoanCompanies;
            result.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "6e26e142-80fc-46d9-9116-1d3735147737";
            cell.CellType = TableCellTypes.Text;
            // The stored value is scaled by 100 before formatting. For example, 3 is passed to
            // FormatSumm as 300.
            cell.Value = CommonTools.FormatSumm(contractDto.ClientPdnValue*100);
            result.Cells.Add(cell);

            // Shared trailing cells come last. This second call overwrites userFlags, so the value
            // assigned by the first call does not reach the caller.
            TableRowDto commonRowsLast =
                RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);


            // Only the helper row's Cells are taken. Appending them here keeps the row in line
            // with GetColumns, where GetLastCommonSettings comes last.
            result.Cells.AddRange(commonRowsLast.Cells);

            // The row now holds the shared leading cells, the 68 contract cells in column order
            // and the shared trailing cells.
            return result;
        }

    }
}
