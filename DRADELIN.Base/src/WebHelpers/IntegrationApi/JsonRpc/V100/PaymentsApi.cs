/*
 * Exposes saving and removing payments over JSON-RPC. SavePayment forces its operation code and
 * runs Validate, which hands the raw Vals to a fresh SavePayment processor. Only if every field
 * passed does it read the typed field values out of the summary and call the processor's Execute,
 * then reshape the returned task into a BaseObjectDto. RemovePayment needs no form and goes
 * straight to its processor after checking the id. The static lists register Payment.SavePayment
 * as a validated form and Payment.RemovePayment as an action without one.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Payments.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Modules.GroupAction;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Класс для обработки вызова модуля платежей в формате JSON-PRC
    /// </summary>
    public class PaymentsApi
    {
        /// <summary>
        ///  Метод точки входа, отвечающий за сохранение оплаты
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>BaseObjectDto</returns>
        public BaseObjectDto SavePayment(ValidateObjectInputParams parameters)
        {
            //проверяем, что пользователь авторизован
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            //Выполняем валидацию формы
            parameters.OperationCode = "Payment.SavePayment";
            // Overwriting OperationCode guarantees that Validate takes the SavePayment branch, and
            // a failed summary throws before any value is read.
            var validate = Validate(parameters);
            if (!validate.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            //объекты к которым привязан платеж
            var primaryObject = validate.Results["pnlLinkedObjectsPayment_PrimaryObject"].DeserializeValue<BaseObjectDto>();
            // Both linked objects arrive as serialized BaseObjectDto values and are deserialized
            // from the summary rather than read as plain fields.
            var secondaryObject = validate.Results["pnlLinkedObjectsPayment_SecondaryObject"].DeserializeValue<BaseObjectDto>();
            //инициализация остальных параметров
            var clientId = validate.Results["clientId"].LongValue ?? -1;
            // Optional numeric fields fall back to -1 when the validator left them null; for
            // example, an empty company drop-down reaches Execute as companyAgentId -1.
            var companyAgentId = validate.Results["ddlCompanies"].LongValue ?? -1;
            var filialId = validate.Results["ddlFilials"].LongValue ?? -1;
            var paymentCategoryId = validate.Results["ctrlCategory"].LongValue ?? -1;
            var paymentCategorySub = validate.Results["ctrlSubCat"].StringValue;
            var description = validate.Results["txtDescription"].StringValue;
            var annotation = validate.Results["txtAnnotation"].StringValue;
            // The amount uses the same -1 fallback on a double, so a missing sum reaches the
            // processor as -1.0 rather than zero.
            var sum = validate.Results["txtSumm"].DoubleValue ?? -1;
            var paySourceId = validate.Results["ddlPaySource"].LongValue ?? -1;
            // Fields read with .Value must be non-null in the summary: the payment date, the three
            // check boxes and the direction. A null in any of them throws
            // InvalidOperationException at that line.
            var paymentDate = validate.Results["dateTimePay"].DateTimeValue.Value;
            var createPartnerPayment = validate.Results["chbCreatePartnerSum"].BoolValue.Value;
            var partnerPercent = validate.Results["txtPartnerPercent"].DoubleValue ?? -1;
            var investorId = validate.Results["ddlInvestors"].LongValue ?? -1;
            var paymentRequestId = validate.Results["paymentRequestId"].LongValue ?? -1;
            var saveCategoryToClient = validate.Results["chbSaveCategoryToClient"].BoolValue.Value;
            var createPayOrder = validate.Results["chbCreatePayOrder"].BoolValue.Value;
            var workerId = validate.Results["infoWorker"].LongValue ?? -1;
            var payDirection = (DRADELIN.Base.Money.MoneyDirection)validate.Results["ddlPayDirection"].LongValue.Value;

            // Attached images are deserialized into an XImagesContainer and passed on with the
            // other values.
            var payImages = validate.Results["payImages"].DeserializeValue<DRADELIN.Images.Dom.XImagesContainer>();

            // Execute takes all these values by position, so adding or reordering a field means
            // editing this call and the processor signature together.
            var paymentTask = DRADELIN.Base.Payments.Processor.SavePayment.Execute(parameters.ObjectId, parameters.CurrentUser, primaryObject, secondaryObject, clientId, companyAgentId, filialId,
                paymentCategoryId, paymentCategorySub, description, annotation, sum, paySourceId, paymentDate, createPartnerPayment, partnerPercent, investorId,
                paymentRequestId, saveCategoryToClient, createPayOrder, workerId, payDirection, payImages);

            // Only the identity fields of the returned task are copied into the response.
            return new BaseObjectDto
            {
                BaseObjectId = paymentTask.BaseObjectId,
                BaseObjectType = paymentTask.BaseObjectType,
                BaseObjectName = paymentTask.BaseObjectName,
                BaseObjectDate = paymentTask.BaseObjectDate
            };
        }

        /// <summary>
        /// Метод точки входа, отвечающий за удаление оплаты
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>VoidRequestParams</returns>
        public VoidRequestParams RemovePayment(ValidateObjectInputParams parameters)
        {
            //проверяем, что пользователь авторизован
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Non-positive ids are refused with a ValidationError code before the processor is
            // called.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код платежа должен быть > 0");

            DRADELIN.Base.Payments.Processor.RemovePayment.Execute(parameters.ObjectId, parameters.CurrentUser);
            return new VoidRequestParams();
        }

        /// <summary>
        ///  Осуществляет валидацию входных параметров
        /// </summary>
        /// <param name="parameters">ValidateObjectInputParams</param>
        /// <returns>ValidationSummary</returns>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A null Vals is refused with ArgumentNullException, since there would be nothing to
            // hand to the validator.
            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");

            // Only Payment.SavePayment has a validator, and any other code, including null,
            // reaches NotImplementedException.
            switch (parameters.OperationCode)
            {
                case "Payment.SavePayment":
                {
                    var validator = new DRADELIN.Base.Payments.Processor.SavePayment();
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
                Tuple.Create("Payment.SavePayment", "Payment.SavePayment", typeof(DRADELIN.Base.Payments.Processor.SavePayment))
            };

        /// <summary>
        /// Возвращает идентификаторы для получения формы ввода групповых действий
        /// </summary>
        /// <returns>List of string</returns>
        public static List<string> GetVoidValidationProcessors() =>
            new List<string>
            {
                "Payment.RemovePayment"
            };
    }
}
