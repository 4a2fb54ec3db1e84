/*
 * Defines the current-contracts table on top of the shared contract base factory: the filter
 * panel, the column list and one rendered row per contract. GetFilter takes the base filter and
 * appends contract-specific fields, first to PrimaryFields and then to SecondaryFields. GetColumns
 * and RenderTableRow both work in three blocks: common first columns or cells, 51 specific ones,
 * then common last ones. Each specific cell is tied to its column only by an id string repeated as
 * a literal in both methods. The class keeps no state of its own; every call builds new DTOs from
 * its arguments.
 */
using System.Collections.Generic;
using OBBELOR.Libs;
using static RennoLio.Dogovor;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.Utils;
using DRADELIN.Base;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Flags;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Log;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Observers;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Config = DRADELIN.Base.Config;

namespace DRADELIN.Common.Modules.Contracts
{
    #region Контракты текущие
    /// <summary>
    /// Builds the filter panel, column list and table rows for the current-contracts table on top
    /// of the shared contract base factory.
    /// </summary>
    public class CurrentContractsDtoFactory : CommonContractsBaseFactory
    {
        /// <summary>
        /// Параметры фильтра
        /// </summary>
        /// <param name="currentValues"></param>
        /// <param name="currentFilials"></param>
        /// <param name="currentCompanies"></param>
        /// <returns></returns>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The base filter comes first, so every field below is appended after the common ones,
            // and the panel keeps that order.
            var res = base.GetFilter(currentValues, currentFilials, currentCompanies);

            // Both variables are reused for every field. Each object is added to the result before
            // the variable is reassigned, so reuse never loses an earlier field.
            FilterFieldDto tmpRes = null;
            // Only the grouped fields (payment date, overdue range, open date) use this variable
            // for their child fields.
            FilterFieldDto tmpChild = null;

            //Филиалы
            tmpRes = GetUserCheckedFilialsField("ddlCheckedFilials", "Текущие филиалы", currentFilials, currentValues);
            // This field takes both the filials passed in and the current values, so what it shows
            // depends on both arguments.
            res.PrimaryFields.Add(tmpRes);

            //Компания
            tmpRes = GetCompanyComboBox("ddlMoneyMoveCompany", "Компания", currentCompanies);
            // Unlike the filial field, the company combo gets only the company list and not
            // currentValues.
            res.PrimaryFields.Add(tmpRes);
            
