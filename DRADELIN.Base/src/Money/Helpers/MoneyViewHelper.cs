/*
 * Turns a PaymentObjectTypes value into a fixed Russian display label through an extension method,
 * so callers write value.ToBaseViewRepresentation() to get the text shown for a payment-object
 * kind.
 */
namespace DRADELIN.Base.Money.Helpers
{
    /// <summary>
    /// Помощники по отображению типов денег
    /// </summary>
    public static class MoneyViewHelper
    {
        /// <summary>
        /// Возвращает базовое представление вида предмета расчета
        /// </summary>
        /// <param name="instance">Объект</param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this PaymentObjectTypes instance)
        {
            // The switch is a pure lookup with no state. Each named member returns its own
            // literal, and the result depends only on the value passed, so it can be called from
            // any thread.
            switch (instance)
            {
                // Labels are hard-coded literals rather than resources, so changing the wording or
                // adding a language means editing the cases here.
                case PaymentObjectTypes.commodity:
                    return "Товар";
                case PaymentObjectTypes.excise:
                    return "Подакцизный товар";
                case PaymentObjectTypes.job:
                    return "Работа";
                case PaymentObjectTypes.service:
                    return "Услуга";
                case PaymentObjectTypes.gamblingBet:
                    return "Ставка азартной игры";
                case PaymentObjectTypes.gamblingPrize:
                    return "Выигрыш азартной игры";
                case PaymentObjectTypes.lottery:
                    return "Лотерейный билет";
                case PaymentObjectTypes.lotteryPrize:
                    return "Выигрыш лотереи";
                case PaymentObjectTypes.intellectualActivity:
                    return "Предоставление результатов интерелектуальной деятельности";
                case PaymentObjectTypes.payment:
                    return "Платеж";
                case PaymentObjectTypes.agentCommission:
                    return "Агентское вознаграждение";
                case PaymentObjectTypes.composite:
                    return "Составной предмет расчета";
                case PaymentObjectTypes.another:
                    return "Иной предмет расчета";
                case PaymentObjectTypes.proprietaryLaw:
                    return "Имущественное право";
                case PaymentObjectTypes.nonOperatingIncome:
                    return "Внереализационный доход";
                case PaymentObjectTypes.otherContributions:
                    return "Иные платежи и взносы";
                case PaymentObjectTypes.merchantTax:
                    return "Торговый сбор";
                case PaymentObjectTypes.resortFee:
                    return "Курортный сбор";
                case PaymentObjectTypes.deposit:
                    return "Залог";
                case PaymentObjectTypes.consumption:
                    return "Расход";
                // The sole-proprietor variants of the contribution kinds get their own labels,
                // separate from the general contribution labels below them.
                case PaymentObjectTypes.soleProprietorCPIContributions:
                    return "Взносы на ОПС ИП";
                case PaymentObjectTypes.cpiContributions:
                    return "Взносы на ОПС";
                case PaymentObjectTypes.soleProprietorCMIContributions:
                    return "Взносы на ОМС ИП";
                case PaymentObjectTypes.cmiContributions:
                    return "Взносы на ОМС";
                case PaymentObjectTypes.csiContributions:
                    return "Взносы на ОСС";
                case PaymentObjectTypes.casinoPayment:
                    return "Платеж казино";
                // Reached for any value without a case, including integers cast to the enum that
                // match no member. The method never throws, so a new member added to
                // PaymentObjectTypes without a case here silently shows this fallback label.
                default:
                    return "Неизвестно";
            }
        }
    }
}
