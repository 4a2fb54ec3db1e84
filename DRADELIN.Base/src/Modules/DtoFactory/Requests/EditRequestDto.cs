/*
 * Builds the form model for editing a request, starting from the base DTO in PrimaryEdit mode and
 * then filling in one field descriptor per editable input. The working-state combobox gets one
 * entry for each of seven listed states, and each entry carries a dictionary key. Each state whose
 * key exists in the configured dictionaries also gets a detail combobox, which is added to
 * RefuseStateField.SubItems under that key. The client can find the detail list for a chosen state
 * by matching that key. Filial, source, request type, reminder and two free-text fields are built
 * after that from buffers, the user profile and shared helpers.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Events;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Common.Transactions;
using System.Data;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Contacts;
using LANBEREX.Fields;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Dictionaries;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    public class EditRequestDto : BaseRequestDto
    {

        /// <summary>
        /// Leaves every property null; only the other constructor builds the fields.
        /// </summary>
        public EditRequestDto()
        { }

        /// <summary>
        /// Relies on userProfile being non-null, since its filial list and the reminder helper both
        /// read from it.
        /// </summary>
        public EditRequestDto(Request item, UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryEdit, userProfile)
        {
            // Steps starts empty and Contact starts as a blank proxy; nothing in this constructor
            // fills either of them.
            Steps = new List<FieldGroupDTO>();
            Contact = new BaseObjectProxy();
            WorkingStateField = new FilterFieldDto()
            {
                FieldId = "ddlWorkingState",
                FieldTitle = "Текущий результат",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };

            RefuseStateField = new FilterFieldDto()
            {
                FieldId = "ddlCanceledText",
                FieldTitle = "Детализация результата",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            // The order of this list is the order of the entries in the working-state combobox.
            var addedStates = new List<RequestWorkingState>();
            addedStates.Add(RequestWorkingState.InProcess);
            addedStates.Add(RequestWorkingState.ProcessingCancel);
            addedStates.Add(RequestWorkingState.ClientFailure);
            addedStates.Add(RequestWorkingState.CompanyFailure);
            addedStates.Add(RequestWorkingState.ClientLoss);
            addedStates.Add(RequestWorkingState.Complete);
            addedStates.Add(RequestWorkingState.Success);
            foreach (var state in addedStates)
            {
                // Value holds the state's numeric enum value as text, and
                // RequestsValidatonProcessor casts that number back to RequestWorkingState.
                var stateValue = new FilterFieldValueDto()
                {
                    Title = state.ToBaseViewRepresentation(),
                    Value = ((long)state).ToString()
                };
                // Success has no case here, so it keeps whatever Key FilterFieldValueDto starts
                // with.
                switch (state)
                {
                    case RequestWorkingState.ProcessingCancel: { stateValue.Key = "user_dicts_processing_cancel_reasons"; } break;
                    case RequestWorkingState.InProcess: { stateValue.Key = "user_dicts_request_process"; } break;
                    case RequestWorkingState.ClientFailure: { stateValue.Key = "user_dicts_client_refusal"; } break;
                    case RequestWorkingState.CompanyFailure: { stateValue.Key = "user_dicts_company_refusal"; } break;
                    case RequestWorkingState.ClientLoss: { stateValue.Key = "user_dicts_client_fail"; } break;
                    case RequestWorkingState.Complete: { stateValue.Key = "user_dicts_request_process_complete"; } break;
                }
                WorkingStateField.Values.Add(stateValue);
                // A detail list is created only when the state's key names a configured
                // dictionary; states without one get no entry in RefuseStateField.SubItems.
                if (DRADELIN.Base.Dictionaries.Config.Dicts.ContainsKey(stateValue.Key))
                {
                    // The sub-field's FieldId is the dictionary key and its title is the state's
                    // title, which ties each detail list to its working-state entry.
                    var subs = new FilterFieldDto()
                    {
                        FieldId = stateValue.Key,
                        FieldTitle = stateValue.Title,
                        FieldType = FilterFieldTypes.Combobox,
                        Values = new List<FilterFieldValueDto>(),
                        SubItems = new List<FilterFieldDto>()
                    };
                    // Only these two lists begin with a blank choice (title " ", empty value and
                    // key), so the detail can stay empty; the others start at the first dictionary
                    // item.
                    if (stateValue.Key == "user_dicts_processing_cancel_reasons" || stateValue.Key == "user_dicts_request_process")
                    {
                        subs.Values.Add(new FilterFieldValueDto()
                        {
                            Title = " ",
                            Value = "",
                            Key = "",
                        });                        
                    }
                    foreach (var val in DRADELIN.Base.Dictionaries.Config.Dicts[stateValue.Key].Items)
                    {
                        // Both the shown and the stored value are the item's title; its code goes
                        // only into Key.
                        var v = new FilterFieldValueDto()
                        {
                            Title = val.Title,
                            Value = val.Title,
                            Key = val.Code,
                        };
                        subs.Values.Add(v);
                    }
                    // All detail lists are attached to RefuseStateField, whose own Values stay
                    // empty; WorkingStateField.SubItems also stays empty.
                    RefuseStateField.SubItems.Add(subs);
                }
            }

            
            //Filial
            FilialField = new BaseDtoFactory().GetUserFilialsField("ddlFilials", userProfile.AviableFilials, null);
            // The filial helper's field gets its title replaced here.
            FilialField.FieldTitle = "Филиал";

            //Source
            SourceField = new FilterFieldDto()
            {
                FieldId = "ddlSource",
                FieldTitle = "Источник заявки",
                FieldType = FilterFieldTypes.Combobox,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            // Each source's title is used as both its label and its value, so the value submitted
            // for a source is its text, not an ID.
            SourceField.Values.AddRange(DRADELIN.Base.Advert.GetSourcesWithSourceType().Select(x => new FilterFieldValueDto()
            {
                Title = x.Title,
                Value = x.Title
            }));

            //RequestType
            RequestTypeField = new FilterFieldDto()
            {
                FieldId = "ddlRequestType",
                FieldTitle = "Обращение по услуге",
                FieldType = FilterFieldTypes.Combobox,
                AllowSearchable = true,
                Values = new List<FilterFieldValueDto>(),
                SubItems = new List<FilterFieldDto>()
            };
            // Only deal types whose base type is None or Request are offered. The query is
            // deferred, so it is run again by FirstOrDefault and by the loop.
            var requestTypes = DRADELIN.Base.Requests.Config.DealTypesBuffer.Values.Where(x => x.DealTypeBaseType == BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request);
            // The default is the first matching type's ID, or an empty string when no deal type
            // matches.
            RequestTypeField.DefaultValue = requestTypes.FirstOrDefault()?.ItemID.ToString() ?? "";
            foreach (var requestType in requestTypes)
            {
                var typeValue = new FilterFieldValueDto()
                {
                    Title = requestType.Title,
                    Value = requestType.ItemID.ToString()
                };
                RequestTypeField.Values.Add(typeValue);
            }

            //reminder
            FilterFieldDto reminderTime, reminderRecipient;
            // The shared helper builds both reminder fields from the user profile; they are copied
            // to the properties unchanged.
            CommonDtoBlock.SetReminderFilterFields(userProfile, out reminderTime, out reminderRecipient);
            TimeReminderField = reminderTime;
            RecipientReminderField = reminderRecipient;

            // The text fields have no Values or SubItems lists, unlike the comboboxes above.
            CommentField = new FilterFieldDto()
            {
                FieldId = "txtComment",
                FieldTitle = "Комментарий",
                FieldType = FilterFieldTypes.Text,
            };
            SourceDetailField = new FilterFieldDto()
            {
                FieldId = "txtSourceDetail",
                FieldTitle = "Детализация источника",
                FieldType = FilterFieldTypes.Text,
            };
        }

        public List<FieldGroupDTO> Steps { get; set; }
        public BaseObjectProxy Contact { get; set; }        
        public FilterFieldDto WorkingStateField { get; set; }
        /// <summary>
        /// Has no values of its own; a client finds the detail list for a state by taking the
        /// SubItems entry whose FieldId equals that state's Key.
        /// </summary>
        public FilterFieldDto RefuseStateField { get; set; }
        public FilterFieldDto FilialField { get; set; }
        public FilterFieldDto SourceField { get; set; }
        public FilterFieldDto RequestTypeField { get; set; }
        public FilterFieldDto TimeReminderField { get; set; }
        public FilterFieldDto RecipientReminderField { get; set; }
        public FilterFieldDto CommentField { get; set; }
        public FilterFieldDto SourceDetailField { get; set; }
    }
}
