/*
 * Exposes call-analysis operations to the JSON-RPC layer: two group actions and an update of
 * evaluation fields. The group actions pass the selected ids to GroupActions together with the
 * caller's module manager. UpdateAdditionalData sets its own OperationCode and calls Validate,
 * which picks the validator by that code and hands it the raw Vals. The typed values are read and
 * passed to the processor only when the returned ValidationSummary passes in full. The two static
 * lists tell the form layer which operation codes have a validation form and which are group
 * actions without one.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.CallAnalysis.Processor;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля анализа телефонных вызовов телефонии в формате JSON-PRC
    /// </summary>
    public class CallAnalysisApi
    {
        /// <summary>
        /// Выполняет групповое действие 'Обновить статус'
        /// </summary>
        public GroupActionResult UpdateStatus(GroupActionInputDto parameters)
        {
            // Every entry point rejects a missing user before any profile lookup, so the later
            // calls can dereference CurrentUser without checking it again.
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The user's profile supplies the UserModuleManager that GroupActions receives
            // alongside the user and the selected ids.
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.UpdateStatus(parameters.CurrentUser, userProfile.UserModuleManager, parameters.Ids);
        }

        /// <summary>
        /// Выполняет групповое действие 'Отправить на повторную обработку'
        /// </summary>
        public GroupActionResult ReAnalyze(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.ReAnalyze(parameters.CurrentUser, userProfile.UserModuleManager, parameters.Ids);
        }

        /// <summary>
        /// Обновляет дополнительные данные
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>VoidRequestParams</returns>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Zero and negative ids are refused with a ValidationError code before any validation
            // runs, so the processor only ever sees a positive analysis id.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код анализа должен быть > 0");

            // The incoming OperationCode is overwritten so that Validate takes the
            // UpdateAdditionalData branch no matter what the client sent.
            parameters.OperationCode = "CallAnalysisApi.UpdateAdditionalData";
            var validationResult = Validate(parameters);
            // Any failed field makes the whole call throw, so the typed values below are read only
            // from a summary whose TotalOk is true.
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            //Инициализация параметров
            var estimationManager = (DRADELIN.Base.CallAnalysis.Estimation.EstimationManager?)validationResult.Results["ddlEstimationManager"].LongValue;
            var estimationCommentManager = validationResult.Results["txtManagerComment"].StringValue;
            // Each nullable long is cast to a nullable enum, so a null stays null and reaches the
            // processor as no estimation rather than as the enum's zero value.
            var estimationRop = (DRADELIN.Base.CallAnalysis.Estimation.EstimationRop?)validationResult.Results["ddlEstimationRop"].LongValue;
            var estimationCommentRop = validationResult.Results["txtRopComment"].StringValue;

            //выполняем обновление доп. параметров
            DRADELIN.Base.CallAnalysis.Processor.UpdateAdditionalData.Execute(parameters.ObjectId, parameters.CurrentUser, estimationManager, estimationCommentManager, estimationRop, estimationCommentRop);

            // An empty VoidRequestParams signals success, and failures surface only as exceptions.
            return new VoidRequestParams();
        }

        /// <summary>
        /// Осуществляет валидацию входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>ValidationSummary</returns>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");

            // The operation code picks the validator: each supported code creates a fresh
            // processor instance and passes it the same code plus the untouched Vals.
            switch (parameters.OperationCode)
            {
                case "CallAnalysisApi.UpdateAdditionalData":
                {
                    var validator = new DRADELIN.Base.CallAnalysis.Processor.UpdateAdditionalData();
                    return validator.Validate(parameters.OperationCode, parameters.Vals);
                }
                default:
                    // Any other code, including a null or empty one, ends here with
                    // NotImplementedException.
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
                Tuple.Create("CallAnalysisApi.UpdateAdditionalData", "CallAnalysisApi.UpdateAdditionalData", typeof(DRADELIN.Base.CallAnalysis.Processor.UpdateAdditionalData))
            };

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода групповых действий
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "CallAnalysisApi.GroupAction.UpdateStatus",
                "CallAnalysisApi.GroupAction.ReAnalyze"
            };
    }
}
