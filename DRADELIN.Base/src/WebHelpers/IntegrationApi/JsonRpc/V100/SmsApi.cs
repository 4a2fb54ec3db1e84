/*
 * Sends a single personal message through JSON-RPC. SendPersonalSms forces its operation code and
 * validates the form via a fresh SendPersonalSms processor. Only on TotalOk does it read the
 * recipient, the linked ids and the text from the summary, then pass them on with the user's
 * current filial from the profile. The created message comes back as a BaseObjectDto typed SMS.
 * GetValidationProcessors registers the form code with that processor type.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Smses.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля SMS в формате JSON-PRC
    /// </summary>
    public class SmsApi
    {
        /// <summary>
        /// Отправляет одиночное смс
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>BaseObjectDto</returns>
        public BaseObjectDto SendPersonalSms(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The caller's operation code is replaced so that Validate always takes the
            // SendPersonalSms branch.
            parameters.OperationCode = "SmsApi.SendPersonalSms";
            var validate = this.Validate(parameters);
            if (!validate.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The profile is loaded only after validation passes and supplies the current filial
            // that Execute receives as its second argument.
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // The client, contract and request ids are read with .Value, so each must be non-null
            // in the summary or InvalidOperationException is thrown, while the text fields may be
            // null.
            var clientId = validate.Results["ClientId"].LongValue.Value;
            var contractId = validate.Results["ContractId"].LongValue.Value;
            var requestId = validate.Results["RequestId"].LongValue.Value;
            var sendToWhatsApp = validate.Results["chbSendToWhatsApp"].BoolValue.Value;
            var channel = validate.Results["ddlChannel"].StringValue;
            var body = validate.Results["txtSmsText"].StringValue;
            var phone = validate.Results["Phone"].StringValue;
            var fio = validate.Results["Fio"].StringValue;

            // Execute takes fio before phone, although phone is read first above, so keep that
            // order when editing the call.
            var result = DRADELIN.Base.Smses.Processor.SendPersonalSms.Execute(parameters.CurrentUser, userProfile.CurrentFilial, clientId, contractId, requestId, sendToWhatsApp, channel, body, fio, phone);

            // The object type is fixed to SMS, while the id, name and date come from the created
            // message.
            return new BaseObjectDto
            {
                BaseObjectId = result.Id,
                BaseObjectType = BaseObjectTypes.SMS,
                BaseObjectName = result.BaseObjectName,
                BaseObjectDate = result.BaseObjectDate
            };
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

            // Only the SendPersonalSms code has a validator, and any other code, null included,
            // ends in NotImplementedException.
            switch (parameters.OperationCode)
            {
                case "SmsApi.SendPersonalSms":
                {
                    var validator = new DRADELIN.Base.Smses.Processor.SendPersonalSms();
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
                Tuple.Create("SmsApi.SendPersonalSms", "SmsApi.SendPersonalSms", typeof(DRADELIN.Base.Smses.Processor.SendPersonalSms))
            };
    }
}
