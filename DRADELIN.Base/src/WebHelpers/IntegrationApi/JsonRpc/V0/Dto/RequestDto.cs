/*
 * Describes one client request for the API: id, number, creation date, service, deal type,
 * approval and reject status strings, request and working states, the current step name and a
 * Steps group list. CreationDate is nullable, so an absent date serializes as null. Steps uses
 * GroupsList from LANBEREX.Fields.
 */
using System;
using LANBEREX.Fields;
using Newtonsoft.Json;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	public class RequestDto
	{
		[JsonProperty("Id")]
		public long Id { get; set; }

		[JsonProperty("Number")]
		public string Number { get; set; }

		[JsonProperty("CreationDate")]
		public DateTime? CreationDate { get; set; }

		[JsonProperty("Service")]
		public string Service { get; set; }

		[JsonProperty("DealTypeId")]
		public long DealTypeId { get; set; }

		[JsonProperty("ApprovalStatus")]
		public string ApprovalStatus { get; set; }

		[JsonProperty("RejectStatus")]
		public string RejectStatus { get; set; }

		[JsonProperty("RequestState")]
		public RequestState RequestState { get; set; }

		[JsonProperty("RequestWorkingState")]
		public RequestWorkingState RequestWorkingState { get; set; }

		[JsonProperty("CurrentStep")]
		public string CurrentStep { get; set; }

		[JsonProperty("Steps")]
		public GroupsList Steps { get; set; }
	}
}
