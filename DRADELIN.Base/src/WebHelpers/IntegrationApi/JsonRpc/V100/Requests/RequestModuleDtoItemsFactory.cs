/*
 * Binds the generic factory to request DTOs and their response type, sending queries under the
 * method name "GetRequestsModule".
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests
{
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;

    public class RequestModuleDtoItemsFactory : CoreDtoItemDefaultFactory<RequestModuleDto, GetRequestsModuleResponceDto>
    {
        protected override string ApiMethodName { get; } = "GetRequestsModule";
    }
}
