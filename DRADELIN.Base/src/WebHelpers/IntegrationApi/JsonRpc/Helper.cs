using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using LANBEREX.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.Configs.Integration;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.Kanban;
using DRADELIN.Base.Modules.DtoFactory.Metrics;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Core;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Access;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.DtoObjects;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.EventTape;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetDtoObjects;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetObjectView;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Kanban;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Money;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Server;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.SetFlagToObject;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.UserProfile;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V500;
using DRADELIN.Images.Dom;
using DRADELIN.Validator.Validation;
using AccessApi = DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.AccessApi;
using MoneyApi = DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.MoneyApi;
using SetRequrentInfoInputDto = DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params.SetRequrentInfoInputDto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc
{
    /// <summary>
    /// Сводный помошник для API
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Получить строку-ответ на запрос
        /// </summary>
        /// <param name="requestInputStream">поток входящего запроса</param>
        /// <param name="request">объект HttpRequest</param>
        /// <returns></returns>
        public static string GetResultString(Stream requestInputStream, HttpRequest request)
        {
            // Taken once at entry and handed down to GetResultStringInternal and SerializeResult,
            // so the Duration of every response, error or not, counts from this moment, including
            // body reading and authentication.
            var beginTime = DateTime.Now;

            // Starts empty so that if the wrapped call fails before assigning, or assigns an empty
            // string, the checks below return an error response instead of an empty body.
            var result = "";

            Exception exception;
            // ExceptionsEater.TryCallDefault runs the lambda and, when it reports failure, hands
            // back the exception through the out parameter; that exception becomes the
            // ExceptionMessage and StackTrace of an UnknownError.
            if (!Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                // GetResultStringInternal already turns read, parse, authentication and method
                // failures into serialized error responses, so only what escapes it, for example a
                // throw from a UserLogManager call or from serialization, reaches the branch
                // below.
                result = GetResultStringInternal(requestInputStream, request, beginTime);
            }, out exception))
            {
                // This response carries no ApiKey, ApiVersion or Method, because the envelope
                // parsed inside GetResultStringInternal is not visible here, and nothing is logged
                // on this path.
                return SerializeResult(CreateErrorResponse(ErrorCodes.UnknownError, exception), beginTime);
            }

            // Guards against an empty string coming back; the failed check's text ends up in
            // ExceptionMessage while Message holds the standard UnknownError text.
            if (string.IsNullOrEmpty(result))
            {
                return
                    SerializeResult(
                        CreateErrorResponse(ErrorCodes.UnknownError,
                            new SimpleErrorMessageException("string.IsNullOrEmpty(result)")), beginTime);
            }

            // A non-empty result is already serialized JSON and goes back unchanged.
            return result;
        }

        /// <summary>
        /// Получить строку-ответ на запрос
        /// </summary>
        /// <param name="requestInputStream">поток входящего запроса</param>
        /// <param name="httpRequest"></param>
        /// <param name="beginTime"></param>
        /// <returns></returns>
        public static string GetResultStringInternal(Stream requestInputStream, HttpRequest httpRequest, DateTime beginTime)
        {
            // Declared outside the lambda so the read-failure branch can log it; ReadToEnd assigns
            // it only on success, so it is still empty in that log entry.
            var requestString = "";

            Exception exception;
            // Reading runs inside TryCallDefault so any I/O or decoding exception becomes a
            // BodyReadError response instead of propagating.
            if (!Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                // The using disposes the caller's stream, so the body cannot be read again after
                // this call; the StreamReader's own disposal closes it as well.
                using (requestInputStream)
                {
                    // The body is decoded as UTF-8 regardless of any charset the request declares.
                    using (var sr = new StreamReader(requestInputStream, Encoding.UTF8))
                    {
                        requestString = sr.ReadToEnd();
                    }
                }
            }, out exception))
            {
                // Logged with the client address and the error code prefixed to the exception
                // message, for example "BodyReadError: <message>", since no user is known at this
                // stage.
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Ошибка чтения входящего потока",
                    null, httpRequest.UserHostAddress, -1, "system",
                    $"{ErrorCodes.BodyReadError}: {exception.Message}",
                    requestString, exception.StackTrace);
                // Returned without FillResponse because nothing of the envelope has been read yet.
                return
                    SerializeResult(CreateErrorResponse(ErrorCodes.BodyReadError, exception), beginTime);
            }

            //если тело запроса не пришло, то попробуем взять строку запроса из query string
            if (string.IsNullOrEmpty(requestString))
            {
                // The query-string fallback is consulted only when the body is empty, so a request
                // carrying both uses the body; HttpRequest.QueryString yields the URL-decoded
                // value, so characters such as & or + inside the JSON have to be URL-encoded by
                // the caller.
                var queryString = httpRequest.QueryString["inputData"];
                if (!string.IsNullOrEmpty(queryString))
                {
                    requestString = queryString;
                }
            }

            // Reached when neither the body nor inputData supplied text; whitespace-only text
            // passes this check and fails later as a parse error.
            if (string.IsNullOrEmpty(requestString))
            {
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Строка запроса пуста",
                    null, httpRequest.UserHostAddress, -1, "system",
                    $"{ErrorCodes.UnknownError}: string.IsNullOrEmpty(requestString)",
                        requestString, "");
                // Version and method are not echoed because, with no text, there is no envelope to
                // read them from.
                return
                    SerializeResult(
                        CreateErrorResponse(ErrorCodes.UnknownError,
                            new SimpleErrorMessageException("string.IsNullOrEmpty(requestString)")), beginTime);
            }

            // Two views of the same text are kept: the typed CommonRequest supplies the envelope
            // fields used here (ApiKey, UserKey, ApiVersion, Method, ModuleId, CurrentUser), while
            // the raw JObject is passed to ProcessRequest whole, so method parameters are read
            // there and not here.
            CommonRequest request = null;
            JObject requestObject = null;

            // Both parse steps share one guard, so malformed JSON and JSON that does not fit
            // CommonRequest both produce BodyDeserializationError.
            if (!Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                // JObject.Parse throws for invalid JSON and also when the root is not an object,
                // so a body such as [1] or a bare quoted string is rejected here.
                requestObject = JObject.Parse(requestString);
                // The envelope is read with the same CommonApi.Instance.SerializationSettings that
                // SerializeResult writes responses with, so naming and conversion rules match in
                // both directions.
                request = requestObject.ToObject<CommonRequest>(JsonSerializer.Create(CommonApi.Instance.SerializationSettings));
            }, out exception))
            {
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Ошибка десериализации объекта запроса", null,
                    httpRequest.UserHostAddress, -1, "system",
                    $"{ErrorCodes.BodyDeserializationError}: {exception.Message}", requestString, exception.StackTrace);
                // No FillResponse here either: the envelope could not be read, so there is nothing
                // to echo.
                return
                    SerializeResult(CreateErrorResponse(ErrorCodes.BodyDeserializationError, exception), beginTime);
            }

            //получить объект запроса
            if (request == null || requestObject == null)
            {
                // Checked after parsing succeeds; a missing envelope is reported as UnknownError
                // with the failed condition as its exception text.
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Пустой объект запроса", null, httpRequest.UserHostAddress,
                    -1, "system",
                    $"{ErrorCodes.UnknownError}: null == request || null == requestObject",
                        requestString, "");
                return
                    SerializeResult(
                        CreateErrorResponse(ErrorCodes.UnknownError,
                            new SimpleErrorMessageException("null == request || null == requestObject")),
                        beginTime);
            }

            //если передан ключ API, то он должен совпадать с ключом интеграции
            if (!string.IsNullOrEmpty(request.ApiKey))
            {
                // A non-empty ApiKey takes precedence and UserKey is then not looked at; it must
                // equal IntegrationConfig's IntegrationApiKey exactly (C# string != is ordinal and
                // case-sensitive), and while that setting is empty every ApiKey is refused. This
                // branch does not assign request.CurrentUser.
                if (string.IsNullOrEmpty(IntegrationConfig.Instance.IntegrationApiKey)
                    || IntegrationConfig.Instance.IntegrationApiKey != request.ApiKey)
                {
                    UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                        "API: Ошибка токена IntegrationApiKey", null,
                        httpRequest.UserHostAddress, -1, "system", ErrorCodes.InvalidApiKey.ToString(),
                        requestString, "");
                    // The rejected ApiKey is echoed back in the error response together with the
                    // requested version and method.
                    return
                        SerializeResult(
                            FillResponse(CreateErrorResponse(ErrorCodes.InvalidApiKey), request.ApiKey,
                                request.ApiVersion, request.Method), beginTime);
                }
            }
            //если передан вместо APIkey UserKey то юзер извлекается из базы по ключу
            else if (!string.IsNullOrEmpty(request.UserKey))
            {
                // Reached only when ApiKey is null or empty and UserKey is set; the lookup is
                // wrapped so an exception from the user store becomes UnknownError instead of
                // escaping.
                try
                {
                    // Because of the null-conditional, a null UserItemsFactory.Instance gives a
                    // null user, which is then reported as InvalidUserKey just like an unknown
                    // key.
                    request.CurrentUser = UserItemsFactory.Instance?.GetUser(
                        request.UserKey, true);
                    if (request.CurrentUser == null)
                    {
                        UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                            "API: Пользователь по токену не найден",
                            null, httpRequest.UserHostAddress, -1, "system",
                            ErrorCodes.InvalidUserKey.ToString(),
                            requestString, ""
                            );
                        // Here the UserKey, not an ApiKey, is what FillResponse places in the
                        // response's ApiKey field.
                        return
                            SerializeResult(
                                FillResponse(CreateErrorResponse(ErrorCodes.InvalidUserKey), request.UserKey,
                                    request.ApiVersion, request.Method), beginTime);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the lookup are logged with their stack trace; the response
                    // omits ApiKey, version and method because FillResponse is not applied on this
                    // path.
                    UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                        "API: Ошибка выборки пользователя по токену", null, httpRequest.UserHostAddress,
                        -1, "system", $"{ErrorCodes.UnknownError}: {e.Message}",
                        requestString
                        , e.StackTrace);
                    return SerializeResult(CreateErrorResponse(ErrorCodes.UnknownError, e), beginTime);
                }
            }
            else
            {
                // Neither ApiKey nor UserKey was sent; the error's Message comes from the default
                // branch of GetErrorMessageForCode, which has no case for InvalidAuthType.
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Не заданы токены авторизации",
                    null, httpRequest.UserHostAddress, -1,
                    "system", ErrorCodes.InvalidAuthType.ToString(),
                    requestString, "");
                // request.ApiKey is null or empty here, so the echoed key is empty while version
                // and method are still filled.
                return
                    SerializeResult(
                        FillResponse(CreateErrorResponse(ErrorCodes.InvalidAuthType), request.ApiKey,
                            request.ApiVersion, request.Method), beginTime);
            }

            // Stays null if dispatch returns null; the check after the catches handles that.
            CommonResponse result = null;

            try
            {
                // Dispatch gets the whole JObject, the version string and method name from the
                // envelope, the user (not assigned on the ApiKey path) and ModuleId; InitWebApi
                // registers handlers with CommonApi under an integer version and a method string.
                result = CommonApi.Instance.ProcessRequest(requestObject, request.ApiVersion, request.Method,
                    request.CurrentUser, request.ModuleId);
            }
            catch (InteractionApiException ex)
            {
                //пользовательская ошибка
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Ошибка выполнения метода",
                    null, httpRequest.UserHostAddress, -1, "system",
                    ex.Message,
                    requestString, ex.StackTrace, null, false);
                // An InteractionApiException keeps its own Code and inner details through the
                // CreateErrorResponse overload for it; this catch has to stay above the general
                // one, as C# rejects a base-type catch placed before a derived one.
                result = CreateErrorResponse(ex);
            }
            catch (Exception ex)
            {
                //неизвестная ошибка
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Неизестная ошибка выполнения метода",
                    null, httpRequest.UserHostAddress, -1, "system",
                    $"{ErrorCodes.UnknownError}: {ex.Message}",
                    requestString, ex.StackTrace, null, false);
                // Any other exception maps to UnknownError; in both catches the response still
                // goes through FillResponse below, unlike the failures before dispatch, which
                // return early.
                result = CreateErrorResponse(ErrorCodes.UnknownError, ex);
            }
            

            // A handler that produced no response is replaced by an UnknownError so FillResponse
            // and SerializeResult never receive null.
            if (result == null)
            {
                UserLogManager.Instance.AddLogAction(UserEventTypes.Error, UserActionType.None,
                    "API: Пустой результат выполнения метода",
                    null, httpRequest.UserHostAddress, -1, "system",
                    $"{ErrorCodes.UnknownError}: null == result",
                        requestString, "");
                result = CreateErrorResponse(ErrorCodes.UnknownError,
                    new SimpleErrorMessageException("null == result"));
            }

            // Echoes envelope fields into success and handler-error responses alike, overwriting
            // any ApiKey, ApiVersion or Method the handler set; on the UserKey path request.ApiKey
            // is empty, so the response's ApiKey is empty too.
            result = FillResponse(result, request.ApiKey, request.ApiVersion, request.Method);
            
            return SerializeResult(result, beginTime);
        }

        /// <summary>
        /// Заполнить ответ, ключ АПИ
        /// </summary>
        /// <param name="response"></param>
        /// <param name="apiKey"></param>
        /// <param name="apiVersion">Версия апи</param>
        /// <param name="method">Метод</param>
        /// <returns></returns>
        private static CommonResponse FillResponse(CommonResponse response, string apiKey, string apiVersion, string method)
        {
            // Mutates and returns the same instance, which lets callers wrap CreateErrorResponse
            // inline in one expression.
            response.ApiKey = apiKey;
            response.ApiVersion = apiVersion;
            response.Method = method;
            return response;
        }

        /// <summary>
        /// Заполнить время выполнения и сериализовать в строку
        /// </summary>
        /// <param name="result"></param>
        /// <param name="beginTime"></param>
        /// <returns></returns>
        private static string SerializeResult(CommonResponse result, DateTime beginTime)
        {
            // Elapsed wall-clock time in fractional milliseconds from beginTime to this point; for
            // example 250.4 ms after beginTime gives Duration 250.4. The serialization on the next
            // line is not included.
            result.Duration = (DateTime.Now - beginTime).TotalMilliseconds;
            // Written with the shared CommonApi serialization settings, the same ones the request
            // envelope was read with.
            return result.Serialize(CommonApi.Instance.SerializationSettings);
        }

        /// <summary>
        /// Инициализация для WebAPI, выставление маршрутов, обработчиков и валидаторов
        /// </summary>
        public static void InitWebApi()
        {
            #region Clients API

            //версия 0
            #region version 0

            CommonApi.RegProc<GetClientsInputDto, GetClientsOutputDto, ClientsApi>(0, "GetClients",
                nameof(ClientsApi.GetClients));
            // Each RegProc call pairs an integer API version and a public method string with a
            // handler method of its third type argument, plus two DTO types, e.g. version 0,
            // "GetClients" and ClientsApi.GetClients just above. Where nameof supplies the public
            // string, as here, renaming the C# method also renames the wire method, so existing
            // callers' strings would no longer equal it; literal strings such as "GetClients" stay
            // fixed.
            CommonApi.RegProc<AddClientInputDto, ClientDto, ClientsApi>(0, nameof(ClientsApi.AddClient),
                nameof(ClientsApi.AddClient));
            // GetContractMoneyInfo, GetOperationInfo and CancelOperation all use
            // SimpleObjectInputDto as the first type argument; the type arguments are chosen per
            // registration, not per handler class.
            CommonApi.RegProc<SimpleObjectInputDto, GetContractOperationsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.GetContractMoneyInfo), nameof(ClientsApi.GetContractMoneyInfo));
            CommonApi.RegProc<SimpleObjectInputDto, OperationDto, ClientsApi>(0,
                nameof(ClientsApi.GetOperationInfo), nameof(ClientsApi.GetOperationInfo));
            CommonApi.RegProc<SimpleObjectInputDto, BooleanResponse, ClientsApi>(0,
                nameof(ClientsApi.CancelOperation), nameof(ClientsApi.CancelOperation));
            // SetRequrentInfoInputDto is bound by the using alias at the top to the V0.Dto.Params
            // type, so this registration uses the version 0 DTO.
            CommonApi.RegProc<SetRequrentInfoInputDto, VoidRequestParams, ClientsApi>(0,
                nameof(ClientsApi.SetRequrentPaymentInfo), nameof(ClientsApi.SetRequrentPaymentInfo));
            CommonApi.RegProc<SimpleObjectInputDto, GetClientCalculationsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.GetClientNonPaidCalculations), nameof(ClientsApi.GetClientNonPaidCalculations));
            // The second type argument is written as V0.Dto.Params.GetClientRequestsOutputDto,
            // pinning the version 0 type.
            CommonApi.RegProc<SimpleObjectInputDto, V0.Dto.Params.GetClientRequestsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.GetClientRequests), nameof(ClientsApi.GetClientRequests));
            CommonApi.RegProc<SimpleObjectInputDto, RequestDto, ClientsApi>(0,
                nameof(ClientsApi.GetRequestInfo), nameof(ClientsApi.GetRequestInfo));
            CommonApi.RegProc<AddRequestInputDto, SimpleOutputDto, ClientsApi>(0,
                nameof(ClientsApi.AddRequest), nameof(ClientsApi.AddRequest));
            CommonApi.RegProc<PayClientCalculationsInputDto, PayClientCalculationsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.PayClientCalculations), nameof(ClientsApi.PayClientCalculations));
            // PayClientCalculations, AddContractPrepayment and PayContractSum are three public
            // names sharing one DTO pair, each bound to its own ClientsApi method.
            CommonApi.RegProc<PayClientCalculationsInputDto, PayClientCalculationsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.AddContractPrepayment), nameof(ClientsApi.AddContractPrepayment));
            CommonApi.RegProc<PayClientCalculationsInputDto, PayClientCalculationsOutputDto, ClientsApi>(0,
                nameof(ClientsApi.PayContractSum), nameof(ClientsApi.PayContractSum));

            // Registered under the literal "MoneyApi.GetPromocodeInfo", while ApplyPromoCode of
            // the same V0.MoneyApi class below uses its bare method name; V0.MoneyApi is written
            // out because the bare name MoneyApi is aliased at the top to the V100 class.
            CommonApi.RegProc<GetPromocodeInfoInputDto, GetPromocodeInfoOutputDto, V0.MoneyApi>(0,
                "MoneyApi.GetPromocodeInfo", nameof(V0.MoneyApi.GetPromocodeInfo));

            // AddClientAccountSum and the two e-sign calls below use VoidRequestParams as the
            // second type argument.
            CommonApi.RegProc<AddClientAccountSumInputDto, VoidRequestParams, ClientsApi>(0,
                nameof(ClientsApi.AddClientAccountSum), nameof(ClientsApi.AddClientAccountSum));

            CommonApi.RegProc<AddContractESignInfoInputDto, VoidRequestParams, ClientsApi>(0,
                nameof(ClientsApi.AddContractESignInfo), nameof(ClientsApi.AddContractESignInfo));

            CommonApi.RegProc<ESignInfoInputDto, VoidRequestParams, ClientsApi>(0, 
                nameof(ClientsApi.AddClientESignInfo), nameof(ClientsApi.AddClientESignInfo));

            CommonApi.RegProc<GenerateDocumentInputDto, GenerateDocumentDto, ClientsApi>(0,
                nameof(ClientsApi.GenerateDocument), nameof(ClientsApi.GenerateDocument));

            // Here the public string is just "ApplyPromoCode", with no class prefix.
            CommonApi.RegProc<ApplyPromocodeInputDto, ApplyPromocodeOutputDto, V0.MoneyApi>(0,
                nameof(V0.MoneyApi.ApplyPromoCode), nameof(V0.MoneyApi.ApplyPromoCode));

            #endregion

            //модульная версия 100
            #region version 100

            //Core

            CommonApi.RegProc<GetCoreModuleObjectsDtoRequest, GetRequestsModuleResponceDto, ModulesApi>(100,
                nameof(ModulesApi.GetRequestsModule), nameof(ModulesApi.GetRequestsModule));
            // From here the version is 100 and public names are mostly "Prefix.Method", though
            // GetRequestsModule just above uses its bare name. "Modules.GetItems" is bound to
            // ModulesApi.GetDtoObjects, so wire and C# names differ and renaming the method leaves
            // the public string unchanged.
            CommonApi.RegProc<GetDtoObjectsInputDto, TableResultOutputDto, ModulesApi>(100,
                "Modules.GetItems", nameof(ModulesApi.GetDtoObjects));
            CommonApi.RegProc<GetDtoObjectsForCustomTableInputDto, TableResultOutputDto, ModulesApi>(100,
                "Modules.GetDtoObjectsForCustomTable", nameof(ModulesApi.GetDtoObjectsForCustomTable));
            CommonApi.RegProc<SimpleViewInputDto, ModuleTableDto, ModulesApi>(100,
                "Modules.GetModuleState", nameof(ModulesApi.GetModuleState));
            CommonApi.RegProc<SetCurrentFilterInputDto, ModuleTableDto, ModulesApi>(100,
                "Modules.SetCurrentFilter", nameof(ModulesApi.SetCurrentFilter));
            CommonApi.RegProc<AddModuleFilterInputDto, ModuleTableDto, ModulesApi>(100,
                "Modules.AddModuleFilter", nameof(ModulesApi.AddModuleFilter));
            // DelModuleFilter reuses SetCurrentFilterInputDto as its first type argument, the same
            // as SetCurrentFilter above.
            CommonApi.RegProc<SetCurrentFilterInputDto, ModuleTableDto, ModulesApi>(100,
                "Modules.DelModuleFilter", nameof(ModulesApi.DelModuleFilter));
            // The four favorites calls share SimpleViewInputDto and List<FavoriteModule>, each
            // bound to its own ModulesApi method.
            CommonApi.RegProc<SimpleViewInputDto, List<FavoriteModule>, ModulesApi>(100,
                "Modules.AddModuleToFavorites", nameof(ModulesApi.AddModuleToFavorites));
            CommonApi.RegProc<SimpleViewInputDto, List<FavoriteModule>, ModulesApi>(100,
                "Modules.DelModuleFromFavorites", nameof(ModulesApi.DelModuleFromFavorites));
            CommonApi.RegProc<SimpleViewInputDto, List<FavoriteModule>, ModulesApi>(100,
                "Modules.SetFavoriteModuleToTableWidget", nameof(ModulesApi.SetFavoriteModuleToTableWidget));
            CommonApi.RegProc<SimpleViewInputDto, List<FavoriteModule>, ModulesApi>(100,
                "Modules.DelFavoriteModuleFromTableWidget", nameof(ModulesApi.DelFavoriteModuleFromTableWidget));

            // Locking 
            CommonApi.RegProc<LockObjectInputDto, LockObjectOutputDto, LockingApi>(100,
                "LockingApi.LockObject", nameof(LockingApi.LockObject));
            // Locking names use the literal "LockingApi." prefix; ReleaseAllObjects below takes
            // VoidRequestParams as its first type argument.
            CommonApi.RegProc<ReleaseObjectInputDto, ReleaseObjectOutputDto, LockingApi>(100,
                "LockingApi.ReleaseObject", nameof(LockingApi.ReleaseObject));
            CommonApi.RegProc<VoidRequestParams, ReleaseObjectOutputDto, LockingApi>(100,
                "LockingApi.ReleaseAllObjects", nameof(LockingApi.ReleaseAllObjects));
            CommonApi.RegProc<VerifyLockInputDto, VerifyLockOutputDto, LockingApi>(100,
                "LockingApi.VerifyLock", nameof(LockingApi.VerifyLock));

            //ContractApi
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, ContractApi>(100,
                "ContractApi.Validate", nameof(ContractApi.Validate));
            // "ContractApi.Validate" just above is repeated literally in a RegVals call in
            // InitValidationProcessors, so the two strings have to change together.
            CommonApi.RegProc<ValidateObjectInputParams, SimpleOutputDto, ContractApi>(100,
                "ContractApi.GenerateInternalCode", nameof(ContractApi.GenerateInternalCode));
            CommonApi.RegProc<ValidateObjectInputParams, SimpleOutputDto, ContractApi>(100,
                "ContractApi.GenerateQrLink", nameof(ContractApi.GenerateQrLink));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, ContractApi>(100,
                "ContractApi.UpdateAdditionalData", nameof(ContractApi.UpdateAdditionalData));

            //ContractMoneyApi
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, ContractMoneyApi>(100,
                "ContractMoneyApi.Validate", nameof(ContractMoneyApi.Validate));
            // "ContractMoneyApi.Validate" is paired the same way with RegVals; the four money
            // movements that follow share ValidateObjectInputParams and VoidRequestParams.
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, ContractMoneyApi>(100,
                "ContractMoneyApi.PrepaymentIn", nameof(ContractMoneyApi.PrepaymentIn));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, ContractMoneyApi>(100,
                "ContractMoneyApi.PrepaymentOut", nameof(ContractMoneyApi.PrepaymentOut));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, ContractMoneyApi>(100,
                "ContractMoneyApi.AddPay", nameof(ContractMoneyApi.AddPay));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, ContractMoneyApi>(100,
                "ContractMoneyApi.ReturnAndPay", nameof(ContractMoneyApi.ReturnAndPay));

            //CallApi
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, CallApi>(100,
                "CallApi.Validate", nameof(CallApi.Validate));
            // "CallApi.Validate" above is likewise repeated in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, CallApi>(100,
                "CallApi.UpdateAdditionalData", nameof(CallApi.UpdateAdditionalData));
            CommonApi.RegProc<ValidateObjectInputParams, List<string>, CallApi>(100,
                "CallApi.Save", nameof(CallApi.Save));
            // The interpolation evaluates to "CallApi.GroupAction.SendToAnalysis"; only the class
            // part comes from nameof, so renaming SendToAnalysis changes the handler binding but
            // not this public string.
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, CallApi>(100,
                $"{nameof(CallApi)}.GroupAction.SendToAnalysis", nameof(CallApi.SendToAnalysis));

            //ModuleController
            CommonApi.RegProc<VoidRequestParams, ModulesConfigurationDto, ModulesApi>(100,
                "System.GetConfiguration", nameof(ModulesApi.GetConfiguration));

            //DtoObjectApi
            CommonApi.RegProc<GetObjectViewInputParams, BaseObjectViewDto, DtoObjectApi>(100,
                "Objects.GetObjectDto", nameof(DtoObjectApi.GetObjectDto));
            // All "Objects." calls go to DtoObjectApi; the prefix is a literal string.
            CommonApi.RegProc<GetAsyncBlockInfoInputDto, AsyncBlockDto, DtoObjectApi>(100,
                "Objects.GetAsyncBlockInfo", nameof(DtoObjectApi.GetAsyncBlockInfo));
            CommonApi.RegProc<BaseObjectRequest, List<BaseObjectFavoritesLinkDto>, DtoObjectApi>(100,
                "Objects.AddObjectToFavorites", nameof(DtoObjectApi.AddObjectToFavorites));
            CommonApi.RegProc<BaseObjectRequest, List<BaseObjectFavoritesLinkDto>, DtoObjectApi>(100,
                "Objects.DelObjectFromFavorites", nameof(DtoObjectApi.DelObjectFromFavorites));
            // "Objects.GetLastNotification" is bound to GetLastNotificationForObject, another case
            // where wire and C# names differ; Base.Notifications.NotificationDto is qualified to
            // pick that namespace's type.
            CommonApi.RegProc<BaseObjectRequest, Base.Notifications.NotificationDto, DtoObjectApi>(100,
                "Objects.GetLastNotification", nameof(DtoObjectApi.GetLastNotificationForObject));
            CommonApi.RegProc<SetFlagToObjectInputParams, List<FlagDto>, DtoObjectApi>(100,
                "Objects.SetFlagToObject", nameof(DtoObjectApi.SetFlagToObject));
            // SetFlagToObject and DelFlagFromObject share one input type and both have
            // List<FlagDto> as the second type argument.
            CommonApi.RegProc<SetFlagToObjectInputParams, List<FlagDto>, DtoObjectApi>(100,
                "Objects.DelFlagFromObject", nameof(DtoObjectApi.DelFlagFromObject));
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, DtoObjectApi>(100,
                "Objects.ValidateObject", nameof(DtoObjectApi.ValidateObject));
            CommonApi.RegProc<UpdateImagesContainerInputParams, XImagesContainer, DtoObjectApi>(100,
                "Objects.UpdateImagesContainer", nameof(DtoObjectApi.UpdateImagesContainer));

            //NotificationsApi
            CommonApi
                .RegProc<SimpleInputDto, List<NotificationGroupCountDto>,
                    NotificationsApi>(100, "Notifications.GetNotificationsCount",
                    nameof(NotificationsApi.GetNotificationsCount));
            // "Notifications.GetNotificationsObjects" and "Notifications.GetNotificationsRows"
            // take the same input type and differ only in the second type argument.
            CommonApi.RegProc<GetNotificationsObjectsInputParams, GetNotificationsObjectsOutputDto,
                    NotificationsApi>(100, "Notifications.GetNotificationsObjects",
                    nameof(NotificationsApi.GetNotificationsObjects));
            CommonApi.RegProc<GetNotificationsObjectsInputParams, TableResultOutputDto,
                    NotificationsApi>(100, "Notifications.GetNotificationsRows",
                    nameof(NotificationsApi.GetNotificationsRows));
            CommonApi
                .RegProc<SimpleIdsInputDto, List<NotificationGroupCountDto>,
                    NotificationsApi>(100, "Notifications.RemoveNotificationsFromNewCount",
                    nameof(NotificationsApi.RemoveNotificationsFromNewCount));
            CommonApi.RegProc<SimpleIdsInputDto, List<NotificationGroupCountDto>,
                    NotificationsApi>(100, "Notifications.FinishNotifications",
                    nameof(NotificationsApi.FinishNotifications));
            // "Notifications.Validate" is repeated literally in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, NotificationsApi>(100,
                "Notifications.Validate", nameof(NotificationsApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, NotificationsApi>(100,
                "Notifications.SetNotification", nameof(NotificationsApi.SetNotification));
            CommonApi.RegProc<GetNotificationsForObjectParams, GetNotificationsObjectsOutputDto,
                    NotificationsApi>(100, "Notifications.GetNotificationsForObject",
                    nameof(NotificationsApi.GetNotificationsForObject));

            //DialogsApi
            CommonApi.RegProc<VoidRequestParams, List<Integration.Wazzup24.Classes.ChannelInfo>, DialogsApi>(100,
                "Dialogs.GetChannels", nameof(DialogsApi.GetChannels));
            // Dialog calls use the literal "Dialogs." prefix; StartDialog, FinishDialog and
            // TakeDialog below share SimpleInputDto and Chat.ChatDialogInfoDto.
            CommonApi.RegProc<CreateNewDialogInputDto, Chat.ChatDialogInfoDto, DialogsApi>(100,
                "Dialogs.CreateNewDialog", nameof(DialogsApi.CreateNewDialog));
            CommonApi.RegProc<GetCurrentDialogsInputDto, GetCurrentDialogsOutputDto, DialogsApi>(100,
                "Dialogs.GetCurrentDialogs", nameof(DialogsApi.GetCurrentDialogs));
            CommonApi.RegProc<SimpleInputDto, Chat.ChatDialogInfoDto, DialogsApi>(100,
                "Dialogs.StartDialog", nameof(DialogsApi.StartDialog));
            CommonApi.RegProc<SimpleInputDto, Chat.ChatDialogInfoDto, DialogsApi>(100,
                "Dialogs.FinishDialog", nameof(DialogsApi.FinishDialog));
            CommonApi.RegProc<SimpleInputDto, Chat.ChatDialogInfoDto, DialogsApi>(100,
                "Dialogs.TakeDialog", nameof(DialogsApi.TakeDialog));
            CommonApi.RegProc<SimpleInputDto, VoidRequestParams, DialogsApi>(100,
                "Dialogs.SendMessage", nameof(DialogsApi.SendMessage));
            CommonApi.RegProc<GetMessagesForClientnputDto, List<Chat.ChatMessageInfoDto>, DialogsApi>(100,
                "Dialogs.GetMessagesForClient", nameof(DialogsApi.GetMessagesForClient));
            CommonApi.RegProc<GetMessagesForDialogInputDto, List<Chat.ChatMessageInfoDto>, DialogsApi>(100,
                "Dialogs.GetMessagesForDialog", nameof(DialogsApi.GetMessagesForDialog));
            CommonApi.RegProc<VoidRequestParams, SimpleOutputDto, DialogsApi>(100,
                "Dialogs.GetCountUnreadMessagesForUser", nameof(DialogsApi.GetCountUnreadMessagesForUser));
            CommonApi.RegProc<VoidRequestParams, CheckChatActiveOutputDto, DialogsApi>(100,
                "Dialogs.CheckChatAccessible", nameof(DialogsApi.CheckChatAccessible));
            CommonApi.RegProc<SimpleIdsInputDto, List<Chat.MessageStatusDto>, DialogsApi>(100,
                "Dialogs.GetMessagesState", nameof(DialogsApi.GetMessagesState));

            //EventTape
            CommonApi.RegProc<AddMesssageInputDto, VoidRequestParams, EventTapeApi>(100,
                "EventTape.AddMessage", nameof(EventTapeApi.AddMessage));
            // EventTapeApi's calls are split between the "EventTape." prefix and
            // "Events.DeleteEvent" below, all in version 100.
            CommonApi.RegProc<GetMesssagesInputDto, List<Base.Events.EventInfo>, EventTapeApi>(100,
                "EventTape.GetMessages", nameof(EventTapeApi.GetMessages));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, EventTapeApi>(100,
                "Events.DeleteEvent", nameof(EventTapeApi.DeleteEvent));

            //Requests
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, RequestsApi>(100,
                "Requests.Validate", nameof(RequestsApi.Validate));
            // "Requests.Validate" above is repeated in RegVals; "Requests.Update" below takes
            // UpdateRequestInputDto rather than ValidateObjectInputParams.
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, RequestsApi>(100,
                "Requests.AddRequest", nameof(RequestsApi.AddRequest));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, RequestsApi>(100,
                "Requests.UpdateRequest", nameof(RequestsApi.UpdateRequest));
            CommonApi.RegProc<UpdateRequestInputDto, VoidRequestParams, RequestsApi>(100,
                "Requests.Update", nameof(RequestsApi.Update));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, RequestsApi>(100,
                "Requests.UpdateAdditionalData", nameof(RequestsApi.UpdateAdditionalData));

            //RequestsUtilsApi
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, RequestsUtilsApi>(100,
                $"{nameof(RequestsUtilsApi)}.Validate", nameof(RequestsUtilsApi.Validate));
            // Interpolation gives "RequestsUtilsApi.ValidateSteps" here and
            // "RequestsUtilsApi.Validate" just above; the latter equals the literal in RegVals
            // only as long as the class and method keep their names.
            CommonApi.RegProc<ValidateObjectInputParams, ValidateStepsOutputDto, RequestsUtilsApi>(100,
                $"{nameof(RequestsUtilsApi)}.{nameof(RequestsUtilsApi.ValidateSteps)}",
                nameof(RequestsUtilsApi.ValidateSteps));
            CommonApi.RegProc<ValidateObjectInputParams, List<FieldGroupDTO>, RequestsUtilsApi>(100,
                $"{nameof(RequestsUtilsApi)}.{nameof(RequestsUtilsApi.GetSteps)}", nameof(RequestsUtilsApi.GetSteps));
            CommonApi.RegProc<ValidateObjectInputParams, Dictionary<string, MergeUtils.MergeItemDto>,
                RequestsUtilsApi>(100,
                    $"{nameof(RequestsUtilsApi)}.{nameof(RequestsUtilsApi.MergeToClient)}",
                    nameof(RequestsUtilsApi.MergeToClient));
            CommonApi.RegProc<ValidateObjectInputParams, List<FieldGroupDTO>, RequestsUtilsApi>(100,
                $"{nameof(RequestsUtilsApi)}.{nameof(RequestsUtilsApi.UpdateCurrentSteps)}",
                nameof(RequestsUtilsApi.UpdateCurrentSteps));

            //RecognitionApi
            CommonApi.RegProc<SimpleInputDto, Classes.Fio, RecognitionApi>(100,
                $"{nameof(RecognitionApi)}.{nameof(RecognitionApi.GetFio)}", nameof(RecognitionApi.GetFio));
            // Both recognition names are built entirely from nameof, e.g. "RecognitionApi.GetFio",
            // with Classes.Fio and Classes.Address as second type arguments.
            CommonApi.RegProc<SimpleInputDto, Classes.Address, RecognitionApi>(100,
                $"{nameof(RecognitionApi)}.{nameof(RecognitionApi.GetAddress)}", nameof(RecognitionApi.GetAddress));

            //TasksApi
            CommonApi
                .RegProc<SimpleInputDto, NotificationGroupCountDto, TasksApi>(100,
                    $"Tasks.{nameof(TasksApi.GetPotentialUserTasksCount)}",
                    nameof(TasksApi.GetPotentialUserTasksCount));
            // Task names are "Tasks." plus the method name, e.g.
            // "Tasks.GetPotentialUserTasksToolTips"; with nameof in the method part, renaming a
            // TasksApi method renames its wire method.
            CommonApi.RegProc<GetNotificationsObjectsInputParams, List<BaseObjectViewDto>, TasksApi>(100,
                $"Tasks.{nameof(TasksApi.GetPotentialUserTasksToolTips)}",
                nameof(TasksApi.GetPotentialUserTasksToolTips));
            CommonApi
                .RegProc<SimpleIdsInputDto, NotificationGroupCountDto, TasksApi>(100,
                    $"Tasks.{nameof(TasksApi.RemovePotentialUserTasksFromNewCount)}",
                    nameof(TasksApi.RemovePotentialUserTasksFromNewCount));
            CommonApi
                .RegProc<SimpleIdsInputDto, NotificationGroupCountDto, TasksApi>(100,
                    $"Tasks.{nameof(TasksApi.SetUserAsExecutorForTask)}",
                    nameof(TasksApi.SetUserAsExecutorForTask));
            // Evaluates to "Tasks.Validate", the string RegVals repeats as a literal; renaming
            // TasksApi.Validate would change this one and leave RegVals on the old string.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, TasksApi>(100,
                $"Tasks.{nameof(TasksApi.Validate)}", nameof(TasksApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, TasksApi>(100,
                $"Tasks.{nameof(TasksApi.SaveTask)}", nameof(TasksApi.SaveTask));

            //Clients100Api
            CommonApi.RegProc<GetAutoComliteListInputDto, List<BaseObjectDto>, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.GetAutoComliteList)}",
                nameof(Clients100Api.GetAutoComliteList));
            // The handler class is Clients100Api but the public prefix is the literal "Clients.",
            // so the class name does not appear in these wire names.
            CommonApi.RegProc<SimpleInputDto, List<string>, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.GetClientPhones)}",
                nameof(Clients100Api.GetClientPhones));
            CommonApi.RegProc<ValidateObjectInputParams, List<FieldValidResult>, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.GetFormFields)}", nameof(Clients100Api.GetFormFields));
            // Evaluates to "Clients.Validate", matched by a literal in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.Validate)}", nameof(Clients100Api.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.SaveClient)}", nameof(Clients100Api.SaveClient));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, Clients100Api>(100,
                $"Clients.{nameof(Clients100Api.UpdateAdditionalData)}",
                nameof(Clients100Api.UpdateAdditionalData));

            //ClientsUtils
            CommonApi.RegProc<ValidateObjectInputParams, Dictionary<string, string>, Clients100UtilsApi>(
                100,
                $"ClientsUtils.{nameof(Clients100UtilsApi.CheckAutomaticRecognition)}",
                nameof(Clients100UtilsApi.CheckAutomaticRecognition));
            // ClientsUtils names combine a literal prefix with nameof of Clients100UtilsApi
            // methods; the three CheckSame calls share ValidateObjectInputParams and
            // SameClientsOutputDto.
            CommonApi.RegProc<ValidateObjectInputParams, SameClientsOutputDto, Clients100UtilsApi>(100,
                $"ClientsUtils.{nameof(Clients100UtilsApi.CheckSameInnClients)}",
                nameof(Clients100UtilsApi.CheckSameInnClients));
            CommonApi.RegProc<ValidateObjectInputParams, SameClientsOutputDto, Clients100UtilsApi>(100,
                $"ClientsUtils.{nameof(Clients100UtilsApi.CheckSamePassportClients)}",
                nameof(Clients100UtilsApi.CheckSamePassportClients));
            CommonApi.RegProc<ValidateObjectInputParams, SameClientsOutputDto, Clients100UtilsApi>(100,
                $"ClientsUtils.{nameof(Clients100UtilsApi.CheckSamePhoneClients)}",
                nameof(Clients100UtilsApi.CheckSamePhoneClients));
            // Evaluates to "ClientsUtils.Validate", matched by a literal in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, Clients100UtilsApi>(100,
                $"ClientsUtils.{nameof(Clients100UtilsApi.Validate)}",
                nameof(Clients100UtilsApi.Validate));

            //Kanban
            CommonApi.RegProc<GetObjectsInputDto, KanbanViewDto, KanbanApi>(100,
                $"Kanban.{nameof(KanbanApi.GetObjects)}", nameof(KanbanApi.GetObjects));
            // Kanban calls, e.g. "Kanban.GetObjects" and "Kanban.ExecuteCommand", are bound to
            // KanbanApi.
            CommonApi.RegProc<ExecuteKanbanCommandInputDto, BaseObjectViewDto, KanbanApi>(100,
                $"Kanban.{nameof(KanbanApi.ExecuteCommand)}", nameof(KanbanApi.ExecuteCommand));

            //UserProfileApi
            CommonApi.RegProc<LoginDtoInput, LoginDtoOutput, UserProfileApi>(100,
                $"UserProfile.{nameof(UserProfileApi.Login)}", nameof(UserProfileApi.Login));
            // Logout uses VoidRequestParams for both the first and second type arguments.
            CommonApi.RegProc<VoidRequestParams, VoidRequestParams, UserProfileApi>(100,
                $"UserProfile.{nameof(UserProfileApi.Logout)}", nameof(UserProfileApi.Logout));
            // The wire name "UserProfile.ChangeFilial" is a literal and differs from the handler
            // name ChangeUserFilial.
            CommonApi.RegProc<SimpleInputDto, VoidRequestParams, UserProfileApi>(100,
                "UserProfile.ChangeFilial",
                nameof(UserProfileApi.ChangeUserFilial));
            CommonApi.RegProc<UpdateLayoutItemsInput, List<LayoutItem>, UserProfileApi>(100,
                $"UserProfile.{nameof(UserProfileApi.UpdateLayoutItems)}",
                nameof(UserProfileApi.UpdateLayoutItems));

            //UsersApi
            CommonApi.RegProc<SimpleIdsInputDto, List<UserDto>, UsersApi>(100,
                $"Users.{nameof(UsersApi.GetUsers)}", nameof(UsersApi.GetUsers));

            #endregion

            //версия 500
            #region version 500

            //Методы-расширения
            CommonApi.RegProc<SimpleInputDto, V500.Dto.GetDictValuesOutputDto, ApiMethods>(500,
                nameof(ApiMethods.GetDictValues), nameof(ApiMethods.GetDictValues));
            // Version 500 names are bare method names, e.g. "GetDictValues"; GetDictionaries takes
            // VoidRequestParams and shares GetDictValues' second type argument.
            CommonApi.RegProc<VoidRequestParams, V500.Dto.GetDictValuesOutputDto, ApiMethods>(500,
                nameof(ApiMethods.GetDictionaries), nameof(ApiMethods.GetDictionaries));
            // V500.Requests.AddPaymentOperationRequest is qualified to pick the version 500
            // request type.
            CommonApi.RegProc<V500.Requests.AddPaymentOperationRequest, BaseObjectProxy, ApiMethods>(500,
                nameof(ApiMethods.AddPaymentOperation), nameof(ApiMethods.AddPaymentOperation));
            CommonApi.RegProc<SimpleInputDto, VoidRequestParams, ApiMethods>(500,
                nameof(ApiMethods.RefreshContractServerCash), nameof(ApiMethods.RefreshContractServerCash));
            CommonApi.RegProc<SimpleInputDto, VoidRequestParams, ApiMethods>(500,
                nameof(ApiMethods.RefreshClientContractsServerCache),
                nameof(ApiMethods.RefreshClientContractsServerCache));
            // "CancelOperation" is also registered under version 0 with ClientsApi; the two
            // registrations differ by version number and handler class.
            CommonApi.RegProc<SimpleInputDto, VoidRequestParams, ApiMethods>(500,
                nameof(ApiMethods.CancelOperation), nameof(ApiMethods.CancelOperation));

            #endregion

            #endregion

            #region Operations API

            // Although placed after the version 500 region, Operations and every later region
            // register with version 100; only the integer argument sets the version, not the
            // region layout.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, OperationsApi>(100,
                $"Operation.{nameof(OperationsApi.Validate)}", nameof(OperationsApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, OperationsApi>(100,
                $"Operation.{nameof(OperationsApi.CancelOperation)}",
                nameof(OperationsApi.CancelOperation));
            // PerformOperation takes its own PerformOperationInputDto, unlike the
            // ValidateObjectInputParams of the two calls above.
            CommonApi.RegProc<PerformOperationInputDto, VoidRequestParams, OperationsApi>(100,
                $"Operation.{nameof(OperationsApi.PerformOperation)}",
                nameof(OperationsApi.PerformOperation));

            // The three "OperationExchange." calls are bound to OperationExchangeApi.
            CommonApi.RegProc<ValidateObjectInputParams, SimpleOutputDto, OperationExchangeApi>(100,
                $"OperationExchange.{nameof(OperationExchangeApi.CloseOrOpen)}",
                nameof(OperationExchangeApi.CloseOrOpen));
            CommonApi.RegProc<ValidateObjectInputParams, SimpleOutputDto, OperationExchangeApi>(100,
                $"OperationExchange.{nameof(OperationExchangeApi.Reopen)}",
                nameof(OperationExchangeApi.Reopen));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, OperationExchangeApi>(100,
                $"OperationExchange.{nameof(OperationExchangeApi.Recalculate)}",
                nameof(OperationExchangeApi.Recalculate));

            #endregion

            #region Money API

            // MoneyApi here is the using alias for the V100 class; nameof on an alias yields the
            // alias name, so the string is "MoneyApi.Validate", matching the literal in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, MoneyApi>(100,
                $"{nameof(MoneyApi)}.{nameof(MoneyApi.Validate)}", nameof(MoneyApi.Validate));
            // Version 100 "MoneyApi.ApplyPromoCode" and version 0 "ApplyPromoCode" are separate
            // registrations on different classes.
            CommonApi.RegProc<ValidateObjectInputParams, ApplyPromoCodeOutputDto, MoneyApi>(100,
                $"{nameof(MoneyApi)}.{nameof(MoneyApi.ApplyPromoCode)}", nameof(MoneyApi.ApplyPromoCode));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, MoneyApi>(100,
                $"{nameof(MoneyApi)}.{nameof(MoneyApi.AddClientAccountPayment)}",
                nameof(MoneyApi.AddClientAccountPayment));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, MoneyApi>(100,
                $"{nameof(MoneyApi)}.{nameof(MoneyApi.AddClientAccountBonus)}", nameof(MoneyApi.AddClientAccountBonus));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, MoneyApi>(100,
                $"{nameof(MoneyApi)}.{nameof(MoneyApi.UpdatePayOrder)}", nameof(MoneyApi.UpdatePayOrder));

            #endregion

            #region Calculations API

            // Evaluates to "Calculation.Validate", matched literally in RegVals; SaveCalculation,
            // AddDiscount and AddFine below all have BaseObjectDto as second type argument.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, CalculationsApi>(100,
                $"Calculation.{nameof(CalculationsApi.Validate)}", nameof(CalculationsApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, CalculationsApi>(100,
                $"Calculation.{nameof(CalculationsApi.SaveCalculation)}",
                nameof(CalculationsApi.SaveCalculation));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, CalculationsApi>(100,
                $"Calculation.{nameof(CalculationsApi.RemoveCalculation)}",
                nameof(CalculationsApi.RemoveCalculation));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, CalculationsApi>(100,
                $"Calculation.{nameof(CalculationsApi.AddDiscount)}", nameof(CalculationsApi.AddDiscount));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, CalculationsApi>(100,
                $"Calculation.{nameof(CalculationsApi.AddFine)}", nameof(CalculationsApi.AddFine));

            #endregion

            #region Payments API

            // Evaluates to "Payment.Validate", matched literally in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, PaymentsApi>(100,
                $"Payment.{nameof(PaymentsApi.Validate)}", nameof(PaymentsApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, PaymentsApi>(100,
                $"Payment.{nameof(PaymentsApi.SavePayment)}", nameof(PaymentsApi.SavePayment));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, PaymentsApi>(100,
                $"Payment.{nameof(PaymentsApi.RemovePayment)}", nameof(PaymentsApi.RemovePayment));

            #endregion

            #region Access API

            // AccessApi is the using alias for the V100 class; the public name is
            // "Access.VerifyAccess".
            CommonApi.RegProc<VerifyAccessInputDto, VerifyAccessOutputDto, AccessApi>(100,
                $"Access.{nameof(AccessApi.VerifyAccess)}", nameof(AccessApi.VerifyAccess));

            #endregion

            #region VehicleFinesApi

            // Group actions are named Class.GroupAction.Method, e.g.
            // "VehicleFinesApi.GroupAction.DeleteCalculations", and use GroupActionInputDto and
            // GroupActionResult.
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, VehicleFinesApi>(100,
                $"{nameof(VehicleFinesApi)}.GroupAction.{nameof(VehicleFinesApi.DeleteCalculations)}",
                nameof(VehicleFinesApi.DeleteCalculations));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, VehicleFinesApi>(100,
                $"{nameof(VehicleFinesApi)}.GroupAction.{nameof(VehicleFinesApi.ReCreateCalculations)}",
                nameof(VehicleFinesApi.ReCreateCalculations));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, VehicleFinesApi>(100,
                $"{nameof(VehicleFinesApi)}.GroupAction.{nameof(VehicleFinesApi.Generate1CPaymentOrder)}",
                nameof(VehicleFinesApi.Generate1CPaymentOrder));

            #endregion

            #region PaymentOrdersApi

            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, PaymentOrdersApi>(100,
                $"{nameof(PaymentOrdersApi)}.{nameof(PaymentOrdersApi.Validate)}",
                nameof(PaymentOrdersApi.Validate));
            // Evaluates to "PaymentOrdersApi.GroupAction.AddPaymentOrder".
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, PaymentOrdersApi>(100,
                $"{nameof(PaymentOrdersApi)}.GroupAction.{nameof(PaymentOrdersApi.AddPaymentOrder)}",
                nameof(PaymentOrdersApi.AddPaymentOrder));

            #endregion

            #region CallAnalysisApi

            // Evaluates to "CallAnalysisApi.Validate", matched literally in RegVals; UpdateStatus
            // and ReAnalyze below are group actions.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, CallAnalysisApi>(100,
                $"{nameof(CallAnalysisApi)}.{nameof(CallAnalysisApi.Validate)}", nameof(CallAnalysisApi.Validate));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, CallAnalysisApi>(100,
                $"{nameof(CallAnalysisApi)}.GroupAction.{nameof(CallAnalysisApi.UpdateStatus)}",
                nameof(CallAnalysisApi.UpdateStatus));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, CallAnalysisApi>(100,
                $"{nameof(CallAnalysisApi)}.GroupAction.{nameof(CallAnalysisApi.ReAnalyze)}",
                nameof(CallAnalysisApi.ReAnalyze));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, CallAnalysisApi>(100,
                $"{nameof(CallAnalysisApi)}.{nameof(CallAnalysisApi.UpdateAdditionalData)}",
                nameof(CallAnalysisApi.UpdateAdditionalData));

            #endregion

            #region PaymentRequestApi

            // PaymentRequestsApi registers four group actions with identical type arguments,
            // differing only in the method name.
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, PaymentRequestsApi>(100,
                $"{nameof(PaymentRequestsApi)}.GroupAction.{nameof(PaymentRequestsApi.DeleteUnpaid)}",
                nameof(PaymentRequestsApi.DeleteUnpaid));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, PaymentRequestsApi>(100,
                $"{nameof(PaymentRequestsApi)}.GroupAction.{nameof(PaymentRequestsApi.TestBool)}",
                nameof(PaymentRequestsApi.TestBool));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, PaymentRequestsApi>(100,
                $"{nameof(PaymentRequestsApi)}.GroupAction.{nameof(PaymentRequestsApi.TestLink)}",
                nameof(PaymentRequestsApi.TestLink));
            CommonApi.RegProc<GroupActionInputDto, GroupActionResult, PaymentRequestsApi>(100,
                $"{nameof(PaymentRequestsApi)}.GroupAction.{nameof(PaymentRequestsApi.TestException)}",
                nameof(PaymentRequestsApi.TestException));

            #endregion

            #region SmsApi

            // Evaluates to "SmsApi.Validate", matched literally in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, SmsApi>(100,
                $"{nameof(SmsApi)}.{nameof(SmsApi.Validate)}", nameof(SmsApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, BaseObjectDto, SmsApi>(100,
                $"{nameof(SmsApi)}.{nameof(SmsApi.SendPersonalSms)}", nameof(SmsApi.SendPersonalSms));

            #endregion

            #region ServerApi

            // Public name "ServerApi.GetServerVars", with Dictionary<string, string> as second
            // type argument.
            CommonApi.RegProc<GetServerVarsInputDto, Dictionary<string, string>, ServerApi>(100, 
                $"{nameof(ServerApi)}.{nameof(ServerApi.GetServerVars)}", nameof(ServerApi.GetServerVars));

            #endregion

            #region MetricApi

            // Metric names are "Metric." plus the method, e.g. "Metric.GetUserGroupList"; the four
            // read calls take SimpleInputDto.
            CommonApi.RegProc<SimpleInputDto, List<MetricGroupDto>, MetricApi>(100,
                $"Metric.{nameof(MetricApi.GetUserGroupList)}", nameof(MetricApi.GetUserGroupList));
            CommonApi.RegProc<SimpleInputDto, MetricGroupDto, MetricApi>(100,
                $"Metric.{nameof(MetricApi.GetGroupData)}", nameof(MetricApi.GetGroupData));
            CommonApi.RegProc<SimpleInputDto, MetricWidgetDto, MetricApi>(100,
                $"Metric.{nameof(MetricApi.GetWidgetData)}", nameof(MetricApi.GetWidgetData));
            CommonApi.RegProc<SimpleInputDto, EditWidgetDto, MetricApi>(100,
                $"Metric.{nameof(MetricApi.GetEditWidget)}", nameof(MetricApi.GetEditWidget));
            // Evaluates to "Metric.Validate", matched literally in RegVals.
            CommonApi.RegProc<ValidateObjectInputParams, ValidationSummary, MetricApi>(100,
                $"Metric.{nameof(MetricApi.Validate)}", nameof(MetricApi.Validate));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, MetricApi>(100,
                $"Metric.{nameof(MetricApi.SaveWidget)}", nameof(MetricApi.SaveWidget));
            CommonApi.RegProc<ValidateObjectInputParams, VoidRequestParams, MetricApi>(100,
                $"Metric.{nameof(MetricApi.DeleteWidget)}", nameof(MetricApi.DeleteWidget));

            #endregion

            #region Методы из стратегии

            // Strategy-specific routes are added after all built-in ones.
            StrategyHelper.Instance.InitCustomWebApi();

            #endregion
        }

        /// <summary>
        /// Инициализация проверок данных
        /// </summary>
        public static void InitValidationProcessors()
        {
            // RegVals attaches processors to one version and method string; each string here is a
            // literal that has to equal one built in InitWebApi, such as "ContractApi.Validate" or
            // "Clients.Validate", and the processors come from the handler class's static
            // GetValidationProcessors.
            CommonApi.RegVals(100, "ContractApi.Validate", ContractApi.GetValidationProcessors());
            CommonApi.RegVals(100, "ContractMoneyApi.Validate", ContractMoneyApi.GetValidationProcessors());
            CommonApi.RegVals(100, "CallApi.Validate", CallApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Notifications.Validate", NotificationsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Requests.Validate", RequestsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "RequestsUtilsApi.Validate", RequestsUtilsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Tasks.Validate", TasksApi.GetValidationProcessors());
            // Clients100Api's processors go under "Clients.Validate", the prefix of its RegProc
            // names, not its class name.
            CommonApi.RegVals(100, "Clients.Validate", Clients100Api.GetValidationProcessors());
            CommonApi.RegVals(100, "ClientsUtils.Validate", Clients100UtilsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Operation.Validate", OperationsApi.GetValidationProcessors());
            // MoneyApi resolves through the using alias to the V100 class.
            CommonApi.RegVals(100, "MoneyApi.Validate", MoneyApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Calculation.Validate", CalculationsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Payment.Validate", PaymentsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "CallAnalysisApi.Validate", CallAnalysisApi.GetValidationProcessors());
            CommonApi.RegVals(100, "SmsApi.Validate", SmsApi.GetValidationProcessors());
            CommonApi.RegVals(100, "Metric.Validate", MetricApi.GetValidationProcessors());

            // RegVoidVals takes a version and a class's GetVoidValidationProcessors without any
            // method string; version 0 is used for ClientsApi and V0.MoneyApi, the classes
            // registered under version 0 in InitWebApi.
            CommonApi.RegVoidVals(0, ClientsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(0, V0.MoneyApi.GetVoidValidationProcessors());
            // Fully qualified, this names the same V100 MoneyApi that the alias points to.
            CommonApi.RegVoidVals(100, DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.MoneyApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, ModulesApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, LockingApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, ContractApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, CallApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, DtoObjectApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, NotificationsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, DialogsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, EventTapeApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, RecognitionApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, TasksApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, Clients100Api.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, KanbanApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, UserProfileApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, UsersApi.GetVoidValidationProcessors());
            // ApiMethods gets version 500, matching its RegProc calls.
            CommonApi.RegVoidVals(500, ApiMethods.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, OperationsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, OperationExchangeApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, CalculationsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, PaymentsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, AccessApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, VehicleFinesApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, PaymentOrdersApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, CallAnalysisApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, PaymentRequestsApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, ServerApi.GetVoidValidationProcessors());
            CommonApi.RegVoidVals(100, MetricApi.GetVoidValidationProcessors());

            // Strategy-specific processors are registered after all built-in ones.
            StrategyHelper.Instance.InitCustomValidationProcessors();
        }

        #region Errors

        /// <summary>
        /// Создать ошибку из исключения
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static CommonError CreateError(InteractionApiException exception)
        {
            // A null exception is refused with ArgumentNullException, since its fields are read
            // below.
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            // Code, InnerException and InnerMessage are used, not the exception itself, so
            // StackTrace and ExceptionMessage come from the inner exception and are empty when
            // there is none; a null InnerMessage falls back to the code's standard text.
            return CreateError(exception.Code, exception.InnerException, exception.InnerMessage);
        }

        /// <summary>
        /// Создать ошибку
        /// </summary>
        public static CommonError CreateError(ErrorCodes code, Exception exception = null, string description = null)
        {
            // Nulls become empty strings or the standard text, so a bare
            // CreateError(ErrorCodes.InvalidApiKey) gives StackTrace and ExceptionMessage "" and
            // Message "Невалидный ключ АПИ"; a non-null description replaces that text.
            var error = new CommonError
            {
                Code = code,
                Exception = exception,
                StackTrace = exception?.StackTrace ?? "",
                ExceptionMessage = exception?.Message ?? "",
                Message = description ?? GetErrorMessageForCode(code),
            };

            return error;
        }

        /// <summary>
        /// Создать ответ с ошибкой
        /// </summary>
        /// <param name="code"></param>
        /// <param name="exception"></param>
        /// <param name="description"></param>
        /// <returns></returns>
        public static CommonResponse CreateErrorResponse(ErrorCodes code, Exception exception = null, string description = null)
        {
            // Wraps a single CommonError; ApiKey, ApiVersion, Method and Duration stay unset until
            // FillResponse and SerializeResult fill them.
            return new CommonResponse
            {
                Errors = new List<CommonError> { CreateError(code, exception, description) }
            };
        }

        /// <summary>
        /// Создать ответ с ошибкой
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static CommonResponse CreateErrorResponse(InteractionApiException exception)
        {
            // Same shape as the overload above, with the error taken from the exception's Code and
            // inner details.
            return new CommonResponse
            {
                Errors = new List<CommonError> { CreateError(exception) }
            };
        }

        /// <summary>
        /// Получить имя ошибки по ее коду
        /// </summary>
        public static string GetErrorMessageForCode(ErrorCodes code)
        {
            // Supplies the fixed Russian texts used as CommonError.Message whenever no description
            // is given.
            switch (code)
            {
                case ErrorCodes.BodyReadError:
                    return "Не удалось прочитать тело запроса";
                case ErrorCodes.BodyDeserializationError:
                    return "Не удалось десериализовать объект запроса";
                case ErrorCodes.MethodParametersDesiarizationError:
                    return "Не удалось десериализовать параметры метода";
                case ErrorCodes.InvalidApiKey:
                    return "Невалидный ключ АПИ";
                case ErrorCodes.UnsupportedApiVersion:
                    return "Невалидная версия АПИ";
                case ErrorCodes.InvalidMethod:
                    return "Невалидный вызываемый метод";
                case ErrorCodes.ValidationError:
                    return "Ошибка валидации параметров запроса";
                case ErrorCodes.InvalidUserKey:
                    return "Невалидный токен пользователя";
                case ErrorCodes.ClientIdIsEmpty:
                    return "не задан идентификатор клиента";
                case ErrorCodes.ClientIdNotFound:
                    return "не существует клиента с таким идентификатором";
                case ErrorCodes.UnknownError:
                    return "Неизвестная ошибка сервера";
                // Codes without a case, such as InvalidAuthType used in GetResultStringInternal,
                // get this generic text.
                default:
                    return "Неизвестный тип ошибки";
            }
        }
        #endregion
    }
}
