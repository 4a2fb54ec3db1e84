/*
 * Builds what a list of vehicle fines needs in the client: view DTOs for one fine, a large filter
 * panel, the column set with its default sort, and one table row per fine. GetFilter starts from
 * the base factory's filter. It adds two date ranges, status combos, yes/no combos, checkboxes,
 * flag, filial and client selectors, and lists driven by a dictionary or an enum, split between
 * primary and secondary fields. GetColumns and RenderTableRow share column id strings, and
 * DefaultSortColumn names the "Добавлен" column. Several cells are coloured from due dates and
 * statuses. The flags cell also fills the out parameter userFlags.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Filials;
using System.Drawing;
using DRADELIN.Base.Integration.PaymentOrders;
using DRADELIN.Base.Modules.DtoFactory.VehicleFines;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.VehicleFines;
using DRADELIN.Base.VehicleFines.View;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Controls.Colors;

#region Для совместимости данных при сериализации и десериализации
#pragma warning disable 1591
namespace DRADELIN.Base.Modules.DtoFactory.VehicleFines
{
    /// <summary>
    /// Фабрика DTO для отображения объектов typeof(DRADELIN.Base.VehicleFines.VehicleFine) в браузере.
    /// </summary>
    internal class VehicleFineDtoFactory : BaseDtoFactory
    {
        #region Формирование и получение объекта описывающего строку в таблице

        /// <summary>Возвращает строку таблицы представляющую  typeof (DRADELIN.Base. VehicleFines.VehicleFine) для использоания в клиентских приложениях.</summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter, DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject item, DRADELIN.Base.Users.Dto.UserProfileDto userProfile)
        {
            // A null item produces a null DTO, so callers get null instead of an exception.
            if (item == null)
                //Еслли объект пустой то и выводить нечего
                return null;

            BaseObjectViewDto res = null;

            //Ссылка на объект для типизированного доступа к его свойствам
            var curVehicleFine = item as DRADELIN.Base.VehicleFines.VehicleFine;

            // Only the context, primary and lite views are supported. An item that is not a
            // VehicleFine reaches the chosen constructor as null because of the as-cast.
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    res = new ContextViewVehicleFineDto(curVehicleFine, userProfile);
                    break;

                case DtoObjectViewType.PrimaryView:
                    res = new PrimaryVehicleFineDto(curVehicleFine, userProfile);
                    break;

                case DtoObjectViewType.LiteView:
                    res = new LiteViewVehicleFineDto(curVehicleFine, userProfile);
                    break;
            }

            // res stays null for any view type not handled above.
            return res;
        }

        #endregion

        #region Фильтры

        /// <summary>
        /// Hand-built fields and fields from base helpers are combined here. Every combo and
        /// checked list built in this method offers "-1" ("Неважно") as its default, meaning no
        /// restriction.
        /// </summary>
        public override FilterDto GetFilter(Dictionary<string, string> currentValues, List<Filials.FilialSimpleDTO> currentFilials, List<Companies.CompanySimpleDTO> currentCompanies)
        {
            // Base fields come first, and everything below is appended in order, which fixes the
            // order of fields on the panel.
            var filter = base.GetFilter(currentValues, currentFilials, currentCompanies);
            FilterFieldDto fieldDto = null;

            // filterDto is reused for both date-range groups, while fieldDto is used for the
            // single fields that follow.
            var filterDto = default(FilterFieldDto);
            filterDto = new FilterFieldDto();
            filterDto.FieldTitle = "Дата добавления";
            // The group id is built from the ids of its two date sub-fields, dtCreateBegin and
            // dtCreateEnd.
            filterDto.FieldId = "subField-dtCreateBegin-dtCreateEnd";
            filterDto.SubItems = new List<FilterFieldDto>();
            // Adding the group before its sub-fields works because the list keeps a reference, so
            // later additions to SubItems show up through it.
            filter.PrimaryFields.Add(filterDto);
            //Дата добавления с
            var subfilterDto = default(FilterFieldDto);
            // subfilterDto is reassigned for each bound, so each sub-field is a separate object.
            subfilterDto = new FilterFieldDto();
            subfilterDto.FieldTitle = "с";
            subfilterDto.FieldId = "dtCreateBegin";
            // Date bounds start disabled with empty defaults, so the creation date does not narrow
            // the list until a bound is turned on.
            subfilterDto.Disabled = true;
            subfilterDto.FieldType = FilterFieldTypes.Date;
            subfilterDto.DefaultValue = "";
            filterDto.SubItems.Add(subfilterDto);
            //Дата добавления по
            subfilterDto = new FilterFieldDto();
            subfilterDto.FieldTitle = "по";
            subfilterDto.FieldId = "dtCreateEnd";
            subfilterDto.Disabled = true;
            subfilterDto.FieldType = FilterFieldTypes.Date;
            subfilterDto.DefaultValue = "";
            filterDto.SubItems.Add(subfilterDto);

            filterDto = new FilterFieldDto();
            // The second range, on the violation date, has bounds dtViolateBegin and dtViolateEnd,
            // which are also disabled by default.
            filterDto.FieldTitle = "Дата нарушения";
            filterDto.FieldId = "subField-dtViolateBegin-dtViolateEnd";
            filterDto.SubItems = new List<FilterFieldDto>();
            filter.PrimaryFields.Add(filterDto);
            //Дата нарушения с
            subfilterDto = new FilterFieldDto();
            subfilterDto.FieldTitle = "с";
            subfilterDto.FieldId = "dtViolateBegin";
            subfilterDto.Disabled = true;
            subfilterDto.FieldType = FilterFieldTypes.Date;
            subfilterDto.DefaultValue = "";
            filterDto.SubItems.Add(subfilterDto);
            //Дата нарушения по
            subfilterDto = new FilterFieldDto();
            subfilterDto.FieldTitle = "по";
            subfilterDto.FieldId = "dtViolateEnd";
            subfilterDto.Disabled = true;
            subfilterDto.FieldType = FilterFieldTypes.Date;
            subfilterDto.DefaultValue = "";
            filterDto.SubItems.Add(subfilterDto);

            //Просрочено
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Просрочено");
            // The overdue combo uses fixed codes: "-1" means no restriction, "1" overdue and "2"
            // not overdue.
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlOverdue";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "1", Title = ("Просрочен") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "2", Title = ("Не просрочен") });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Статус в гибдд
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Статус ГИБДД");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlGibddStatus";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            // Each option's value is the PaidStatuses member cast to long and written as decimal
            // text, so the client sends the numeric code and sees the member's display form.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaidStatuses.Unpaid), Title = PaidStatuses.Unpaid.ToBaseViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaidStatuses.PartionallyPaid), Title = PaidStatuses.PartionallyPaid.ToBaseViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaidStatuses.Paid), Title = PaidStatuses.Paid.ToBaseViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaidStatuses.Canceled), Title = PaidStatuses.Canceled.ToBaseViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Внутренний статус
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Оплачено клиентом");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlInternalStatus";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            // The internal payment status uses the same numeric scheme and offers None, Accured
            // and Paid.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaymentInternalStatuses.None), Title = PaymentInternalStatuses.None.ToBaseViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaymentInternalStatuses.Accured), Title = PaymentInternalStatuses.Accured.ToBaseViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", (long)PaymentInternalStatuses.Paid), Title = PaymentInternalStatuses.Paid.ToBaseViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Платеж компанией
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Оплачено компанией");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlCompanyPaid";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            // Here the enum is formatted without a cast, so string.Format writes the member name,
            // False or True, rather than a number. The yes/no combos below all use these
            // name-based values.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Привязан к авто
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Связано с авто");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlLinkedToVehicle";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);
            //Привязан к объекту
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Связано с объектом");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlLinkedToContract";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Тип привязки
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Тип привязки");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlLinkType";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            // The link-type combo reuses the False and True values but titles them "Авто" and
            // "Вручную" instead of using the yes/no representation.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = "Авто" });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = "Вручную" });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Созданы начисления по постановлениям
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Начисление");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlPaymentStatus";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Отправлено смс
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Отправлено уведомление клиенту");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlSmsStatus";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToLinkageStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToLinkageStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Созданы платежки по постановлениям
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Платежка создана");
            fieldDto.FieldType = FilterFieldTypes.Combobox;
            fieldDto.FieldId = "ddlPayOrderCreated";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });
            // The pay-order combo takes its titles from the payment-status representation instead
            // of the linkage representation used by the other yes/no combos.
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.False.ToPaymentStatusViewRepresentation() });
            fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True), Title = DRADELIN.Base.Common.Utils.Enums.BooleanEnum.True.ToPaymentStatusViewRepresentation() });
            fieldDto.DefaultValue = "-1";
            filter.PrimaryFields.Add(fieldDto);

            //Статус к платежки
            fieldDto = GetPaymentOrderStatusMultySelect("ddlPayOrderStatus", "Статус платежки");
            // Pay-order statuses come from a shared multi-select helper rather than being listed
            // here.
            filter.PrimaryFields.Add(fieldDto);

            //Флаги пользователя
            fieldDto = base.GetFlagsMultySelect("ddlFlags", "Флаги",
                                            BaseObjectTypes.Request,
                                            currentValues, false);
            // Flag choices are built by the base helper from the current filter values. The object
            // type and the final false are passed on as given.
            filter.PrimaryFields.Add(fieldDto);

            //Фильтр по филиалу пользователя
            fieldDto = base.GetUserCheckedFilialsField("ddlFilials", "Филиал",
                                            currentFilials, currentValues);
            // Filial choices are built from the filials passed in, with the current filter values
            // applied.
            filter.PrimaryFields.Add(fieldDto);

            /*Без даты нарушения*/
            fieldDto = new FilterFieldDto();
            // These checkboxes default to "0", meaning unchecked, so none of them narrows the list
            // at first.
            fieldDto.FieldTitle = ("Без даты нарушения");
            fieldDto.FieldType = FilterFieldTypes.CheckBox;
            fieldDto.FieldId = "chbWithoutDate";
            fieldDto.DefaultValue = "0";
            filter.PrimaryFields.Add(fieldDto);

            //Только скрытые
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Только скрытые");
            fieldDto.FieldType = FilterFieldTypes.CheckBox;
            fieldDto.FieldId = "chbShowHidden";
            fieldDto.DefaultValue = "0";
            filter.PrimaryFields.Add(fieldDto);

            //Оплачивает самостоятельно
            fieldDto = new FilterFieldDto();
            // This checkbox follows the same unchecked default as the two above and is the last
            // primary field.
            fieldDto.FieldTitle = ("Клиент оплачивает самостоятельно");
            fieldDto.FieldType = FilterFieldTypes.CheckBox;
            fieldDto.FieldId = "chbClientPaysHimself";
            fieldDto.DefaultValue = "0";
            filter.PrimaryFields.Add(fieldDto);

            //юр. статусы клиента
            fieldDto = base.GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус",
                                            BaseObjectTypes.VehicleFine,
                                            currentValues);
            // Client legal type and loyalty level go into the secondary fields, unlike every field
            // before them.
            filter.SecondaryFields.Add(fieldDto);

            //Уровни лояльности
            fieldDto = base.GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности",
                                            BaseObjectTypes.VehicleFine,
                                            currentValues);
            filter.SecondaryFields.Add(fieldDto);


            //----------------------------------------------------------
            // Способ использования
            //----------------------------------------------------------
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Способ использования");
            // A checked list, so several methods of use can be chosen together.
            fieldDto.FieldType = FilterFieldTypes.CheckedList;
            fieldDto.FieldId = "ddlContractMethodOfUse";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });

            // Without a configured dictionary code, the list holds only the "Неважно" option.
            if (!String.IsNullOrEmpty(VehicleConfig.MethodOfUseDictionaryCode))
            {
                // Each dictionary item becomes one option whose value is its ItemID as text and
                // whose title is its Title, in dictionary order.
                foreach (var item in Dictionaries.Config.GetDictionary(VehicleConfig.MethodOfUseDictionaryCode).Items)
                {
                    fieldDto.Values.Add(new FilterFieldValueDto { Value = string.Format("{0}", item.ItemID), Title = item.Title });
                }
            }
            fieldDto.DefaultValue = "-1";
            filter.SecondaryFields.Add(fieldDto);

            //Тип документа, пришедшего из ГИБДД
            fieldDto = new FilterFieldDto();
            fieldDto.FieldTitle = ("Документ");
            fieldDto.FieldType = FilterFieldTypes.CheckedList;
            fieldDto.FieldId = "ddlFineDocumentTypes";
            fieldDto.Values = new List<FilterFieldValueDto>();
            fieldDto.Values.Add(new FilterFieldValueDto { Value = "-1", Title = ("Неважно") });

            // Every member of FinesDocumentType is offered, in the order Enum.GetValues returns
            // them.
            foreach (FinesDocumentType item in Enum.GetValues(typeof(FinesDocumentType)).Cast<FinesDocumentType>())
            {
                // Value and title are the same ToStringEx text, so this filter is keyed on text
                // rather than on a numeric code, matching what the document cell displays.
                fieldDto.Values.Add(new FilterFieldValueDto { Value = item.ToStringEx(), Title = item.ToStringEx() });
            }
            fieldDto.DefaultValue = "-1";
            filter.SecondaryFields.Add(fieldDto);

            return filter;
        }

        #endregion

        #region Табличные представления объекта

        /// <summary>Колонка сортировки по умолчанию.</summary>
        public override string DefaultSortColumn
        {
            // This is the id of the "Добавлен" column, so lists sort by the date the fine was
            // added.
            get { return "24669BC4-7360-4101-913F-1DCBB4911EC8"; }
        }

        /// <summary>Направление сортировки по умолчанию.</summary>
        public override SortModes DefaultSortDirection
        {
            // Descending order puts the most recently added fines first.
            get { return SortModes.DESC; }
        }

        /// <summary>Возвращает колонки, которые объект предоставляет для табличного представления списка.</summary>
        public override List<ColumnSettings> GetColumns()
        {
            // The last argument is a field name, or an SQL expression for the company sum. That
            // expression halves FineTotalAmount while ExternalDiscountDueDateTimeDt is on or after
            // GETDATE(); for example, a 1000 fine gives 500 before the discount date passes and
            // 1000 afterwards. Several columns pass an empty field name, and entries marked
            // IsUsage = false have that property switched off.
            List<ColumnSettings> res = new List<ColumnSettings> 
            {
                new ColumnSettings("24669BC4-7360-4101-913F-1DCBB4911EC8", "Добавлен", 140, true, "ExternalCreationDateTimeDt"),
                new ColumnSettings("635B7469-E782-4B6F-B7B7-153A47C00619", "Филиал", 130, false, "FilialId"),
                new ColumnSettings("81CCDCA0-2DA7-4773-B245-8DFB448F3D1D", "Дата нарушения", 140, true, "ExternalFoundationDateTimeDt"),
                new ColumnSettings("27B0AC76-2101-430C-B1F8-7D054D8B7208", "РГЗ", 80, true, ""),
                new ColumnSettings("C71B2FDB-EA27-488F-AAA0-4EF2E80A1D46", "Документ", 100, true, "DocumentTypeString"),
                new ColumnSettings("37E04515-316F-4435-87FD-2915EED5462D", "Номер документа", 130, false, "DocumentNumberString"),
                new ColumnSettings("92F59D15-164A-4A35-8BBA-079F6566BBD3", "Постановление", 160, false, "UniqueFineIdString") { IsUsage = false },
                new ColumnSettings("E850E403-3F7F-4DCF-A995-F007006BF12E", "Дата постановления", 160, false, "FineAccuringDateDt") { IsUsage = false },
                new ColumnSettings("09EBA201-5843-41A8-B4E4-43CDCACA582D", "Сумма", 70, true, "FineTotalAmount"),
                new ColumnSettings("10BCF773-E433-4F85-8428-767493ED7570", "Сумма к оплате компанией", 120, false, "CASE WHEN ExternalDiscountDueDateTimeDt >= GETDATE() THEN FineTotalAmount / 2 ELSE FineTotalAmount END") { IsUsage = false },
                new ColumnSettings("2CB02EF7-75E6-4CE7-8468-F433BE81BA11", "Статус ГИБДД", 120, true, "FinePaidStatusString"),
                new ColumnSettings("3E3A1741-6E44-4494-A4CD-BB98E6C9590E", "Автомобиль", 200, true, "VehicleName"),
                new ColumnSettings("919BC268-B70A-4FC7-A128-0F361D42D080", "Собственник ТС", 200, true, "VehicleOwnerName"),
                new ColumnSettings("0CEE3203-97FA-48A3-869F-960155D080F9", "Договор", 120, true, "ContractName"),
                new ColumnSettings("fe412257-8fc0-41fd-877d-0f04ecbe1f99", "Договор.Id", 120, true, "ContractCode") { IsUsage = false },
                new ColumnSettings("A03FC3ED-50C4-464B-8C1E-557A389E061D", "Использование", 120, false, "VehicleMethodOfUse"),
                new ColumnSettings("f061cb52-8aa8-4114-91b7-9ba70bccd6b3", "Договор.Закрыт", 70, true, "ContractIsClosed"),
                new ColumnSettings("BA54C815-AFAE-4296-9398-66F16F034106", "Клиент", 250, true, "ClientName"),
                new ColumnSettings("1d29b0dd-0ff6-452f-87b7-e410e2e1a96e", "Клиент.Id", 250, true, "") { IsUsage = false },
                new ColumnSettings("b987a8ca-ccdf-400a-b1ae-7801a6b69074", "Номер карты", 140, true, "") { IsUsage = false },
                new ColumnSettings("B5F4D2D3-9B0D-4DBC-A485-E87F7EB7F853", "Юридический статус", 150, false, "ClientLegalStatusTypeLong") { IsUsage = false },
                new ColumnSettings("9B39A774-1469-4A8F-AF60-ECC7B0812EB1", "Уровень лояльности", 180, false, "ClientLoyaltyStatusTypeLong") { IsUsage = false },
                new ColumnSettings("D8A9EB3B-F20D-4B5A-846F-CEA0717ABD40", "Начисление", 120, true, "PaymentCode"),
                new ColumnSettings("a5f17c40-16ab-4325-9a20-75c0062ca195", "Начисление.Сумма", 70, true, "CalculationSum"),
                new ColumnSettings("349D7B1D-9426-4295-AD67-B79315F1FD9F", "Оплата клиента", 120, true, "PaymentStatusLong"),
                new ColumnSettings("65FB9EEA-9FBA-4AAF-BCC0-855CD845439F", "Оплата компании", 120, true, "IsCompanyPaid"),
                new ColumnSettings("6072d271-7163-46cc-830b-3a241c85e789", "Статус платежки", 120, false, "PaymentOrderStatusCode"),
                new ColumnSettings("DDE174A4-C3CB-4E6F-91F6-0DDB300B1B43", "Уведомление", 110, false, "IsSmsToClientSended"),
                new ColumnSettings("5B13A0AD-31C8-4DE4-8189-131F1C61BB00", "Тип привязки", 120, false, "DontAutoBind"),
                new ColumnSettings("63F1BE16-02BE-4EE6-ADEA-8898A2897979", "Скидка до", 90, false, "ExternalDiscountDueDateTimeDt"),
                new ColumnSettings("3579D1CF-486F-40B4-8EBD-18B009EBB3B7", "Оплата до", 90, false, "ExternalPaymentDueDateTimeDt"),
                new ColumnSettings("9EC95C21-6EF6-412E-93A6-6E5962706767", "Флаги", 70, false, ""),
                new ColumnSettings("D0BE7C54-9EDD-4A50-8F0D-5D52922E10FA", "Комментарий", 300, false, "")
            };

            // The list holds 33 columns. Each id is repeated as a ColumnId in RenderTableRow, so a
            // changed id has to be changed in both places.
            return res;
        }

        /// <summary>Возвращает строку таблицы представляющую объект.</summary>
        public override TableRowDto RenderTableRow(User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj, out IEnumerable<Flags.FlagInfo> userFlags)
        {
            // obj has to be a VehicleFine, because the as-cast yields null otherwise and the first
            // property read below throws.
            var curVehicleFine = obj as DRADELIN.Base.VehicleFines.VehicleFine;

            // The row id and title come from the fine itself.
            var rowDto = new TableRowDto
            {
                Id = curVehicleFine.Id,
                Title = curVehicleFine.BaseObjectName,
                Cells = new List<TableCellDto>()
            };

            // cellDto is reassigned for every column, so each cell is a new object.
            var cellDto = default(TableCellDto);

            //Добавлен
            cellDto = new TableCellDto();
            // Cells are added in the same order as the columns in GetColumns.
            cellDto.ColumnId = "24669BC4-7360-4101-913F-1DCBB4911EC8";
            cellDto.CellType = TableCellTypes.Text;
            // A missing creation date gives an empty cell instead of a formatted time.
            cellDto.Value = curVehicleFine.ExternalCreationDateTime?.ToString(Config.DefaultTimeFormat) ?? "";
            rowDto.Cells.Add(cellDto);

            //Филиал
            cellDto = new TableCellDto();
            cellDto.ColumnId = "635B7469-E782-4B6F-B7B7-153A47C00619";
            cellDto.CellType = TableCellTypes.Text;
            // The filial title is looked up by FilialId through the filials factory's buffer
            // rather than read from the fine.
            cellDto.Value = FilialsFactory.GetFilialTitleFromBuffer(curVehicleFine.FilialId);
            rowDto.Cells.Add(cellDto);

            //Дата нарушения
            cellDto = new TableCellDto();
            cellDto.ColumnId = "81CCDCA0-2DA7-4773-B245-8DFB448F3D1D";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ExternalFoundationDateTime?.ToString(Config.DefaultTimeFormat) ?? "";
            // The cell turns pink only when the fine is unpaid and its payment due date is before
            // today. For example, an unpaid fine due yesterday is pink, while one due today, one
            // with no due date, or any fine with another paid status keeps the window colour.
            cellDto.BackColor = ColorUtils.ConvertColorToHex(
                ((curVehicleFine.PaidStatus == PaidStatuses.Unpaid && curVehicleFine.ExternalPaymentDueDateTime != null && curVehicleFine.ExternalPaymentDueDateTime.Value.Date < DateTime.Now.Date) ? System.Drawing.Color.Pink : SystemColors.Window));
            rowDto.Cells.Add(cellDto);

            //Госномер
            cellDto = new TableCellDto();
            cellDto.ColumnId = "27B0AC76-2101-430C-B1F8-7D054D8B7208";
            cellDto.CellType = TableCellTypes.Text;
            // Like most text cells here, a null value becomes an empty string.
            cellDto.Value = curVehicleFine.ExternalGosNumberString ?? "";
            rowDto.Cells.Add(cellDto);

            // Тип документа, взятый из гибдд
            cellDto = new TableCellDto();
            cellDto.ColumnId = "C71B2FDB-EA27-488F-AAA0-4EF2E80A1D46";
            cellDto.CellType = TableCellTypes.Text;
            // The document-type text comes from ToStringEx, the same text the document filter uses
            // as its option values.
            cellDto.Value = curVehicleFine.DocumentType.ToStringEx() ?? "";
            rowDto.Cells.Add(cellDto);

            // Номер документа, взятый из гибдд
            cellDto = new TableCellDto();
            cellDto.ColumnId = "37E04515-316F-4435-87FD-2915EED5462D";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.DocumentNumberString ?? "";
            rowDto.Cells.Add(cellDto);

            // Постановление
            cellDto = new TableCellDto();
            cellDto.ColumnId = "92F59D15-164A-4A35-8BBA-079F6566BBD3";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.UniqueFineIdString ?? "";
            rowDto.Cells.Add(cellDto);

            //Дата постановления
            cellDto = new TableCellDto();
            cellDto.ColumnId = "E850E403-3F7F-4DCF-A995-F007006BF12E";
            cellDto.CellType = TableCellTypes.Text;
            // The resolution date uses the date format, not the time format used for the creation
            // and violation dates.
            cellDto.Value = curVehicleFine.FineAccuringDate?.ToString(Config.DefaultDateFormat) ?? "";
            rowDto.Cells.Add(cellDto);

            //Сумма
            cellDto = new TableCellDto();
            cellDto.ColumnId = "09EBA201-5843-41A8-B4E4-43CDCACA582D";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.FineTotalAmount.ToString();
            rowDto.Cells.Add(cellDto);

            //Сумма к оплате компанией
            cellDto = new TableCellDto();
            cellDto.ColumnId = "10BCF773-E433-4F85-8428-767493ED7570";
            cellDto.CellType = TableCellTypes.Text;
            // FineDiscountSum is shown when it is positive, otherwise FineTotalAmount. For
            // example, a discount sum of 250 on a 500 fine shows "250", and a discount sum of 0
            // shows "500".
            cellDto.Value = (curVehicleFine.FineDiscountSum > 0) ? curVehicleFine.FineDiscountSum.ToString("") : curVehicleFine.FineTotalAmount.ToString();
            rowDto.Cells.Add(cellDto);

            //Статус ГИБДД
            cellDto = new TableCellDto();
            cellDto.ColumnId = "2CB02EF7-75E6-4CE7-8468-F433BE81BA11";
            cellDto.CellType = TableCellTypes.Text;
            // The GIBDD status, client payment, company payment and notification cells all use
            // view-string helpers on the fine, with null turned into an empty string.
            cellDto.Value = curVehicleFine.GetStatusGibddViewString() ?? "";
            rowDto.Cells.Add(cellDto);

            //Автомобиль
            cellDto = new TableCellDto();
            cellDto.ColumnId = "3E3A1741-6E44-4494-A4CD-BB98E6C9590E";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.VehicleName ?? "";
            rowDto.Cells.Add(cellDto);

            //Собственник
            cellDto = new TableCellDto();
            cellDto.ColumnId = "919BC268-B70A-4FC7-A128-0F361D42D080";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.VehicleOwnerName ?? "";
            rowDto.Cells.Add(cellDto);

            //Договор
            cellDto = new TableCellDto();
            cellDto.ColumnId = "0CEE3203-97FA-48A3-869F-960155D080F9";
            cellDto.CellType = TableCellTypes.Text;
            // A null or empty contract name becomes an empty cell.
            cellDto.Value = ((!String.IsNullOrEmpty(curVehicleFine.ContractName)) ? curVehicleFine.ContractName : "");
            rowDto.Cells.Add(cellDto);

            //Договор код
            cellDto = new TableCellDto();
            cellDto.ColumnId = "fe412257-8fc0-41fd-877d-0f04ecbe1f99";
            cellDto.CellType = TableCellTypes.Text;
            // A code of zero or below is treated as absent and shown as an empty cell; the client
            // code below follows the same rule.
            cellDto.Value = curVehicleFine.ContractCode > 0 ? curVehicleFine.ContractCode.ToString() : "";
            rowDto.Cells.Add(cellDto);

            //Использование
            cellDto = new TableCellDto();
            cellDto.ColumnId = "A03FC3ED-50C4-464B-8C1E-557A389E061D";
            cellDto.CellType = TableCellTypes.Text;
            // Title and colour both come from the method-of-use object. When it is null, the title
            // is empty and ConvertToColor gets a null code with the window colour as fallback.
            cellDto.Value = curVehicleFine.VehicleMethodOfUseObject?.Title ?? "";
            cellDto.BackColor = ColorUtils.ConvertColorToHex(ColorUtils.ConvertToColor(curVehicleFine.VehicleMethodOfUseObject?.ColorCode, SystemColors.Window));
            rowDto.Cells.Add(cellDto);

            //Договор закрыт
            cellDto = new TableCellDto();
            cellDto.ColumnId = "f061cb52-8aa8-4114-91b7-9ba70bccd6b3";
            cellDto.CellType = TableCellTypes.Text;
            // The closed flag is shown as "да" or "нет".
            cellDto.Value = curVehicleFine.ContractIsClosed ? "да" : "нет";
            rowDto.Cells.Add(cellDto);

            //Клиент
            cellDto = new TableCellDto();
            cellDto.ColumnId = "BA54C815-AFAE-4296-9398-66F16F034106";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ClientName ?? "";
            rowDto.Cells.Add(cellDto);

            //Клиент код
            cellDto = new TableCellDto();
            cellDto.ColumnId = "1d29b0dd-0ff6-452f-87b7-e410e2e1a96e";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ClientCode > 0 ? curVehicleFine.ClientCode.ToString() : "";
            rowDto.Cells.Add(cellDto);

            //Номер карты
            cellDto = new TableCellDto();
            cellDto.ColumnId = "b987a8ca-ccdf-400a-b1ae-7801a6b69074";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ClientCardNumber ?? "";
            rowDto.Cells.Add(cellDto);

            //Юр. статус клиента
            cellDto = new TableCellDto();
            cellDto.ColumnId = "B5F4D2D3-9B0D-4DBC-A485-E87F7EB7F853";
            cellDto.CellType = TableCellTypes.Text;
            // The None legal type shows an empty cell instead of its representation, and the
            // loyalty level below does the same for None.
            cellDto.Value = curVehicleFine.ClientLegalType == ClientLegalStatusTypes.None ? "" : ClientTypesExtension.ToBaseViewRepresentation(curVehicleFine.ClientLegalType);
            rowDto.Cells.Add(cellDto);

            //Уровень лояльноасти
            cellDto = new TableCellDto();
            cellDto.ColumnId = "9B39A774-1469-4A8F-AF60-ECC7B0812EB1";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ClientLoyaltyType == ClientLoyaltyStatusTypes.None ? "" : ClientTypesExtension.ToBaseViewRepresentation(curVehicleFine.ClientLoyaltyType);
            rowDto.Cells.Add(cellDto);

            //Начисление код
            cellDto = new TableCellDto();
            cellDto.ColumnId = "D8A9EB3B-F20D-4B5A-846F-CEA0717ABD40";
            cellDto.CellType = TableCellTypes.Text;
            // The accrual code cell shows the helper's text about the client payment, not a raw
            // code.
            cellDto.Value = curVehicleFine.GetHasClientPaymentViewString() ?? "";
            rowDto.Cells.Add(cellDto);

            //Начисление сумма
            cellDto = new TableCellDto();
            cellDto.ColumnId = "a5f17c40-16ab-4325-9a20-75c0062ca195";
            cellDto.CellType = TableCellTypes.Text;
            // The accrual sum is printed with plain ToString.
            cellDto.Value = curVehicleFine.CalculationSum.ToString();
            rowDto.Cells.Add(cellDto);

            //Оплата клиента
            cellDto = new TableCellDto();
            cellDto.ColumnId = "349D7B1D-9426-4295-AD67-B79315F1FD9F";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.GetPaymentInternalStatusViewString() ?? "";
            rowDto.Cells.Add(cellDto);

            //Оплата компании
            cellDto = new TableCellDto();
            cellDto.ColumnId = "65FB9EEA-9FBA-4AAF-BCC0-855CD845439F";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.GetHasCompanyPaymentViewString() ?? "";
            rowDto.Cells.Add(cellDto);

            //Платежка
            cellDto = new TableCellDto();
            cellDto.ColumnId = "6072d271-7163-46cc-830b-3a241c85e789";
            cellDto.CellType = TableCellTypes.Text;
            // The stored numeric PaymentOrderStatusCode is cast to PaymentOrderStates to get its
            // display text.
            cellDto.Value = ((PaymentOrderStates)curVehicleFine.PaymentOrderStatusCode).ToBaseViewRepresentation();
            rowDto.Cells.Add(cellDto);

            //Уведомление
            cellDto = new TableCellDto();
            cellDto.ColumnId = "DDE174A4-C3CB-4E6F-91F6-0DDB300B1B43";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.GetSmsStateViewString() ?? "";
            rowDto.Cells.Add(cellDto);

            //Тип привязки
            cellDto = new TableCellDto();
            cellDto.ColumnId = "5B13A0AD-31C8-4DE4-8189-131F1C61BB00";
            cellDto.CellType = TableCellTypes.Text;
            // A static helper turns DontAutoBind into text. In the link-type filter, False is
            // titled "Авто" and True "Вручную".
            cellDto.Value = VehicleFineExtension.GetDontAutoBindViewString(curVehicleFine.DontAutoBind);
            rowDto.Cells.Add(cellDto);

            //Скидка до
            cellDto = new TableCellDto();
            cellDto.ColumnId = "63F1BE16-02BE-4EE6-ADEA-8898A2897979";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ExternalDiscountDueDateTime?.ToString(Config.DefaultDateFormat) ?? "";
            // The discount-date cell takes the warning colour when
            // IsExternalDiscountDueDateTimeWarning is set; the payment-date cell below uses its
            // own warning property the same way.
            cellDto.BackColor = ColorUtils.ConvertColorToHex(
                    curVehicleFine.IsExternalDiscountDueDateTimeWarning ? AlterColors.Warning : SystemColors.Window);
            rowDto.Cells.Add(cellDto);

            //Оплатить до
            cellDto = new TableCellDto();
            cellDto.ColumnId = "3579D1CF-486F-40B4-8EBD-18B009EBB3B7";
            cellDto.CellType = TableCellTypes.Text;
            cellDto.Value = curVehicleFine.ExternalPaymentDueDateTime?.ToString(Config.DefaultDateFormat) ?? "";
            // Like the discount date, this uses the date format and leaves the cell empty when
            // there is no due date.
            cellDto.BackColor = ColorUtils.ConvertColorToHex(
                    curVehicleFine.IsExternalPaymentDueDateTimeWarning ? AlterColors.Warning : SystemColors.Window);
            rowDto.Cells.Add(cellDto);

            // Флаги (userFlags)
            cellDto = new TableCellDto
            {
                CellType = TableCellTypes.Flags,
                ColumnId = "9EC95C21-6EF6-412E-93A6-6E5962706767",
                Value = RenderFlags(currentUser, "RequestsModule", curVehicleFine.Flags, out userFlags)
            };
            // The flags cell is where userFlags gets its value: RenderFlags fills it through its
            // out parameter while producing the cell value, so it is assigned before the method
            // returns.
            rowDto.Cells.Add(cellDto);

            //Комментарий
            cellDto = new TableCellDto();
            cellDto.ColumnId = "D0BE7C54-9EDD-4A50-8F0D-5D52922E10FA";
            cellDto.CellType = TableCellTypes.Text;
            // When the fine has no last tape comment, the value is null rather than an empty
            // string.
            cellDto.Value = curVehicleFine.LastEventTapeComment?.Description;
            rowDto.Cells.Add(cellDto);

            // The row carries one cell per column from GetColumns, 33 in all.
            return rowDto;
        }

        #endregion
    }
}
#pragma warning restore 1591
#endregion
