/*
 * Pulls incoming and outgoing call events from the amoCRM v4 REST API and stores qualifying lead
 * calls as local phone call records tied to a client; it can also post service notes back to an
 * amoCRM entity. Every GET goes through GetResponse, which sends the bearer header built in the
 * constructor and deserializes the JSON body into the model classes. Run starts a pass that reads
 * events from the configured sync date, or from now. For each event it fetches the call note, the
 * author, and the lead or a linked contact for the client name, then finds or creates the client
 * and inserts the call in one transaction. Each call keeps its entity type and id as JSON, and
 * SendNotes reads that JSON to address its note.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.SimpleHttp;
using MangoCalls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Integration.AmoCRM.CallAnalysis.Models;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Phone;

namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis
{
    public class Processor
    {
        /// <summary>
        /// Shared by every GET and POST. It is built once from Token in the constructor, so a later
        /// change to Token is not sent.
        /// </summary>
        private List<KeyValuePair<string, string>> _headers;

        /// <summary>
        /// Request paths are appended as they are and start with a slash, so a BaseURL that ends in
        /// a slash produces a double slash.
        /// </summary>
        public string BaseURL { get; set; }

        public string Token { get; set; }

        public Processor(string baseUrl, string token)
        {
            BaseURL = baseUrl;
            Token = token;
            _headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("Authorization", $"Bearer {Token}"),
            };
        }

        /// <summary>
        /// https://developers.amocrm.ru/rest_api/
        /// </summary>
        private T GetResponse<T>(string urlParams)
        {
            // The GET has an infinite timeout and an empty content type, and it sends only the
            // shared bearer header.
            var req = new SimpleRequest($"{BaseURL}{urlParams}",
                HttpMetod.GET, null, Timeout.Infinite,
                "",
                _headers);
            var resp = req.Execute();
            // A null response or an empty body is treated as a failure and thrown with the
            // request's error text; callers either catch it or let it end the current event.
            if (string.IsNullOrEmpty(resp?.ResultHtml))
            {
                throw new Exception($"Ошибка получения данных от amoCRM:{req.OriginalError}");
            }
            // The body is deserialized directly into T. By default Newtonsoft ignores JSON members
            // the model lacks, and model members missing from the JSON keep their default values.
            return JsonConvert.DeserializeObject<T>(resp.ResultHtml);
        }

        private EventsResponse GetEvents(DateTime datefrom)
        {
            // DateTimeOffset treats a Local or Unspecified DateTime as local time, so the Unix
            // seconds below are the UTC instant of that local time.
            var date = new DateTimeOffset(datefrom);
            long unixDateTime = date.ToUnixTimeSeconds();
            // Only the two call event types are requested, filtered by created_at set to the start
            // time in Unix seconds.
            string urlParams = "/api/v4/events?filter[type][]=incoming_call&filter[type][]=outgoing_call&filter[created_at]=" + unixDateTime;
            return GetResponse<EventsResponse>(urlParams);
        }

        private NoteResponse GetCall(string context, int entityId, int noteId)
        {
            // context is the plural entity path, for example leads for an event whose entity_type
            // is lead.
            string urlParams = $"/api/v4/{context}/{entityId}/notes/{noteId}";
            return GetResponse<NoteResponse>(urlParams);
        }

        private ContactResponse GetContact(int contactId)
        {
            string urlParams = $"/api/v4/contacts/{contactId}";
            return GetResponse<ContactResponse>(urlParams);
        }

        private LeadResponse GetLead(int leadId)
        {
            string urlParams = $"/api/v4/leads/{leadId}";
            return GetResponse<LeadResponse>(urlParams);
        }

        private LeadLinksResponse GetLeadLinks(int leadId)
        {
            string urlParams = $"/api/v4/leads/{leadId}/links";
            return GetResponse<LeadLinksResponse>(urlParams);
        }

        private UserResponse GetUser(int userId)
        {
            string urlParams = $"/api/v4/users/{userId}";
            return GetResponse<UserResponse>(urlParams);
        }

        private void CollectCalls()
        {
            // If the config holds no sync date later than the system minimum, the pass starts from
            // the current time.
            DateTime dt = DateTime.Now;
            if (CallAnalysisConfig.Instance.DateLastExternalDataSync > DateTime2.MinSystemDate)
            {
                dt = CallAnalysisConfig.Instance.DateLastExternalDataSync;
            }
            EventsResponse eventsResponse = null;
            try
            {
                eventsResponse = GetEvents(dt);
            }
            catch (Exception e)
            {
                // A failed events request ends the whole pass after logging the start date it
                // used.
                UserLogManager.Instance.AddErrorLog("AmoCRM.CallAnalysis.Processor", e, $"{dt.ToString("HH:mm:ss dd.MM.yyyy")}");
                return;
            }
            if (eventsResponse.Data.events.Count == 0)
            {
                return;
            }
            foreach (var e in eventsResponse.Data.events)
            {
                Exception exc = null;
                // TryCallDefault hands any exception back through exc instead of throwing, so a
                // failed event is logged and the loop moves on to the next one.
                ExceptionsEater.TryCallDefault(() =>
                {
                    // Only the first value_after entry is used; an event without one is skipped.
                    var value = e.value_after.FirstOrDefault();
                    if (value != null)
                    {
                        // The note is fetched for every event that has one, before the entity type
                        // and duration checks below.
                        var noteResponse = GetCall($"{e.entity_type}s", e.entity_id, value.note.id);
                        // The threshold comes from MinimalCallDurationSeconds through
                        // CommonTools.GetInt, with 60 passed as its second argument.
                        var minimalCallDuration = CommonTools.GetInt(CallAnalysisConfig.Instance.MinimalCallDurationSeconds, 60);
                        // Only lead events qualify. For example, with a threshold of 60, a
                        // 45-second call is dropped, a call with an empty link is dropped, and a
                        // 90-second call with a link is kept.
                        if (e.entity_type == "lead" && noteResponse.parameters.duration >= minimalCallDuration && !string.IsNullOrEmpty(noteResponse.parameters.link))
                        {
                            var phoneCallsFactory = new PhoneCallsItemsFactory();
                            var phoneCall = new PhoneCall();
                            // The line is set to the fixed string amocrm, which the number record
                            // below also receives.
                            phoneCall.LineNumberStr = "amocrm";
                            phoneCall.FromNumberStr = noteResponse.parameters.phone;
                            var rec = new NumberRecord { OriginalNumber = noteResponse.parameters.phone, LineNumber = phoneCall.LineNumberStr };
                            phoneCall.FromNumberRecord = rec;
                            // The note gives the duration in seconds, and here it is multiplied by
                            // 1000, so 90 seconds becomes 90000.
                            phoneCall.TalkDurationRedundancy = noteResponse.parameters.duration * 1000;
                            // The event time is converted from UTC to local time; connect and
                            // create times reuse it.
                            phoneCall.AppearedDateTime = DateTimeOffset.FromUnixTimeSeconds(e.created_at).LocalDateTime;
                            phoneCall.ConnectedDateTime = phoneCall.AppearedDateTime;
                            // The disconnect time is the event time plus the duration, for example
                            // 90 seconds later.
                            phoneCall.DisconnectedDateTime = phoneCall.AppearedDateTime.Value.AddSeconds(noteResponse.parameters.duration);
                            phoneCall.CreatedDateTime = phoneCall.AppearedDateTime;
                            phoneCall.LinkToFileStr = noteResponse.parameters.link;
                            // The amoCRM note id becomes the external call id.
                            phoneCall.ExternalCallId = noteResponse.id;
                            var callData = new CallData { EntityType = e.entity_type, EntityId = e.entity_id };
                            // The entity type and id are kept with the call so notes can later be
                            // posted to the same entity.
                            phoneCall.ExternalCallData = JsonConvert.SerializeObject(callData);
                            // The event's author is looked up for the user name; if that request
                            // fails, the thrown exception ends this event.
                            UserResponse userResp = GetUser(e.created_by);
                            phoneCall.UserName = userResp.name;
                            // Any other event type leaves CallDirection unset.
                            if (e.type == "incoming_call")
                            {
                                phoneCall.CallDirection = MangoCalls.Common.CallDirections.Inbound;
                            }
                            else if (e.type == "outgoing_call")
                            {
                                phoneCall.CallDirection = MangoCalls.Common.CallDirections.Outbound;
                            }
                            // The client name is taken from the lead name first, then from the
                            // first linked contact, then from a label built from the lead id. If
                            // the lead has no name and no contacts link exists, the name stays
                            // empty.
                            string clientName = "";
                            var lead = GetLead(e.entity_id);
                            if (lead?.name != null)
                            {
                                clientName = lead.name;
                            }
                            else
                            {
                                ContactResponse contactResp = null;
                                // Only links whose target type is contacts are considered, and the
                                // first of them is used.
                                Link leadAndContactLink = GetLeadLinks(e.entity_id)?.data.links.Where(x => x.to_entity_type == "contacts").FirstOrDefault();
                                if (leadAndContactLink != null && leadAndContactLink.to_entity_type == "contacts")
                                {
                                    contactResp = GetContact(leadAndContactLink.to_entity_id);
                                    // The label is used only when the contact response or its name
                                    // is null.
                                    clientName = contactResp?.name ?? $"Лид из amoCRM {e.entity_id}";
                                }
                            }
                            
                            // The client lookup or creation and the call insert share the one
                            // transaction t.
                            TransactionHelper.InTransaction(t =>
                            {
                                var phones = new Phones();
                                // The call's external number is passed through ToClearingNumber,
                                // and the result is used both to search for the client and to
                                // create one.
                                var phone = new PhoneInfo { OriginalPhone = PhoneNumberUtils.ToClearingNumber(phoneCall.GetExternalNumber()) };
                                phones.Add(phone);
                                var clientItemsFactory = new ClientItemsFactory();
                                // The latest client whose primary phone matches is reused; a new
                                // client is created only when none is found.
                                var cl = ClientItemsFactory.GetLastClientByClearingPrimaryPhoneNumber(phone.ClearingPhone, "",
                                    "", t);
                                if (cl == null)
                                {
                                    cl = ClientItemsFactory.CreateClientInfo(clientName, phones, "", "", "", "", true, t);
                                }
                                // A negative ID marks a failed client creation; throwing here ends
                                // the event, and the loop logs the error.
                                if (cl.ID < 0)
                                {
                                    throw new Exception("не удалось добавить информацию о клиенте");
                                }
                                phoneCall.ClientCode = cl.ID;
                                phoneCall.ClientName = cl.DisplayName;
                                phoneCall.Add(t);
                                // A negative Id after Add is treated as a failed insert.
                                if (phoneCall.Id < 0)
                                {
                                    throw new Exception("не удалось добавить информацию о звонке");
                                }
                            }); 
                        }
                    }
                }, out exc);
                // Per-event errors are logged with an empty detail string.
                if (exc != null)
                {
                    UserLogManager.Instance.AddErrorLog("AmoCRM.CallAnalysis.Processor", exc, "");
                }
            }
        }

        /// <summary>
        /// Posts one fixed service_message note to the entity's notes path. On HTTP 200 it marks
        /// the analysis as sent; ca is used only for its Id in the log and for that flag.
        /// </summary>
        private void SendNote(string entityType, int entityId, CallAnalysisItem ca)
        {
            var uri = $"/api/v4/{entityType}s/{entityId}/notes";
            var noteRequest = new List<NoteRequest>()
            {
                new NoteRequest()
                {
                    note_type = "service_message",
                    NoteRequestParams = new NoteRequestParams
                    {
                        service = "XReCall",
                        text = "XRecall test analysis"
                    }
            }};
            var postData = noteRequest.Serialize();
            var req = new SimpleRequest($"{BaseURL}{uri}",
                HttpMetod.POST, null, Timeout.Infinite,
                "application/json",
                _headers);
            var resp = req.Execute(postData);
            // Only status 200 counts as success. A null response also takes this branch, and the
            // log then falls back to the request's original response text.
            if (resp?.Response.StatusCode != HttpStatusCode.OK)
            {
                UserLogManager.Instance.AddErrorLog("AmoCRM.CallAnalysis.Processor", $"Ошибка отправки данных анализа звонка в amoCRM. Код анализа: {ca.Id}.\r\n{resp?.ResultHtml ?? req.OriginalResponse}");
                return;
            }
            // Only the in-memory flag is set; this method does not save ca.
            ca.SendedToExternalSourceSh = 1;
            return;
        }

        /// <summary>
        /// Loads call analyses not yet sent and posts a note for each one whose call carries
        /// CallData. The changed analyses are saved in the same transaction.
        /// </summary>
        private void SendNotes()
        {
            // This outer catch logs anything thrown by the transaction itself, outside the guarded
            // loop, under a separate source name.
            try
            {
                var caFactory = new CallAnalysisFactory();
                TransactionHelper.InTransaction(t =>
                    {
                        // The analyses are loaded with false as the first argument, and they are
                        // read and later updated inside t.
                        var cas = caFactory.GetExternalCallsAnalyses(false, t);
                        if (cas.Count == 0)
                        {
                            return;
                        }
                        Exception exc = null;
                        // A failed POST throws, which stops the loop at that analysis.
                        ExceptionsEater.TryCallDefault(() =>
                        {
                            var pcFactory = new PhoneCallsItemsFactory();
                            // The list is cleared before each note is built, so each POST sends
                            // only the note for the current analysis.
                            var notes = new List<NoteRequest>();
                            foreach (var ca in cas)
                            {
                                // An analysis whose call is not found, or whose CallData
                                // deserializes to null, is skipped and keeps its flag unset.
                                var phoneCall = pcFactory.GetByCallAnalysisId(ca.Id, t);
                                var callData = phoneCall != null ? phoneCall.ExternalCallData.Deserialize<CallData>(null) : null;
                                if (callData != null)
                                {
                                    notes.Clear();
                                    notes.Add(new NoteRequest()
                                    {
                                        note_type = "service_message",
                                        NoteRequestParams = new NoteRequestParams
                                        {
                                            service = "XRe:Call service",
                                            text = "придумать"
                                        }
                                    });
                                    // отправляем в amoCRM
                                    var uri = $"/api/v4/{callData.EntityType}s/{callData.EntityId}/notes";
                                    var postData = notes.Serialize();
                                    var req = new SimpleRequest($"{BaseURL}{uri}",
                                        HttpMetod.POST, null, Timeout.Infinite,
                                        "application/json",
                                        _headers);
                                    var resp = req.Execute(postData);
                                    // The success rule matches SendNote, but here a failure throws
                                    // instead of only logging.
                                    if (resp?.Response.StatusCode != HttpStatusCode.OK)
                                    {
                                        throw new Exception($"Ошибка отправки данных анализа звонка в amoCRM. Код анализа: {ca.Id}.\r\n{resp?.ResultHtml ?? req.OriginalResponse}");
                                    }
                                    // This sets the flag in memory only; the Update loop below
                                    // saves it.
                                    ca.SendedToExternalSourceSh = 1;
                                }
                            }
                        }, out exc);
                        // Updates are written only if the whole loop ended without an exception.
                        // One failed POST leaves every analysis in the batch unsaved, including
                        // those already posted.
                        if (exc == null)
                        {
                            // Every loaded analysis is updated, including skipped ones whose flag
                            // did not change.
                            cas.ForEach(ca => ca.Update(t));
                        }
                        else
                        {
                            UserLogManager.Instance.AddErrorLog("AmoCRM.CallAnalysis.Processor.SendNotes1", exc, "");
                        }
                    });
            }
            catch (Exception e)
            {
                UserLogManager.Instance.AddErrorLog("AmoCRM.CallAnalysis.Processor.SendNotes2", e, "");
            }
        }

        /// <summary>
        /// Run performs only the collection pass.
        /// </summary>
        public void Run()
        {
            CollectCalls();
        }
    }
}