            //Дата оплаты
            tmpRes = new FilterFieldDto() { FieldTitle = "Дата оплаты", FieldId = "subField-datePaymentBegin-datePaymentEnd", SubItems = new List<FilterFieldDto>() };
            // The group is added while its SubItems list is still empty. The children added below
            // still show up because the list is the same object held by the result.
            res.PrimaryFields.Add(tmpRes);
            //Дата оплаты с
            tmpChild = new FilterFieldDto() { FieldTitle = "с", FieldId = "datePaymentBegin", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            // Both date children start Disabled with an empty default. The group id is "subField-"
            // followed by the two child ids joined by a hyphen. The overdue and open-date groups
            // follow the same pattern, so renaming a child id breaks the pattern unless the group
            // id is renamed too.
            tmpRes.SubItems.Add(tmpChild);
            //Дата оплаты по
            tmpChild = new FilterFieldDto() { FieldTitle = "по", FieldId = "datePaymentEnd", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            // The upper bound of the payment-date range sits in the same SubItems list, right
            // after the lower bound.
            tmpRes.SubItems.Add(tmpChild);

            //Флаги    
            tmpRes = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Contract, currentValues, false);
            // Both flag selectors call the same helper with BaseObjectTypes.Contract. Only the
            // last argument differs: false here for the including selector, true for the excluding
            // one below.
            res.PrimaryFields.Add(tmpRes);

            //Исключающие флаги
            tmpRes = GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", BaseObjectTypes.Contract, currentValues, true);
            // Passing true builds the excluding variant under its own field id, so both selectors
            // can appear and hold values independently.
            res.PrimaryFields.Add(tmpRes);

            //Просрочка по оплате
            tmpRes = new FilterFieldDto() { FieldTitle = "Просрочка по оплате", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbIsOverdueContracts", DefaultValue = "0" };
            // The checkbox starts unchecked ("0"). The overdue day range follows as a separate
            // group and is not nested under this checkbox.
            res.PrimaryFields.Add(tmpRes);
            //Поле Просрочка от до в одном subItems
            tmpRes = new FilterFieldDto() { FieldTitle = "", FieldId = "subField-txtOverdueDaysFrom-txtOverdueDaysTo", SubItems = new List<FilterFieldDto>() };
            // The group title is empty, so the range appears without a heading. Its id follows the
            // "subField-<from>-<to>" pattern of the date groups.
            res.PrimaryFields.Add(tmpRes);
            //Просрочка от
            tmpChild = new FilterFieldDto() { FieldTitle = "от", FieldType = FilterFieldTypes.Text, FieldId = "txtOverdueDaysFrom", DefaultValue = "" };
            // Unlike the date children, the range bounds are plain text fields and are not marked
            // Disabled.
            tmpRes.SubItems.Add(tmpChild);
            //Просрочка до
            tmpChild = new FilterFieldDto() { FieldTitle = "до", FieldType = FilterFieldTypes.Text, FieldId = "txtOverdueDaysTo", DefaultValue = "" };
            // Upper bound of the overdue range, the second child of the same group.
            tmpRes.SubItems.Add(tmpChild);
            //Долг от
            tmpRes = new FilterFieldDto() { FieldTitle = "Долг от", FieldType = FilterFieldTypes.Text, FieldId = "txtBalanceStart", DefaultValue = "" };
            // The debt bounds are two separate text fields, not a group, so each takes its own
            // slot in PrimaryFields.
            res.PrimaryFields.Add(tmpRes);
            //Долг до
            tmpRes = new FilterFieldDto() { FieldTitle = "Долг до", FieldType = FilterFieldTypes.Text, FieldId = "txtBalanceEnd", DefaultValue = "" };
            // Last primary field. Everything after it goes to the secondary list.
            res.PrimaryFields.Add(tmpRes);

            //Сотрудник
            tmpRes = GetUserCombo("ddlUsers", "Сотрудник", BaseObjectTypes.Contract, currentValues, true);
            // From here on, fields go into SecondaryFields rather than PrimaryFields, which keeps
            // them separate from the fields above.
            res.SecondaryFields.Add(tmpRes);

            //Тип сотрудника
            tmpRes = GetUserTypesCombo("ddlUserType", "Тип сотрудника");
            // The user-type combo is built from its id and title only, with no current values or
            // object type.
            res.SecondaryFields.Add(tmpRes);

            //Дата Открытия
            tmpRes = new FilterFieldDto() { FieldTitle = "Дата открытия", FieldId = "subField-dateOpenBegin-dateOpenEnd", SubItems = new List<FilterFieldDto>() };
            // Same shape as the payment-date group: a titled parent with two disabled date
            // children, "с" then "по".
            res.SecondaryFields.Add(tmpRes);
            //Дата откр с
            tmpChild = new FilterFieldDto() { FieldTitle = "с", FieldId = "dateOpenBegin", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            // Lower bound of the open-date range.
            tmpRes.SubItems.Add(tmpChild);
            //Дата откр по
            tmpChild = new FilterFieldDto() { FieldTitle = "по", FieldId = "dateOpenEnd", Disabled = true, FieldType = FilterFieldTypes.Date, DefaultValue = "" };
            // Upper bound of the open-date range.
            tmpRes.SubItems.Add(tmpChild);

            //Мониторинг
            tmpRes = new FilterFieldDto() { FieldTitle = "Мониторинг", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbCircleCheckFlag", DefaultValue = "0" };
            // The monitoring checkbox and its start date are two independent fields, not a group.
            res.SecondaryFields.Add(tmpRes);
            //Мониторинг с даты
            tmpRes = new FilterFieldDto() { FieldTitle = "с даты", FieldType = FilterFieldTypes.Date, FieldId = "dateCircleCheckFrom", DefaultValue = "" };
            // A plain date field with an empty default, set on its own next to the monitoring
            // checkbox.
            res.SecondaryFields.Add(tmpRes);

            //Типы пакетов документов
            tmpRes = GetContractDocTypeCheckedList("ddlContractsType", "Пакет документов");
            // The document-package list takes no current values, unlike the client selectors that
            // follow.
            res.SecondaryFields.Add(tmpRes);

            //Юридический статус
            tmpRes = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Client, currentValues);
            // This selector and the loyalty one use BaseObjectTypes.Client. The flag and user
            // fields above use Contract.
            res.SecondaryFields.Add(tmpRes);

            //Уровень лояльности
            tmpRes = GetClientLoyaltyStatusMultySelect("ddlClientLoyaltyStatus", "Уровень лояльности", BaseObjectTypes.Client, currentValues);
            // Built the same way as the legal-status selector, under its own id.
            res.SecondaryFields.Add(tmpRes);

            //Изменения маяков
            tmpRes = new FilterFieldDto() { FieldTitle = "Изменения маяков", FieldType = FilterFieldTypes.Date, FieldId = "dateObjserversDateFrom", DefaultValue = "" };
            // A single date, with no matching "to" field.
            res.SecondaryFields.Add(tmpRes);

            //Статус маяков
            tmpRes = new FilterFieldDto()
            {
                FieldTitle = "Статус маяков",
                FieldType = FilterFieldTypes.Combobox,
                FieldId = "ddlObserverState",
                Values = new List<FilterFieldValueDto>()
                {
                    new FilterFieldValueDto(){ Value = "-1", Title = "Неважно" },
                    new FilterFieldValueDto(){ Value = "1", Title = "Все включены" },
                    new FilterFieldValueDto(){ Value = "2", Title = "Все выключены" },
                    new FilterFieldValueDto(){ Value = "3", Title = "Все неивестны" },
                    new FilterFieldValueDto(){ Value = "4", Title = "Различные статусы" },
                    new FilterFieldValueDto(){ Value = "5", Title = "Есть включенные" },
                    new FilterFieldValueDto(){ Value = "6", Title = "Нет включенных" },
                    new FilterFieldValueDto(){ Value = "7", Title = "Выключены > 8 часов" },
                    new FilterFieldValueDto(){ Value = "8", Title = "Выключены > 24 часов" }
                },
                DefaultValue = "-1"
            };
            // The combo offers codes "-1" to "8", with "-1" ("Неважно", any status) as the
            // default. For example, choosing "Выключены > 24 часов" gives the value "8". New
            // options must use a code that is not already taken.
            res.SecondaryFields.Add(tmpRes);
            //Дата включения маяка
            tmpRes = new FilterFieldDto() { FieldTitle = "Маяк Включен с даты", FieldType = FilterFieldTypes.Date, FieldId = "dateObserversChangeStateOn", DefaultValue = "" };
            // One of two separate date fields for observer state changes; this one is labelled for
            // switching on.
            res.SecondaryFields.Add(tmpRes);
            //Дата выключения маяка
            tmpRes = new FilterFieldDto() { FieldTitle = "Маяк Выключен с даты", FieldType = FilterFieldTypes.Date, FieldId = "dateObserversChangeStateOff", DefaultValue = "" };
            // The matching date field for switching off, with its own id.
            res.SecondaryFields.Add(tmpRes);
            //Выезд ТС за зоны
            tmpRes = new FilterFieldDto()
            {
                FieldTitle = "Выезд ТС за зону",
                FieldType = FilterFieldTypes.CheckedList,
                FieldId = "ddlOutOfUsingTerritory",
                Values = new List<FilterFieldValueDto>()
                {
                    new FilterFieldValueDto(){ Value = "-1", Title = "Неважно" },
                    new FilterFieldValueDto(){ Value = ((long) ObserverLocationUsingTerritory.MultySigmaAlert).ToString(), Title = ObserverLocationUsingTerritory.MultySigmaAlert.ToBaseViewRepresentation() },
                    new FilterFieldValueDto(){ Value = ((long) ObserverLocationUsingTerritory.SigmaAlert).ToString(), Title = ObserverLocationUsingTerritory.SigmaAlert.ToBaseViewRepresentation() },
                    new FilterFieldValueDto(){ Value = ((long) ObserverLocationUsingTerritory.MultyOutsideUsingTerritory).ToString(), Title = ObserverLocationUsingTerritory.MultyOutsideUsingTerritory.ToBaseViewRepresentation() },
                    new FilterFieldValueDto(){ Value = ((long) ObserverLocationUsingTerritory.Outside).ToString(), Title = ObserverLocationUsingTerritory.Outside.ToBaseViewRepresentation() },
                    new FilterFieldValueDto(){ Value = ((long) ObserverLocationUsingTerritory.Inside).ToString(), Title = ObserverLocationUsingTerritory.Inside.ToBaseViewRepresentation() }
                },
                DefaultValue = "-1"
            };
            // Apart from the "-1" any-value entry, each option's value is an
            // ObserverLocationUsingTerritory member cast to long and then to a string. Its title
            // comes from ToBaseViewRepresentation, so the list follows the enum. Being a
            // CheckedList, the field can hold several options at once.
            res.SecondaryFields.Add(tmpRes);

            //Открытые дела
            tmpRes = new FilterFieldDto() { FieldTitle = "Открытые дела", FieldType = FilterFieldTypes.CheckBox, FieldId = "chbIsOpenAccountsReceivable", DefaultValue = "0" };
            // The open-cases checkbox starts unchecked, like the other checkboxes here.
            res.SecondaryFields.Add(tmpRes);

            //соц фильтры, Инвестор - Партнер
            tmpRes = GetInvestorMultySelect("ddlInvestor", "Инвестор");
            // The investor and partner selectors are built from an id and title only. They are the
            // last two secondary fields.
            res.SecondaryFields.Add(tmpRes);
            tmpRes = GetContractPartnerMultySelect("ddlContractPartner", "Партнер");
            // Partner multi-select, appended after the investor one.
            res.SecondaryFields.Add(tmpRes);
            // The result holds the base fields first, then the primary and secondary fields added
            // here in the order shown.
            return res;
        }

        /// <summary>
        /// Сортировка
        /// </summary>
        public override SortModes DefaultSortDirection
        {
            // The getter returns the same constant on every call and reads no state.
            get
            {
                // Used when no sort is chosen: NumberDesc.
                return SortModes.DESC;
            }
        }
        
        /// <summary>
        /// Получение списка колонок таблицы 
        /// </summary>
        /// <returns></returns>
        public override List<ColumnSettings> GetColumns()
        {
            //Собираем колонки таблицы
            var result = new List<ColumnSettings>();

            // The final column order is the common first columns, then the specific columns below,
            // then the common last columns. RenderTableRow adds its cells in the same three
            // blocks.
            result.AddRange(GetFirstCommonSettings());
            #region Specific columns

            // Each column id here must equal the ColumnId of a cell built in RenderTableRow; the
            // ids are the only link between a column and its cell. The last string argument, where
            // given, names the sort key for that column.
            result.AddRange(new List<ColumnSettings>()
            {
                new ColumnSettings("8e24a393-5b5b-4049-bfa8-755a8c5d6a08","Код", 80, false),
                new ColumnSettings("66B90649-C5F5-4A9E-919F-F13B950368A5", "Открыт", 100, true, "-4"),
                new ColumnSettings("680EEB11-8D85-438B-9C39-B71C3C5125EE", "Оплата", 100, true, "PaymentDateSt"),
                new ColumnSettings("D342CC31-A85E-42FC-B6F6-944620E12F35", "До оплаты", 100, true, "DaysToPaymentSt"),
                new ColumnSettings("138975a1-1381-4d9c-bea3-816423c819b8", "Просрочка", 100, true, "DaysToPaymentSt") {IsUsage = false},
                new ColumnSettings("F8659BBE-05BD-484E-A7FA-0521434129DB","Тариф", 150, true),
                new ColumnSettings("28af8098-24c0-43e2-8a35-3bf33266a7e8", "График", 150, true, "PaymentGraphType"){IsUsage = false},
                new ColumnSettings("ec9e879d-5a7c-4a33-aa1a-e9c7e67e1b0c", "График.Знач1", 150, true, "PaymentGraphVal1St"){IsUsage = false},
                new ColumnSettings("97f381f3-8cd4-43dc-93bd-ea481e04d3df", "График.Знач2", 150, true, "PaymentGraphVal2St"){IsUsage = false},
                new ColumnSettings("14520a3e-9a94-4fac-b9fb-73c1979c8233", "Скидка", 70, true, "PercentDiscount"){IsUsage = false},
                new ColumnSettings("c034f757-c31f-4bf0-a7e5-a1216001ba16", "ПДП", 70, true, "FullCloseMinMonth"){IsUsage = false},
                new ColumnSettings("fc1a7cdc-1c9e-429a-b527-f9650ff16c43", "Дней", 70, true, "CountOpenedDaysSt"){IsUsage = false},
                new ColumnSettings("C4FFF40D-0FB0-44F2-835E-736093C39495", "Клиент", 250, true, "fullClientFIO"),
                new ColumnSettings("6B23E8AC-16C3-4794-A371-3981143EE159","Телефон", 110, false){IsUsage = false},
                new ColumnSettings("4a6b77be-88bf-44bf-872f-3f01cb21950b", "ПДН", 70, true, "ClientPdnValue"){IsUsage = false},
                new ColumnSettings("7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0","Займ", 70, true, "OriginalContractSumSt"),
                new ColumnSettings("E1AD7D90-9A82-429C-858E-BD7EEEEF0332","Инвест.Сумма", 70, true, "InvestedSumm"){IsUsage = false},
                new ColumnSettings("8dfc46ef-b1e8-4812-b3e8-df285a015ba9","Оценка", 70, true, "CollateralAssessedCost"){IsUsage = false},
                new ColumnSettings("4f852b52-f53c-4bd6-a65e-9e0cee351d0b","Проценты", 70, true, "OriginalPercentSumSt"){IsUsage = false},
                new ColumnSettings("4ad646f5-fb6e-4386-b8b0-5f2d84884b51", "Нач.ПоГраф.Т+П", 90, true, "TotalSumByGraphSt"){IsUsage = false},
                new ColumnSettings("646f20aa-193c-4a39-bbff-842e64c65d3e", "Нач.ПоГраф.Тело", 90, true, "BaseSumByGraphSt"){IsUsage = false},
                new ColumnSettings("79949787-d3b1-402b-82cf-bd4b923779ef", "Нач.ПоГраф.Процент", 90, true, "PercentSumByGraphSt"){IsUsage = false},
                new ColumnSettings("bb4678b9-c179-41e0-9e45-2bb6385d3255", "Нач.Всего", 90, true, "CurrentToPaymentTotalSumSt"){IsUsage = false},
                new ColumnSettings("2ab691c7-4b72-4d06-a342-99c95a19059a", "Нач.Т+П", 90, true, "CurrentToPaymentBaseAndPercentSumSt"){ IsUsage = false},
                new ColumnSettings("9c9f59cb-c005-4c8d-999d-0b1d79f881f0", "Нач.Тело", 90, true, "CurrentToPaymentBaseSumSt"){ IsUsage = false},
                new ColumnSettings("2686362e-14ce-4415-99b8-c402b9d19860", "Нач.Проценты", 90, true, "CurrentToPaymentPercentSumSt"){ IsUsage = false},
                new ColumnSettings("b77fd477-79b5-4f30-8798-208360ea1f05", "Нач.Пени", 90, true, "CurrentToPaymentPenySumSt"){ IsUsage = false},
                new ColumnSettings("783df20d-517b-47e1-a211-9ee404fe5a58", "Нач.ДП", 90, true, "CurrentToPaymentAdditionalServicesSumSt"){ IsUsage = false},
                new ColumnSettings("586704ac-e596-4abe-825a-71e3cd8959b9","Сальдо", 70, true, "BalanceBaseSumSt"),
                new ColumnSettings("b5f338e5-4936-4787-9bdc-27e02ca30c3b", "Залог", 70, true, "DepositSummSt"),
                new ColumnSettings("df75fced-1de0-4a51-b646-ff4b0d361b7c", "Залог.Баланс", 70, true, "DepositBalanceSt"),
                new ColumnSettings("4054e43d-684d-4fdc-a34d-da273834480a","Резервы", 70, true, "BaseSumReserved"){IsUsage = false},
                new ColumnSettings("d60d4dfc-a481-4836-bc8d-a383a5abf06a" ,"Баланс", 70, true, "TotalBalanceSumSt"),
                new ColumnSettings("cefb7f2b-d2a2-4afb-ab72-19016e17b3af" ,"Оплата.П", 120, true, "LastPaymentDateTime"){IsUsage = false},
                new ColumnSettings("b1d80f42-3cf3-4ff9-8013-b7f90956acd2" ,"Закрытие", 70, true, "TotalCloseSumSt"){IsUsage = false},
                new ColumnSettings("14286c35-a92c-4736-bb29-ae5d16805a67" ,"Долг", 70, true, "OperationBalanceSumSt"),
                new ColumnSettings("3c243606-ab69-466a-8082-82f9440ccd4c","Долг.Оплата", 90, true, "CurrentCalculationsDebitSumSt"){ IsUsage = false},
                new ColumnSettings("8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2","Долг.Начислен", 90, true, "DebitTotalSumSt"){ IsUsage = false},
                new ColumnSettings("30f7d434-bae1-46ae-8f3e-453f5564dd31","Долг.Н.Тело", 90, true, "DebitBaseSumSt"){ IsUsage = false},
                new ColumnSettings("f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d","Долг.Н.Проценты", 90, true, "DebitPercentSumSt"){ IsUsage = false},
                new ColumnSettings("886bf30d-b884-4523-be0c-b9ecb7e00bb7","Долг.Н.Пени", 90, true, "DebitPenySumSt"){ IsUsage = false},
                new ColumnSettings("67b96d0b-4b46-417d-9f41-f561a76547f1" ,"Долг.Н.Услуги", 90, true, "DebitAdditionalServicesSumSt"){ IsUsage = false},
                new ColumnSettings("56377127-39c7-4dd0-abd4-1692cafa8e5d", "Тело.О", 70, true, "PaydBaseSumSt"){IsUsage = false},
                new ColumnSettings("0144bc94-fd13-4ec6-bd64-fad6587916a5", "Проценты.О", 70, true, "PaydPercentSumSt"){IsUsage = false},
                new ColumnSettings("d9344c60-68eb-46ed-9724-be52b0238a5d", "Пени.О", 70, true, "PaydPenySumSt"){IsUsage = false},
                new ColumnSettings("9eeca953-95dd-4e5f-877b-74ea7a899ca5", "Штрафы.О", 70, true, "PaydFineSumSt"){IsUsage = false},
                new ColumnSettings("2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d", "Услуги.О", 70, true, "PaydAddServicesSumSt"){IsUsage = false},
                new ColumnSettings("e08810bb-374f-4bab-a1b7-ccdd109c4c5f", "Всего.О", 70, true, "PaydTotalSumSt"){IsUsage = false},
                new ColumnSettings("efd4d6a0-d0a2-4ea4-836c-097558843357", "Доход", 70, true, "ProfitInSt"){IsUsage = false},
                new ColumnSettings("8a7be655-ec4d-44dd-a38c-5eea1751096f", "Расход", 70, true, "ProfitOutSt"){IsUsage = false},
                new ColumnSettings("391775d5-18f1-4152-b035-12a1e449705d", "Прибыль", 70, true, "TotalProfitSt"){IsUsage = false},
            });

            #endregion

            // This block must stay last so the trailing common columns line up with the cells from
            // RenderCommonTableRowLast.
            result.AddRange(GetLastCommonSettings());

            // Columns with IsUsage = false stay in the list, and RenderTableRow still builds a
            // cell for each of them.
            return result;
        }

        /// <summary>
        /// Преобразование в спец тип из basedObject -> рендеринг таблицы
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="personalDataAccessLevel"></param>
        /// <param name="obj"></param>
        /// <param name="userFlags"></param>
        /// <returns></returns>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<FlagInfo> userFlags)
        {
            // The row is built from the DogovorInfo view of the object, converted by the module
            // helper. All specific cells below read from that converted DTO, not from obj
            // directly.
            var dogovorInfo = obj as DogovorInfo;
            // The as cast gives null for any object that is not a DogovorInfo, and that null is
            // passed to ToModuleDto unchanged.
            var currentContract = XLContractModuleHelper.ToModuleDto(dogovorInfo);

            // The row Id and Title come from the converted contract. The common cells are added
            // next, before any specific ones.
            TableRowDto res = new TableRowDto()
            {
                Id = currentContract.BaseObjectId,
                Title = currentContract.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            //Рендерим основные колонки

            var firstRows = RenderCommonTableRowFirst(currentUser, personalDataAccessLevel, obj, out userFlags);
            // Only the cells of the common first row are taken; its own Id and Title are not used.
            res.Cells.AddRange(firstRows.Cells);          

            #region Специфичные колонки

            // The variable is reused for every cell. Each cell is added before reassignment, so no
            // cell is lost.
            TableCellDto tmpCell = null;

            // The specific cells follow the exact order of the specific columns in GetColumns, one
            // cell per column, 51 in all.
            tmpCell = new TableCellDto()
            {
                ColumnId = "8e24a393-5b5b-4049-bfa8-755a8c5d6a08",
                CellType = TableCellTypes.Text,
                Value = currentContract.InternalCode
            };
            // Each specific cell is appended right after it is built, so the list order matches
            // the order of construction.
            res.Cells.Add(tmpCell);

            // The creation date is formatted with the shared default date format. In GetColumns
            // this column sorts by the key "-4".
            tmpCell = new TableCellDto()
            {
                ColumnId = "66B90649-C5F5-4A9E-919F-F13B950368A5",
                CellType = TableCellTypes.Text,
                Value = currentContract.CreationDate.ToString(Config.DefaultDateFormat)
            };
            // From here on every cell is TableCellTypes.Text, including sums and dates, which are
            // already formatted as strings.
            res.Cells.Add(tmpCell);


            // DateTime2.MinSystemDate marks an unset payment date and shows as an empty cell. Any
            // other date is formatted like the creation date.
            tmpCell = new TableCellDto()
            {
                ColumnId = "680EEB11-8D85-438B-9C39-B71C3C5125EE",
                CellType = TableCellTypes.Text,
                Value = currentContract.PaymentDateSt == DateTime2.MinSystemDate ? "" : currentContract.PaymentDateSt.ToString(Config.DefaultDateFormat),
            };
            // The payment-date cell is added before the days-to-payment cell, matching the column
            // order.
            res.Cells.Add(tmpCell);

            // During a ban period the cell is empty. Otherwise the day count is followed by a
            // space and the word from GetDaysCountString for that count. With 5 days, for example,
            // the value is "5 " plus GetDaysCountString(5).
            tmpCell = new TableCellDto()
            {
                ColumnId = "D342CC31-A85E-42FC-B6F6-944620E12F35",
                CellType = TableCellTypes.Text,
                Value = currentContract.IsBanPeriod ? "" : currentContract.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(currentContract.DaysToPaymentSt)
            };
            res.Cells.Add(tmpCell);

            // The overdue day count is shown as a raw number. In GetColumns this column shares the
            // DaysToPaymentSt sort key with the days-to-payment column.
            tmpCell = new TableCellDto()
            {
                ColumnId = "138975a1-1381-4d9c-bea3-816423c819b8",
                CellType = TableCellTypes.Text,
                Value = currentContract.OverdueDaysCountSt.ToString()
            };
            res.Cells.Add(tmpCell);

            // The tariff title is shown as stored, without formatting.
            tmpCell = new TableCellDto()
            {
                ColumnId = "F8659BBE-05BD-484E-A7FA-0521434129DB",
                CellType = TableCellTypes.Text,
                Value = currentContract.TarifTitleSt
            };
            res.Cells.Add(tmpCell);

            // The schedule type is turned into a title by the payment-graph utility, which also
            // receives the configured custom names.
            tmpCell = new TableCellDto()
            {
                ColumnId = "28af8098-24c0-43e2-8a35-3bf33266a7e8",
                CellType = TableCellTypes.Text,
                Value = DRADELIN.Base.FinTech.PaymentGraph.Utils.GetPaymentGraphTypeTitleByType(currentContract.PaymentGraphType, RennoLio.Config.PaymentGraph.CustomNames)
            };
            res.Cells.Add(tmpCell);

            // Only positive values are shown, with two decimals, so 12.5 becomes "12.50" (decimal
            // separator from the current culture). Zero or negative gives an empty cell.
            tmpCell = new TableCellDto()
            {
                ColumnId = "ec9e879d-5a7c-4a33-aa1a-e9c7e67e1b0c",
                CellType = TableCellTypes.Text,
                Value = currentContract.PaymentGraphVal1St > 0 ? currentContract.PaymentGraphVal1St.ToString("F2") : ""
            };
            res.Cells.Add(tmpCell);

            // Same rule as the first schedule value: positive values with two decimals, otherwise
            // empty.
            tmpCell = new TableCellDto()
            {
                ColumnId = "97f381f3-8cd4-43dc-93bd-ea481e04d3df",
                CellType = TableCellTypes.Text,
                Value = currentContract.PaymentGraphVal2St > 0 ? currentContract.PaymentGraphVal2St.ToString("F2") : ""
            };
            res.Cells.Add(tmpCell);

            // The discount, grace-period and day-count cells use plain ToString with no sum
            // formatting.
            tmpCell = new TableCellDto()
            {
                ColumnId = "14520a3e-9a94-4fac-b9fb-73c1979c8233",
                CellType = TableCellTypes.Text,
                Value = currentContract.PercentDiscount.ToString()
            };
            res.Cells.Add(tmpCell);

            // FullCloseMinMonth is shown as its plain string form.
            tmpCell = new TableCellDto()
            {
                ColumnId = "c034f757-c31f-4bf0-a7e5-a1216001ba16",
                CellType = TableCellTypes.Text,
                Value = currentContract.FullCloseMinMonth.ToString()
            };
            res.Cells.Add(tmpCell);

            // CountOpenedDaysSt is shown as its plain string form.
            tmpCell = new TableCellDto()
            {
                ColumnId = "fc1a7cdc-1c9e-429a-b527-f9650ff16c43",
                CellType = TableCellTypes.Text,
                Value = currentContract.CountOpenedDaysSt.ToString()
            };
            res.Cells.Add(tmpCell);

            // The client name is shown as is. Only the phone cell below is passed through the
            // personal data access level.
            tmpCell = new TableCellDto()
            {
                ColumnId = "C4FFF40D-0FB0-44F2-835E-736093C39495",
                CellType = TableCellTypes.Text,
                Value = currentContract.ClientFIO
            };
            res.Cells.Add(tmpCell);

            // RenderPhone decides from personalDataAccessLevel how the main phone appears, so this
            // cell can differ between users.
            tmpCell = new TableCellDto()
            {
                ColumnId = "6B23E8AC-16C3-4794-A371-3981143EE159",
                CellType = TableCellTypes.Text,
                Value = RenderPhone(personalDataAccessLevel, currentContract.MainPhone)
            };
            res.Cells.Add(tmpCell);

            // The stored value is multiplied by 100 before formatting, so a stored 0.45 is
            // formatted as 45.
            tmpCell = new TableCellDto()
            {
                ColumnId = "4a6b77be-88bf-44bf-872f-3f01cb21950b",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.ClientPdnValue * 100)
            };
            res.Cells.Add(tmpCell);

            // From here the money cells go through CommonTools.FormatSumm, so all sums share one
            // format.
            tmpCell = new TableCellDto()
            {
                ColumnId = "7A1F60AE-4E2C-4A73-825B-D56E9D2DA7B0",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.OriginalContractSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "E1AD7D90-9A82-429C-858E-BD7EEEEF0332",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.InvestedSumm)
            };
            res.Cells.Add(tmpCell);

            // The column id here equals ColumnIds.CollateralAssessedCost, written out as a
            // literal.
            tmpCell = new TableCellDto()
            {
                ColumnId = "8dfc46ef-b1e8-4812-b3e8-df285a015ba9",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CollateralAssessedCost)
            };
            res.Cells.Add(tmpCell);

            // The column id here equals ColumnIds.OriginalPercentSumSt, written out as a literal.
            tmpCell = new TableCellDto()
            {
                ColumnId = "4f852b52-f53c-4bd6-a65e-9e0cee351d0b",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.OriginalPercentSumSt)
            };
            res.Cells.Add(tmpCell);

