/*
 * Handles client money operations for the integration API: applying a promo code, topping up a
 * client account, granting a bonus and editing a payment order document. Except for
 * ApplyPromoCode, each method checks the caller and ObjectId, tags the input with an operation
 * code and runs Validate to reach the matching processor's validator. It then reads typed values
 * from the results and calls that processor's Execute. ApplyPromoCode skips validation and reads
 * raw Vals, which is why it is listed in GetVoidValidationProcessors rather than
 * GetValidationProcessors.
 */
using System;
using System.Collections.Generic;

using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Money;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class MoneyApi
    {
        /// <summary>
        ///     Активировать промокод
        /// </summary>
        public ApplyPromoCodeOutputDto ApplyPromoCode(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // ObjectId here is the client id the promo code is applied to.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код клиента должен быть > 0", null);

            string promoString = "";
            // A missing or empty promoString is the only input rejected here; filialId and
            // companyId are optional keys parsed with GetLong.
            if (!parameters.Vals.TryGetValue("promoString", out promoString) || string.IsNullOrEmpty(promoString))
                throw new InteractionApiException(ErrorCodes.ValidationError, "не передана строка промокода", null);

            string filialIdStr = "";
            parameters.Vals.TryGetValue("filialId", out filialIdStr);
            long filialId = filialIdStr.GetLong();

            string companyIdStr = "";
            parameters.Vals.TryGetValue("companyId", out companyIdStr);
            long companyId = companyIdStr.GetLong();

            string promoError;
            // Activation problems come back through promoError and are returned in the DTO rather
            // than thrown.
            Money.Processor.ActivatePromoCode.Execute(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, promoString, parameters.ObjectId, filialId, companyId, out promoError);

            return new ApplyPromoCodeOutputDto
            {
                PromoError = promoError,
            };
        }

        /// <summary>
        ///     Пополнение лицевого счета
        /// </summary>
        public VoidRequestParams AddClientAccountPayment(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код клиента должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "MoneyApi.AddClientAccountPayment";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // vals maps field names to the typed values produced by the AddClientAccountPayment
            // validator.
            Dictionary<string, FieldValidResult> vals = validation.Results;

            // Берем атрибуты из словаря.
            Filial filial = Filials.Config.FilialsBuffer[vals["ddlFilials"].LongValue.Value];
            // Branch, company and source are taken from in-memory buffers keyed by the selected
            // ids, not read through a transaction.
            Company company = Companies.Config.CompaniesBuffer[vals["ddlCompanies"].LongValue.Value];
            SourceObject source = SourcesManager.SourcesBuffer[vals["ddlPaySources"].LongValue.Value];
            // infoContract is optional: when its LongValue is null, no contract is loaded and null
            // is passed on; the load itself runs before the transaction opens.
            BaseDogovor contract = vals["infoContract"].LongValue != null ? new ContractItemsFactory().GetById(vals["infoContract"].LongValue.Value) : null;
            // The sum is read as a whole number (long), not as a double as in ContractMoneyApi.
            long sum = vals["txtSum"].LongValue.Value;
            string comment = vals["txtComment"].StringValue;

            // Выполняем операцию пополнения
            TransactionHelper.InTransaction(t =>
            {
                // Only the processor call runs inside the transaction; all the lookups above
                // happen before it opens.
                Money.Processor.AddClientAccountPayment.Execute(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, parameters.ObjectId, "",
                    filial, company, source, sum, contract, comment, false, t);
            });

            return new VoidRequestParams();
        }

        /// <summary>
        ///     Начислить бонус
        /// </summary>
        public VoidRequestParams AddClientAccountBonus(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код клиента должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "MoneyApi.AddClientAccountBonus";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            Dictionary<string, FieldValidResult> vals = validation.Results;

            // Берем атрибуты из словаря.
            long sum = vals["txtBonusSum"].LongValue.Value;
            // With no date entered, beforeDate falls back to DateTime2.MinSystemDate.
            DateTime beforeDate = vals["dateBonusBeforeDate"].DateTimeValue != null ? vals["dateBonusBeforeDate"].DateTimeValue.Value : OBBELOR.Libs.DateTime2.MinSystemDate;
            // Branch and company are passed on as raw ids here, unlike AddClientAccountPayment,
            // which resolves them from buffers.
            long filialId = vals["ddlBonusFilials"].LongValue.Value;
            long companyId = vals["ddlBonusCompanies"].LongValue.Value;
            string comment = vals["txtBonusDescription"].StringValue;

            // No transaction wrapper is opened around this call, unlike AddClientAccountPayment.
            Money.Processor.AddClientAccountBonus.Execute(parameters.CurrentUser.ID, parameters.CurrentUser.FIO, filialId, companyId, parameters.ObjectId, sum, beforeDate, comment);

            return new VoidRequestParams();
        }

        /// <summary>
        ///     Изменить документ ПП
        /// </summary>
        public VoidRequestParams UpdatePayOrder(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // ObjectId is the id of the payment order document being changed.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код документа должен быть > 0", null);

            // Проверка входных параметров
            parameters.OperationCode = "MoneyApi.UpdatePayOrder";
            ValidationSummary validation = Validate(parameters);
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Берем атрибуты из словаря.
            long orderNumber = validation.Results["txtDocumentNumber"].LongValue.Value;
            string orderDescription = validation.Results["txtDescription"].StringValue;
            
            // The validated document number and description are passed together with the document
            // id, with null as the last argument.
            Money.Processor.UpdatePayOrder.Execute(parameters.ObjectId, orderNumber, orderDescription, null);
            return new VoidRequestParams();
        }

        /// <summary>
        ///     Валидация входный значений для операции
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");

            // Unknown operation codes throw.
            switch (parameters.OperationCode)
            {
                // Each code has its own processor class, and a fresh instance of it validates the
                // values under that code.
                case "MoneyApi.AddClientAccountPayment":
                    return new Money.Processor.AddClientAccountPayment().Validate(parameters.OperationCode, parameters.Vals);

                case "MoneyApi.AddClientAccountBonus":
                    return new Money.Processor.AddClientAccountBonus().Validate(parameters.OperationCode, parameters.Vals);

                case "MoneyApi.UpdatePayOrder":
                    return new Money.Processor.UpdatePayOrder().Validate(parameters.OperationCode, parameters.Vals);

                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        ///     Получить процессоры, доступные для вызова
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            // Each tuple pairs a code with the processor type that validates it; these are the
            // same three codes that Validate accepts.
            return new List<Tuple<string, string, Type>>
            {
                new Tuple<string, string, Type>("MoneyApi.AddClientAccountPayment", "MoneyApi.AddClientAccountPayment", typeof(Money.Processor.AddClientAccountPayment)),
                new Tuple<string, string, Type>("MoneyApi.AddClientAccountBonus", "MoneyApi.AddClientAccountBonus", typeof(Money.Processor.AddClientAccountBonus)),
                new Tuple<string, string, Type>("MoneyApi.UpdatePayOrder", "MoneyApi.UpdatePayOrder", typeof(Money.Processor.UpdatePayOrder)),
            };
        }

        /// <summary>
        ///     Получить процессоры, доступные для вызова
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // ApplyPromoCode is listed here because it reads Vals directly, without a Validate
            // step.
            return new List<string>
            {
                "MoneyApi.ApplyPromoCode"
            };
        }
    }
}
