/*
 * Flat, serializable snapshot of a request for the request-module API, filled from a Request by
 * ToModuleDto. It also has helpers that go back to storage: they load the client, the contact or
 * the full Request by the stored ids, optionally inside a caller's transaction. GetSummaryValue
 * reads from the SummaryFieldsValues dictionary. GetRequestStateString builds display text from
 * State, WorkingState and RefuseState.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using OBBELOR.Libs;

    using Tortalor.Aquilon2.Core;

    using LANBEREX.Fields;

    using Newtonsoft.Json;

    using DRADELIN.Base.BusinessTasks;
    using DRADELIN.Base.Classes;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Events;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Flags;
    using DRADELIN.Base.Requests;
    using DRADELIN.Base.Requests.View;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
    using Field = LANBEREX.Fields.Field;

    public class RequestModuleDto : BaseObjectDto, IFlags
    {
        #region Properties

        public string ClientFIO { get; set; }

        /// <summary>
        /// CheckDate and both sets of second-loan fields start at DateTime2.MinSystemDate or an
        /// empty string, so they are never null even when left unset.
        /// </summary>
        public DateTime CheckDate { get; set; } = DateTime2.MinSystemDate;

        public DateTime SecondLoanDate { get; set; } = DateTime2.MinSystemDate;

        public string SecondLoanCompanies { get; set; } = "";

        public string SecondLoanClient { get; set; } = "";

        public DateTime SecondLoanDate2 { get; set; } = DateTime2.MinSystemDate;

        public string SecondLoanCompanies2 { get; set; } = "";

        public string SecondLoanClient2 { get; set; } = "";

        public long ClientId { get; set; }

        public string ContactFIO { get; set; }

        public long ContactId { get; set; }

        /// <summary>
        /// Менеджер этой заявки
        /// </summary>
        public long ManagerId { get; set; }

        /// <summary>
        /// Ответственные менеджеры
        /// </summary>
        public List<long> ResponsibleManagerListIds { get; set; }

        /// <summary>
        /// Филиал этой заявки
        /// </summary>
        public long FilialId { get; set; }

        public string Source { get; set; }

        public string Annotation { get; set; }
        
        public bool ClientInOffice { get; set; }

        public string ClientInOficeVariant { get; set; }

        public DateTime ClientInOfficeSetValueDate { get; set; }
        
        public string SourceDetail { get; set; }

        public DateTime LastManagerActivityTime { get; set; }

        public DateTime LastActionDate { get; set; }
        
        public long WorkingLevel { get; set; }

        public string ManagerComment { get; set; }

        public string Utm_source { get; set; }

        public string Utm_campaign { get; set; }

        public string Utm_medium { get; set; }

        public string Utm_term { get; set; }

        public string Utm_content { get; set; }

        public string Utm_device_type { get; set; }

        public string Utm_position_type { get; set; }

        public string Utm_region_name { get; set; }

        public string SessionId { get; set; }

        /// <summary>
        /// Filled with an empty string rather than null by ToModuleDto when the request has no
        /// other-fields record; the same holds for AdvertClient_2 and Referrer.
        /// </summary>
        public string AdvertClient_1 { get; set; }

        public string AdvertClient_2 { get; set; }

        public string Referrer { get; set; }

        /// <summary>
        /// Unlike the neighbouring strings, this stays null when the request has no other-fields
        /// record.
        /// </summary>
        public List<PartnerRequestState> PartnerStates { get; set; }

        /// <summary>
        /// Время, когда изменился филиал
        /// </summary>
        public DateTime FilialChangedDate { get; set; }

        public string RequestStringNumber { get; set; }

        public DateTime CreationDate { get; set; }

        public TimeSpan WorkingTime { get; set; }

        public DateTime ReminderTime { get; set; }

        /// <summary>
        /// Дата редактирования заявки какими либо значимыми действиями
        /// </summary>
        public DateTime LastModification { get; set; }

        public TimeSpan DelayBeforeProcessing { get; set; }

        public DateTime DealDate { get; set; }

        public decimal DealSum { get; set; }

        public decimal DealProfit { get; set; }

        public string ContractStringNumber { get; set; }

        public string DealTypeTitleSt { get; set; }

        public long RegionTzSt { get; set; }

        /// <summary>
        /// Both location properties are null when the source request has no location info.
        /// </summary>
        public string LocationInfoRegionName { get; set; }

        public string LocationInfoCity { get; set; }

        public DateTime FeedBackReminderTime { get; set; }

        public bool IsOverdue { get; set; }

        public RequestState State { get; set; }

        public IEnumerable<FlagInfo> Flags { get; set; }

        public string RefuseState { get; set; }

        public string AggregatedSecurityStatusString { get; set; }

        public string LastEventTapeCommentString { get; set; }
        
        public string WorkingTimeString { get; set; }

        public string DelayBeforeProcessingString { get; set; }

        public long LastManagerId { get; set; }

        public RequestWorkingState WorkingState { get; set; }

        public RequestWorkingState AlterWorkingState { get; set; }

        /// <summary>
        /// Дополнительная информация об отказе
        /// </summary>
        public string AlterRefuseState { get; set; }

        /// <summary>
        /// Телефоны
        /// </summary>
        public Phones Phones { get; set; }

        /// <summary>
        /// ToModuleDto copies this straight from the request's WorkingStateNumber, separately from
        /// the WorkingState enum.
        /// </summary>
        public long WorkingStateNumber { get; set; }

        /// <summary>
        /// Текущий этап продаж, вычисляемый независимо от бизнес-процесса
        /// </summary>
        public SimpleOrderedField CurrentSalesStep { get; set; }

        /// <summary>
        /// Данные, ответа/вывода/запроса, загружаются не все, а только согласно конфигу
        /// </summary>
        public Dictionary<string, string> SummaryFieldsValues { get; set; }

        /// <summary>
        /// Если запрашиваетесь по гриду, то можно задать конфигурацию колик данных выгружается, в противном случае грузится просто все SummaryFieldsValues
        /// </summary>
        public List<Field> SummaryFields { get; set; }

        public ClientLegalStatusTypes ClientLegalStatus { get; set; }

        public ClientLoyaltyStatusTypes ClientLoyaltyStatus { get; set; }

        /// <summary>
        /// A missing title returns an empty string instead of throwing. The dictionary itself must
        /// be set, as ToModuleDto does.
        /// </summary>
        public string GetSummaryValue(string title)
        {
            if (!this.SummaryFieldsValues.ContainsKey(title))
            {
                return "";
            }

            return this.SummaryFieldsValues[title];
        }
        public string CustomField1 { get; set; }

        public string CustomFieldRedactor1 { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed view out of the payload; only LastEventTapeCommentString
        /// travels.
        /// </summary>
        [JsonIgnore]
        public IEventTapeItem LastEventTapeComment
        {
            get {
                        // Deserializes the stored string into a new EventTapeItemMock on every
                        // read; nothing is cached, so repeated reads repeat the parsing.
                        return LastEventTapeCommentString.Deserialize<EventTapeItemMock>(null);
                }
        }

        #endregion

        /// <summary>
        /// Each call builds a new ClientItemsFactory and loads by ClientId, inside the given
        /// transaction when one is passed.
        /// </summary>
        public ClientInfo GetClient(IDbTransaction tran = null)
        {
            return new ClientItemsFactory().GetById(this.ClientId, tran);
        }
    
        /// <summary>
        /// Uses the same client factory with ContactId, so the contact comes back as a ClientInfo
        /// too.
        /// </summary>
        public ClientInfo GetContact(IDbTransaction tran = null)
        {
            return new ClientItemsFactory().GetById(this.ContactId, tran);
        }

        public Request GetRequest(IDbTransaction tran = null)
        {
            // BaseObjectId is inherited from BaseObjectDto and holds the request's ItemID, as set
            // by ToModuleDto.
            return new RequestItemsFactory().GetById(this.BaseObjectId, tran);
        }

        public string GetRequestStateString()
        {
            var stateString = "";
            // Only Process and Closed use the working-state text; any other State gives the fixed
            // label "новая заявка". For example, State Closed with WorkingState ClientLoss and
            // RefuseState "no documents" gives the working-state text followed by ", no
            // documents".
            if (this.State == RequestState.Process || this.State == RequestState.Closed)
            {
                stateString = this.WorkingState.ToBaseViewRepresentation();
                // Only the three failure and loss states append the refusal reason. The other
                // working states show just their base representation.
                switch (this.WorkingState)
                {
                    case RequestWorkingState.ClientFailure:
                    case RequestWorkingState.CompanyFailure:
                    case RequestWorkingState.ClientLoss:
                        // An empty or null RefuseState adds nothing, so no trailing comma appears.
                        stateString += string.IsNullOrEmpty(this.RefuseState) ? "" : ", " + this.RefuseState;
                        break;
                }
            }
            else
            {
                stateString = "новая заявка";
            }

            return stateString;
        }
    }
}