            // Three cells in a row show schedule-based amounts: total, then base, then percent.
            // Their columns come in the same order.
            tmpCell = new TableCellDto()
            {
                ColumnId = "4ad646f5-fb6e-4386-b8b0-5f2d84884b51",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.TotalSumByGraphSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "646f20aa-193c-4a39-bbff-842e64c65d3e",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.BaseSumByGraphSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "79949787-d3b1-402b-82cf-bd4b923779ef",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PercentSumByGraphSt)
            };
            res.Cells.Add(tmpCell);

            // Eight cells show current amounts to pay: total, base plus percent, base, percent,
            // peny and additional services, followed by the saldo cell.
            tmpCell = new TableCellDto()
            {
                ColumnId = "bb4678b9-c179-41e0-9e45-2bb6385d3255",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentTotalSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "2ab691c7-4b72-4d06-a342-99c95a19059a",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentBaseAndPercentSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "9c9f59cb-c005-4c8d-999d-0b1d79f881f0",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentBaseSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "2686362e-14ce-4415-99b8-c402b9d19860",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentPercentSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "b77fd477-79b5-4f30-8798-208360ea1f05",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentPenySumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "783df20d-517b-47e1-a211-9ee404fe5a58",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentToPaymentAdditionalServicesSumSt)
            };
            res.Cells.Add(tmpCell);

            // The saldo cell reads BalanceBaseSumSt from the converted contract.
            tmpCell = new TableCellDto()
            {
                ColumnId = "586704ac-e596-4abe-825a-71e3cd8959b9",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.BalanceBaseSumSt)
            };
            res.Cells.Add(tmpCell);

            // Two deposit cells follow in a row: the deposit sum, then the deposit balance.
            tmpCell = new TableCellDto()
            {
                ColumnId = "b5f338e5-4936-4787-9bdc-27e02ca30c3b",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DepositSummSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "df75fced-1de0-4a51-b646-ff4b0d361b7c",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DepositBalanceSt)
            };
            res.Cells.Add(tmpCell);

            // Reserves, balance, last payment date and close sum come next, in column order.
            tmpCell = new TableCellDto()
            {
                ColumnId = "4054e43d-684d-4fdc-a34d-da273834480a",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.BaseSumReserved)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "d60d4dfc-a481-4836-bc8d-a383a5abf06a",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.TotalBalanceSumSt)
            };
            res.Cells.Add(tmpCell);

            // The last-payment date is shown only when it is strictly later than
            // DateTime2.MinSystemDate. The sentinel itself or anything earlier gives an empty
            // cell.
            tmpCell = new TableCellDto()
            {
                ColumnId = "cefb7f2b-d2a2-4afb-ab72-19016e17b3af",
                CellType = TableCellTypes.Text,
                Value = currentContract.LastPaymentDateTime > DateTime2.MinSystemDate ? currentContract.LastPaymentDateTime.ToString(Config.DefaultDateFormat) : ""
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "b1d80f42-3cf3-4ff9-8013-b7f90956acd2",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.TotalCloseSumSt)
            };
            res.Cells.Add(tmpCell);

            // The debt cell starts a run of seven debt cells: the operation balance, payment debt,
            // accrued total, and then base, percent, peny and services.
            tmpCell = new TableCellDto()
            {
                ColumnId = "14286c35-a92c-4736-bb29-ae5d16805a67",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.OperationBalanceSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "3c243606-ab69-466a-8082-82f9440ccd4c",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.CurrentCalculationsDebitSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "8d3c3003-cf1d-41a0-a18a-dcc2b7035dc2",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DebitTotalSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "30f7d434-bae1-46ae-8f3e-453f5564dd31",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DebitBaseSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "f7e260c6-2cfa-4a38-ba59-6ef67a6a9e1d",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DebitPercentSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "886bf30d-b884-4523-be0c-b9ecb7e00bb7",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DebitPenySumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "67b96d0b-4b46-417d-9f41-f561a76547f1",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.DebitAdditionalServicesSumSt)
            };
            res.Cells.Add(tmpCell);

            // Six cells show paid amounts: base, percent, peny, fine, services, then the total.
            tmpCell = new TableCellDto()
            {
                ColumnId = "56377127-39c7-4dd0-abd4-1692cafa8e5d",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydBaseSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "0144bc94-fd13-4ec6-bd64-fad6587916a5",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydPercentSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "d9344c60-68eb-46ed-9724-be52b0238a5d",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydPenySumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "9eeca953-95dd-4e5f-877b-74ea7a899ca5",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydFineSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "2cc1c5ad-f9b5-49c6-9a81-f6ab45e1a91d",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydAddServicesSumSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "e08810bb-374f-4bab-a1b7-ccdd109c4c5f",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.PaydTotalSumSt)
            };
            res.Cells.Add(tmpCell);

            // The profit cells come last among the specific cells: income, expense, then total
            // profit.
            tmpCell = new TableCellDto()
            {
                ColumnId = "efd4d6a0-d0a2-4ea4-836c-097558843357",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.ProfitInSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "8a7be655-ec4d-44dd-a38c-5eea1751096f",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.ProfitOutSt)
            };
            res.Cells.Add(tmpCell);

            tmpCell = new TableCellDto()
            {
                ColumnId = "391775d5-18f1-4152-b035-12a1e449705d",
                CellType = TableCellTypes.Text,
                Value = CommonTools.FormatSumm(currentContract.TotalProfitSt)
            };
            // Last specific cell. Its column is also the last entry in the specific block of
            // GetColumns.
            res.Cells.Add(tmpCell);

            #endregion

            // This call assigns userFlags again, so the caller gets the flags from this last call.
            // The value from the first call is overwritten.
            var lastRows = RenderCommonTableRowLast(currentUser, personalDataAccessLevel, obj, out userFlags);
            // The trailing common cells are added last, matching the common last columns added at
            // the end of GetColumns.
            res.Cells.AddRange(lastRows.Cells); 

            // The row holds the common first cells, the 51 specific cells and the common last
            // cells. This is the same layout GetColumns builds.
            return res;
        }
    }
    #endregion
}
