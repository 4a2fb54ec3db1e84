/*
 * Exposes a stored request item as typed C# properties, reading and writing each value through
 * CoreValues' property getters and SetProperty, keyed by a numeric property id or by a name.
 * Values that are whole objects (phones, location, flags, extra fields, images, summary fields,
 * current step) are stored as JSON strings: they are serialized on set and deserialized on get.
 * The client, contact, extra fields, images and request_bigData record are cached in private
 * fields after the first read. Sales steps and check info only change the cached request_bigData
 * record in memory; UpdateBigData writes that record and links its id back to the request. The
 * phone setters also write colon-wrapped search strings in the same call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Users;
using DRADELIN.Images.Dom;
using Field = LANBEREX.Fields.Field;

namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// A request (application) stored as an item of table 14. The sales steps live in a linked
    /// request_bigData record (BigDataId); the summary fields, the current step and the phones are
    /// kept on the item as well, so lists and searches need no second read.
    /// </summary>
    public class Request : CoreValues
    {
        /// <summary>
        /// Cached request_bigData record, null until InitBigDataItem runs; once set,
        /// InitBigDataItem returns at once, so the record is not read again even if BigDataId
        /// changes.
        /// </summary>
        private RequestBigDataItem _bigDataItem;
        /// <summary>
        /// Filled once by the RequestOtherFields getter and replaced only by its setter.
        /// </summary>
        private RequestOtherFields _otherFields;
        /// <summary>
        /// Filled by the Client getter; only the Client setter replaces it, so setting ClientId
        /// directly leaves this cached object in place.
        /// </summary>
        private ClientInfo _client;
        /// <summary>
        /// Filled by the Contact getter; only the Contact setter replaces it.
        /// </summary>
        private ClientInfo _contact;
        /// <summary>
        /// Filled by the Images getter, including the empty container it creates, so repeated reads
        /// return the same object.
        /// </summary>
        private XImagesContainer _images;

        public Request(Item item) : base(item) { }

        public override BaseObjectTypes BaseObjectType => BaseObjectTypes.Request;

        /// <summary>
        /// Uses RequestStringNumber, so it follows whatever format CreateStringNumber produces.
        /// </summary>
        public override string BaseObjectName => $"Заявка №{RequestStringNumber}";

        /// <summary>
        /// Static so a caller that has only an id formats it the same way; RequestStringNumber and
        /// BaseObjectName both go through here.
        /// </summary>
        public static string CreateStringNumber(long id)
        {
            return OBBELOR.Libs.Text.Format.AppendZeroToNumber(id, 4);
        }

        public long RequestId => ItemID;

        public string RequestStringNumber => CreateStringNumber(ItemID);

        /// <summary>
        /// Comes from the database item, not from a stored property; it is the start point of
        /// DelayBeforeProcessing and WorkingTime.
        /// </summary>
        public DateTime CreationDate => DBItem.CreationDate;

        public string CreationTimeString => CreationDate.ToString("dd.MM.yyyy HH:mm");

        #region States

        /// <summary>
        /// Stored as a long under property 34 and cast to the enum; a stored number with no
        /// matching member still casts without error and reads as an unnamed value.
        /// </summary>
        public RequestState State
        {
            get { return (RequestState)GetLongPropertyValue(34L); }
            set { SetProperty(34L, (long)value); }
        }

        /// <summary>
        /// Stored under property 27 with the same cast rule as State; it is only shown by
        /// GetRequestStateString while State is Process or Closed.
        /// </summary>
        public RequestWorkingState WorkingState
        {
            get { return (RequestWorkingState)GetLongPropertyValue(27L); }
            set { SetProperty(27L, (long)value); }
        }

        public long WorkingStateNumber => (long)WorkingState;

        public string WorkingStateTitle => WorkingState.ToBaseViewRepresentation();

        /// <summary>
        /// Kept separately from WorkingState; nothing in this class keeps the two in step.
        /// </summary>
        public RequestWorkingState AlterWorkingState
        {
            get { return (RequestWorkingState)GetLongPropertyValue("AlterWorkingState"); }
            set { SetProperty("AlterWorkingState", (long)value); }
        }

        public string AlterWorkingStateTitle => AlterWorkingState.ToBaseViewRepresentation();

        /// <summary>
        /// The WorkingState setter does not touch this time, so a caller that changes the state has
        /// to set it as well.
        /// </summary>
        public DateTime WorkingStateChangedTime
        {
            get { return GetDateTimePropertyValue("WorkingStateChangedTime"); }
            set { SetProperty("WorkingStateChangedTime", value); }
        }

        public long WorkingLevel
        {
            get { return GetLongPropertyValue(39L); }
            set { SetProperty(39L, value); }
        }

        /// <summary>
        /// Free text that GetRequestStateString appends only for the client failure, company
        /// failure and client loss working states.
        /// </summary>
        public string RefuseState
        {
            get { return GetStringPropertyValue("RefuseState"); }
            set { SetProperty("RefuseState", value); }
        }

        public string AlterRefuseState
        {
            get { return GetStringPropertyValue("AlterRefuseState"); }
            set { SetProperty("AlterRefuseState", value); }
        }

        /// <summary>
        /// Refreshed from the sales steps only by FixSecurityStateRedundancy; other changes to the
        /// steps leave it stale until that method runs and the request is saved.
        /// </summary>
        public string AggregatedSecurityStatusString
        {
            get { return GetStringPropertyValue("AggregatedSecurityStatusString"); }
            set { SetProperty("AggregatedSecurityStatusString", value); }
        }

        /// <summary>
        /// Overdue as the requests filter counts it: a new request, or a reminder that is set and
        /// already due.
        /// </summary>
        public bool IsOverdue => State == RequestState.New ||
            ReminderTime > DateTime2.MinSystemDate && ReminderTime <= DateTime.UtcNow;

        /// <summary>
        /// Gives the display text for the state. Only Process and Closed use the working state;
        /// every other state reads as "новая заявка".
        /// </summary>
        public string GetRequestStateString()
        {
            // Any state other than Process or Closed, including an unnamed stored value, gives the
            // fixed text.
            if (State != RequestState.Process && State != RequestState.Closed)
                return "новая заявка";
            // Example: ClientFailure with RefuseState "дорого" gives the ClientFailure text
            // followed by ", дорого". A null or empty RefuseState leaves the text unchanged, and
            // other working states ignore RefuseState.
            var stateString = WorkingState.ToBaseViewRepresentation();
            switch (WorkingState)
            {
                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                    stateString += string.IsNullOrEmpty(RefuseState) ? "" : ", " + RefuseState;
                    break;
            }
            return stateString;
        }

        #endregion

        #region Times

        /// <summary>
        /// IsOverdue compares this with DateTime.UtcNow, and a value not later than
        /// DateTime2.MinSystemDate counts as no reminder.
        /// </summary>
        public DateTime ReminderTime
        {
            get { return GetDateTimePropertyValue("reminderTime"); }
            set { SetProperty("reminderTime", value); }
        }

        public DateTime FeedBackReminderTime
        {
            get { return GetDateTimePropertyValue("feedBackReminderTime"); }
            set { SetProperty("feedBackReminderTime", value); }
        }

        /// <summary>
        /// DelayBeforeProcessing uses this; a value not later than DateTime2.MinSystemDate means no
        /// manager activity yet.
        /// </summary>
        public DateTime FirstManagerActivityTime
        {
            get { return GetDateTimePropertyValue("FirstManagerActivityTime"); }
            set { SetProperty("FirstManagerActivityTime", value); }
        }

        public DateTime LastManagerActivityTime
        {
            get { return GetDateTimePropertyValue(9L); }
            set { SetProperty(9L, value); }
        }

        public DateTime LastActionDate
        {
            get { return GetDateTimePropertyValue("LastActionDate"); }
            set { SetProperty("LastActionDate", value); }
        }

        /// <summary>
        /// WorkingTime uses this only while State is Closed.
        /// </summary>
        public DateTime CloseRequestTime
        {
            get { return GetDateTimePropertyValue("CloseRequestTime"); }
            set { SetProperty("CloseRequestTime", value); }
        }

        /// <summary>
        /// The FilialId setter does not update this date.
        /// </summary>
        public DateTime FilialChangedDate
        {
            get { return GetDateTimePropertyValue("FilialChangedDate"); }
            set { SetProperty("FilialChangedDate", value); }
        }

        /// <summary>
        /// Time from receipt to the first manager activity; zero while nobody has touched the
        /// request.
        /// </summary>
        public TimeSpan DelayBeforeProcessing => FirstManagerActivityTime > DateTime2.MinSystemDate && FirstManagerActivityTime > CreationDate
            ? FirstManagerActivityTime - CreationDate
            : TimeSpan.Zero;

        /// <summary>
        /// Example: 1 day 2 hours 5 minutes gives "1 д. 2 ч. 5 мин.".
        /// </summary>
        public string DelayBeforeProcessingString => FormatSpan(DelayBeforeProcessing);

        /// <summary>
        /// Time in work: up to the closing of a closed request, up to now otherwise.
        /// </summary>
        public TimeSpan WorkingTime
        {
            get
            {
                // A closed request with no CloseRequestTime falls back to now, so its time keeps
                // growing. Example: created 10:00 and closed 13:30 gives 3 h 30 min, "3 ч. 30
                // мин.". An end before creation gives zero.
                var end = State == RequestState.Closed && CloseRequestTime > DateTime2.MinSystemDate ? CloseRequestTime : DateTime.Now;
                return end > CreationDate ? end - CreationDate : TimeSpan.Zero;
            }
        }

        public string WorkingTimeString => FormatSpan(WorkingTime);

        /// <summary>
        /// Time in work to the hour, for the kanban cards.
        /// </summary>
        public string WorkingTimeStringWithoutMinutes => WorkingTime.TotalDays >= 1
            ? $"{(int)WorkingTime.TotalDays} д. {WorkingTime.Hours} ч."
            : $"{WorkingTime.Hours} ч.";

        /// <summary>
        /// When a user last changed the item.
        /// </summary>
        public DateTime LastUserUpdatedTime => DBItem.LastModification;

        /// <summary>
        /// Picks the largest unit present and drops seconds; whole days come from truncating
        /// TotalDays. Examples: 25 h 10 min has TotalDays 1.04, giving "1 д. 1 ч. 10 мин."; 59 min
        /// 59 s gives "59 мин."; zero gives "0 мин.".
        /// </summary>
        private static string FormatSpan(TimeSpan span)
        {
            if (span.TotalDays >= 1) return $"{(int)span.TotalDays} д. {span.Hours} ч. {span.Minutes} мин.";
            if (span.TotalHours >= 1) return $"{span.Hours} ч. {span.Minutes} мин.";
            return $"{span.Minutes} мин.";
        }

        #endregion

        #region Client and contact

        /// <summary>
        /// The Client setter stores -1 for null; the getter's "&gt; 0" check treats 0 and -1 alike
        /// as no client.
        /// </summary>
        public long ClientId
        {
            get { return GetLongPropertyValue("ClientId"); }
            set { SetProperty("ClientId", value); }
        }

        /// <summary>
        /// Property 20. The Client setter copies DisplayName here once, so a later rename of the
        /// client is not reflected until Client is assigned again.
        /// </summary>
        public string ClientFIO
        {
            get { return GetStringPropertyValue(20L); }
            set { SetProperty(20L, value); }
        }

        /// <summary>
        /// The client, read once by ClientId. Setting it also sets ClientId and ClientFIO.
        /// </summary>
        [JsonIgnore]
        public ClientInfo Client
        {
            get
            {
                // Read outside any transaction. If GetById returns null, the cache stays null and
                // the next read queries again.
                if (_client == null && ClientId > 0)
                    _client = new ClientItemsFactory().GetById(ClientId, null);
                return _client;
            }
            set
            {
                _client = value;
                // Null gives ClientId -1 and an empty ClientFIO.
                ClientId = value?.ItemID ?? -1L;
                ClientFIO = value?.DisplayName ?? "";
            }
        }

        public long ContactId
        {
            get { return GetLongPropertyValue("ContactId"); }
            set { SetProperty("ContactId", value); }
        }

        /// <summary>
        /// The Contact setter does not write this name, unlike the Client setter with ClientFIO, so
        /// callers set it themselves.
        /// </summary>
        public string ContactFIO
        {
            get { return GetStringPropertyValue("ContactFIO"); }
            set { SetProperty("ContactFIO", value); }
        }

        [JsonIgnore]
        public ClientInfo Contact
        {
            get
            {
                // Same lazy read as Client: no transaction, and a null result is looked up again
                // on the next read.
                if (_contact == null && ContactId > 0)
                    _contact = new ClientItemsFactory().GetById(ContactId, null);
                return _contact;
            }
            set
            {
                _contact = value;
                ContactId = value?.ItemID ?? -1L;
            }
        }

        public Phones Phones
        {
            // Deserialized on every read and never cached, so editing the returned list changes
            // nothing stored until the object is assigned back.
            get { return GetStringPropertyValue(5L).Deserialize<Phones>(null) ?? new Phones(); }
            set
            {
                // Null is stored as an empty string; the getter's "?? new Phones()" gives an empty
                // Phones whenever Deserialize returns null.
                SetProperty(5L, value == null ? "" : JsonConvert.SerializeObject(value));
                // Written in the same setter, so when phones are changed through this property the
                // search string matches the stored list.
                SetProperty("ClearingPhonesRedundancy", PhonesRedundancy(value));
            }
        }

        public Phones ContactPhones
        {
            // Same pattern as Phones, with its own search key.
            get { return GetStringPropertyValue("ContactPhones").Deserialize<Phones>(null) ?? new Phones(); }
            set
            {
                SetProperty("ContactPhones", value == null ? "" : JsonConvert.SerializeObject(value));
                SetProperty("ContactClearingPhonesRedundancy", PhonesRedundancy(value));
            }
        }

        /// <summary>
        /// Clearing numbers each wrapped in colons, the form RequestItemsFactory.AppendPhoneFilter
        /// searches for.
        /// </summary>
        private static string PhonesRedundancy(Phones phones)
        {
            // Example: clearing numbers "111" and "222" give ":111::222:", so a search for ":111:"
            // cannot match inside a longer number. Null phones or a null List give "".
            return string.Concat((phones?.List ?? Enumerable.Empty<PhoneInfo>()).Select(p => ":" + p.ClearingPhone + ":"));
        }

        /// <summary>
        /// Empty when there are no phones or FirstPhone is null.
        /// </summary>
        public string FirstPhone => Phones.FirstPhone?.ClearingPhone ?? "";

        public string SourcePhoneClearingNumber
        {
            get { return GetStringPropertyValue("SourcePhoneClearingNumber"); }
            set { SetProperty("SourcePhoneClearingNumber", value); }
        }

        public LocationInfo LocationInfo
        {
            // Unlike Phones, this returns whatever Deserialize gives, possibly null, with no empty
            // fallback.
            get { return GetStringPropertyValue("LocationInfo").Deserialize<LocationInfo>(null); }
            set { SetProperty("LocationInfo", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public long RegionTzSt
        {
            get { return GetLongPropertyValue("RegionTzSt"); }
            set { SetProperty("RegionTzSt", value); }
        }

        /// <summary>
        /// Both client status properties store the enum as a long under their own name and cast it
        /// back on read.
        /// </summary>
        public ClientLegalStatusTypes ClientLegalStatus
        {
            get { return (ClientLegalStatusTypes)GetLongPropertyValue("ClientLegalStatus"); }
            set { SetProperty("ClientLegalStatus", (long)value); }
        }

        public ClientLoyaltyStatusTypes ClientLoyaltyStatus
        {
            get { return (ClientLoyaltyStatusTypes)GetLongPropertyValue("ClientLoyaltyStatus"); }
            set { SetProperty("ClientLoyaltyStatus", (long)value); }
        }

        public bool ClientInOffice
        {
            get { return GetBoolPropertyValue("ClientInOffice"); }
            set { SetProperty("ClientInOffice", value); }
        }

        public string ClientInOficeVariant
        {
            get { return GetStringPropertyValue("ClientInOficeVariant"); }
            set { SetProperty("ClientInOficeVariant", value); }
        }

        /// <summary>
        /// The ClientInOffice setter does not set this date.
        /// </summary>
        public DateTime ClientInOfficeSetValueDate
        {
            get { return GetDateTimePropertyValue("ClientInOfficeSetValueDate"); }
            set { SetProperty("ClientInOfficeSetValueDate", value); }
        }

        #endregion

        #region Managers and filials

        /// <summary>
        /// ManagerId is property 7 and LastManagerId property 10; nothing here updates one when the
        /// other changes.
        /// </summary>
        public long ManagerId
        {
            get { return GetLongPropertyValue(7L); }
            set { SetProperty(7L, value); }
        }

        public long LastManagerId
        {
            get { return GetLongPropertyValue(10L); }
            set { SetProperty(10L, value); }
        }

        /// <summary>
        /// Single id kept apart from ResponsibleManagerIds; this class does not keep the two in
        /// step.
        /// </summary>
        public long ResponsibleManagerId
        {
            get { return GetLongPropertyValue("ResponsibleManagerId"); }
            set { SetProperty("ResponsibleManagerId", value); }
        }

        /// <summary>
        /// Ids each wrapped in pipes ("|1||12|"), the form the requests filter searches for.
        /// </summary>
        public string ResponsibleManagerIds
        {
            get { return GetStringPropertyValue("ResponsibleManagerIds"); }
            set { SetProperty("ResponsibleManagerIds", value); }
        }

        public List<long> GetResponsibleManagerListIds()
        {
            // Example: "|1||12||x||1|" splits to "1","12","x","1", parses to 1,12,0,1, drops the 0
            // and duplicates, giving [1,12]. Null gives an empty list.
            return (ResponsibleManagerIds ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => long.TryParse(x, out var id) ? id : 0L).Where(x => x > 0).Distinct().ToList();
        }

        public string GetResponsibleManagersFio()
        {
            var ids = GetResponsibleManagerListIds();
            // With no ids the user lookup is skipped.
            if (ids.Count == 0) return "";
            // A null result or null users are dropped, so fewer names than ids can come back;
            // names follow the order GetUsersByIds returns.
            var users = UserItemsFactory.Instance.GetUsersByIds(ids)?.Where(x => x != null) ?? Enumerable.Empty<User>();
            return string.Join(", ", users.Select(x => x.FIO));
        }

        public string ManagerComment
        {
            get { return GetStringPropertyValue("ManagerComment"); }
            set { SetProperty("ManagerComment", value); }
        }

        public long FilialId
        {
            get { return GetLongPropertyValue(12L); }
            set { SetProperty(12L, value); }
        }

        /// <summary>
        /// Additional filial ids, each as "#id#".
        /// </summary>
        public string AdditionalFilials
        {
            get { return GetStringPropertyValue("AdditionalFilials"); }
            set { SetProperty("AdditionalFilials", value); }
        }

        /// <summary>
        /// The request's filial followed by its additional filials.
        /// </summary>
        public List<long> AviableFiliaslIds
        {
            get
            {
                // Example: FilialId 3 and AdditionalFilials "#5##3##x#" give [3,5]; the second 3
                // is a duplicate and "x" does not parse. FilialId 0 leaves only the additional
                // ones.
                var result = new List<long>();
                if (FilialId > 0) result.Add(FilialId);
                foreach (var s in (AdditionalFilials ?? "").Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
                    if (long.TryParse(s, out var id) && id > 0 && !result.Contains(id)) result.Add(id);
                return result;
            }
        }

        public long PartnerId
        {
            get { return GetLongPropertyValue("PartnerId"); }
            set { SetProperty("PartnerId", value); }
        }

        #endregion

        #region Source and marketing

        /// <summary>
        /// Property 15.
        /// </summary>
        public string Source
        {
            get { return GetStringPropertyValue(15L); }
            set { SetProperty(15L, value); }
        }

        public string SourceDetail
        {
            get { return GetStringPropertyValue("SourceDetail"); }
            set { SetProperty("SourceDetail", value); }
        }

        public ObjectCreationMethods RequestCreationMethod
        {
            get { return (ObjectCreationMethods)GetLongPropertyValue("RequestCreationMethod"); }
            set { SetProperty("RequestCreationMethod", (long)value); }
        }

        public string Annotation
        {
            get { return GetStringPropertyValue("Annotation"); }
            set { SetProperty("Annotation", value); }
        }

        public string SessionId
        {
            get { return GetStringPropertyValue("SessionId"); }
            set { SetProperty("SessionId", value); }
        }

        /// <summary>
        /// Each of the eight Utm_ properties stores a string under a key equal to its own name.
        /// </summary>
        public string Utm_source { get { return GetStringPropertyValue("Utm_source"); } set { SetProperty("Utm_source", value); } }

        public string Utm_campaign { get { return GetStringPropertyValue("Utm_campaign"); } set { SetProperty("Utm_campaign", value); } }

        public string Utm_medium { get { return GetStringPropertyValue("Utm_medium"); } set { SetProperty("Utm_medium", value); } }

        public string Utm_term { get { return GetStringPropertyValue("Utm_term"); } set { SetProperty("Utm_term", value); } }

        public string Utm_content { get { return GetStringPropertyValue("Utm_content"); } set { SetProperty("Utm_content", value); } }

        public string Utm_device_type { get { return GetStringPropertyValue("Utm_device_type"); } set { SetProperty("Utm_device_type", value); } }

        public string Utm_position_type { get { return GetStringPropertyValue("Utm_position_type"); } set { SetProperty("Utm_position_type", value); } }

        public string Utm_region_name { get { return GetStringPropertyValue("Utm_region_name"); } set { SetProperty("Utm_region_name", value); } }

        public string ProposedPromoCode
        {
            get { return GetStringPropertyValue("ProposedPromoCode"); }
            set { SetProperty("ProposedPromoCode", value); }
        }

        /// <summary>
        /// Extra attributes kept as JSON; the object read is kept, so changes to it are saved by
        /// assigning it back.
        /// </summary>
        public RequestOtherFields RequestOtherFields
        {
            get
            {
                // Cached after the first read, so in-place changes persist on this object but
                // reach storage only when the object is assigned back through the setter.
                if (_otherFields == null)
                    _otherFields = GetStringPropertyValue("RequestOtherFields").Deserialize<RequestOtherFields>(null) ?? new RequestOtherFields();
                return _otherFields;
            }
            set
            {
                _otherFields = value;
                // The cache and the stored JSON are set together, so later reads return this same
                // object.
                SetProperty("RequestOtherFields", value == null ? "" : JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        /// Set while the request waits to be sent to the external services (Mango, Roistat,
        /// SmartAnalytics); GetRequestsForExternalServices selects by it.
        /// </summary>
        public bool NeedUploadedToExternalSystem
        {
            // The stored key lacks the "Need" prefix; code that reads the raw property by name
            // must use "UploadedToExternalSystem".
            get { return GetBoolPropertyValue("UploadedToExternalSystem"); }
            set { SetProperty("UploadedToExternalSystem", value); }
        }

        /// <summary>
        /// Set while the request waits to be sent to Yandex.Metrika, which keeps its own flag.
        /// </summary>
        public bool NeedUploadedToExternalSystem2
        {
            // Stored under "UploadedToExternalSystem2", apart from the first upload flag.
            get { return GetBoolPropertyValue("UploadedToExternalSystem2"); }
            set { SetProperty("UploadedToExternalSystem2", value); }
        }

        /// <summary>
        /// Set while the request waits for the automatic pledge-registry check; the check task
        /// selects by it and clears it.
        /// </summary>
        public bool NeedCheckState
        {
            get { return GetBoolPropertyValue("NeedCheckState"); }
            set { SetProperty("NeedCheckState", value); }
        }

        #endregion

        #region Deal

        /// <summary>
        /// Key is "dealTypeId", starting lower case.
        /// </summary>
        public long DealTypeId
        {
            get { return GetLongPropertyValue("dealTypeId"); }
            set { SetProperty("dealTypeId", value); }
        }

        [JsonIgnore]
        public DealType DealTypeObject => Config.DealTypesBuffer.TryGetValue(DealTypeId, out var dealType) ? dealType : null;

        public string DealTypeTitleSt => DealTypeObject?.Title ?? "";

        /// <summary>
        /// Stored under the key "dog_code".
        /// </summary>
        public long DogovorId
        {
            get { return GetLongPropertyValue("dog_code"); }
            set { SetProperty("dog_code", value); }
        }

        public string ContractStringNumber
        {
            get { return GetStringPropertyValue("ContractStringNumber"); }
            set { SetProperty("ContractStringNumber", value); }
        }

        public decimal DealSum
        {
            get { return GetDecimalPropertyValue("DealSum"); }
            set { SetProperty("DealSum", value); }
        }

        public decimal DealProfit
        {
            get { return GetDecimalPropertyValue("DealProfit"); }
            set { SetProperty("DealProfit", value); }
        }

        public DateTime DealDate
        {
            get { return GetDateTimePropertyValue("DealDate"); }
            set { SetProperty("DealDate", value); }
        }

        /// <summary>
        /// Each of these check, second loan and custom field properties stores its value under a
        /// key equal to its own name.
        /// </summary>
        public DateTime CheckDate { get { return GetDateTimePropertyValue("CheckDate"); } set { SetProperty("CheckDate", value); } }

        public DateTime SecondLoanDate { get { return GetDateTimePropertyValue("SecondLoanDate"); } set { SetProperty("SecondLoanDate", value); } }

        public string SecondLoanCompanies { get { return GetStringPropertyValue("SecondLoanCompanies"); } set { SetProperty("SecondLoanCompanies", value); } }

        public string SecondLoanClient { get { return GetStringPropertyValue("SecondLoanClient"); } set { SetProperty("SecondLoanClient", value); } }

        public DateTime SecondLoanDate2 { get { return GetDateTimePropertyValue("SecondLoanDate2"); } set { SetProperty("SecondLoanDate2", value); } }

        public string SecondLoanCompanies2 { get { return GetStringPropertyValue("SecondLoanCompanies2"); } set { SetProperty("SecondLoanCompanies2", value); } }

        public string SecondLoanClient2 { get { return GetStringPropertyValue("SecondLoanClient2"); } set { SetProperty("SecondLoanClient2", value); } }

        public string CustomField1 { get { return GetStringPropertyValue("CustomField1"); } set { SetProperty("CustomField1", value); } }

        public string CustomFieldRedactor1 { get { return GetStringPropertyValue("CustomFieldRedactor1"); } set { SetProperty("CustomFieldRedactor1", value); } }

        /// <summary>
        /// Links the request to the contract and takes the deal sum, date and contract number from
        /// it (as DbMigrations.Requests.Actual.InitDealDateAndSum does), then saves the request.
        /// </summary>
        public void ChangeContractLink(long contractId, IDbTransaction t)
        {
            // If GetById returns null, reading ContractSum throws after DogovorId has already been
            // changed in memory but before anything is saved.
            var dogovor = new ContractItemsFactory().GetById(contractId, t);
            DogovorId = contractId;
            DealSum = (decimal)dogovor.ContractSum;
            DealDate = dogovor.StartContractDateTime;
            ContractStringNumber = dogovor.StringNumber;
            // On a failed save the changed values stay on this object in memory, and the exception
            // carries the item id.
            if (!Update(t))
                throw new Exception($"ошибка обновления: {DBItem.ID}");
        }

        #endregion

        #region Sales steps (request_bigData)

        /// <summary>
        /// 0 or less means no request_bigData record has been written yet.
        /// </summary>
        public long BigDataId
        {
            get { return GetLongPropertyValue("BigDataId"); }
            set { SetProperty("BigDataId", value); }
        }

        /// <summary>
        /// Reads the linked request_bigData record, or makes a new one owned by this request when
        /// there is none yet (it is written by UpdateBigData).
        /// </summary>
        public void InitBigDataItem(IDbTransaction t)
        {
            if (_bigDataItem != null) return;
            // A BigDataId that finds no record also falls through to the new empty record below.
            if (BigDataId > 0)
                _bigDataItem = new RequestBigDataFactory().GetById(BigDataId, t);
            if (_bigDataItem == null)
                _bigDataItem = new RequestBigDataItem { OwnerId = ItemID };
        }

        /// <summary>
        /// As InitBigDataItem(t), but the record is taken from bigDataBuffer (records by id, read
        /// at once for many requests) when it is there, so no query is made for it.
        /// </summary>
        public void InitBigDataItem(IDbTransaction t, Dictionary<long, RequestBigDataItem> bigDataBuffer)
        {
            // On a buffer miss TryGetValue leaves the field null, so the database read below still
            // runs.
            if (_bigDataItem == null && BigDataId > 0 && bigDataBuffer != null)
                bigDataBuffer.TryGetValue(BigDataId, out _bigDataItem);
            InitBigDataItem(t);
        }

        /// <summary>
        /// Writes the request_bigData record and links it to the request.
        /// </summary>
        public void UpdateBigData(IDbTransaction t)
        {
            UpdateBigData(t, true);
        }

        /// <summary>
        /// Writes the request_bigData record and links it to the request; with updateRequest
        /// false the new link is only set on the item, for a caller that saves the request itself.
        /// </summary>
        public void UpdateBigData(IDbTransaction t, bool updateRequest)
        {
            // Ensures there is a record to write; a request that never had one gets a new,
            // possibly empty, record written.
            InitBigDataItem(t);
            // Set again so the record is owned by the current ItemID even if the record was
            // created before the item had its final id.
            _bigDataItem.OwnerId = ItemID;
            new RequestBigDataFactory().ModifyOrAdd(_bigDataItem, t);
            // The request is saved only when the link changes; with updateRequest false the new
            // BigDataId stays in memory until the caller saves.
            if (BigDataId != _bigDataItem.Id)
            {
                BigDataId = _bigDataItem.Id;
                if (updateRequest)
                    DBItem.Update(t);
            }
        }

        /// <summary>
        /// The sales steps of the request; when bigDataBuffer is given, the record is looked up
        /// there first.
        /// </summary>
        public GroupsList GetSalesSteps(IDbTransaction t, List<RequestBigDataItem> bigDataBuffer = null)
        {
            // The list is searched linearly; a miss leaves the field null, so InitBigDataItem
            // reads the database.
            if (_bigDataItem == null && BigDataId > 0)
                _bigDataItem = bigDataBuffer?.FirstOrDefault(x => x.Id == BigDataId);
            InitBigDataItem(t);
            // Never null: an empty SalesSteps and a null result from RestoreObject both give an
            // empty GroupsList.
            return string.IsNullOrEmpty(_bigDataItem.SalesSteps)
                ? new GroupsList()
                : GroupsList.RestoreObject(_bigDataItem.SalesSteps) ?? new GroupsList();
        }

        /// <summary>
        /// Puts the steps into the request_bigData record (saved by UpdateBigData) and their
        /// summary fields and current step on the request item.
        /// </summary>
        public void SetSalesSteps(GroupsList steps)
        {
            // Loads the record outside any transaction. Nothing is saved here: the record needs
            // UpdateBigData and the summary fields need a save of the request.
            InitBigDataItem(null);
            _bigDataItem.SalesSteps = steps == null ? "" : steps.Json;
            // Null steps clear SummaryFields to an empty list and CurrentSalesStep to null, stored
            // as "".
            SummaryFields = steps?.SummaryFields ?? new List<Field>();
            var step = steps?.CurrentStep;
            // Only order, state and title of the current step are kept on the item; for example, a
            // current step with Order 3 stores Order 3.
            CurrentSalesStep = step == null ? null : new SimpleOrderedField { Order = step.Order, State = step.FieldGroupState, Title = step.Title };
        }

        /// <summary>
        /// Puts the check statistics JSON into the request_bigData record (saved by UpdateBigData).
        /// </summary>
        public void SetCheckInfo(string json)
        {
            // Loads the record outside any transaction; the JSON is only kept in memory until
            // UpdateBigData writes it.
            InitBigDataItem(null);
            _bigDataItem.CheckInfo = json;
        }

        public List<Field> SummaryFields
        {
            // Deserialized on every read, so in-place changes to the list are lost unless it is
            // assigned back.
            get { return GetStringPropertyValue("SummaryFields").Deserialize<List<Field>>(null) ?? new List<Field>(); }
            set { SetProperty("SummaryFields", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public SimpleOrderedField CurrentSalesStep
        {
            // Null when no step has been stored.
            get { return GetStringPropertyValue("CurrentSalesStep").Deserialize<SimpleOrderedField>(null); }
            set { SetProperty("CurrentSalesStep", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        /// <summary>
        /// Copies the security statement result of the sales steps into
        /// AggregatedSecurityStatusString, which the requests filter searches.
        /// </summary>
        public void FixSecurityStateRedundancy()
        {
            // Reads the steps outside any transaction and gives "" when the field has no value;
            // the result is only on the item in memory until the request is saved.
            AggregatedSecurityStatusString = GetSalesSteps(null)
                .GetValueByFieldType(Security.Config.SecurityStatementFieldType, true)?.ToString() ?? "";
        }

        #endregion

        #region Flags, events, images

        public IEnumerable<FlagInfo> Flags
        {
            // Returns a new list on every read; assign it back to store changes.
            get { return GetStringPropertyValue("Flags").Deserialize<List<FlagInfo>>(null) ?? new List<FlagInfo>(); }
            set { SetProperty("Flags", value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public string LastEventTapeCommentString
        {
            get { return GetStringPropertyValue("LastEventTapeCommentString"); }
            set { SetProperty("LastEventTapeCommentString", value); }
        }

        [JsonIgnore]
        public IEventTapeItem LastEventTapeComment => LastEventTapeCommentString.Deserialize<EventTapeItemMock>(null);

        /// <summary>
        /// Never null: missing or unreadable JSON gives an empty container.
        /// </summary>
        public XImagesContainer Images
        {
            get
            {
                if (_images != null) return _images;
                // With no stored JSON a new container gets a fresh Guid as ObjectId; it is cached
                // but not stored until assigned through the setter, so another Request object
                // built from the same item would get a different id.
                _images = GetStringPropertyValue("photos").Deserialize<XImagesContainer>(null)
                    ?? new XImagesContainer { ObjectType = BaseObjectTypes.Request.ToStringEx(), ObjectId = Guid.NewGuid().ToString() };
                return _images;
            }
            set
            {
                _images = value;
                // Null clears the cache and stores "", so the next read builds a new empty
                // container.
                SetProperty("photos", _images == null ? "" : JsonConvert.SerializeObject(_images));
            }
        }

        #endregion
    }
}
