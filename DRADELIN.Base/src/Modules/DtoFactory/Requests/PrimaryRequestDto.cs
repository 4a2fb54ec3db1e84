/*
 * Builds the view model for a request's primary card and its edit form from a single Request. The
 * constructor runs after the base class has filled phones and client. It then lays out display
 * blocks in a fixed order: the primary panel list, summary fields, steps, activity tables, client
 * metrics, the first and last contact groups, the deal sum and profit panels, and the metadata
 * fill group. Its last step, PrefillModuleFilters, builds filter field descriptors for editing.
 * Each descriptor carries the options and current value for working state, refuse detail,
 * responsible users, filial, source, partner, reminders or a text field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Modules.DtoFactory.Clients;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Controls;
using System.Data;
using LANBEREX.Fields;
using Tortalor.Aquilon2.Core;
using DRADELIN.Images.Dom;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    /// <summary>
    /// Dto для заявки
    /// </summary>
    public class PrimaryRequestDto : BaseRequestDto
    {


        /// <summary>
        /// Only the property initializers take effect here: the group lists, partner states and
        /// deal panels are empty objects, ClientTime is the empty string, and Steps, Tables,
        /// Images, Contact and every filter field stay null.
        /// </summary>
        public PrimaryRequestDto()
        {

        }

        public PrimaryRequestDto(Request item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
            // The request is used here straight away, so this constructor needs a non-null item
            // even though the base constructor accepts null.
            this.Images = item.Images;
            PrimaryBlockGroups = new List<GroupViewDto>();
            // One group variable and one field variable are reused for every block; each new
            // object is added to its list before the variable is reassigned, so reuse loses
            // nothing.
            GroupViewDto group = null;
            FieldViewDto field = null;

            //информация по заявке в первом блоке
            group = new GroupViewDto { Code = "primaryFields" , GroupType = GroupViewTypes.PanelList};
            // The group goes into the list before it has any fields; the list keeps the reference,
            // so fields added afterwards still appear in it.
            PrimaryBlockGroups.Add(group);
            field = new FieldViewDto { Code = "RequestTypeTitle", Title = "Услуга", Value = item.DealTypeTitleSt, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // Cancel - WorkingState is not detailed
            DataValueTypes panelResultColor = DataValueTypes.Cancel;
            switch (item.WorkingState)
            {
                case RequestWorkingState.ClientFailure: panelResultColor = DataValueTypes.Warning; break;// warning - Отказ клиента
                case RequestWorkingState.ClientLoss: panelResultColor = DataValueTypes.Info; break; // info - Утерян
                case RequestWorkingState.CompanyFailure: panelResultColor = DataValueTypes.Attention; break; // attention - Отказ компании
                case RequestWorkingState.New:
                case RequestWorkingState.InProcess: panelResultColor = DataValueTypes.Primary; break; //primary - Работа идет
                case RequestWorkingState.ProcessingCancel: panelResultColor = DataValueTypes.Success; break;
                case RequestWorkingState.Complete: panelResultColor = DataValueTypes.Success; break; // success - Получилось
                case RequestWorkingState.Success: panelResultColor = DataValueTypes.Secondary; break; // secondary - Заказ клиента
            }
            field = new FieldViewDto { 
                Code = "WorkingStateTitle", 
                Title = "Результат обработки", 
                Value = item.WorkingStateTitle,
                SystemColor = panelResultColor};
            group.Fields.Add(field);

            field = new FieldViewDto { Code = "RefuseState", Title = "Детализация результата", Value = item.RefuseState, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // A request with no current sales step shows the empty string instead of failing on a
            // null step.
            field = new FieldViewDto { Code = "CurrentStepTitle", Title = "Текущий этап", Value = item.CurrentSalesStep?.Title ?? XLSettings.EmptyString, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);
            
            field = new FieldViewDto { Code = "WorkingTimeString", Title = "Время в работе", Value = item.WorkingTimeString, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // The reaction panel turns Warning only when three conditions hold: the delay is
            // non-zero, it is longer than 60 minutes, and the creation hour is 9 to 19. For
            // example, a request created at 08:40 with a 90-minute delay keeps Cancel because hour
            // 8 fails the strict check. One created at 09:10 with a 61-minute delay becomes
            // Warning.
            DataValueTypes panelReactionColor = DataValueTypes.Cancel;
            if (item.DelayBeforeProcessing != TimeSpan.Zero)
                if (item.DelayBeforeProcessing.TotalMinutes > 60 && item.CreationDate.Hour > 8 && item.CreationDate.Hour<20)
                    panelReactionColor = DataValueTypes.Warning;
            
            
            // A zero delay gets the unknown-value label instead of the formatted delay string,
            // matching the color check above, which also skips zero.
            field = new FieldViewDto 
            {
                Code = "DelayBeforeProcessingString", 
                Title = "Время реакции", 
                Value = item.DelayBeforeProcessing!=TimeSpan.Zero ? item.DelayBeforeProcessingString : DRADELIN.Base.Globalization.Resources.LABEL_UnknownValue,//temporary fix #24677
                SystemColor = panelReactionColor
            };
            group.Fields.Add(field);

            // This field uses a hex color derived from the approval status text instead of a
            // system color, so the color follows the status string itself.
            field = new FieldViewDto
            {
                Code = "AggregatedSecurityStatusString",
                Title = "Статус одобрения",
                Value = item.AggregatedSecurityStatusString,
                CustomColor = ColorUtils.ConvertColorToHex(DRADELIN.Base.Requests.View.RequestExtensions.ToSBStateColor(item.AggregatedSecurityStatusString))
            };
            group.Fields.Add(field);

            //сумарная информация
            group = new GroupViewDto { Code = "summaryFields", Title = "Суммарная информация" , GroupType = GroupViewTypes.DoublePanelList};
            // Every summary field gets an empty Code, so consumers can tell them apart only by
            // title and position. The group is added to PrimaryBlockGroups only after the loop,
            // which places it second after the primary fields.
            foreach (var summaryField in item.SummaryFields)
            {
                field = new FieldViewDto
                {
                    Code = "",
                    Title = summaryField.Title,
                    Value = summaryField.Value,
                    SystemColor = DataValueTypes.Title, 
                };
                group.Fields.Add(field);
            }
            PrimaryBlockGroups.Add(group);

            //местоположение клиента
            ClientLocation = item.LocationInfo;

            //часовой пояс клиента
            ClientTime = CommonTools.FormatNowWithUtcOffset(ClientLocation?.RegionTz, "не задано");

            //шаги
            Steps = new List<FieldGroupDTO>();
            // Each sales step of the request is converted in order into a field group DTO; the two
            // null arguments go to GetSalesSteps as they are.
            foreach (var step in item.GetSalesSteps(null, null).Steps)
            {
                Steps.Add(step.ToDto());
            }

            //визиты
            ClientDtoFactory clientFactory = new ClientDtoFactory();
            // One client factory instance supplies both the activity tables built from the request
            // and the client metrics block looked up by client id.
            Tables = clientFactory.GetTablesForClientActivities(item);

            //вся полнота информации по клиенту.
            PrimaryClientMetrics = clientFactory.GetPrimaryClientAsyncBlockInfo(item.ClientId);

            //информация о том как шла работа с клиентом
            //блоки
            ContactGroups = new List<GroupViewDto>();

            //первый контакт
            group = new GroupViewDto { Code = "firstContact", Title = "Первый контакт", GroupType = GroupViewTypes.PanelList};
            field = new FieldViewDto { Code = "Creation", Title = "Дата поступления", Value = item.CreationTimeString, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // Both managers are fetched in one call and null entries are dropped. If the call
            // returns null, users stays null and both name lookups fall back to the fixed fallback
            // text. When ManagerId equals LastManagerId, the first and last contact fields show
            // the same name.
            var users = UserItemsFactory.Instance.GetUsersByIds(new List<long>() { item.ManagerId, item.LastManagerId })?.Where(x => x != null);
            field = new FieldViewDto { Code = "FirstContact", Title = "Первый контакт", Value= users?.FirstOrDefault(x => x.ID == item.ManagerId)?.FIO ?? "неизвестно", SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            field = new FieldViewDto { Code = "CreationMethod", Title = "Способ создания", Value = item.RequestCreationMethod.ToBaseViewRepresentation(), SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // The first activity time is shown only when it is later than the system minimum date;
            // otherwise the unknown-value label appears.
            field = new FieldViewDto { Code = "FirstActvity", Title = "Первая активность", Value = item.FirstManagerActivityTime > OBBELOR.Libs.DateTime2.MinSystemDate ? CommonTools.GetSmartTimeString(item.FirstManagerActivityTime) : DRADELIN.Base.Globalization.Resources.LABEL_UnknownValue, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            ContactGroups.Add(group);

            //последний контакт
            group = new GroupViewDto { Code = "lastContact", Title = "Последний контакт", GroupType = GroupViewTypes.PanelList};
            field = new FieldViewDto { Code = "LastUpdate", Title = "Последнее изменение", Value = CommonTools.GetSmartTimeString(item.LastActionDate), SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            field = new FieldViewDto { Code = "LastManager", Title = "Последний контакт", Value= users?.FirstOrDefault(x => x.ID == item.LastManagerId)?.FIO ?? "неизвестно", SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);

            // The current result shows the working state only for requests whose State is Process
            // or Closed; any other State keeps the default new-request text.
            string current_state = "новая заявка";// или неопределено
            if (item.State == RequestState.Process || item.State == RequestState.Closed)
                current_state = item.WorkingState.ToBaseViewRepresentation();
            field = new FieldViewDto { Code = "CurrentState", Title = "Текущ. результат", Value = current_state, SystemColor = DataValueTypes.Title};
            group.Fields.Add(field);
            ContactGroups.Add(group);

            //сумма сделки
            var dealSumString = CommonTools.FormatSumm(item.DealSum, null);
            // The deal sum panel sits outside the group lists and carries the sum formatted by
            // FormatSumm with a null second argument.
            DealSumPanel = new FieldViewDto 
            { 
                Title = "Сумма сделки",
                Code = "DealSum",
                Value = dealSumString,
                FieldType = ViewFieldTypes.SummaryInfo,
                SystemColor = DataValueTypes.Success,
            };

            //прибыль и процент
            var dealProfitString = CommonTools.FormatSumm(item.DealProfit, null);
            // Detailing is whatever GetPercent returns for the deal sum and profit, rendered by
            // the current culture's decimal formatting with a percent sign appended.
            decimal percent = CommonTools.GetPercent(item.DealSum, item.DealProfit);
            DealProfitPanel = new FieldViewDto
            {
                Title = "Прибыль",
                Code = "DealProfit",
                Value = dealProfitString,
                FieldType = ViewFieldTypes.SummaryInfo,
                Detailing = $"{percent}%",
                SystemColor = DataValueTypes.Secondary,
            };

            //заполнение метаданных
            MetaDataGroup = new GroupViewDto { Title = "Заполнение метаданных", Code = "MetaData", GroupType = GroupViewTypes.LinkedPanels };
            // The metadata group lists nine fields: five UTM values, the referrer, the session id
            // and two advert client ids. A missing referrer or advert id becomes an empty string,
            // so it counts as unfilled below.
            field = new FieldViewDto { Code = "infoUtmSource" , Title = "utm_source", Value = item.Utm_source, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoUtmMedium" , Title = "utm_medium", Value = item.Utm_medium, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoUtmCampaign" , Title = "utm_campaign", Value = item.Utm_campaign, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoUtmTerm" , Title = "utm_term", Value = item.Utm_term, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoUtmContent" , Title = "utm_content", Value = item.Utm_content, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoReferrer" , Title = "referrer", Value = item.RequestOtherFields?.RefUrl ?? string.Empty, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoSessionId" , Title = "SessionId", Value = item.SessionId, SystemColor = DataValueTypes.Title};
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoAdvertClientId_1", Title = "AdvertClient_1", Value = item.RequestOtherFields?.AdvertClientId_1 ?? string.Empty, SystemColor = DataValueTypes.Title };
            MetaDataGroup.Fields.Add(field);
            field = new FieldViewDto { Code = "infoAdvertClientId_2", Title = "AdvertClient_2", Value = item.RequestOtherFields?.AdvertClientId_2 ?? string.Empty, SystemColor = DataValueTypes.Title };
            MetaDataGroup.Fields.Add(field);
            // AggregateValue is the fill rate of the nine metadata fields and is stored as text.
            // GetPercent receives the total count and the count whose value text is non-empty. For
            // example, it gets 9 and 3 when only source, medium and session id are set.
            MetaDataGroup.AggregateValue = CommonTools.GetPercent(MetaDataGroup.Fields.Count, MetaDataGroup.Fields.Count(y => !string.IsNullOrEmpty(y.Value.ToString()))).ToString();

            //заполнение ссылки на контакт
            if (item.ContactId > 0)
                Contact = new BaseObjectProxy(item.ContactId, BaseObjectTypes.Client, item.ContactFIO);

            //партнерские состояния заявки
            PartnerRequestStates = new List<PartnerRequestState>();
            // Partner states replace the empty default list only when both the other-fields object
            // and its partner states exist, so PartnerRequestStates is never null after
            // construction.
            if (item.RequestOtherFields != null && item.RequestOtherFields.PartnerStates != null)
                PartnerRequestStates = item.RequestOtherFields.PartnerStates;
            
            // The contract id is copied into a private property, so it is reachable only from
            // inside this class.
            DogovorId = item.DogovorId;

            //поля фильтра для редактирования
            PrefillModuleFilters(userProfile, item);
        }

        #region Private
        /// <summary>
        /// Заполнить фильтры, которые будут предоставлены в форму редактирования
        /// </summary>
        /// <param name="userProfile"></param>
        /// <param name="request"></param>
        private void PrefillModuleFilters(UserProfileDto userProfile, Request request)
        {
            //ВАЖНО! Фактические значения, сеттятся динамически тут - *javascript/forms/request/request_primary_edit_popup.js*
            FilterFieldDto field;

            #region Текущий результат
            // The current working state is sent as its integer enum value in text form, the same
            // form as the Value of each option built in the loop below.
            field = new FilterFieldDto
            {
                FieldId = "ddlWorkingState",
                FieldTitle = "Текущий результат",
                FieldType = FilterFieldTypes.Combobox,
                CurrentValue = ((int)request.WorkingState).ToString(),
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            WorkingStateField = field;

            // The refuse detail's current value is the stored text, not a code; it corresponds to
            // sub-selector options whose Value is the dictionary title.
            field = new FilterFieldDto
            {
                FieldId = "ddlCanceledText",
                FieldTitle = "Детализация результата",
                FieldType = FilterFieldTypes.Combobox,
                CurrentValue = request.RefuseState,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            RefuseStateField = field;

            // This list fixes which states can be chosen and in what order. New is not in it, so a
            // new request's current value matches no option.
            var workingStateCodes = new List<RequestWorkingState>() {
                RequestWorkingState.InProcess,
                RequestWorkingState.ProcessingCancel,
                RequestWorkingState.ClientFailure,
                RequestWorkingState.CompanyFailure,
                RequestWorkingState.ClientLoss,
                RequestWorkingState.Complete,
                RequestWorkingState.Success
            };

            foreach (var workingStateCode in workingStateCodes)
            {
                //основное поле с текущим результатом
                var code = new FilterFieldValueDto
                {
                    Title = workingStateCode.ToBaseViewRepresentation(),
                    Value = ((int)workingStateCode).ToString(),
                };
                // Every listed state except Success gets the key of the dictionary holding its
                // detail values; Success keeps whatever Key the DTO starts with.
                switch (workingStateCode)
                {
                    case RequestWorkingState.ProcessingCancel: code.Key = "user_dicts_processing_cancel_reasons"; break;
                    case RequestWorkingState.InProcess: code.Key = "user_dicts_request_process"; break;
                    case RequestWorkingState.ClientFailure: code.Key = "user_dicts_client_refusal"; break;
                    case RequestWorkingState.CompanyFailure: code.Key = "user_dicts_company_refusal"; break;
                    case RequestWorkingState.ClientLoss: code.Key = "user_dicts_client_fail"; break;
                    case RequestWorkingState.Complete: code.Key = "user_dicts_request_process_complete"; break;
                }
                // The option is added before the dictionary check, so every listed state appears
                // in the main combobox even when no detail dictionary exists for it.
                WorkingStateField.Values.Add(code);
                
                //подставка
                //расхождение кодировки и заголовков слов
                if (Dictionaries.Config.Dicts.ContainsKey(code.Key))
                {
                    // The sub-selector takes the option's key as its FieldId and the option's
                    // title as its own. This shared key ties each detail list to its working state
                    // option.
                    var subSelector = new FilterFieldDto
                    {
                        FieldId = code.Key,
                        FieldTitle = code.Title,
                        FieldType = FilterFieldTypes.Combobox,
                        Values = new List<FilterFieldValueDto>(),
                        SubItems = new List<FilterFieldDto>()
                    };

                    //for processing cancel or in process - add empty row
                    if (code.Key == "user_dicts_processing_cancel_reasons"
                        || code.Key == "user_dicts_request_process")
                    {
                        // A blank first row lets processing-cancel and in-process states be set
                        // without picking a detail; the other states offer only dictionary
                        // entries.
                        subSelector.Values.Add(new FilterFieldValueDto { Title = " ", Value = XLSettings.EmptyString, Key = XLSettings.EmptyString });
                    }

                    //fill values of sub selector
                    foreach (var dictValue in Dictionaries.Config.Dicts[code.Key].Items)
                    {
                        // Value holds the dictionary title and Key holds the code, so a chosen
                        // detail is the same kind of text as the request's RefuseState used as the
                        // current value.
                        var dictValueToDisplay = new FilterFieldValueDto
                        {
                            Title = dictValue.Title,
                            Value = dictValue.Title,
                            Key = dictValue.Code
                        };

                        subSelector.Values.Add(dictValueToDisplay);
                    }

                    //объединяем пару основоной селектор+подсписок
                    RefuseStateField.SubItems.Add(subSelector);
                }
            }
            #endregion

            #region Ответстенный
            // Responsible managers are preselected as their ids joined by JoinSeparator with the
            // "|" separator; each option below uses a user id as its value.
            field = new FilterFieldDto
            {
                FieldId = "ddlUsers",
                FieldTitle = "Ответственный",
                FieldType = FilterFieldTypes.CheckedList,
                CurrentValue = CommonTools.JoinSeparator(request.GetResponsibleManagerListIds(), "|", false),
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            ResponsibleUsersField = field;

            // Only users passing the requests role check become options, each titled with the full
            // name and valued with the numeric id.
            foreach (var user in UserItemsFactory.Instance.GetUsers(false).Where(x => ModuleHelper.CheckUserContainsRequestsRoleIds(x)).ToList())
            {
                var newItem = new FilterFieldValueDto
                {
                    Title = user.FIO,
                    Value = user.ID.ToString()
                };
                ResponsibleUsersField.Values.Add(newItem);
            }
            #endregion

            #region Филиал
            // The filial field is built by the shared factory from the viewer's available filials.
            // Its title and current value are overwritten afterwards, so those two assignments
            // must stay after the factory call.
            FilialField = new BaseDtoFactory().GetUserFilialsField("ddlFilials", userProfile.AviableFilials, null, false, false, false);
            FilialField.FieldTitle = "Филиал";
            FilialField.CurrentValue = request.FilialId.ToString();
            #endregion

            #region Источник заявки
            field = new FilterFieldDto
            {
                FieldId = "ddlSource",
                FieldTitle = "Источник заявки",
                FieldType = FilterFieldTypes.Combobox,
                CurrentValue = request.Source,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            SourceField = field;
            // Source options use the title as both title and value, so the request's Source text
            // is what has to match an option.
            SourceField.Values.AddRange(Advert.GetSourcesWithSourceType().Select(x => new FilterFieldValueDto
            {
                Title = x.Title,
                Value = x.Title,
            }));
            #endregion

            #region Партнер
            // The partner field gets no current value; the request's partner states are carried
            // separately in PartnerRequestStates.
            field = new FilterFieldDto
            {
                FieldId = "infoPartnerState",
                FieldTitle = "Партнеры",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            PartnerField = field;
            PartnerField.Values.AddRange(Advert.GetSourcesWithPartnerType().Select(x => new FilterFieldValueDto
            {
                Title = x.Title,
                Value = x.Title,
            }));
            #endregion

            FilterFieldDto timeReminderField, recipientReminderField;
            // Both reminder fields come from a shared helper through out parameters and are copied
            // into the properties only after it returns.
            CommonDtoBlock.SetReminderFilterFields(userProfile, out timeReminderField, out recipientReminderField);
            TimeReminderField = timeReminderField;
            RecipientReminderField = recipientReminderField;

            #region Комментарий
            // Text fields carry only a current value and leave Values and SubItems unset, unlike
            // the comboboxes above.
            field = new FilterFieldDto
            {
                FieldId = "txtComment",
                FieldTitle = "Комментарий",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = request.ManagerComment
            };
            CommentField = field;
            #endregion

            #region Детализация источника
            field = new FilterFieldDto
            {
                FieldId = "txtSourceDetail",
                FieldTitle = "Детализация источника",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = request.SourceDetail
            };
            SourceDetailField = field;
            #endregion

            #region Session ID
            field = new FilterFieldDto
            {
                FieldId = "infoSessionId",
                FieldTitle = "SessionID",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = request.SessionId
            };
            SessionField = field;
            #endregion

            #region ПРОМОКОД
            field = new FilterFieldDto
            {
                FieldId = "ctrlPromoCode",
                FieldTitle = "Промокод",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = request.ProposedPromoCode
            };
            PromocodeField = field;
            #endregion
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Блоки первички
        /// </summary>
        public List<GroupViewDto> PrimaryBlockGroups { get; set; } = new List<GroupViewDto>();

        /// <summary>
        /// Набор картинок получен из информации о прикрепленных файлах
        /// </summary>
        public XImagesContainer Images { get; set; }

        /// <summary>
        /// Шаблончик который вложен в заявку - образец регламента
        /// </summary>
        public List<FieldGroupDTO> Steps { get; set; }

        /// <summary>
        /// Блоки отображающие работу с клиентом клиентом
        /// </summary>
        public List<GroupViewDto> ContactGroups { get; set; } = new List<GroupViewDto>();

        /// <summary>
        /// Таблицы активностей и визитов
        /// </summary>
        public List<ModuleTableDto> Tables { get; set; }

        /// <summary>
        /// Информация о клиенте
        /// </summary>
        public AsyncBlockDto PrimaryClientMetrics { get; set; }

        /// <summary>
        /// Время отновительно временной зоны клиента на момент открытия заявки
        /// </summary>
        public string ClientTime { get; set; } = XLSettings.EmptyString;

        /// <summary>
        /// Часовой пояс клиента
        /// </summary>
        public LocationInfo ClientLocation { get; set; }

        /// <summary>
        /// Привязанный к заявке контакт. Актуально для предрасчетных заявок
        /// </summary>
        public BaseObjectProxy Contact { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Список текущих результатов
        /// </summary>
        public FilterFieldDto WorkingStateField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Список детализации для текущего результата
        /// </summary>
        public FilterFieldDto RefuseStateField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Доступные пользователи
        /// </summary>
        public FilterFieldDto ResponsibleUsersField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Филиалы
        /// </summary>
        public FilterFieldDto FilialField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Источники заявки
        /// </summary>
        public FilterFieldDto SourceField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Партнерские источники заявки
        /// </summary>
        public FilterFieldDto PartnerField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирвоания заявки - Время напоминания
        /// </summary>
        public FilterFieldDto TimeReminderField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирвоания заявки - Комментарий к напоминанию
        /// </summary>
        public FilterFieldDto RecipientReminderField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Комментарий к заявке
        /// </summary>
        public FilterFieldDto CommentField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Детализация источника
        /// </summary>
        public FilterFieldDto SourceDetailField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - ID сессии
        /// </summary>
        public FilterFieldDto SessionField { get; set; }

        /// <summary>
        /// Поле фильтра для редактирования заявки - Поле промокода
        /// </summary>
        public FilterFieldDto PromocodeField { get; set; }
        #endregion

        /// <summary>
        /// Partner Request States
        /// </summary>
        public List<PartnerRequestState> PartnerRequestStates { get; set; } = new List<PartnerRequestState>();

        /// <summary>
        /// Панелька с суммой сделки
        /// </summary>
        public FieldViewDto DealSumPanel { get; set; } = new FieldViewDto();

        /// <summary>
        /// Панелька с прибылью
        /// </summary>
        public FieldViewDto DealProfitPanel { get; set; } = new FieldViewDto();

        /// <summary>
        /// Панелька с метаданными заявки
        /// </summary>
        public GroupViewDto MetaDataGroup { get; set; }= new GroupViewDto();

        /// <summary>
        /// Готов ли договор в результате обработки заявки
        /// </summary>
        private long DogovorId { get; set; } = -1;
    }
}
