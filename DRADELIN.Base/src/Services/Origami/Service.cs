/*
 * Produces a CRM statistics XML string from requests whose last action falls within the past 30
 * days. GetData reads those requests and hands them to MakeXMLString. MakeXMLString groups them by
 * creation day and utm campaign. Each group becomes one data element with three goal counts, a
 * revenue of 0 and fixed utm content, source and term fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Services.Origami
{
	public class Service
	{
		public string GetData()
		{
			var requests = GetRequests();
			return MakeXMLString(requests);
		}

		private List<Request> GetRequests()
		{
			var factory = new RequestItemsFactory();
			var filter = factory.CreateNewFilter();
			// The window is 30 days back from the local current time, including time of day, so a
			// request whose last action was 30 days and one hour ago is left out.
			filter.Condition("LastActionDate", SearchSign.GreaterOrEqual, DateTime.Now.AddDays(-30));

			return factory.GetByFilter(filter, null)
				.ToList();
		}

		private string MakeXMLString(List<Request> requests)
		{
			var result = new StringBuilder();
			result.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><crm_data>");

			// Groups use the creation date cut to a day, not LastActionDate, so a request created
			// earlier but acted on recently is counted under its old creation day.
			var grouppedRequests = requests.GroupBy(x => new {Date = x.CreationDate.ToString("yyyy-MM-dd"), x.Utm_campaign}).ToList();
			foreach (var requestGroup in grouppedRequests)
			{
				result.Append("<data>");
				result.Append("<date>" + requestGroup.Key.Date + "</date>");
				// Worked example: a group of three requests, one ProcessingCancel and one Success,
				// yields goal_1 3, goal_2 2 and goal_3 1.
				result.Append("<goal_1>" + requestGroup.Count() + "</goal_1>");
				result.Append("<goal_2>" + requestGroup.Where(x => x.WorkingState != RequestWorkingState.ProcessingCancel).Count() + "</goal_2>");
				result.Append("<goal_3>" + requestGroup.Where(x => x.WorkingState == RequestWorkingState.Success || x.WorkingState == RequestWorkingState.Complete).Count() + "</goal_3>");
				result.Append("<transaction_revenue>" + 0 + "</transaction_revenue>");
				// Only the campaign is escaped for XML; the date comes from a fixed digit-and-dash
				// format and the counts are numbers.
				result.Append("<utm_campaign>" + SecurityElement.Escape(requestGroup.Key.Utm_campaign) + "</utm_campaign>");
				result.Append("<utm_content>null</utm_content>");
				result.Append("<utm_source></utm_source>");
				result.Append("<utm_term></utm_term>");
				result.Append("</data>");
			}

			result.Append("</crm_data>");

			return result.ToString();
		}

		private string GetGoalElement(Request request)
		{
			var result = "";
			switch (request.WorkingState)
			{
				case RequestWorkingState.New:
					return "<goal_1>1</goal_1>";
			}

			return result;
		}
	}
}
