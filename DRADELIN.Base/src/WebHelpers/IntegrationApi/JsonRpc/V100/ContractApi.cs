/*
 * Exposes contract operations to JSON-RPC callers: every method first rejects a missing
 * CurrentUser and a non-positive ObjectId. GenerateQrLink and UpdateAdditionalData then set
 * OperationCode and pass through Validate, which picks a processor by that code and runs its
 * validation. Only when the summary's TotalOk is true do they run the matching processor's static
 * Execute, handing it the validation Results. GenerateInternalCode skips validation entirely. The
 * two static lists publish operation codes and processor types, and the codes match the switch in
 * Validate.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Contracts.Processor;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// реализация работы процессоров для договоров
    /// все публичные методы должны принимать на вход параметры которые ПЕРВЫМ аргументом называются parameters
    /// </summary>
    public class ContractApi
    {
        /// <summary>
        /// сгенерировать внутренний код договора
        /// </summary>
        public SimpleOutputDto GenerateInternalCode(ValidateObjectInputParams parameters)
        {
            // The caller's identity is checked before any argument, so an anonymous call with a
            // bad id fails as unauthorized, not as a validation error.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // проверяем тип объекта
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // No validation run happens here, unlike the other two operations: the id goes
            // straight to InnerCodeFactory and the returned string is wrapped in StringParamValue.
            var code = InnerCodeFactory.GenerateInternalCode(parameters.ObjectId);
            return new SimpleOutputDto() { StringParamValue = code };
        }
        /// <summary>
        /// получить ссылку сгенерированного QR-кода для файлов договора
        /// </summary>
        public SimpleOutputDto GenerateQrLink(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // проверяем тип объекта
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // валидируем объект договора перед запуском процессора
            parameters.OperationCode = "ContractApi.GenerateQrLink";
            // Validate dispatches on the OperationCode set just above, overwriting whatever the
            // caller sent. It also checks CurrentUser again and throws ArgumentNullException when
            // Vals is null, so callers must supply Vals even though this method never reads them.
            var valSumary = Validate(parameters);
            // A failed validation raises a plain Exception, not an InteractionApiException with an
            // error code, and the processor never runs.
            if (!valSumary.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // The processor receives the validation Results along with the id, so validation must
            // happen first and in this order.
            string qrLink = global::DRADELIN.Base.Contracts.Processor.GenerateQrLink.Execute(parameters.ObjectId, valSumary.Results);
            var resultDto = new SimpleOutputDto
            {
                StringParamValue = qrLink
            };

            return resultDto;
        }

        /// <summary>
        /// Частный случай процессоров На вход идет id базового объекта результат кладется обратно в базовый объект
        /// метод возвращает запрос на перезагрузку страницы или объекта
        /// </summary>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // проверяем тип объекта
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код договора должен быть > 0");
            }

            // валидируем объект договора перед запуском процессора
            parameters.OperationCode = "ContractApi.UpdateAdditionalData";
            var valSumary = Validate(parameters);
            if (!valSumary.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // Execute returns the updated contract object, which is needed only for the optional
            // cache sync below.
            var contract = global::DRADELIN.Base.Contracts.Processor.UpdateAdditionalData.Execute(parameters.ObjectId, valSumary.Results);
            // изменения надо проапдейтить сразу через кэш базового объекта по договорам
            if (Security.Config.OptimizeListQuery == "1")
            {
                // The sync runs only when OptimizeListQuery is exactly the string "1". Any other
                // value, including null, skips it.
                StrategyHelper.Instance.SyncItemToGlobalContractsCache(contract);
            }

            // The empty result tells the caller to reload the page or object rather than carrying
            // data.
            return new VoidRequestParams();
        }

        /// <summary>
        /// валидация объекта
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Checked before the switch because both branches use Vals.
            if (parameters.Vals == null)
            {
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");
            }
            switch (parameters.OperationCode)
            {
                case "ContractApi.UpdateAdditionalData":
                    // This writes into the caller's own Vals, storing the id as text (ObjectId 42
                    // becomes "42") so the processor's validation can read it. The GenerateQrLink
                    // branch gets no such entry.
                    parameters.Vals.Add("ObjectId", parameters.ObjectId.ToString());
                    return new UpdateAdditionalData().Validate(parameters.OperationCode, parameters.Vals);
                case "ContractApi.GenerateQrLink":
                    return new GenerateQrLink().Validate(parameters.OperationCode, parameters.Vals);
                default:
                    // Any code not listed, including a null OperationCode, lands here because a
                    // switch on a null string falls to default.
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }
        /// <summary>
        /// GetValidationProcessors - возвращает список процессоров Название процессора, название метода, тип объекта
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            // The first two items of each tuple are the same operation code, and the third is the
            // processor type Validate instantiates for it.
            return new List<Tuple<string, string, Type>>
            {
                Tuple.Create("ContractApi.UpdateAdditionalData", "ContractApi.UpdateAdditionalData", typeof(UpdateAdditionalData)),
                Tuple.Create("ContractApi.GenerateQrLink", "ContractApi.GenerateQrLink", typeof(GenerateQrLink))
            };
        }

        /// <summary>
        /// GetVoidValidationProcessors - список процессоров которые нужно выполнить без сохранения результата
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // Only GenerateInternalCode is listed here, which matches it being the one contract
            // operation that never goes through Validate.
            return new List<string>
            {
                "ContractApi.GenerateInternalCode"
            };
        }
    }
}
