/*
 * Converts a Request into the RequestDto sent by the JSON-RPC API, returning null for a null
 * request.
 */
using DRADELIN.Base.Requests;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.DtoHelpers
{
  public static class RequestHelpers
  {
    public static RequestDto ToDto(this Request instance)
    {
      if (instance == null) return null;
      // A creation date at or below MinSystemDate gives null, and later dates are sent in UTC. An
      // empty approval status and a missing current step or title get fixed Russian placeholders
      // meaning unknown.
      var dto = new RequestDto
                {
                  Id = instance.RequestId,
                  Number = instance.RequestStringNumber,
                  CreationDate = OBBELOR.Libs.DateTime2.MinSystemDate < instance.CreationDate ? (instance.CreationDate).ToUniversalTime() : (System.DateTime?) null,
                  Service = instance.DealTypeTitleSt,
                  DealTypeId = instance.DealTypeId,
                  ApprovalStatus = string.IsNullOrEmpty(instance.AggregatedSecurityStatusString) ? "Неизвестно" : instance.AggregatedSecurityStatusString,
                  RejectStatus = instance.RefuseState,
                  RequestState = instance.State,
                  RequestWorkingState = instance.WorkingState,
                  CurrentStep = instance.CurrentSalesStep?.Title ?? "неизвестно",
                };

      // Steps are filled after the initializer from GetSalesSteps called with two null arguments.
      dto.Steps = instance.GetSalesSteps(null, null);

      return dto;
    }
  }
}
