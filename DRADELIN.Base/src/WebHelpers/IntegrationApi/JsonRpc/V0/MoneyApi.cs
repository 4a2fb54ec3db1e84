/*
 * Exposes promo-code operations over the JSON-RPC integration API: one activates a promo code for
 * a client, the other reports a code's details and whether it could be used. Both methods reject a
 * missing promo string with an InteractionApiException before doing any lookup. GetPromocodeInfo
 * checks in a fixed order (unknown code, expiry, target mismatch, already applied), and each later
 * check runs only while no earlier error is set, so the first failure's message is the one
 * returned.
 */
using System;
using System.Collections.Generic;

using DRADELIN.Base.Clients;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params;
using DRADELIN.Base.Money.PromoCode;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0
{
    public class MoneyApi
    {
        public ApplyPromocodeOutputDto ApplyPromoCode(ApplyPromocodeInputDto parameters)
        {
            // The client ID is checked before the promo string, so a request missing both reports
            // ClientIdNotFound.
            if (String.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                throw new InteractionApiException(ErrorCodes.ClientIdNotFound, "не задан код клиента");
            }
            if (String.IsNullOrEmpty(parameters.PromoString))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "строка промокода не задана");
            }

            var client = Helpers.GetDomClient(parameters?.ClientIntegrationId);
            String error;
            // Activation failures are not thrown: the processor's message comes back through error
            // and is returned as PromoCodeError, so callers must inspect it; a null or empty value
            // means no error was reported.
            Money.Processor.ActivatePromoCode.Execute(-1, "system", parameters.PromoString, client.ID,
                parameters.FilialId, parameters.CompanyId, out error, null);

            return new ApplyPromocodeOutputDto()
            {
                PromoCodeError = error
            };
        }

        /// <summary>
        /// Получить информацию о промокоде
        /// </summary>
        /// <param name="parameters">Параметры метода</param>
        /// <returns>информация о промокоде</returns>
        public GetPromocodeInfoOutputDto GetPromocodeInfo(GetPromocodeInfoInputDto parameters)
        {
            if (String.IsNullOrEmpty(parameters.PromoString))
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "строка промокода не задана");
            }

            var promoCode = new PromoCodeItemFactory().GetByCode(parameters.PromoString, null);

            GetPromocodeInfoOutputDto result = new GetPromocodeInfoOutputDto();
            // For an unknown code the result carries only the error and IsValid false; every other
            // field keeps its default.
            if (promoCode == null)
            {
                result.PromoCodeError = "Промокод введен некорректно";
                result.IsValid = false;
                return result;
            }

            // Details are filled before the remaining checks, so a caller gets the code's data
            // even alongside the reason it cannot be used.
            result.ID = promoCode.ItemID;
            result.PromoString = promoCode.PromoString;
            result.Description = promoCode.Description;
            result.PromoCodeType = promoCode.PromoCodeType;
            result.Target = promoCode.Target;
            result.Value = promoCode.Value;
            result.ValidTo = promoCode.ValidTo;
            result.IsValidIndefinitely = promoCode.IsValidIndefinitely;

            // Expiry is judged against the local date from DateTime.Today.
            if (!promoCode.IsActive(DateTime.Today))
            {
                result.PromoCodeError = "У промокода истёк срок действия";
            }

            // A null target becomes -1, which skips the target check. For example, a requested
            // target of 5 against a code targeting 3 is a mismatch, but a message is set only when
            // 5 is the Client or Request type; otherwise no error is set and the code can still
            // come out valid.
            int promoCodeTarget = parameters.PromoCodeTarget ?? -1;
            if (String.IsNullOrEmpty(result.PromoCodeError)
                && promoCodeTarget > -1 && promoCode.Target != promoCodeTarget)
            {
                if (promoCodeTarget == ((int)DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Client))
                    result.PromoCodeError = "Промокод не подходит для применения к клиенту";
                else if (promoCodeTarget == ((int)DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Request))
                    result.PromoCodeError = "Промокод не подходит для применения к заказу";
            }

            // The already-applied check needs a client ID and runs only when no earlier error was
            // set.
            if (String.IsNullOrEmpty(result.PromoCodeError) && !String.IsNullOrEmpty(parameters.ClientIntegrationId))
            {
                ClientInfo client = Helpers.GetDomClient(parameters);
                if (client.PromocodeWasApplied(promoCode.PromoString))
                {
                    result.PromoCodeError = "Промокод уже был активирован клиентом";
                }
            }

            // Validity depends only on whether any error message was set.
            result.IsValid = String.IsNullOrEmpty(result.PromoCodeError);
            return result;
        }

        /// <summary>
        /// Методы без проверки авторизации.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // Both are registered in version 0 without a validation processor: ApplyPromoCode checks its own input.
            return new List<string>() { "MoneyApi.GetPromocodeInfo", nameof(ApplyPromoCode) };
        }
    }
}
