/*
 * Builds analytics export responses for one calendar day, turning stored requests into transaction
 * DTOs. GetHistoryResponse starts from state-change log entries for the day, loads the requests
 * they refer to in batches, keeps the newest entry per request and maps each through ConvertToDto.
 * GetCurrentResponse instead queries requests created that day, optionally filtered by working
 * state, and maps them through ConvertToSimpleDto. Both mappers fill client ids the same way, and
 * the value of Base.Config.RegKey decides whether client_id is replaced by the session id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.RequestStateLog;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Integration.Alitics
{
    public class ExportFactory
    {
        public AlyticsResponse GetHistoryResponse(DateTime date , RequestWorkingState workingState,bool returnSessionId)
        {
			var requests = new List<Request>();
            var result = new AlyticsResponse();
            result.data = new AlyticsResult();
            var changeItems = new StateLogItemsFactory().GetStateLogItems(date,date,workingState);
			// Request ids are queried in groups of 100 rather than in one IN condition; a request
			// with several log entries contributes its id once per entry.
			var splitItems = changeItems.Select(x => x.RequestId).ToList().SplitArray(100);
			foreach (var items in splitItems)
			{
				var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14);
				query.Condition(DbItemField.ID, SearchSign.In, items);
				requests.AddRange(new RequestItemsFactory().GetByFilter(query, null));
			}
		    // Sorting newest first lets the loop below keep only the first entry seen per
		    // RequestId, which is the latest. For example, entries for request 7 at 10:00 and
		    // 15:00 leave only the 15:00 one.
		    changeItems = changeItems.OrderByDescending(x => x.CreationTime).ToList();
            var logItemsDict = new Dictionary<long, StateLogItem>();
            foreach (var item in changeItems)
            {
                if (!logItemsDict.ContainsKey(item.RequestId))
                {
                    logItemsDict.Add(item.RequestId, item);
                }
            }
            // Each kept log entry becomes one transaction; its profit comes from that entry, not
            // from the request.
            result.data.transactions = logItemsDict.Values.Select(x => ConvertToDto(x, requests, returnSessionId)).Where(x => x.id != "").ToList();
            return result;
        }

        public AlyticsResponse GetCurrentResponse(DateTime date ,RequestWorkingState workingState, bool returnSessionId)
        {
            var result = new AlyticsResponse()
            {
                data=new AlyticsResult()
            };
            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14);
            // These two conditions form a half-open day range: a date of 13:45 selects from that
            // day's midnight up to, but not including, the next midnight.
            query.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, date.Date);
            query.Condition(DbItemField.CreationDate, SearchSign.Lower, date.Date.AddDays(1));
	        // Unknown means no working-state filter; otherwise the RegKey value picks which of two
	        // conditions carries the state.
	        if (workingState != RequestWorkingState.Unknown)
	        {
		        if (Base.Config.RegKey != "00000000-0000-0000-0000-000000000000")
		        {
                    query.Condition(27L, (long)workingState);
		        }
		        else
		        {
                    query.Condition("AlterWorkingState", (long)workingState);
                }
            }
            var requests =new RequestItemsFactory().GetByFilter(query, null).ToList();
            result.data.transactions = requests.Select(x => ConvertToSimpleDto(x, returnSessionId)).ToList();
            return result;
        }

        /// <summary>
        /// Maps a request straight to a DTO; a null request yields a default, unfilled DTO.
        /// </summary>
        public AlyticsRequestDTO ConvertToSimpleDto(Request request, bool returnSessionId)
        {
            if (request == null)
            {
                return new AlyticsRequestDTO();
            }
            var dto = new AlyticsRequestDTO()
            {
                id = request.ItemID.ToString(),
                number = request.ItemID.ToString(),
                revenue = Math.Round(Convert.ToDecimal(request.DealSum),2),
                profit = Math.Round(Convert.ToDecimal(request.DealProfit),2),
                count = 1
            };
            if (request.RequestOtherFields != null)
            {
                dto.client_id = request.RequestOtherFields.AdvertClientId_2;
                dto.ym_client_id = request.RequestOtherFields.AdvertClientId_1;
            }
            else
            {
                dto.client_id = "";
                dto.ym_client_id = "";
            }
            
            // Under this RegKey value client_id is overwritten with the session id, discarding the
            // value set just above.
            if (Base.Config.RegKey == "00000000-0000-0000-0000-000000000000")
            {
                dto.client_id = request.SessionId;
            }
            // href stays null when the request has no RequestOtherFields.
            dto.href = request.RequestOtherFields?.RefUrl;
            dto.creation_date = request.CreationDate.ToString("yyyy-MM-dd HH:mm:ss");
            dto.utm_source = request.Utm_source;
            dto.utm_medium = request.Utm_medium;
            dto.utm_content = request.Utm_content;
            dto.utm_campaign = request.Utm_campaign;
            dto.utm_term = request.Utm_term;
            return dto;
        }

        /// <summary>
        /// Same mapping as ConvertToSimpleDto, but the request is found in the preloaded list by
        /// linear search, once per log entry. A log entry whose request was not loaded yields a
        /// default DTO.
        /// </summary>
        public AlyticsRequestDTO ConvertToDto(StateLogItem requestState, List<Request> requests, bool returnSessionId )
        {
            var request = requests.FirstOrDefault(x => x.ItemID == requestState.RequestId);
            if(request == null)
            {
                return new AlyticsRequestDTO();
            }
            
            var dto = new AlyticsRequestDTO()
            {
                id = request.ItemID.ToString(),
                number = request.ItemID.ToString(),
                revenue = request.DealSum,
                profit = Convert.ToDecimal(requestState.DealProfit),
                count = 1
            };
            if (request.RequestOtherFields != null)
            {
                dto.client_id = request.RequestOtherFields.AdvertClientId_2;
                dto.ym_client_id = request.RequestOtherFields.AdvertClientId_1;
            }
            else
            {
                dto.client_id = "";
                dto.ym_client_id = "";
            }
            
            if (Base.Config.RegKey == "00000000-0000-0000-0000-000000000000")
            {
                dto.client_id = request.SessionId;
            }
            dto.href = request.RequestOtherFields?.RefUrl;
            dto.creation_date = request.CreationDate.ToString("yyyy-MM-dd HH:mm:ss");
            dto.utm_source = request.Utm_source;
            dto.utm_medium = request.Utm_medium;
            dto.utm_content = request.Utm_content;
            dto.utm_campaign = request.Utm_campaign;
            dto.utm_term = request.Utm_term;
            return dto;
        }
    }
}
