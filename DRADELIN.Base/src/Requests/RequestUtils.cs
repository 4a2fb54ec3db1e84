/*
 * Holds request-level helpers: writing the event feed entries that describe a request edit,
 * mapping a RequestState to a display title, and pushing a request's state to an outside service
 * chosen by its source. RequestOtherFields is a plain holder of extra request values with empty
 * defaults. RequestWorkingStateInfo wraps an earlier working state so that CreateEvents can
 * compare it with the request's current one. CreateEvents must run inside a transaction supplied
 * by the caller; each event goes through EventsFactory.AddEvent in that transaction, and the first
 * failed write throws.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.UserLogs;
using BaseObjects = DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// Every string defaults to empty and PartnerStates to an empty list, so a new instance has no
    /// null members.
    /// </summary>
    public class RequestOtherFields
    {
        public string AdvertClientId_1 { get; set; } = "";

        public string AdvertClientId_2 { get; set; } = "";

        public string RefUrl { get; set; } = "";

        public string PledgeItem { get; set; } = "";

        public List<PartnerRequestState> PartnerStates { get; set; } = new List<PartnerRequestState>();
    }

    public static class RequestUtils
    {
        /// <summary>
        /// Создать события по изменению заявки
        /// </summary>
        public static void CreateEvents(long userId, string userName, Request request, string userComment, 
            RequestWorkingStateInfo prevState, string prevAggregatedSecurityStatusString, List<FieldChange> fieldsChanges, Dictionary<string, string> controlFiledsChanges, IDbTransaction transaction)
        {
            // All feed events from one edit are written in the caller's transaction, so a null
            // transaction throws before anything is written.
            if (transaction == null) throw new System.Exception("не задана транзакция для выполнения операции");
            System.Exception ex = null;
            // A state event is written when the working state or the aggregated security status
            // string differs from its earlier value; a null prevState or a null previous status
            // string means that part is not compared. Otherwise, a non-empty user comment on its
            // own becomes a plain comment event.
            if (prevState != null && prevState.WorkingState != request.WorkingState || prevAggregatedSecurityStatusString != null && prevAggregatedSecurityStatusString != request.AggregatedSecurityStatusString)
            {
                //комментарий изменения статуса заявки
                string stateComment = "";
                if (prevState != null && prevState.WorkingState != request.WorkingState)
                {
                    // For example, a previous New state gives a comment that begins "новая заявка
                    // -> " followed by the request's current title; a non-empty user comment is
                    // appended on a new line after "комментарий: ".
                    stateComment += prevState.WorkingStateTitle + " -> " + request.WorkingStateTitle;
                }
                if (prevAggregatedSecurityStatusString != null && prevAggregatedSecurityStatusString != request.AggregatedSecurityStatusString)
                {
                    stateComment += prevAggregatedSecurityStatusString + " -> " + request.AggregatedSecurityStatusString;
                }
                if (!string.IsNullOrEmpty(userComment)) stateComment += System.Environment.NewLine + "комментарий: " + userComment;
                if (EventsFactory.AddEvent(0, BaseObjects.BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.Comment, "", userId, userName,
                    "изменение статуса заявки", stateComment, System.DateTime.Now, out ex, true, transaction, false) == null)
                {
                    // AddEvent signals failure with a null result. Any exception it hands back
                    // through ex is rethrown; when it gives none, a generic feed error is thrown
                    // instead.
                    if (ex == null) throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    throw ex;
                }
            }
            else if (!string.IsNullOrEmpty(userComment) && EventsFactory.AddEvent(0, BaseObjects.BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.Comment, "", userId, userName,
                    "", userComment, System.DateTime.Now, out ex, false, transaction, false) == null)
            {
                if (ex == null) throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                throw ex;
            }

            // fieldsChanges and controlFiledsChanges must not be null, since their Count is read.
            // The field changes are stored as one event whose body is the JSON of the user comment
            // together with the change list.
            if (fieldsChanges.Count > 0)
            {
                var msg = new ChangesHistoryItemMessage()
                {
                    Message = userComment,
                    Changes = fieldsChanges
                };
                if (EventsFactory.AddEvent(0, BaseObjects.BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.JSonChangesHistoryItem, "", userId, userName,
                    "изменение полей формы", JsonConvert.SerializeObject(msg), System.DateTime.Now, out ex, false, transaction, false) == null)
                {
                    if (ex == null) throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    throw ex;
                }
            }
            if(controlFiledsChanges.Count > 0)
            {
                // Each key/value pair becomes a "key: value" line, joined by newlines; for
                // example, pairs a=1 and b=2 give "a: 1" and "b: 2" on separate lines.
                if (EventsFactory.AddEvent(0, BaseObjects.BaseObjectTypes.Request, request.ItemID, EventSlaveObjectType.Comment, "", userId, userName,
                    "изменены основные значения", string.Join(System.Environment.NewLine, controlFiledsChanges.Select(x => x.Key + ": " + x.Value).ToArray()), System.DateTime.Now, out ex, true, transaction, false) == null)
                {
                    if (ex == null) throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Unlisted RequestState values map to an empty string, so callers get no title rather than
        /// an error.
        /// </summary>
        public static string ToBaseViewRepresentation(this RequestState state)
        {
            switch (state)
            {
                case RequestState.New:
                    return "новая";
                case RequestState.Process:
                    return "в работе";
                case RequestState.Closed:
                    return "закрыта";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The notifications are wrapped in ExceptionsEater.TryCallDefault, and any exception it
        /// reports through ex is written to the error log instead of reaching the caller.
        /// </summary>
        public static void SendObjectToExternalServices(Request request, ClientInfo client)
        {
            var inputValues = request.ItemID + ", ";
            var serviceParams = "";
            var serviceUrl = "";
            ExceptionsEater.TryCallDefault(() => {
                // Request.Source is lowered before matching, so its case does not matter. A
                // matching source handles the request and returns, so the Utm_source switch below
                // runs only for sources not listed here.
                switch (request.Source.ToLower())
                {
                    case "cityads":
                        inputValues += ", DRADELIN.Base.Integration.Cityads.SetRequestState";
                        Cityads.SetRequestState(request);
                        return;
                    case "ellaro":
                        inputValues += ", DRADELIN.Base.Integration.Ellaro.SetRequestState";
                        Ellaro.SetRequestState(request);
                        return;
                    case "leads.su":
                        inputValues += ", DRADELIN.Base.Integration.LeadsSu.SetRequestState";
                        LeadsSu.SetRequestState(request);
                        return;
                    case "likemoney":
                        // This source posts only when its configured URL is non-empty; with an
                        // empty URL it still returns without trying Utm_source.
                        serviceUrl = Integration.Config.LikeMoneyURL;
                        if (!string.IsNullOrEmpty(serviceUrl))
                        {
                            serviceParams = "id=%id%&externalId=%externalId%&status=%status%&statusDetail=%statusDetail%&dealSum=%dealSum%&dealProfit=%dealProfit%";
                            inputValues += ", DRADELIN.Base.Integration.RequestStatePostBack.ExecuteSafe";
                            inputValues += ", likemoney, url: " + serviceUrl + ", " + serviceParams;
                            RequestStatePostBack.ExecuteSafe("likemoney", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.Post, ClientSession.Instance.IpAddress, request, client?.WebUiIntegrationCodeRedundancy ?? "");
                        }
                        return;
                }

                // Utm_source is compared as is, without lowering, so its case must match exactly.
                switch (request.Utm_source)
                {
                    case "refferal":
                        // The referral post-back and the default one run only when
                        // Base.Config.RegKey equals a specific key; for any other key these
                        // branches send nothing.
                        if (Base.Config.RegKey == "REG_KEY_PLACEHOLDER_1")
                        {
                            serviceUrl = "https://partner-lender.example/lead-webhook.php";
                            serviceParams = "dealTypeId=%dealTypeId%&id=%id%&state=%status%&stateDetail=%statusDetail%&alterState=%alterstatus%&alterStateDetail=%alterstatusDetail%&dealSum=%dealSum%&partnerCode=%partnerid%&creationDate=%creationDate%";
                            RequestStatePostBack.ExecuteSafe("BelvoRo", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.JsonPost, ClientSession.Instance.IpAddress, request, client?.WebUiIntegrationCodeRedundancy ?? "");
                        }
                        break;
                    case "vbr":
                        inputValues += ", DRADELIN.Base.Integration.Vbr.SetRequestState";
                        Vbr.SetRequestState(request);
                        return;
                    case "bankiru":
                        inputValues += ", DRADELIN.Base.Integration.BankiRu.SetRequestState";
                        BankiRu.SetRequestState(request);
                        return;
                    default:
                        if (Base.Config.RegKey == "REG_KEY_PLACEHOLDER_2")
                        {
                            serviceUrl = "https://app.mobile-partner.example/webhook?token=WEBHOOK_TOKEN_PLACEHOLDER";
                            serviceParams = "ObjectType=%objectType%&ClientIntegrationId=%clientCode%&DealTypeId=%dealTypeId%&Id=%id%&RequestWorkingState=%status%&ApprovalStatus=%approvalStatus%&RejectStatus=%statusDetail%&CurrentStep=%currentStep%";
                            inputValues += ", DRADELIN.Base.Integration.RequestStatePostBack.ExecuteSafe";
                            inputValues += ", MobileApp, " + serviceParams;
                            // The same parameter template is posted twice in sequence, to two
                            // endpoints. When client is null, an empty integration code is passed
                            // to both.
                            RequestStatePostBack.ExecuteSafe("MobileApp", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.JsonPost, ClientSession.Instance.IpAddress, request, client?.WebUiIntegrationCodeRedundancy ?? "");
                            serviceUrl = "https://app-dev.mobile-partner.example/webhook?token=WEBHOOK_TOKEN_PLACEHOLDER";
                            RequestStatePostBack.ExecuteSafe("MobileApp", serviceUrl, serviceParams, OBBELOR.Libs.SimpleHttp.HttpMetod.JsonPost, ClientSession.Instance.IpAddress, request, client?.WebUiIntegrationCodeRedundancy ?? "");
                        }
                        break;
                }

            }, out var ex);
            if (ex != null) UserLogManager.Instance.AddErrorLog("ошибка отправки данных во внешний сервис", ex, "input values", "");

        }
    }

    public class RequestWorkingStateInfo
    {
        /// <summary>
        /// The sole constructor overwrites this initializer, so an instance always carries the
        /// state it was built with.
        /// </summary>
        public RequestWorkingState WorkingState = RequestWorkingState.ProcessingCancel;

        public RequestWorkingStateInfo(RequestWorkingState state)
        {
            WorkingState = state;
        }

        public string WorkingStateTitle
        {
            get
            {
                // Uses the RequestWorkingState overload from RequestExtensions, so unlisted states
                // give an empty title.
                return WorkingState.ToBaseViewRepresentation();
            }
        }

        public override string ToString()
        {
            return WorkingStateTitle;
        }
    }
}
