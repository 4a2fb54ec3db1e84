/*
 * Builds the request module's screen descriptions: it picks a view or edit DTO for a single
 * request, assembles the request filter panel, declares the request table's columns and default
 * sort, and renders one table row per request. Column identifiers declared in GetColumns are the
 * same strings that RenderTableRow stamps on each cell's ColumnId, so a column and its cell must
 * be changed together. Summary columns follow the same pairing through a "requestColumn_" prefix
 * plus the summary title with spaces turned into underscores. GetFilter starts from the base
 * factory's filter and appends request-specific fields in display order, reading choice lists from
 * configuration dictionaries, deal types and advert sources on every call.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    /// <summary>
    /// Overrides the BaseDtoFactory hooks for request objects; it declares no fields of its own, so
    /// every member builds its result fresh on each call and nothing is shared between calls.
    /// </summary>
    public class RequestModuleDtoFactory : BaseDtoFactory
    {
        #region templates construction

        /// <summary>
        /// Maps the requested view type to one of four request DTO classes, each built from the
        /// request and the user profile; the remaining parameters are not read here.
        /// </summary>
        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
          IBaseObject item, UserProfileDto userProfile)
        {
            // Stays null when no case matches, so any view type other than the four handled below
            // makes this method return null.
            BaseObjectViewDto dtoModel = null;

            // The "as" cast yields null instead of throwing when item is not a Request, and that
            // null is then passed to whichever DTO constructor is chosen.
            var request = item as Request;

            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    dtoModel = new ContextViewRequestDto(request, userProfile);
                    break;
                case DtoObjectViewType.LiteView:
                    dtoModel = new LiteViewRequestDto(request, userProfile);
                    break;
                case DtoObjectViewType.PrimaryView:
                    dtoModel = new PrimaryRequestDto(request, userProfile);
                    break;
                case DtoObjectViewType.PrimaryEdit:
                    dtoModel = new EditRequestDto(request, userProfile);
                    break;
                default:
                    break;
            }

            return dtoModel;
        }

        #endregion templates construction

        #region filters

        /// <summary>
        /// Extends the base filter with request fields; each Add call appends in order, so the
        /// order of the blocks below is the order in which fields reach PrimaryFields and
        /// SecondaryFields.
        /// </summary>
        public override FilterDto GetFilter(
          Dictionary<string, string> currentValues, List<FilialSimpleDTO> currentFilials, List<CompanySimpleDTO> currentCompanies)
        {
            // The base call must run first: it supplies the result object whose PrimaryFields and
            // SecondaryFields lists are appended to without being created here, and any fields it
            // adds come before the request-specific ones.
            var res = base.GetFilter(currentValues, currentFilials, currentCompanies);
            // fldM always holds the current top-level field and fldS the current child of a
            // composite field; both are reassigned to a new instance before each reuse, so no two
            // fields share an object.
            FilterFieldDto fldM = null, fldS = null;

            //Доступные филиалы только для пользователя и только для фильтрации по заявкам
            fldM = GetUserCheckedFilialsField("ddlCheckedFilials", "Текущие филиалы", currentFilials, currentValues);

            // The filial picker is the first request-specific primary field, ahead of the creation
            // date range.
            res.PrimaryFields.Add(fldM);

            #region диапазон дат создания (c - по)

            //Дата создания
            //с, по

            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Дата создания";
            // Composite ids are "subField-" followed by the child ids joined with hyphens; here
            // the children below are dateFrom and dateTo, so renaming a child means renaming this
            // id too.
            fldM.FieldId = "subField-dateFrom-dateTo";
            fldM.SubItems = new List<FilterFieldDto>();
            // The parent is added to the list before its children are created; because the list
            // holds the same reference, the sub-items added afterwards still show up in the
            // filter.
            res.PrimaryFields.Add(fldM);

            fldS = new FilterFieldDto();
            fldS.FieldTitle = "с";
            fldS.FieldId = "dateFrom";
            // Both date bounds start disabled with an empty default, so the range imposes nothing
            // until the client enables it.
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);
            fldS = new FilterFieldDto();
            fldS.FieldTitle = "по";
            fldS.FieldId = "dateTo";
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);

            #endregion диапазон дат создания (c - по)

            #region статус заявки и одобрения и результаты обработки (комбобоксы)

            //Статус заявки
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Статус заявки";
            fldM.FieldId = "ddlRequestState";
            fldM.FieldType = FilterFieldTypes.Combobox;
            fldM.Values = new List<FilterFieldValueDto>();
            // "-1" is the "don't care" value shared by the combobox and checked-list fields in
            // this method; the default of "1" makes the filter start on requests in work rather
            // than on all of them.
            fldM.Values.Add(new FilterFieldValueDto { Title = "Неважно", Value = "-1" });
            fldM.Values.Add(new FilterFieldValueDto { Title = "Заявки в работе", Value = "1" });
            fldM.Values.Add(new FilterFieldValueDto { Title = "Закрытые", Value = "2" });
            fldM.DefaultValue = "1";
            res.PrimaryFields.Add(fldM);

            //Статус одобрения
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Статус одобрения";
            fldM.FieldId = "dllRequestSecurityState";
            fldM.FieldType = FilterFieldTypes.Combobox;
            fldM.Values = new List<FilterFieldValueDto>();
            // Choices come from a new RequestItemsFactory's list of security states; each state
            // string serves as both the displayed title and the submitted value.
            foreach (var state in (new RequestItemsFactory().AvaliableSecurityStates))
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = state, Value = state });
            }
            // The default is the first listed state, or an empty string when the factory reports
            // none, so an empty list does not cause an index error.
            fldM.DefaultValue = fldM.Values.Count > 0 ? fldM.Values[0].Value : "";
            res.PrimaryFields.Add(fldM);

            //Результат обработки
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Результат обработки";
            fldM.FieldType = FilterFieldTypes.CheckedList;
            fldM.FieldId = "ddlWorkingStates";
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });

            // The order of this list is the display order of the choices; the same list is reused
            // for the alternative result field further down, so editing it changes both fields.
            var states = new List<RequestWorkingState>
                            {
                                RequestWorkingState.New,
                                RequestWorkingState.InProcess,
                                RequestWorkingState.ProcessingCancel,
                                RequestWorkingState.ClientFailure,
                                RequestWorkingState.CompanyFailure,
                                RequestWorkingState.ClientLoss,
                                RequestWorkingState.Complete,
                                RequestWorkingState.Success,
                            };

            foreach (var cur in states)
            {
                var stateInfo = new RequestWorkingStateInfo(cur);
                // The submitted value is the enum's underlying integer as text, so a state whose
                // underlying value is 2 is sent as "2", while the title comes from
                // RequestWorkingStateInfo.
                fldM.Values.Add(new FilterFieldValueDto { Value = ((int)stateInfo.WorkingState).ToString(), Title = stateInfo.WorkingStateTitle });
            }
            fldM.DefaultValue = "-1";
            res.PrimaryFields.Add(fldM);

            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Детализация";
            fldM.FieldType = FilterFieldTypes.CheckedList;
            fldM.FieldId = "ddlCheckedCanceledState";
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Title = "Неважно", Value = "-1" });

            // The detail list concatenates five configuration dictionaries in a fixed order, using
            // each item's title as both title and value; a title present in two dictionaries
            // therefore appears twice with the same value.
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_request_process"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_client_refusal"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_company_refusal"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_client_fail"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_processing_cancel_reasons"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            fldM.DefaultValue = "-1";
            res.PrimaryFields.Add(fldM);

            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Дата обратной связи";
            // Same composite pattern as the creation date range, pairing the feedback date bounds
            // dtRemindStart and dtRemindFinish.
            fldM.FieldId = "subField-dtRemindStart-dtRemindFinish";
            fldM.SubItems = new List<FilterFieldDto>();
            res.PrimaryFields.Add(fldM);

            fldS = new FilterFieldDto();
            fldS.FieldTitle = "с";
            fldS.FieldId = "dtRemindStart";
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);
            fldS = new FilterFieldDto();
            fldS.FieldTitle = "по";
            fldS.FieldId = "dtRemindFinish";
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);
            #endregion статус заявки и одобрения и результаты обработки (комбобоксы)

            #region Флаги
            // The flags multi-select comes from the base helper, which receives the current filter
            // values along with the field id and title.
            fldM = GetFlagsMultySelect("ddlFlags", "Флаги", BaseObjectTypes.Request, currentValues);
            res.PrimaryFields.Add(fldM);
            #endregion

            #region просроченные заявки (чекбокс)

            // A single checkbox whose default of "0" leaves it unticked.
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Просроченные заявки";
            fldM.FieldType = FilterFieldTypes.CheckBox;
            fldM.FieldId = "chbRequestOverdue";
            fldM.DefaultValue = "0";
            res.PrimaryFields.Add(fldM);

            #endregion

            #region pipedrive (новые фильтры)

            // These three user pickers use the same helper and differ only in field id and title.
            fldM = GetUserMultySelect("ddlUsersFirstContact", "Первый контакт", BaseObjectTypes.Request, currentValues);
            res.PrimaryFields.Add(fldM);
            fldM = GetUserMultySelect("ddlUsersLastContact", "Последний контакт", BaseObjectTypes.Request, currentValues);
            res.PrimaryFields.Add(fldM);
            fldM = GetUserMultySelect("ddlUsersResponsibleManager", "Ответственный", BaseObjectTypes.Request, currentValues);
            res.PrimaryFields.Add(fldM);
            // Reuses the flags helper with the extra true argument for the excluding-flags field,
            // keeping it separate from the "ddlFlags" field added earlier.
            fldM = GetFlagsMultySelect("ctrlExcludingFlags", "Исключающие флаги", BaseObjectTypes.Request, currentValues, true);
            res.PrimaryFields.Add(fldM);

            #endregion

            #region вторая порция

            // Secondary fields start here: a client local-time window made of a checkbox and two
            // hour text boxes, all disabled, whose ids are joined into the parent id in the usual
            // composite pattern.
            fldM = new FilterFieldDto { FieldTitle = "Время клиента", SubItems = new List<FilterFieldDto>() };
            fldM.FieldId = "subField-chkClientLocationTime-txtClientLocationTimeFrom-txtClientLocationTimeTo";
            res.SecondaryFields.Add(fldM);
            fldS = new FilterFieldDto { FieldTitle = "", FieldId = "chkClientLocationTime", Disabled = true, FieldType = FilterFieldTypes.CheckBox, DefaultValue = "0", };
            fldM.SubItems.Add(fldS);
            fldS = new FilterFieldDto { FieldTitle = "от часов", FieldId = "txtClientLocationTimeFrom", Disabled = true, FieldType = FilterFieldTypes.Text, DefaultValue = "", };
            fldM.SubItems.Add(fldS);
            fldS = new FilterFieldDto { FieldTitle = "до часов", FieldId = "txtClientLocationTimeTo", Disabled = true, FieldType = FilterFieldTypes.Text, DefaultValue = "", };
            fldM.SubItems.Add(fldS);
            #region тип услуги

            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Услуга";
            fldM.FieldId = "ddlRequestTypes";
            fldM.FieldType = FilterFieldTypes.Combobox;
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            // Only deal types whose base type is unset (the enum default) or Request are offered,
            // and each is submitted by its ItemID as text after the "-1" choice.
            foreach (var request in DRADELIN.Base.Requests.Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == default(BaseObjectTypes) || x.DealTypeBaseType == BaseObjectTypes.Request))
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = request.Title, Value = request.ItemID.ToString() });
            }
            fldM.DefaultValue = "-1";

            res.SecondaryFields.Add(fldM);
            #endregion тип услуги

            #region Источник заявки

            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Источник заявки";
            fldM.FieldId = "ddlRequestSource";
            fldM.FieldType = FilterFieldTypes.CheckedList;
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Title = "Неважно", Value = "-1" });
            // An empty-string value is a separate choice from "-1", so "not filled" and "don't
            // care" stay distinguishable in the submitted values.
            fldM.Values.Add(new FilterFieldValueDto { Title = "Не заполнено", Value = "" });
            // Advert sources are projected to choices with the source title as both title and
            // value; AddRange enumerates the projection once, when it is appended.
            var sources = Advert.GetSourcesWithSourceType().Select(x => new FilterFieldValueDto { Title = x.Title, Value = x.Title });
            fldM.Values.AddRange(sources);
            fldM.DefaultValue = "-1";
            res.SecondaryFields.Add(fldM);
            #endregion Источник заявки
            #endregion
            #region Юридический статус
            // Legal status and loyalty level pickers are built by base helpers, in the same way as
            // the user and flag pickers.
            fldM = GetClientLegalTypeMultySelect("ddlClientLegalType", "Юридический статус", BaseObjectTypes.Request, currentValues);
            res.SecondaryFields.Add(fldM);
            #endregion
            #region Уровень лояльности
            fldM = GetClientLoyaltyStatusMultySelect("ddlContractsCountType", "Уровень лояльности", BaseObjectTypes.Request, currentValues);
            res.SecondaryFields.Add(fldM);
            #endregion
            #region Последняя активность        
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Последняя активность";
            // The parent id must match the children's ids exactly as written, including the
            // spelling of dtLastAtivityFrom, because it is formed from them.
            fldM.FieldId = "subField-dtLastAtivityFrom-dtLastActivityTo";
            fldM.SubItems = new List<FilterFieldDto>();
            res.SecondaryFields.Add(fldM);

            fldS = new FilterFieldDto();
            fldS.FieldTitle = "с";
            fldS.FieldId = "dtLastAtivityFrom";
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);
            fldS = new FilterFieldDto();
            fldS.FieldTitle = "по";
            fldS.FieldId = "dtLastActivityTo";
            fldS.Disabled = true;
            fldS.FieldType = FilterFieldTypes.Date;
            fldS.DefaultValue = "";
            fldM.SubItems.Add(fldS);

            #endregion
            #region результат обработки альтернативный
            //Результат обработки
            fldM = new FilterFieldDto();
            // Offers the same working states, in the same order and with the same integer values,
            // as the primary result field, under its own field id.
            fldM.FieldTitle = "Результат обработки (а)";
            fldM.FieldType = FilterFieldTypes.CheckedList;
            fldM.FieldId = "ddlWorkingStatesAlter";
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Value = "-1", Title = "Неважно" });
            foreach (var cur in states)
            {
                var stateInfo = new RequestWorkingStateInfo(cur);
                fldM.Values.Add(new FilterFieldValueDto { Value = ((int)stateInfo.WorkingState).ToString(), Title = stateInfo.WorkingStateTitle });
            }
            fldM.DefaultValue = "-1";
            res.SecondaryFields.Add(fldM);
            #endregion результат обработки альтернативный

            #region Детализация альтернативная
            fldM = new FilterFieldDto();
            fldM.FieldTitle = "Детализация (альтер)";
            fldM.FieldType = FilterFieldTypes.CheckedList;
            fldM.FieldId = "ddlCheckedCanceledStateAlter";
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Title = "Неважно", Value = "-1" });

            // Reads the "_alter" counterparts of the five dictionaries used by the primary detail
            // field, in the same order and with titles again serving as values.
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_request_process_alter"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_client_refusal_alter"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_company_refusal_alter"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_client_fail_alter"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            foreach (var code in DRADELIN.Base.Dictionaries.Config.Dicts["user_dicts_processing_cancel_reasons_alter"].Items)
            {
                fldM.Values.Add(new FilterFieldValueDto { Title = code.Title, Value = code.Title, });
            }
            fldM.DefaultValue = "-1";
            res.SecondaryFields.Add(fldM);
            #endregion Детализация альтернативная
            #region Заполнение настраиваемого поля 1
            fldM = new FilterFieldDto();
            // The title is the configured custom field name plus a suffix; unlike the matching
            // column title, it has no fallback when that name is empty.
            fldM.FieldTitle = RequestsConfig.Instance.CustomFieldName1 + " заполнено";
            fldM.FieldId = "ddlCustomField1";
            fldM.FieldType = FilterFieldTypes.Combobox;
            fldM.Values = new List<FilterFieldValueDto>();
            fldM.Values.Add(new FilterFieldValueDto { Title = "Неважно", Value = "-1" });
            fldM.Values.Add(new FilterFieldValueDto { Title = "Заполнено", Value = "1" });
            fldM.Values.Add(new FilterFieldValueDto { Title = "Не заполнено", Value = "2" });
            // "1" and "2" are the two real choices for this field, and "-1" leaves it ignored by
            // default.
            fldM.DefaultValue = "-1";
            res.SecondaryFields.Add(fldM);
            #endregion

            return res;
        }


        #endregion filters

        #region columns

        /// <summary>
        /// Returns the id of the creation date column declared in GetColumns; together with the
        /// descending direction below, the newest requests come first by default.
        /// </summary>
        public override string DefaultSortColumn
        {
            get { return "04052E81-A8B2-4A76-9C80-36E26603E8C8"; } //Дата создания
        }
        public override SortModes DefaultSortDirection
        {
            get { return SortModes.DESC; }
        }

        /// <summary>
        /// Returns a fixed list of columns followed by one column per configured summary view;
        /// every fixed id here has a cell with the same ColumnId in RenderTableRow, and many
        /// columns are created with IsUsage set to false.
        /// </summary>
        public override List<ColumnSettings> GetColumns()
        {
            //выставляю жестко (но можно будет и сделать расчет по имею прав доступа к колонкам)

            var res = new List<ColumnSettings>()
        {
            new ColumnSettings("52EB3E26-5AD1-417D-9E87-B8D8B21C7203", "Номер", 80, true, "-8")
            , new ColumnSettings("5bb7dc1d-e6f1-4b2a-aa3d-ca99e070cbbe", "Филиал", 120, true, "12"){ IsUsage = false}
            , new ColumnSettings("04052E81-A8B2-4A76-9C80-36E26603E8C8", "Дата создания", 110, true, "-4")
            , new ColumnSettings("AD000FB1-29A6-4B7F-AA4B-E7A109A1861D", "Обратная связь", 140, false, "feedBackReminderTime"){ SortedDirection = (int)SortModes.DESC }
            , new ColumnSettings("12799EA1-EF44-4A39-B76F-01C9AF0DBD2C", "Услуга", 120, true, "DealTypeTitleSt")
            , new ColumnSettings("E9B38FB1-A3B6-4D06-B5C4-7C566E7A83B9", "Время клиента", 80, true, "RegionTzSt"){ IsUsage = false}
            , new ColumnSettings("6B48EB26-3970-48B9-BC8F-909DE6A853E9", "Регион клиента", 100, true, "") { IsUsage = false}

            , new ColumnSettings("864FE064-36D9-4D0F-A096-FAFBC8BE2042", "Город клиента", 100, true, "") { IsUsage = false}

            , new ColumnSettings("4E69D45A-82D3-45E5-800A-C478D25C1DD9", "Напоминание", 120, false, "reminderTime") { IsUsage = false}
          , new ColumnSettings("719E4F43-00F2-4497-B8C4-231BCE8F7467", "Результат обработки", 200, true, "27")
            , new ColumnSettings("2CA03DCC-A232-49E7-A3E6-B3BA28899DA1", "Дата сделки", 90, false, "dealDate") { IsUsage = false}
            , new ColumnSettings("64D818B5-57C7-4E16-9883-7BAF503E0174", "Дата сделки.Д", 80, false, "dealDate") { IsUsage = false}
            , new ColumnSettings("A9AAC808-71C7-4579-A19B-61E98348A627", "Дата сделки.В", 80, false, "dealDate") { IsUsage = false}
            , new ColumnSettings("61b295cc-51d6-44e5-b39e-362aee331cf2", "Сумма сделки", 90, false, "DealSum") { IsUsage = false}
            , new ColumnSettings("c8bf0bbb-292a-42f2-8df9-eba7f294a2b9", "Доход сделки", 90, false, "DealProfit") { IsUsage = false}
            , new ColumnSettings("3d2e62eb-792e-4c65-bbfd-67813f981739", "№ договора", 90, false, "") { IsUsage = false}
            , new ColumnSettings("797131A3-BD28-4836-A1E9-A1C29C3834AE", "Детализация", 180, false, "17")
            , new ColumnSettings("fce5730f-4699-4b4c-ab52-c6df5f13e16a", "Альтер.Результат обработки", 200, true, "AlterWorkingState")
            , new ColumnSettings("30bc9a65-5a4e-49f7-85da-55d3563c2094", "Альтер.Детализация", 180, false, "AlterRefuseState")
            , new ColumnSettings("26CCCF40-C855-4833-BA4C-F73C7CB499A0", "Статус одобрения", 180, false, "AggregatedSecurityStatusString")
            , new ColumnSettings("D06CF1C0-9FB4-4085-872B-C7898FEE63F6", "Текущий этап", 200, false, "CurrentSalesStep")

            , new ColumnSettings("91EF6CB1-DB43-4111-B260-3771B138CF6A", "Контакт", 250, true, "20")

            , new ColumnSettings("08FAD8BF-421C-48D7-AA3B-EF06C766B79A", "Телефон", 110, true, "")

            , new ColumnSettings("879ACA2C-6351-4423-BE77-23A640B09DDD", "Ответственный", 150, true, "") { IsUsage = false}
                
            , new ColumnSettings("B9B6BE10-E306-48F5-93CE-3E8537E770F5", "Первый контакт", 150, false, "7")
            , new ColumnSettings("B6417C3F-D13B-4900-B38F-9BF45F4B9BD4", "Последний контакт", 150, false, "10")
            
            , new ColumnSettings("7B368410-C3B3-4BF6-93E6-CE8C3717C456", "Источник", 110, false, "15")
            , new ColumnSettings("111f76f6-5e6f-4080-8b7a-9356b2ef98b9", "Источник.Д", 110, false, "") { IsUsage = false}
            , new ColumnSettings("2ab849e2-4b0c-400a-bf90-789bab2bc642", "Источник.ПГ", 110, false, "") { IsUsage = false}

            , new ColumnSettings("3EA7B0AD-2979-4016-89F5-058F9BB0B1C0", "Флаги", 70, false, "")
            , new ColumnSettings("c6882d9a-0a3e-4e20-84e4-68631952f3ad", "Клиент в офисе", 100, false, "ClientInOficeVariant")
            , new ColumnSettings("2eb0e672-3106-4df8-a746-8cd3f0b40c9a", "Клиент в офисе.Дата", 70, false, "ClientInOfficeSetValueDate") { IsUsage = false}

            , new ColumnSettings("0F563FC2-D81A-468E-8992-0B204BD850AA", "Комментарий", 300, false, "")

            , new ColumnSettings("E475D0AC-2370-456C-AE41-0943750A5022", "Последнее действие", 150, true, "LastActionDate") { IsUsage = false}
            , new ColumnSettings("7EE168A2-3D94-4971-A1FE-C4BF44DEB112", "Время в работе", 100, false, "") { IsUsage = false}
            , new ColumnSettings("D8A6E5E8-7292-4EE0-AA2D-FC8BF2FEDD2E", "Реакция", 100, false, "") { IsUsage = false}

            , new ColumnSettings("9EDE25F2-562F-4A2F-874E-21D38192FEF7", "Юридический статус", 150, false, "ClientLegalStatus"){ IsUsage = false}
            , new ColumnSettings("3E8121D5-3B51-497B-A46D-D9E0E043D654", "Уровень лояльности", 180, false, "ClientLoyaltyStatus"){ IsUsage = false}
            , new ColumnSettings("fba6f2ca-a305-44a1-b101-1ffd20efb0bb", string.IsNullOrEmpty(RequestsConfig.Instance.CustomFieldName1) ? "ДП1" : RequestsConfig.Instance.CustomFieldName1, 110, false, "CustomField1") { }
            , new ColumnSettings("e1605212-f6e6-4c73-a399-771f7d8654a7", string.IsNullOrEmpty(RequestsConfig.Instance.CustomFieldRedactorName1) ? "ДП1.Автор" : RequestsConfig.Instance.CustomFieldRedactorName1, 110, false, "CustomFieldRedactor1"){ IsUsage = false }
            , new ColumnSettings("d7cd0170-40af-4000-8537-d963d4c37d5d","Дата проверки",100,true, "CheckDate"){ IsUsage = false }
            , new ColumnSettings("f17a05b6-a06c-42fc-b4b1-3f48bce5e80b","Дата залога",100,true, "SecondLoanDate"){ IsUsage = false }
            , new ColumnSettings("d86bcc03-b4c2-4e9f-a5bb-4013ae84ed59","Компании залога",150,true, ""){ IsUsage = false }
            , new ColumnSettings("fca6dfc4-c7d1-4288-93a6-ff121f649bf4","Клиент залога",150,true, ""){ IsUsage = false }
            , new ColumnSettings("1f533d4b-7a4c-496e-a04f-5c2e2f824069","Дата залога 2",100,true, "SecondLoanDate2"){ IsUsage = false }
            , new ColumnSettings("e3a08bad-3c79-434e-b986-0a50fc02b87f","Компании залога 2",150,true, ""){ IsUsage = false }
            , new ColumnSettings("c86f4703-297b-44a6-8737-1e74ca81d9fb","Клиент залога 2",150,true, ""){ IsUsage = false }
        };
            //summaries
            foreach (var summaryView in DRADELIN.Base.Requests.Config.AllSummaryViews.Values)
            {
                // The summary column id is the prefix plus the title with spaces replaced, so a
                // title of "Total sum" becomes "requestColumn_Total_sum"; titles that differ only
                // by a space versus an underscore would produce the same id.
                res.Add(new ColumnSettings("requestColumn_" + summaryView.Title.Replace(" ", "_"), summaryView.Title, 120, false, ""));
            }

            return res;
        }
        #endregion

        #region Rows

        /// <summary>
        /// Renders one request as a row: the object is cast with "as" and dereferenced right away,
        /// so it must be a Request. The method emits a cell for every fixed column in GetColumns,
        /// including those marked unused, then one cell per summary field; userFlags is assigned
        /// only through RenderFlags.
        /// </summary>
        public override TableRowDto RenderTableRow(
          User currentUser, CommonPermitionLevels personalDataAccessLevel, IBaseObject obj,
          out IEnumerable<FlagInfo> userFlags)
        {
            //prepare
            var request = obj as Request;
            var res = new TableRowDto();
            // The row is keyed by the request's ItemID and titled with its BaseObjectName.
            res.Id = request.ItemID;
            res.Title = request.BaseObjectName;
            res.Cells = new List<TableCellDto>();

            //render
            var cell = new TableCellDto();
            cell.ColumnId = "52EB3E26-5AD1-417D-9E87-B8D8B21C7203";
            cell.CellType = TableCellTypes.Id;
            // The number column is the only cell typed as an Id, and it shows the request's string
            // number.
            cell.Value = request.RequestStringNumber;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "5bb7dc1d-e6f1-4b2a-aa3d-ca99e070cbbe";
            // The filial title is looked up in the filials buffer by the request's FilialId.
            cell.Value = FilialsFactory.GetFilialTitleFromBuffer(request.FilialId);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "04052E81-A8B2-4A76-9C80-36E26603E8C8";
            // Creation date is formatted with the shared smart time formatter, with no local-time
            // conversion here, unlike the reminder cells.
            cell.Value = CommonTools.GetSmartTimeString(request.CreationDate);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "AD000FB1-29A6-4B7F-AA4B-E7A109A1861D";
            // MinSystemDate and anything before it, as well as MaxSystemDate, count as "not set"
            // and render empty; otherwise the time is converted to local time for display.
            cell.Value = request.FeedBackReminderTime > DateTime2.MinSystemDate && request.FeedBackReminderTime != DateTime2.MaxSystemDate ? CommonTools.GetSmartTimeString(request.FeedBackReminderTime.ToLocalTime()) : "";
            // The colour compares the stored value with DateTime.UtcNow: a reminder at 10:00 UTC
            // viewed at 09:00 UTC is aquamarine (still ahead), viewed at 11:00 UTC it is yellow
            // (passed), and an unset value gets the plain window colour.
            cell.BackColor = (request.FeedBackReminderTime > DateTime2.MinSystemDate && request.FeedBackReminderTime != DateTime2.MaxSystemDate
                                  ? (request.FeedBackReminderTime > DateTime.UtcNow
                                         ? Color.Aquamarine
                                         : Color.Yellow)
                                  : SystemColors.Window).ConvertColorToHex();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "12799EA1-EF44-4A39-B76F-01C9AF0DBD2C";
            cell.Value = request.DealTypeTitleSt;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "E9B38FB1-A3B6-4D06-B5C4-7C566E7A83B9";
            // The client time cell is produced by formatting the request's RegionTzSt through the
            // FormatNowWithUtcOffset extension.
            cell.Value = request.RegionTzSt.FormatNowWithUtcOffset();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "6B48EB26-3970-48B9-BC8F-909DE6A853E9";
            // The null-conditional operator plus the empty-string fallback means a request without
            // LocationInfo gets empty region and city cells instead of a null reference error.
            cell.Value = request.LocationInfo?.RegionName ?? "";
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "864FE064-36D9-4D0F-A096-FAFBC8BE2042";
            cell.Value = request.LocationInfo?.City ?? "";
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "4E69D45A-82D3-45E5-800A-C478D25C1DD9";
            // Same "not set" rule and the same aquamarine-or-yellow colouring as the feedback
            // reminder, applied to ReminderTime.
            cell.Value = request.ReminderTime > DateTime2.MinSystemDate && request.ReminderTime != DateTime2.MaxSystemDate ? CommonTools.GetSmartTimeString(request.ReminderTime.ToLocalTime()) : "";
            cell.BackColor = (request.ReminderTime > DateTime2.MinSystemDate && request.ReminderTime != DateTime2.MaxSystemDate
                                  ? (request.ReminderTime > DateTime.UtcNow
                                         ? Color.Aquamarine
                                         : Color.Yellow)
                                  : SystemColors.Window).ConvertColorToHex();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "719E4F43-00F2-4497-B8C4-231BCE8F7467";
            // The working state is shown only for requests in Process or Closed state; any other
            // state is labelled as a new request regardless of its WorkingState.
            cell.Value = request.State == RequestState.Process || request.State == RequestState.Closed ? request.WorkingState.ToBaseViewRepresentation() : "новая заявка";
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "2CA03DCC-A232-49E7-A3E6-B3BA28899DA1";
            // The deal date fills three cells: date and time, date only, and time only; the first
            // two drop the year when it equals the current local year. Only MinSystemDate is
            // checked here, not MaxSystemDate.
            cell.Value = request.DealDate > DateTime2.MinSystemDate ? request.DealDate.ToString(request.DealDate.Year == DateTime.Now.Year ? Config.NotYearTimeMediumFormat : Config.DefaultTimeMediumFormat) : "";
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "64D818B5-57C7-4E16-9883-7BAF503E0174";
            cell.Value = request.DealDate > DateTime2.MinSystemDate ? request.DealDate.ToString(request.DealDate.Year == DateTime.Now.Year ? Config.NotYearDateFormat : Config.DefaultDateFormat) : "";
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "A9AAC808-71C7-4579-A19B-61E98348A627";
            cell.Value = request.DealDate > DateTime2.MinSystemDate ? request.DealDate.ToString(Config.OnlyTimeDateFormat) : "";
            res.Cells.Add(cell);


            cell = new TableCellDto();
            cell.ColumnId = "61b295cc-51d6-44e5-b39e-362aee331cf2";
            // Deal sum and deal profit pass through the same FormatSumm extension.
            cell.Value = request.DealSum.FormatSumm();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c8bf0bbb-292a-42f2-8df9-eba7f294a2b9";
            cell.Value = request.DealProfit.FormatSumm();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3d2e62eb-792e-4c65-bbfd-67813f981739";
            cell.Value = request.ContractStringNumber;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "797131A3-BD28-4836-A1E9-A1C29C3834AE";
            // The detail cell shows RefuseState as stored, and the alternative cells below pair
            // AlterWorkingState with AlterRefuseState the same way.
            cell.Value = request.RefuseState;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "fce5730f-4699-4b4c-ab52-c6df5f13e16a";
            cell.Value = request.AlterWorkingState.ToBaseViewRepresentation();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "30bc9a65-5a4e-49f7-85da-55d3563c2094";
            cell.Value = request.AlterRefuseState;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "26CCCF40-C855-4833-BA4C-F73C7CB499A0";
            // A null or empty security status shows "Неизвестно", while the background colour is
            // still derived from the raw string through ToSBStateColor.
            cell.Value = string.IsNullOrEmpty(request.AggregatedSecurityStatusString) ? "Неизвестно" : request.AggregatedSecurityStatusString;
            cell.BackColor = request.AggregatedSecurityStatusString.ToSBStateColor().ConvertColorToHex();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D06CF1C0-9FB4-4085-872B-C7898FEE63F6";
            // A request with no current sales step shows "неизвестно" instead of failing on the
            // title.
            cell.Value = request.CurrentSalesStep != null ? request.CurrentSalesStep.Title : "неизвестно";
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "91EF6CB1-DB43-4111-B260-3771B138CF6A";
            cell.Value = request.ClientFIO;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "08FAD8BF-421C-48D7-AA3B-EF06C766B79A";
            // The phone goes through the base RenderPhone together with the personal data access
            // level, rather than showing the first phone directly.
            cell.Value = RenderPhone(personalDataAccessLevel, request.Phones.FirstPhone);

            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "879ACA2C-6351-4423-BE77-23A640B09DDD";
            // Responsible managers come from the request itself, while first and last contact
            // names below are looked up by manager id in the shared user factory.
            cell.Value = request.GetResponsibleManagersFio();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "B9B6BE10-E306-48F5-93CE-3E8537E770F5";
            cell.Value = UserItemsFactory.Instance.GetUserFio(request.ManagerId);
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "B6417C3F-D13B-4900-B38F-9BF45F4B9BD4";
            cell.Value = UserItemsFactory.Instance.GetUserFio(request.LastManagerId);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "7B368410-C3B3-4BF6-93E6-CE8C3717C456";
            cell.Value = request.Source;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "111f76f6-5e6f-4080-8b7a-9356b2ef98b9";
            cell.Value = request.SourceDetail;
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "2ab849e2-4b0c-400a-bf90-789bab2bc642";
            // The source group is found by looking the source title up among advert sources; when
            // none matches, the null-conditional operator leaves the cell value null.
            cell.Value = Advert.GetSourceByTitle(request.Source)?.GroupTitle;
            res.Cells.Add(cell);




            cell = new TableCellDto();
            cell.ColumnId = "3EA7B0AD-2979-4016-89F5-058F9BB0B1C0";
            cell.CellType = TableCellTypes.Flags;
            // RenderFlags is the only place the out parameter userFlags is assigned, so this call
            // must run on every path before the method returns.
            cell.Value = RenderFlags(currentUser, "RequestsModule", request.Flags, out userFlags);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "c6882d9a-0a3e-4e20-84e4-68631952f3ad";
            cell.CellType = TableCellTypes.Text;
            cell.Value = request.ClientInOficeVariant;
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "2eb0e672-3106-4df8-a746-8cd3f0b40c9a";
            cell.CellType = TableCellTypes.Text;
            // The client-in-office date always uses the full medium format with the year, unlike
            // the deal date cells.
            cell.Value = request.ClientInOfficeSetValueDate > DateTime2.MinSystemDate ? request.ClientInOfficeSetValueDate.ToString(Config.DefaultTimeMediumFormat) : "";
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "0F563FC2-D81A-468E-8992-0B204BD850AA";
            // Shows the description of the request's last event tape comment, or null when there
            // is none.
            cell.Value = request.LastEventTapeComment?.Description;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "E475D0AC-2370-456C-AE41-0943750A5022";
            cell.Value = CommonTools.GetSmartTimeString(request.LastActionDate);
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "7EE168A2-3D94-4971-A1FE-C4BF44DEB112";
            cell.Value = request.WorkingTimeString;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "D8A6E5E8-7292-4EE0-AA2D-FC8BF2FEDD2E";
            cell.Value = request.DelayBeforeProcessingString;
            // Both sides are converted to minutes, so the check is simply whether the delay
            // exceeds the configured limit: with MaxReactionSeconds of 300 (5 minutes), a 6-minute
            // delay is pink while exactly 5 minutes keeps the window colour because the test is
            // strict.
            cell.BackColor = (request.DelayBeforeProcessing.TotalMinutes > TimeSpan.FromSeconds(RequestsConfig.Instance.MaxReactionSeconds).TotalMinutes
                                  ? Color.Pink
                                  : SystemColors.Window).ConvertColorToHex();
            res.Cells.Add(cell);


            cell = new TableCellDto();
            cell.ColumnId = "9EDE25F2-562F-4A2F-874E-21D38192FEF7";
            // Legal status and loyalty level are enum values rendered through
            // ToBaseViewRepresentation, matching the legal status and loyalty pickers in the
            // filter.
            cell.Value = request.ClientLegalStatus.ToBaseViewRepresentation();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "3E8121D5-3B51-497B-A46D-D9E0E043D654";
            cell.Value = request.ClientLoyaltyStatus.ToBaseViewRepresentation();
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "fba6f2ca-a305-44a1-b101-1ffd20efb0bb";
            cell.Value = request.CustomField1;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "e1605212-f6e6-4c73-a399-771f7d8654a7";
            cell.Value = request.CustomFieldRedactor1;
            res.Cells.Add(cell);

            cell = new TableCellDto();
            cell.ColumnId = "d7cd0170-40af-4000-8537-d963d4c37d5d";
            // The check date and both loan dates use the default date format and render empty when
            // not after MinSystemDate; the loan companies and clients are copied unchanged.
            cell.Value = request.CheckDate > DateTime2.MinSystemDate ? request.CheckDate.ToString(Config.DefaultDateFormat) : "";
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "f17a05b6-a06c-42fc-b4b1-3f48bce5e80b";
            cell.Value = request.SecondLoanDate > DateTime2.MinSystemDate ? request.SecondLoanDate.ToString(Config.DefaultDateFormat) : "";
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "d86bcc03-b4c2-4e9f-a5bb-4013ae84ed59";
            cell.Value = request.SecondLoanCompanies;
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "fca6dfc4-c7d1-4288-93a6-ff121f649bf4";
            cell.Value = request.SecondLoanClient;
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "1f533d4b-7a4c-496e-a04f-5c2e2f824069";
            cell.Value = request.SecondLoanDate2 > DateTime2.MinSystemDate ? request.SecondLoanDate2.ToString(Config.DefaultDateFormat) : "";
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "e3a08bad-3c79-434e-b986-0a50fc02b87f";
            cell.Value = request.SecondLoanCompanies2;
            res.Cells.Add(cell);
            cell = new TableCellDto();
            cell.ColumnId = "c86f4703-297b-44a6-8737-1e74ca81d9fb";
            cell.Value = request.SecondLoanClient2;
            res.Cells.Add(cell);

            //summaries
            foreach (var field in request.SummaryFields)
            {
                cell = new TableCellDto();
                cell.ColumnId = "requestColumn_" + field.Title.Replace(" ", "_");
                cell.Value = field.Value;
                res.Cells.Add(cell);
            }

            // Cells are returned in declaration order; they are tied to columns by ColumnId rather
            // than by position.
            return res;
        }
        #endregion
    }
}
