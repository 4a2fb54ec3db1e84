/*
 * Base for factories that load DTO lists through version "100" of the JSON-RPC integration API. A
 * subclass supplies only the API method name. GetResponce wraps the filter, the module id and the
 * current session's user token into a request and sends it through ServerFactory. The public
 * methods then unwrap Result.Items from the typed response and shape the result.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Tortalor.Aquilon2.Core;

    using DRADELIN.Parser.Shared;

    public abstract class CoreDtoItemDefaultFactory<TDto, TResponce> where TDto : class where TResponce : IBaseObjectsApiResponce<TDto>
    {
        #region Properties

        protected abstract string ApiMethodName { get; }

        #endregion

        #region Public Methods And Operators
        /// <summary>
        /// Each public method calls this once, so every call makes one round trip with the filter
        /// converted by ToDtoRequest.
        /// </summary>
        protected CommonResponse<TResponce> GetResponce(Query filter, string moduleId)
        {
            var request = new CommonRequest<GetCoreModuleObjectsDtoRequest>
                              {
                                  UserKey = ClientSession.Instance.CurrentUserToken.ToString(),
                                  ApiVersion = "100",
                                  Method = this.ApiMethodName,
                                  ModuleId = moduleId,
                                  Parameters = filter.ToDtoRequest()
                              };

            return ServerFactory.Send<TResponce, GetCoreModuleObjectsDtoRequest>(request);
        }

        public virtual IEnumerable<TDto> GetByFilter(Query filter, string moduleId)
        {
            // A missing response, result or item list all fall through to an empty list, so
            // callers never get null here.
            var responce = this.GetResponce(filter, moduleId)?.Result?.Items;
            return responce ?? new List<TDto>();
        }

        public virtual TDto GetById(Query filter, string moduleId)
        {
            // Returns the first item, or null when the response, result or list is missing or
            // empty; the filter alone decides which object that is.
            return this.GetResponce(filter, moduleId)?.Result?.Items?.FirstOrDefault();
        }

        public virtual IEnumerable<TDto> GetByFilterWithTotalCount(Query filter, string moduleId, out long totalCount)
        {
            totalCount = 0;

            var apiResult = this.GetResponce(filter, moduleId);
            // The count comes from the response's TotalCount, not from counting the returned
            // Items.
            totalCount = apiResult.Result.TotalCount;
            var items = apiResult?.Result?.Items;

            return items ?? new List<TDto>();
        }
        #endregion
    }
}
