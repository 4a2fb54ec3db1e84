/*
 * Serves payment-request group actions over JSON-RPC. The real deletion hands the selected ids and
 * the caller's module manager to GroupActions. Three test actions each produce one kind of
 * GroupActionResult: a boolean, a link, or a thrown error. Every action rejects a null Ids list
 * with a plain exception, and GetVoidValidationProcessors publishes the four action codes so the
 * form layer knows they run without a validation form.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.PaymentRequests.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля заявок на оплату в формате JSON-PRC
    /// </summary>
    public class PaymentRequestsApi
    {
        /// <summary>
        /// Удаляет неоплаченные документы из списка кодов запросов
        /// </summary>
        /// <param name="parameters">GroupActionInputDto</param>
        /// <returns>GroupActionResult</returns>
        public GroupActionResult DeleteUnpaid(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A null list is refused outright, while an empty list still reaches GroupActions.
            if (parameters.Ids == null)
                throw new Exception("Необходимо передать значение не как null");

            // The user's profile supplies the UserModuleManager that GroupActions needs together
            // with the user and the ids.
            var userProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.DeleteUnpaid(parameters.CurrentUser, userProfile.UserModuleManager, parameters.Ids);
        }
        /// <summary>
        /// Тестовое групповое действие, возвращающее логическое значение
        /// </summary>
        /// <param name="parameters">GroupActionInputDto</param>
        /// <returns>GroupActionResult</returns>
        public GroupActionResult TestBool(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Ids == null)
                throw new Exception("Необходимо передать значение не как null");

            var result = new GroupActionResult { ResultDialogTitle = "Тестовый bool" };

            // The flag is true only for more than three ids. Four selected ids give true, and
            // three or fewer, including none, give false; the description text matches the branch
            // taken.
            if (parameters.Ids.Count > 3)
            {
                result.ResultDescription = "Заявок выбрано больше трех";
                result.BoolValue = true;
            }
            else
            {
                result.ResultDescription = "Заявок выбрано меньше или равно трем";
                result.BoolValue = false;
            }

            return result;
        }
        /// <summary>
        /// Тестовое групповое действие, возвращающее ссылку
        /// </summary>
        /// <param name="parameters">GroupActionInputDto</param>
        /// <returns>GroupActionResult</returns>
        public GroupActionResult TestLink(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Ids == null)
                throw new Exception("Необходимо передать значение не как null");

            // Only LinkValue is set, so the title, description and boolean keep their defaults.
            return new GroupActionResult { LinkValue = "https://upload.wikimedia.org/wikipedia/commons/4/42/Blue_sky%2C_white-gray_clouds.JPG" };
        }
        /// <summary>
        /// Тестовое групповое действие, выбрасывающее исключение
        /// </summary>
        /// <param name="parameters">GroupActionInputDto</param>
        /// <returns>GroupActionResult</returns>
        public GroupActionResult TestException(GroupActionInputDto parameters)
        {
            // The Ids check runs first, so a null list reports the null-value message instead of
            // the test error.
            if (parameters.Ids == null)
                throw new Exception("Необходимо передать значение не как null");

            // This line is reached for every non-null list, so this action always ends in an
            // exception.
            throw new Exception("тестовая ошибка");
        }

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода групповых действий
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "PaymentRequestsApi.GroupAction.DeleteUnpaid",
                "PaymentRequestsApi.GroupAction.TestBool",
                "PaymentRequestsApi.GroupAction.TestLink",
                "PaymentRequestsApi.GroupAction.TestException"
            };
    }
}
