/*
 * Exposes helper operations for requests and their field-group steps over JSON-RPC. These cover
 * validating steps, building the steps for a request type, merging request data into a client, and
 * refreshing a request's current steps. Each public method stamps its own operation code, runs
 * Validate and stops unless TotalOk, then reads typed values from the summary and delegates to
 * RequestUtilsOperations or MergeUtils. Validate routes all four codes to one
 * RequestUtilsOperations validator and first adds the request ObjectId to Vals, so the validator
 * sees it as a field. The static list registers the four codes as validated forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова утилитных функций для модуля заявок на поиск и устранение в формате JSON-PRC
    /// </summary>
    public class RequestsUtilsApi
    {
        /// <summary>
        /// Осуществляет валидацию шагов
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>ValidateStepsOutputDto</returns>
        public ValidateStepsOutputDto ValidateSteps(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The operation code is forced so that Validate accepts the call, and the validator
            // also receives this call's ObjectId through Vals.
            parameters.OperationCode = "RequestsUtilsApi.ValidateSteps";
            var validation = this.Validate(parameters);    

            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The flag and the working state are read with .Value, so a null in either throws
            // InvalidOperationException, and the working state id is cast directly to
            // RequestWorkingState.
            var validateFirstStep = validation.Results["validateFirstStep"].BoolValue.Value;
            var steps = validation.Results["stepsPanel_Groups"].DeserializeValue<List<LANBEREX.Fields.FieldGroupDTO>>();
            var workingState = (RequestWorkingState)validation.Results["ddlWorkingState"].LongValue.Value;

            return RequestUtilsOperations.ValidateSteps(validateFirstStep, steps, workingState);
        }

        /// <summary>
        /// Осуществляет получения данных для доступных типов заявок
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>List of BD.Fields.FieldGroupDTO</returns>
        public List<LANBEREX.Fields.FieldGroupDTO> GetSteps(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            parameters.OperationCode = "RequestsUtilsApi.GetSteps";
            var validation = this.Validate(parameters);

            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");
            
            // The request type is mandatory here, while a missing client becomes -1; the current
            // step groups from the panel are passed along with both.
            var requestTypeId = validation.Results["ddlRequestType"].LongValue.Value;
            var clientId = validation.Results["infoClient_Client"].LongValue ?? -1;
            var steps = validation.Results["stepsPanel_Groups"].DeserializeValue<List<LANBEREX.Fields.FieldGroupDTO>>();
            
            return RequestUtilsOperations.GetSteps(parameters.CurrentUser, requestTypeId, clientId, steps);
        }

        /// <summary>
        /// Осуществляет слияние заявок в заявку по анкетным данным клиента
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>Dictionary of string, DRADELIN.Base.MergeUtils.MergeItemDto</returns>
        public Dictionary<string, DRADELIN.Base.MergeUtils.MergeItemDto> MergeToClient(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "RequestsUtilsApi.MergeToClient";
            var validation = this.Validate(parameters);

            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // This is the reverse of GetSteps: the request type may be missing and becomes -1,
            // while the client id must be present or .Value throws.
            var requestTypeId = validation.Results["ddlRequestType"].LongValue ?? -1;
            var clientId = validation.Results["infoClient_Client"].LongValue.Value;
            
            var clientName = validation.Results["infoClient_ClientName"].StringValue;
            // Contact persons with their phones and the current step groups are deserialized from
            // serialized field values before the merge.
            var phones = validation.Results["ctrlPhones_ContactPersons"].DeserializeValue<List<ContactPersonDto>>();
            var steps = validation.Results["stepsPanel_Groups"].DeserializeValue<List<LANBEREX.Fields.FieldGroupDTO>>();

            var result = DRADELIN.Base.Requests.Processor.MergeUtils.MergeToClient(parameters.CurrentUser, parameters.ObjectId, requestTypeId,
                clientId, clientName, phones, steps);

            // Each merge item is converted with ToDto under the same key, and a null merge result
            // is returned as null rather than as an empty dictionary.
            return result?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToDto());
        }
        /// <summary>
        /// Обновляет текущие шаги заявки по коду её типа
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>List of BD.Fields.FieldGroupDTO</returns>
        public List<LANBEREX.Fields.FieldGroupDTO> UpdateCurrentSteps(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Only this method works on an existing request, so only it refuses a non-positive
            // ObjectId.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код заявки должен быть > 0");

            parameters.OperationCode = "RequestsUtilsApi.UpdateCurrentSteps";
            var validation = this.Validate(parameters);

            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var requestTypeId = validation.Results["ddlRequestType"].LongValue.Value;

            // The request id from ObjectId and the submitted request type go to
            // UpdateCurrentSteps, whose result is returned unchanged.
            return RequestUtilsOperations.UpdateCurrentSteps(parameters.ObjectId, requestTypeId);
        }

        /// <summary>
        /// Осуществляет валидацию входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>ValidationSummary</returns>
        public DRADELIN.Validator.Validation.ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Unlike the other Validate methods here, a null Vals raises a plain Exception rather
            // than ArgumentNullException.
            if (parameters.Vals == null)
                throw new Exception("Параметр Vals не задан или равен NULL");

            // All four codes share one validator type, and the code is passed on with Vals so the
            // processor receives which form it is checking.
            switch (parameters.OperationCode)
            {
                case "RequestsUtilsApi.ValidateSteps":
                case "RequestsUtilsApi.GetSteps":
                case "RequestsUtilsApi.MergeToClient":
                case "RequestsUtilsApi.UpdateCurrentSteps":
                    {
                        // ObjectId is added to Vals as text, so 42 becomes "42", letting the
                        // validator use the request id as if it were a form field; this mutates
                        // the caller's Vals.
                        parameters.Vals.Add("ObjectId", parameters.ObjectId.ToString());
                        var validator = new DRADELIN.Base.Requests.Processor.RequestUtilsOperations();
                        return validator.Validate(parameters.OperationCode, parameters.Vals);
                    }
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода валидации
        /// </summary>
        /// <returns>List of tuple (Form code, Validation Processor, Type of processor)</returns>
        public static List<Tuple<string, string, Type>> GetValidationProcessors() =>
            new List<Tuple<string, string, Type>>
            {
                Tuple.Create("RequestsUtilsApi.ValidateSteps", "RequestsUtilsApi.ValidateSteps", typeof(DRADELIN.Base.Requests.Processor.RequestUtilsOperations)),
                Tuple.Create("RequestsUtilsApi.GetSteps", "RequestsUtilsApi.GetSteps", typeof(DRADELIN.Base.Requests.Processor.RequestUtilsOperations)),
                Tuple.Create("RequestsUtilsApi.MergeToClient", "RequestsUtilsApi.MergeToClient", typeof(DRADELIN.Base.Requests.Processor.RequestUtilsOperations)),
                Tuple.Create("RequestsUtilsApi.UpdateCurrentSteps", "RequestsUtilsApi.UpdateCurrentSteps", typeof(DRADELIN.Base.Requests.Processor.RequestUtilsOperations)),
            };
    }
}
