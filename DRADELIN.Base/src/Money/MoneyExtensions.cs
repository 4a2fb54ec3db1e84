/*
 * Extension methods for money types. The sum helpers forward to MoneyHelpers, and the remaining
 * methods map payment-related enums to lowercase Russian display labels. Each mapping falls back
 * to "неизвестно" for any value without its own case, which also covers integers cast to the enum.
 */
using System.Collections.Generic;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Money
{
    public static class MoneyExtensions
    {
        /// <summary>
        /// Подсчитывает общую сумму для оплат
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>Возвращает общую сумму</returns>
        public static double PaymentsSum(this IEnumerable<MoneyHolder> instance)
        {
            // Binds to the MoneyHelpers overload for MoneyHolder elements; the overload is chosen
            // by the sequence's static element type.
            return MoneyHelpers.PaymentsSum(instance);
        }

        /// <summary>
        /// Подсчитывает общую сумму для оплат
        /// </summary>
        /// <param name="instance"></param>
        /// <returns>Возвращает общую сумму</returns>
        public static double PaymentsSum(this IEnumerable<PayTask> instance)
        {
            // Same forwarding, for sequences typed as PayTask.
            return MoneyHelpers.PaymentsSum(instance);
        }

        /// <summary>
        /// Forwards to MoneyHelpers.CalculationsSum for CalculationInfo; the overload below handles
        /// CalculationData.
        /// </summary>
        public static double CalculationsSum(this IEnumerable<CalculationInfo> instance)
        {
            return MoneyHelpers.CalculationsSum(instance);
        }

        public static double CalculationsSum(this IEnumerable<CalculationData> instance)
        {
            return MoneyHelpers.CalculationsSum(instance);
        }

        /// <summary>
        /// Forwards to MoneyHelpers.CalculationsToPaymentSum; only CalculationInfo sequences get
        /// this extension here.
        /// </summary>
        public static double CalculationsToPaymentSum(this IEnumerable<CalculationInfo> instance)
        {
            return MoneyHelpers.CalculationsToPaymentSum(instance);
        }

        /// <summary>
        /// Labels import-rule actions for display; MoneyMoveOperationRule is shown as "not used"
        /// rather than with an action name.
        /// </summary>
        public static string ToBaseViewRepresentation(this ImportPaymentRuleAction instance)
        {
            switch (instance)
            {
                case ImportPaymentRuleAction.Load:
                    return "загрузить";
                case ImportPaymentRuleAction.Skip:
                    return "пропустить";
                case ImportPaymentRuleAction.MoneyMoveOperationRule:
                    return "не используется";
                case ImportPaymentRuleAction.AppendToClientAccount:
                    return "зачислить на лицевой счет";
                case ImportPaymentRuleAction.SearchByClientFio:
                    return "найти клиента по фио";
                default:
                    return "неизвестно";
            }
        }

        /// <summary>
        /// ProfitTypes.None is shown as a plain movement, kept apart from income, expense, or both.
        /// </summary>
        public static string ToBaseViewRepresentation(this ProfitTypes instance)
        {
            switch (instance)
            {
                case ProfitTypes.None:
                    return "движение";
                case ProfitTypes.Profit:
                    return "доход";
                case ProfitTypes.Expense:
                    return "расход";
                case ProfitTypes.ProfitAndExpense:
                    return "доход и расход";
                default:
                    return "неизвестно";
            }
        }

        /// <summary>
        /// Labels the transfer channel: cash, bank, electronic or pre-authorization.
        /// </summary>
        public static string ToBaseViewRepresentation(this MoneyTransferTypes instance)
        {
            switch (instance)
            {
                case MoneyTransferTypes.Cash:
                    return "наличные";
                case MoneyTransferTypes.Bank:
                    return "банк";
                case MoneyTransferTypes.EMoney:
                    return "электронно";
                case MoneyTransferTypes.PreAuthorization:
                    return "предавторизация";
                default:
                    return "неизвестно";
            }
        }

        /// <summary>
        /// Labels how a payment is carried out: by default, sent to the cash point, paid now, or
        /// paid later.
        /// </summary>
        public static string ToBaseViewRepresentation(this ActualPaymentSourceTypes instance)
        {
            switch (instance)
            {
                case ActualPaymentSourceTypes.Default:
                    return "по умолчанию";
                case ActualPaymentSourceTypes.CashPoint:
                    return "отправить в кассу";
                case ActualPaymentSourceTypes.PayRightNow:
                    return "провести деньги сейчас";
                case ActualPaymentSourceTypes.PayLater:
                    return "оплатить позже";
                default:
                    return "неизвестно";
            }
        }

        /// <summary>
        /// Undefined is mapped explicitly to the same label as the default branch.
        /// </summary>
        public static string ToBaseViewRepresentation(this MoneyDirection instance)
        {
            switch (instance)
            {
                case MoneyDirection.In:
                    return "поступление";
                case MoneyDirection.Out:
                    return "списание";
                case MoneyDirection.Internal:
                    return "перемещение";
                case MoneyDirection.Undefined:
                    return "неизвестно";
                default:
                    return "неизвестно";
            }
        }

        /// <summary>
        /// Picks the label first and only then, when upperFirst is true, passes it through
        /// FirstCharToUpper. NotNeedPay is shown with the label meaning cancelled.
        /// </summary>
        public static string PaymentResultToBaseViewRepresentation(this PaymentResultStates instance, bool upperFirst = false)
        {
            var ret = "";

            switch (instance)
            {
                case PaymentResultStates.NotPayd:
                    ret = "не оплачено";

                    break;
                case PaymentResultStates.PartPayd:
                    ret = "частично";

                    break;
                case PaymentResultStates.Payd:
                    ret = "оплачено";

                    break;
                case PaymentResultStates.Over:
                    ret = "переплата";

                    break;
                case PaymentResultStates.NotNeedPay:
                    ret = "отменено";

                    break;
                default:
                    ret = "неизвестно";

                    break;
            }

            if (upperFirst) ret = ret.FirstCharToUpper();

            return ret;
        }
    }
}
