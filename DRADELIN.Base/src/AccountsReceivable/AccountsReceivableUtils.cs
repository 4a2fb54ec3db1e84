/*
 * Extension methods that turn the completion-status and state enums of an accounts-receivable
 * record into Russian display text. None maps to an empty string, and any unlisted value maps to
 * "Неизвестно" (unknown).
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.AccountsReceivable
{
    /// <summary>
    /// дополнительные методы по делопроизводству
    /// </summary>
    public static class AccountsReceivableUtils
    {
        #region Базовое вью 

        /// <summary>
        /// Вью статуса исполнения
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this AccountsReceivableCompletionStatuses instance)
        {
            // Gives labels to the four completion outcomes; Success, which
            // AutoCloseAccountReceivableWithContract sets, shows as "Успех".
            switch (instance)
            {
                case AccountsReceivableCompletionStatuses.None:
                    return "";
                case AccountsReceivableCompletionStatuses.Success:
                    return "Успех";
                case AccountsReceivableCompletionStatuses.PartSuccess:
                    return "Частичный успех";
                case AccountsReceivableCompletionStatuses.Unsuccess:
                    return "Неудача";
                case AccountsReceivableCompletionStatuses.Rejected:
                    return "Отклонена";
                default:
                    return "Неизвестно";
            }
        }

        /// <summary>
        /// Вью переданного статуса
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this AccountReceivableStates instance)
        {
            // New, InWork and Finish get labels; of these, only New and InWork count as open in
            // the factory's link rules and filters.
            switch (instance)
            {
                case AccountReceivableStates.None:
                    return "";
                case AccountReceivableStates.New:
                    return "Новая";
                case AccountReceivableStates.InWork:
                    return "В работе";
                case AccountReceivableStates.Finish:
                    return "Завершена";
                default:
                    return "Неизвестно";
            }
        }

        #endregion Базовое вью
    }
}
