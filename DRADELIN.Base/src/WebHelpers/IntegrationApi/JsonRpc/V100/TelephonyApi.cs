/*
 * Answers a telephony lookup for an internal line. The caller must be signed in and must pass the
 * line code in StringParamValue, and the call then returns a newly constructed BaseObjectDto.
 */
using System;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля телефонии в формате JSON-PRC
    /// </summary>
    public class TelephonyApi
    {
        /// <summary>
        /// Возвращает просмотр карточки последнего звонка, связанного с вн. номером
        /// </summary>
        /// <param name="parameters">SimpleInputDto</param>
        /// <returns>BaseObjectDto</returns>
        public BaseObjectDto GetPhoneCallsForInternalNumber(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Both null and empty strings are rejected with the same message.
            if (string.IsNullOrEmpty(parameters.StringParamValue))
                throw new Exception("не задан код внутренней линии, ожидался в параметре StringParamValue");

            return new BaseObjectDto();
        }
    }
}
