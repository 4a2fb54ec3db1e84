/*
 * Recognizes a free-text full name or address through the DaData service for an authorized user.
 * GetFio calls the service client and builds a Fio in four grammatical cases, then grades the
 * result by the response's quality code. GetAddress sends an address-cleaning request through the
 * static Api and keeps the result only if it is an Address. Both methods run the service call
 * under ExceptionsEater, log a captured exception to the error log and rethrow it, and return an
 * empty object for null or empty input. GetVoidValidationProcessors names both methods as
 * validators that return only errors.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DRADELIN.Base.Common.Utils.Exceptions;
    using DRADELIN.Base.DaData;
    using static DRADELIN.Base.DaData.Service;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Services.DaData;

    /// <summary>
    /// API распознавания фио адреса
    /// </summary>
    public class RecognitionApi
    {
        /// <summary>
        /// Распознает зашедшую строку через DaData и отдает класс с 4-мя падежами.
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        /// <returns>ФИО</returns>
        public DRADELIN.Base.Classes.Fio GetFio(SimpleInputDto parameters)
        {
            // валидация прав доступа
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Stays null until the service call succeeds. It is replaced by an empty Fio when the
            // input string is null or empty.
            DRADELIN.Base.Classes.Fio resFio = null;

            IService dadataService = ServiceFactory.CreateService();
            string fio = parameters.StringParamValue;

            if (!string.IsNullOrEmpty(fio))
            {
                DRADELIN.Base.DaData.Fio response = null;
                Exception checkException = null;
                // Exceptions raised in the lambda, including the one thrown for a null response,
                // come back through checkException, which is checked right after the call.
                ExceptionsEater.TryCallDefault(() =>
                {
                    string err = null;
                    response = dadataService.MakeFioRequest(fio, out err);
                    if (response == null)
                    {
                        // The error text from the service is used when present; otherwise a fixed
                        // "no response from server" message is used.
                        throw new Exception("Произошла ошибка при обращении к сервису DaData: " + (string.IsNullOrEmpty(err) ? "Нет ответа от сервера" : err));
                    }

                    resFio = DRADELIN.Base.Classes.Fio.CreateFromDaData(response);
                }, out checkException);

                if (checkException != null)
                {
                    // зафиксируем ошибку в логах
                    UserLogManager.Instance.AddErrorLog("Dadata", checkException);
                    // The exception is logged under the "Dadata" source first, then rethrown, so
                    // the caller receives the captured exception itself.
                    throw checkException;
                }

                // код качества. Только 0 или 1 мы будем принимать
                switch (response.Qc)
                {
                    case "0":
                        // For code "0", any one of the four case forms being empty marks the
                        // recognition as Fail.
                        if (string.IsNullOrEmpty(resFio.Result) ||
                            string.IsNullOrEmpty(resFio.ResultGenitive) ||
                            string.IsNullOrEmpty(resFio.ResultAblative) ||
                            string.IsNullOrEmpty(resFio.ResultDative))
                        {
                            resFio.RecognitionResult = RecognitionResult.Fail;
                        }

                        break;
                    case "1":
                        // For code "1", the input and the returned Result are split on spaces and
                        // trimmed, then compared word by word, ignoring case under the current
                        // culture. "ivanov ivan" matches "Ivanov Ivan". "Ivanov I" against "Ivanov
                        // Ivan Petrovich" differs in word count, so Success is never set.
                        var inSplitRes = (from w in fio.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) select w.Trim()).ToList();
                        // A null Result is treated as an empty string, giving zero words. That can
                        // only equal the input's count when the input has no words.
                        var outSplitRes = (from w in (resFio.Result ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) select w.Trim()).ToList();
                        if (inSplitRes.Count == outSplitRes.Count)
                        {
                            var resSucc = true;
                            for (int i = 0; i < inSplitRes.Count; i++)
                            {
                                if (String.Compare(inSplitRes[i], outSplitRes[i], StringComparison.CurrentCultureIgnoreCase) != 0)
                                {
                                    resSucc = false;
                                    break;
                                }
                            }

                            // Success also requires the genitive, ablative and dative forms. When
                            // any check fails, nothing is assigned here, so the earlier value
                            // stays.
                            if (resSucc &&
                                !string.IsNullOrEmpty(resFio.ResultGenitive) &&
                                !string.IsNullOrEmpty(resFio.ResultAblative) &&
                                !string.IsNullOrEmpty(resFio.ResultDative))
                            {
                                resFio.RecognitionResult = RecognitionResult.Success;
                            }
                        }

                        break;
                }
            }
            else
            {
                // Empty input returns a blank Fio without any call to the service.
                resFio = new DRADELIN.Base.Classes.Fio();
            }

            return resFio;
        }

        /// <summary>
        /// Распознает зашедшую строку через DaData и отдает класс с полями адреса
        /// </summary>
        /// <param name="parameters">Параметры запроса</param>
        /// <returns>Адрес</returns>
        public DRADELIN.Base.Classes.Address GetAddress(SimpleInputDto parameters)
        {
            // валидация прав доступа
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            DRADELIN.Base.Classes.Address resAddress = null;

            var dadataService = ServiceFactory.CreateService();
            string address = parameters.StringParamValue;
            if (!string.IsNullOrEmpty(address))
            {
                Exception checkException = null;
                ExceptionsEater.TryCallDefault(() =>
                {
                    var err = "";
                    // The raw string is sent as a CleanAdderss request with Address as the
                    // expected result type. err receives the service's error text.
                    var resObject = Api.ExecuteSingleRequest(address,
                        Api.OperationTypes.CleanAdderss,
                        typeof(DRADELIN.Base.Classes.Address),
                        out err);

                    if (resObject == null)
                    {
                        throw new Exception("Произошла ошибка при обращении к сервису Dadata: " +
                            (string.IsNullOrEmpty(err) ? "Нет ответа от серевра" : err));
                    }

                    // If the service returns an object of another type, resAddress stays null and
                    // the method returns null without raising an error.
                    if (resObject is DRADELIN.Base.Classes.Address)
                    {
                        resAddress = resObject as DRADELIN.Base.Classes.Address;
                        // This flag is set only on addresses that come from the service, never on
                        // the empty Address returned for empty input.
                        resAddress.NeedSerializeIgnoredAttributes = true;
                    }
                }, out checkException);

                if (checkException != null)
                {
                    // зафиксируем ошибку в логах
                    UserLogManager.Instance.AddErrorLog("DaData", checkException);
                    // Logged under the "DaData" source, then rethrown exactly as in GetFio.
                    throw checkException;
                }
            }
            else
            {
                // Empty input returns a blank Address without calling the service.
                resAddress = new DRADELIN.Base.Classes.Address();
            }

            return resAddress;
        }

        /// <summary>
        /// Возвращает ссылки на обработчики-валидаторы, что не возвращают другие значения кроме ошибок
        /// </summary>
        /// <returns>Ссылки на обработчики-валидаторы</returns>
        public static List<string> GetVoidValidationProcessors()
        {
            // Names both recognition methods as validators that report only errors.
            return new List<string>()
            {
                "RecognitionApi.GetFio",
                "RecognitionApi.GetAddress"
            };
        }
    }
}
