namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using OBBELOR.Libs.SimpleHttp;

    using Tortalor.Aquilon2.Core;

    using Newtonsoft.Json;

    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Users;
    using DRADELIN.Parser.Shared;

    /// <summary>
    /// Base class for loaders that fetch lists of TDto by calling one JSON-RPC method of the
    /// integration endpoint.
    /// </summary>
    public abstract class CoreDtoItemDefaultFactory<TDto, TResponce> where TDto : class where TResponce : IBaseObjectsApiResponce<TDto>
    {
        #region Properties

        protected abstract string ApiMethodName { get; }

        #endregion

        #region Public Methods And Operators
        /// <summary>
        /// Sends the filter as the current user with API version "100". It returns the parsed
        /// response or throws; it never returns null.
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

            var resp = new SimpleRequest(Config.ServiceUrl + "handlers/IntegrationApi/JsonRpc.ashx")
            .Execute(request.Serialize());

            if (resp != null && resp.Response != null)
            {
                if (resp.Response.StatusCode == HttpStatusCode.OK)
                {
                    var obj = JsonConvert.DeserializeObject<CommonResponse<TResponce>>(resp.ResultHtml, Formats.GetJSONSettings());
                    // Only the first reported error is acted on. A response with no errors is
                    // returned as it is.
                    if (obj?.Errors?.FirstOrDefault() is var error && error != null)
                    {
                        // An invalid user key means the session is gone. Property 10 of the
                        // current user, compared with the configured restore GUID, decides whether
                        // the message blames a server update or a login from another device.
                        if (error.Code == ErrorCodes.InvalidUserKey)
                        {
                            var currenUser = new UserItemsFactory().GetUser(ClientSession.Instance.CurrentUserId);
                            var isRestored = (currenUser.CurrentItem.Properties[10] as Tortalor.Aquilon2.Core.UIDProperty).TypedValue.Value == new Guid(Config.RestoreGuidString);
                            if (isRestored)
                            {
                               throw new Exception("Сервер был обновлен. Необходимо перезайти в систему для корректной работы приложения");
                            }
                            else
                            {
                               throw new Exception("Под текущей учетной записью был осуществлен вход на другом устройстве. Для корректной работы необходим перезапуск программы.");
                            }
                        }
                        else
                        {
                            throw new InteractionApiException(error.Code, error.Message, error.Exception);
                        }
                    }
                    else
                    {
                        return obj;
                    }
                }
                else
                {
                    // A transport status other than OK is reported before the body is parsed.
                    throw new Exception("Некорректный статус ответа сервера " + resp.Response.StatusCode);
                }
            }

            // Reached when no response or HTTP response object came back.
            throw new Exception("Ответ от севера не получен");
        }

        /// <summary>
        /// Gives an empty list instead of null when the result has no items.
        /// </summary>
        public virtual IEnumerable<TDto> GetByFilter(Query filter, string moduleId)
        {
            var responce = this.GetResponce(filter, moduleId)?.Result?.Items;
            return responce ?? new List<TDto>();
        }

        public virtual TDto GetById(Query filter, string moduleId)
        {
            var responce = this.GetResponce(filter, moduleId)?.Result?.Items?.FirstOrDefault();
            return responce;
        }

        /// <summary>
        /// TotalCount is read before the null-safe item access, so a response without Result throws
        /// here.
        /// </summary>
        public virtual IEnumerable<TDto> GetByFilterWithTotalCount(Query filter, string moduleId, out long totalCount)
        {
            totalCount = 0;

            var apiResult = this.GetResponce(filter, moduleId);
            totalCount = apiResult.Result.TotalCount;
            var items = apiResult?.Result?.Items;

            return items ?? new List<TDto>();
        }
        #endregion
    }
}
