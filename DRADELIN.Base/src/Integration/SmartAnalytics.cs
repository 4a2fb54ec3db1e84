/*
 * Synchronises requests with the SmartAnalytics service through Processor, keeping a process-wide
 * pipeline, status list and custom-field list in static fields. UploadStatuses is the setup step:
 * it resolves the pipeline and statuses from config JSON or from the service, and returns both as
 * JSON. GetDeal rebuilds a Lead or Deal from a request, reloading statuses from
 * Modules_SmartAnalytics_StatusesJson to find the StatusId. It also calls GetCustomFields, which
 * makes sure every custom field definition exists before attaching values. UploadDeals then
 * creates or updates each deal, linking it to an existing or newly created contact found by phone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Services.SmartAnalytics;

namespace DRADELIN.Base.Integration
{
    public class SmartAnalytics
    {
        /// <summary>
        /// Shared status cache. It starts as the built-in defaults and is replaced by
        /// UploadStatuses and by every GetDeal call, so lookups use whichever list was set last.
        /// </summary>
        private static List<Status> _smartAnalyticsStatuses;
        public static List<Status> SmartAnalyticsStatuses
        {
            get
            {
                // Built lazily on first read. Positions run 3 to 9; the three failure states are
                // marked Failed, Success is marked Success, and the rest are marked None.
                if (_smartAnalyticsStatuses == null)
                {
                    _smartAnalyticsStatuses = new List<Status>();
                    Status status = new Status();
                    status = new Status();
                    status.Name = RequestWorkingState.CompanyFailure.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.Failed.ToBaseViewRepresentation();
                    status.Position = 3;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.ClientLoss.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.Failed.ToBaseViewRepresentation();
                    status.Position = 4;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.ProcessingCancel.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.Failed.ToBaseViewRepresentation();
                    status.Position = 5;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.New.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.None.ToBaseViewRepresentation();
                    status.Position = 6;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.InProcess.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.None.ToBaseViewRepresentation();
                    status.Position = 7;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.Success.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.Success.ToBaseViewRepresentation();
                    status.Position = 8;
                    _smartAnalyticsStatuses.Add(status);
                    status = new Status();
                    status.Name = RequestWorkingState.Complete.ToBaseViewRepresentation();
                    status.Marker = StatusMarker.None.ToBaseViewRepresentation();
                    status.Position = 9;
                    _smartAnalyticsStatuses.Add(status);
                }
                return _smartAnalyticsStatuses;
            }
        }

        /// <summary>
        /// Matches on Name against the state's view representation, so a state missing from the
        /// cached list returns null. For example, RequestWorkingState.Success finds the default
        /// entry at position 8 when the defaults are cached.
        /// </summary>
        public static Status GetSmartAnalyticsStatus(RequestWorkingState workingState)
        {
            return SmartAnalyticsStatuses.FirstOrDefault(x => x.Name == workingState.ToBaseViewRepresentation().ToString());
        }

        /// <summary>
        /// Shared by all calls and reused once set, because SetPipeline fetches only while this is
        /// null.
        /// </summary>
        private static Pipeline _pipeline;
        /// <summary>
        /// Each deal is looked up by OuterId. A found lead keeps its ContactId and is updated;
        /// otherwise a contact is found or created and a new deal is created. The json variable is
        /// overwritten by every service call and is read only right after CreateContact.
        /// </summary>
        public static void UploadDeals<T>(List<T> deals, List<Contact> contacts) where T : IContract
        {
            var json = "";
            foreach (var d in deals)
            {
                Lead lead = null;
                try
                {
                    lead = Processor.GetDealByOuterId<Lead>(d.OuterId, out json);
                }
                catch (Exception e)
                {
                    // A failure whose message contains "404" counts as not found and leaves lead
                    // null. Any other exception propagates and stops the loop, so deals earlier in
                    // the list have already been sent.
                    if (!e.Message.Contains("404"))
                        throw e;
                }
                
                if (lead == null)
                {
                    // contacts must hold an entry with the deal's ClientId. The service is
                    // searched by that phone, and only a result whose Phone matches exactly is
                    // accepted.
                    var contact = contacts.FirstOrDefault(x => x.ClientId == d.ClientId);
                    var res = Processor
                        .GetEntities<Contact>(out json, $"phone={contact.Phone}")
                        .FirstOrDefault(x => x.Phone == contact.Phone);

                    if (res == null)
                    {
                        Processor.CreateContact(contacts.FirstOrDefault(x => x.ClientId == d.ClientId), out json);
                        // The new contact's ContactId is taken from the raw creation response.
                        res = Newtonsoft.Json.JsonConvert.DeserializeObject<Contact>(json);
                    }
                    d.ContactId = res.ContactId;
                    Processor.CreateDeal(d, out json, false);
                }
                else
                {
                    // On update the existing deal's contact is kept, so no contact search or
                    // creation happens.
                    d.ContactId = lead.ContactId;
                    Processor.UpdateDeal(d, out json, false);
                }
            }
        }

        /// <summary>
        /// Both outputs stay empty unless Modules_SmartAnalytics_Enabled is exactly "1". Otherwise
        /// stored config JSON takes precedence over the service for both pipeline and statuses, and
        /// the resolved values are serialised back so the caller can keep them.
        /// </summary>
        public static void UploadStatuses(out string pipeline, out string statusesJson)
        {
            pipeline = "";
            statusesJson = "";
            if (Config.Modules_SmartAnalytics_Enabled != "1")
                return;

            // Without a stored pipeline, the service's current one is fetched. _pipeline must be
            // set here because the default upload below needs its PipelineId.
            if (String.IsNullOrEmpty(Config.Modules_SmartAnalytics_Pipeline))
                SetPipeline();
            else
                _pipeline = Newtonsoft.Json.JsonConvert.DeserializeObject<Pipeline>(Config.Modules_SmartAnalytics_Pipeline);

            // Stored statuses JSON wins; the service is asked only when that setting is empty.
            if (String.IsNullOrEmpty(Config.Modules_SmartAnalytics_StatusesJson))
            {
                var statuses = Processor.GetStatuses();
                // The default statuses are uploaded when the service returns no list or an empty
                // list, so the cached statuses always carry StatusId values.
                if (statuses == null || statuses.Count() == 0)
                    _smartAnalyticsStatuses = Processor.UploadStatuses(SmartAnalyticsStatuses, _pipeline.PipelineId);
                else
                    _smartAnalyticsStatuses = statuses;
            }
            else
                _smartAnalyticsStatuses =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<List<Status>>(Config.Modules_SmartAnalytics_StatusesJson);

            pipeline = Newtonsoft.Json.JsonConvert.SerializeObject(_pipeline);
            statusesJson = Newtonsoft.Json.JsonConvert.SerializeObject(_smartAnalyticsStatuses);
        }

        /// <summary>
        /// Fetches the pipeline only when none is cached. A null result throws with the raw service
        /// response appended to the message, so the cause can be read from the exception.
        /// </summary>
        private static void SetPipeline()
        {
            if (_pipeline == null)
            {
                string orig;
                _pipeline = Processor.GetActualPipeline(out orig);
                if (_pipeline == null)
                    throw new Exception(
                        "не удалось получить воронку продаж от SmartAnalytics, оргинальный ответ:\r\n" + orig);
            }
        }

        /// <summary>
        /// An empty email or an empty cleaned first phone becomes null rather than an empty string.
        /// ClientId is what UploadDeals uses to pair this contact with deals.
        /// </summary>
        public static Contact GetContact(ClientInfo client)
        {
            var contact = new Contact
            {
                ClientId = client.ID,
                FullName = client.DisplayName,
                Email = String.IsNullOrEmpty(client.Email) ? null : client.Email,
                Phone = String.IsNullOrEmpty(client.Phones?.FirstPhone?.ClearingPhone)
                    ? null
                    : client.Phones?.FirstPhone?.ClearingPhone
            };
            return contact;
        }

        /// <summary>
        /// T decides whether a Lead or a Deal instance is built; the pipeline, status, UTM, price,
        /// product and custom fields are filled the same way for both.
        /// </summary>
        public static IContract GetDeal<T>(Request request, decimal dealSum, decimal dealProfit)
            where T : IContract
        {
            Contract deal = null;
            if (typeof(T) == typeof(Lead))
                deal = new Lead();
            if (typeof(T) == typeof(Deal))
                deal = new Deal();

            // Reuses the cached pipeline when present and otherwise fetches it; the stored
            // pipeline JSON is not read here.
            SetPipeline();

            // Statuses are reloaded from the stored JSON on every call, replacing the cache, so
            // StatusId comes from that list rather than from the built-in defaults.
            _smartAnalyticsStatuses = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Status>>(Config.Modules_SmartAnalytics_StatusesJson);
            deal.ClientId = request.Client.ID;
            deal.OuterId = request.ItemID.ToString();
            // The name joins the creation date, formatted by the current culture, with the
            // client's display name.
            deal.Name = string.Format("{0} {1}", request.CreationDate, request.Client.DisplayName);
            deal.PipelineId = _pipeline.PipelineId;
            deal.StatusId = GetSmartAnalyticsStatus(request.WorkingState).StatusId;
            deal.ManagerId = null;
            deal.ContactId = null;
            deal.UtmCampaign = String.IsNullOrEmpty(request.Utm_campaign) ? null : request.Utm_campaign;
            deal.UtmContent = String.IsNullOrEmpty(request.Utm_content) ? null : request.Utm_content;
            deal.UtmMedium = String.IsNullOrEmpty(request.Utm_medium) ? null : request.Utm_medium;
            deal.UtmSource = String.IsNullOrEmpty(request.Utm_source) ? null : request.Utm_source;
            deal.UtmTerm = String.IsNullOrEmpty(request.Utm_term) ? null : request.Utm_term;
            deal.UtmSource = String.IsNullOrEmpty(request.Utm_source) ? null : request.Utm_source;
            deal.MetrikaCID = String.IsNullOrEmpty(request.RequestOtherFields?.AdvertClientId_1)
                ? null
                : request.RequestOtherFields.AdvertClientId_1;
            deal.SmartVisitorId = null;
            deal.Price = dealSum;
            // A single placeholder product carries the whole dealSum with quantity 1.
            deal.Products = new List<Product>
            {
                new Product
                {
                    Id = null,
                    Name = "none",
                    Category = "none",
                    Quantity = 1,
                    Price = dealSum,
                    CustomField1 = null,
                    CustomField2 = null,
                    CustomField3 = null,
                    CustomField4 = null,
                    CustomField5 = null
                }
            };
            deal.CustomFields = GetCustomFields(request, dealProfit);
            // Converting a DateTime to DateTimeOffset treats Local and Unspecified values as local
            // time, so for those kinds the Unix seconds depend on the server's time zone.
            deal.Created = ((DateTimeOffset) request.CreationDate).ToUnixTimeSeconds();
            deal.LastModified = ((DateTimeOffset) request.LastActionDate).ToUnixTimeSeconds();
            deal.CustomerEmail = String.IsNullOrEmpty(request.Client?.Email) ? null : request.Client.Email;
            deal.CustomerPhone = String.IsNullOrEmpty(request.Client?.Phones?.FirstPhone?.ClearingPhone)
                ? null
                : request.Client.Phones.FirstPhone.ClearingPhone;

            return deal;
        }

        /// <summary>
        /// Custom field definitions known to the service, refreshed by SetCustomFields.
        /// </summary>
        private static List<DRADELIN.Services.SmartAnalytics.CustomFieldCreation> _customFields;
        /// <summary>
        /// Reloads the definitions from the service on every call, then creates any of the nine
        /// names GetCustomFields fills that are missing. Each GetDeal therefore costs at least one
        /// listing call to the service.
        /// </summary>
        private static void SetCustomFields()
        {
            string orig;
            _customFields = Processor.GetEntities<CustomFieldCreation>(out orig, "");
            CheckCustomField("phoneClient");
            CheckCustomField("crmSource");
            CheckCustomField("originalState");
            CheckCustomField("originalRefuseState");
            CheckCustomField("alterState");
            CheckCustomField("alterRefuseState");
            CheckCustomField("filialTitle");
            CheckCustomField("customProfit");
            CheckCustomField("contractCreationDate");
        }

        /// <summary>
        /// A missing field is created as a string field. The definition the service returns,
        /// including its Id, is added to the cache so the lookups in GetCustomFields find it.
        /// </summary>
        private static void CheckCustomField(string name)
        {
            var custom = _customFields.FirstOrDefault(x => x.Name == name);
            if (custom == null)
            {
                custom = new CustomFieldCreation
                {
                    Name = name,
                    FieldType = "str"
                };
                string orig;
                _customFields.Add(Processor.CreateCustomField(custom, out orig));
            }
        }

        /// <summary>
        /// Builds one value per custom field, with the Id looked up by name in the cache (null if
        /// absent). Missing values are replaced by "none" or by a placeholder.
        /// </summary>
        private static List<CustomFieldRequest> GetCustomFields(Request request, decimal dealProfit)
        {
            SetCustomFields();
            // A null request or an empty Source yields a fixed placeholder text instead of an
            // empty value.
            var src = request?.Source ?? "";
            if (String.IsNullOrEmpty(src))
                src = "без источника";

            // The filial title is used only for a positive id present in FilialsBuffer. For
            // example, a null request gives -1, so the title stays "none".
            var filialId = request?.FilialId ?? -1;
            var filialName = "none";
            if (filialId > 0)
                if (Filials.Config.FilialsBuffer.ContainsKey(filialId))
                    filialName = Filials.Config.FilialsBuffer[filialId].Title;

            // The profit is written with the current culture's decimal format. The contract date
            // is filled only when DealDate is later than MinSystemDate; with a null request the
            // lifted comparison is false, giving "none".
            var fields = new List<CustomFieldRequest>
            {
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "phoneClient")?.Id,
                    Value = String.IsNullOrEmpty(request?.Phones?.FirstPhone?.ClearingPhone)
                        ? "none"
                        : request?.Phones.FirstPhone.ClearingPhone,
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "crmSource")?.Id,
                    Value = src,
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "originalState")?.Id,
                    Value = request?.WorkingStateTitle ?? "none",
                },
                new CustomFieldRequest
                {
                     Id = _customFields.FirstOrDefault(x => x.Name == "originalRefuseState")?.Id,
                     Value = request?.RefuseState ?? "none"
                },
                new CustomFieldRequest
                {
                     Id = _customFields.FirstOrDefault(x => x.Name == "alterState")?.Id,
                     Value = request?.AlterWorkingStateTitle ?? "none"
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "alterRefuseState")?.Id,
                    Value = request?.AlterRefuseState ?? "none"
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "filialTitle")?.Id,
                    Value = filialName
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "customProfit")?.Id, Value = dealProfit.ToString()
                },
                new CustomFieldRequest
                {
                    Id = _customFields.FirstOrDefault(x => x.Name == "contractCreationDate")?.Id,
                    Value = request?.DealDate > DateTime2.MinSystemDate
                        ? request.DealDate.ToString(Base.Config.DefaultTimeMediumFormat)
                        : "none"
                }
            };
            
            return fields;
        }
    }
}
