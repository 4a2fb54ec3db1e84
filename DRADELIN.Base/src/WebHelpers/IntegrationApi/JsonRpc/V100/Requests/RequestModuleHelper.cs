/*
 * Maps a loaded Request into the flat RequestModuleDto sent by the request-module API. The method
 * first turns the request's summary fields into a title-to-value dictionary, then copies the
 * scalar fields. Nested sources such as location info and other fields are read through
 * null-conditional access, while DBItem and SummaryFields are dereferenced directly. The mapping
 * fills each property declared on RequestModuleDto, so a property added there stays at its default
 * unless it is also assigned here.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests
{
    using System.Collections.Generic;
    using System.Linq;

    using DRADELIN.Base.Requests;

    public static class RequestModuleHelper
    {
        public static RequestModuleDto ToModuleDto(this Request instance)
        {
            // A null request maps to a null DTO, so callers can chain this on a lookup that may
            // find nothing.
            if (instance == null)
            {
                return null;
            }

            // SummaryFields must be non-null here; each field becomes a title and value pair, and
            // the query runs lazily in the loop below.
            var summaryFields = instance.SummaryFields.Select(x => new KeyValuePair<string, string>(x.Title, x.Value));

            var summaryFieldsValues = new Dictionary<string, string>();
            foreach (var package in summaryFields)
            {
                // The first value wins for a repeated title: titles "Sum" and "Sum" with values
                // "100" and "200" store only "100", where Dictionary.Add would otherwise throw on
                // the duplicate.
                if (!summaryFieldsValues.ContainsKey(package.Key))
                {
                    summaryFieldsValues.Add(package.Key, package.Value);
                }
            }

            var dto = new RequestModuleDto
                          {
                              BaseObjectId = instance.ItemID,
                              BaseObjectType = instance.BaseObjectType,
                              ClientFIO = instance.ClientFIO,
                              FilialId = instance.FilialId,
                              State = instance.State,
                              CreationDate = instance.CreationDate,
                              Source = instance.Source,
                              SourceDetail = instance.SourceDetail,
                              Annotation = instance.Annotation,
                              ClientInOffice = instance.ClientInOffice,
                              ClientInOficeVariant = instance.ClientInOficeVariant,
                              ClientInOfficeSetValueDate = instance.ClientInOfficeSetValueDate,
                              DelayBeforeProcessing = instance.DelayBeforeProcessing,
                              WorkingState = instance.WorkingState,
                              AlterWorkingState = instance.AlterWorkingState,
                              AlterRefuseState = instance.AlterRefuseState,
                              DelayBeforeProcessingString = instance.DelayBeforeProcessingString,
                              DealSum = instance.DealSum,
                              DealProfit = instance.DealProfit,
                              DealDate = instance.DealDate,
                              ContractStringNumber = instance.ContractStringNumber,
                              FeedBackReminderTime = instance.FeedBackReminderTime,
                              Phones = instance.Phones,
                              LastEventTapeCommentString = instance.LastEventTapeCommentString,
                              LastManagerActivityTime = instance.LastManagerActivityTime,
                              LastActionDate = instance.LastActionDate,
                              BaseObjectName = instance.BaseObjectName,
                              RefuseState = instance.RefuseState,
                              AggregatedSecurityStatusString = instance.AggregatedSecurityStatusString,
                              CurrentSalesStep = instance.CurrentSalesStep,
                              DealTypeTitleSt = instance.DealTypeTitleSt,
                              RegionTzSt = instance.RegionTzSt
                          };

            // A missing LocationInfo leaves both location strings null rather than failing.
            dto.LocationInfoRegionName = instance.LocationInfo?.RegionName;
            dto.LocationInfoCity = instance.LocationInfo?.City;
            dto.IsOverdue = instance.IsOverdue;

            dto.LastManagerId = instance.LastManagerId;
            dto.ManagerComment = instance.ManagerComment;
            dto.ManagerId = instance.ManagerId;
            // The responsible managers come from a method call on the request, not a stored
            // property, so they are computed at mapping time.
            dto.ResponsibleManagerListIds = instance.GetResponsibleManagerListIds();

            dto.ReminderTime = instance.ReminderTime;
            dto.RequestStringNumber = instance.RequestStringNumber;
            dto.FilialChangedDate = instance.FilialChangedDate;

            dto.Utm_campaign = instance.Utm_campaign;
            dto.Utm_medium = instance.Utm_medium;
            dto.Utm_source = instance.Utm_source;
            dto.Utm_term = instance.Utm_term;
            dto.Utm_content = instance.Utm_content;
            dto.Utm_device_type = instance.Utm_device_type;
            dto.Utm_position_type = instance.Utm_position_type;
            dto.Utm_region_name = instance.Utm_region_name;
            dto.SessionId = instance.SessionId;
            // A missing RequestOtherFields gives empty strings for the advert and referrer fields
            // but null for PartnerStates below.
            dto.AdvertClient_1 = instance.RequestOtherFields?.AdvertClientId_1 ?? "";
            dto.AdvertClient_2 = instance.RequestOtherFields?.AdvertClientId_2 ?? "";
            dto.Referrer = instance.RequestOtherFields?.RefUrl ?? "";
            dto.PartnerStates = instance.RequestOtherFields?.PartnerStates ?? null;

            dto.WorkingLevel = instance.WorkingLevel;
            dto.WorkingStateNumber = instance.WorkingStateNumber;
            dto.WorkingTime = instance.WorkingTime;
            dto.WorkingTimeString = instance.WorkingTimeString;

            // The deduplicated dictionary is what GetSummaryValue reads, while SummaryFields below
            // keeps the full list including repeated titles.
            dto.SummaryFieldsValues = summaryFieldsValues;

            // LastModification is taken from the underlying DBItem, which must be present, not
            // from a property on the request itself.
            dto.LastModification = instance.DBItem.LastModification;
            dto.ClientId = instance.ClientId;
            dto.ContactFIO = instance.ContactFIO;
            dto.ContactId = instance.ContactId;

            dto.SummaryFields = instance.SummaryFields;
            dto.Flags = instance.Flags;

            dto.ClientLoyaltyStatus = instance.ClientLoyaltyStatus;
            dto.ClientLegalStatus = instance.ClientLegalStatus;

            dto.CustomField1 = instance.CustomField1;
            dto.CustomFieldRedactor1 = instance.CustomFieldRedactor1;
            // The copied dates and strings replace the DTO's MinSystemDate and empty-string
            // defaults with whatever the request holds.
            dto.CheckDate = instance.CheckDate;
            dto.SecondLoanDate = instance.SecondLoanDate;
            dto.SecondLoanCompanies = instance.SecondLoanCompanies;
            dto.SecondLoanClient = instance.SecondLoanClient;
            dto.SecondLoanDate2 = instance.SecondLoanDate2;
            dto.SecondLoanCompanies2 = instance.SecondLoanCompanies2;
            dto.SecondLoanClient2 = instance.SecondLoanClient2;

            return dto;
        }
    }
}
