using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.PaymentOrders.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля платежных поручений в формате JSON-PRC
    /// </summary>
    public class PaymentOrdersApi
    {
        /// <summary>
        /// Выполняет групповое действие 'Отправить платежные поручения' по выбранным штрафам
        /// </summary>
        public GroupActionResult AddPaymentOrder(GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            return AddPaymentOrderForVehicleFines.Execute(parameters.CurrentUser, parameters.Ids);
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

            switch (parameters.OperationCode)
            {
                case "PaymentOrdersApi.AddPaymentOrder":
                {
                    var validator = new AddPaymentOrderForVehicleFines();
                    return validator.Validate(parameters.OperationCode, parameters.Vals);
                }
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// Возвращает идентификаторы методов, которым не нужна форма ввода валидации
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "PaymentOrdersApi.Validate",
                "PaymentOrdersApi.GroupAction.AddPaymentOrder"
            };
    }
}
