using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.VehicleFines.Processor;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова групповых действий модуля штрафов в формате JSON-PRC
    /// </summary>
    public class VehicleFinesApi
    {
        /// <summary>
        /// Выполняет групповое действие 'Удалить созданные начисления'
        /// </summary>
        public GroupActionResult DeleteCalculations(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.DeleteCalculations(parameters.CurrentUser, userProfile.UserModuleManager, parameters.Ids, false);
        }

        /// <summary>
        /// Выполняет групповое действие 'Пересоздать начисления'
        /// </summary>
        public GroupActionResult ReCreateCalculations(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.DeleteCalculations(parameters.CurrentUser, userProfile.UserModuleManager, parameters.Ids, true);
        }

        /// <summary>
        /// Выполняет групповое действие 'Выгрузить платежные поручения в 1С'; групповая операция
        /// записывается на текущий филиал пользователя и платежную компанию модуля штрафов
        /// </summary>
        public GroupActionResult Generate1CPaymentOrder(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.Generate1CPaymentOrder(parameters.CurrentUser, userProfile.CurrentFilial,
                VehicleFinesConfig.Instance.PaymentOrdersCompanyId, parameters.Ids);
        }

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода групповых действий
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "VehicleFinesApi.GroupAction.DeleteCalculations",
                "VehicleFinesApi.GroupAction.ReCreateCalculations",
                "VehicleFinesApi.GroupAction.Generate1CPaymentOrder"
            };
    }
}
