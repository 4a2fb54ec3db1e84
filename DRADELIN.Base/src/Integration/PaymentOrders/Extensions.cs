/*
 * Extension methods that turn payment-order values into other forms: a service instance becomes
 * the bank enum, and the state and bank enums become fixed text. Each converter starts from a
 * default value and overwrites it inside a switch. Any enum value without a case therefore returns
 * that default.
 */
using DRADELIN.Base.Common.BaseObjects;

using DRADELIN.Base.Integration.PaymentOrders.ModuleBank;
using DRADELIN.Base.Integration.PaymentOrders.TBank;

namespace DRADELIN.Base.Integration.PaymentOrders
{
    /// <summary>
    /// Методы расширения для интерфейса IPaymentOrderService
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The bank is chosen by exact runtime type, so a subclass of either service yields
        /// Unknown. Calling this on a null reference throws NullReferenceException from GetType.
        /// </summary>
        public static PaymentOrderBankTypes GetBankType(this IPaymentOrderService service)
        {
            var result = PaymentOrderBankTypes.Unknown;

            var serviceType = service.GetType();

            if (serviceType == typeof(TBankService))
            {
                result = PaymentOrderBankTypes.TBank;
            }
            else if (serviceType == typeof(ModuleBankService))
                result = PaymentOrderBankTypes.ModuleBank;

            return result;
        }

        /// <summary>
        /// Produces uppercase codes, with a space in "IN PROGRESS". ClarifyRequired has no case
        /// here and returns the empty string.
        /// </summary>
        public static string ToStringRepresentation(this PaymentOrderStates instance)
        {
            var result = "";

            switch (instance)
            {
                case PaymentOrderStates.New:
                    result = "NEW";
                    break;
                case PaymentOrderStates.InProgress:
                    result = "IN PROGRESS";
                    break;
                case PaymentOrderStates.Success:
                    result = "SUCCESS";
                    break;
                case PaymentOrderStates.Cancelled:
                    result = "CANCELLED";
                    break;
                case PaymentOrderStates.Failed:
                    result = "FAILED";
                    break;
                case PaymentOrderStates.Error:
                    result = "ERROR";
                    break;
                case PaymentOrderStates.CreatedManually:
                    result = "CREATED MANUALLY";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gives the Russian labels shown to users. Unlike the code form above, it includes a case
        /// for ClarifyRequired.
        /// </summary>
        public static string ToBaseViewRepresentation(this PaymentOrderStates instance)
        {
            var result = "";

            switch (instance)
            {
                case PaymentOrderStates.New:
                    result = "Новое";
                    break;
                case PaymentOrderStates.InProgress:
                    result = "Отправлено";
                    break;
                case PaymentOrderStates.Success:
                    result = "Завершено";
                    break;
                case PaymentOrderStates.Cancelled:
                    result = "Отменено";
                    break;
                case PaymentOrderStates.Failed:
                    result = "Отказ";
                    break;
                case PaymentOrderStates.Error:
                    result = "Ошибка";
                    break;
                case PaymentOrderStates.ClarifyRequired:
                    result = "Требует уточнения";
                    break;
                case PaymentOrderStates.CreatedManually:
                    result = "Создано вручную";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only Unknown and TBank have labels. ModuleBank, which GetBankType can return, falls
        /// through to the empty string.
        /// </summary>
        public static string ToStringRepresentation(this PaymentOrderBankTypes instance)
        {
            var result = "";

            switch (instance)
            {
                case PaymentOrderBankTypes.Unknown:
                    result = "Неизвестно";
                    break;

                case PaymentOrderBankTypes.TBank:
                    result = "ТБанк";
                    break;
            }

            return result;
        }
    }
}
