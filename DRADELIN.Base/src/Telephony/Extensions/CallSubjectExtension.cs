/*
 * Maps each CallSubject value to a fixed Russian display text through an extension method on the
 * enum, with one case per named member and a fallback text for the rest.
 */
namespace DRADELIN.Base.Telephony.Extensions
{
    /// <summary>
    /// Extension methods must be declared in a non-generic static class, which is why this type is
    /// static.
    /// </summary>
    public static class CallSubjectExtension
    {
        /// <summary>
        /// A CallSubject member added without its own case here shows the default text instead of
        /// failing.
        /// </summary>
        public static string ToBaseViewRepresentation(this CallSubject instance)
        {
            // The texts are matched to the stored enum value, so Common shows the general-call
            // text and Consultation shows the transfer text. Unmatched values show "unknown".
            switch (instance)
            {
                case CallSubject.AgentsCall:
                    return "Агентский звонок";
                case CallSubject.Buy:
                    return "Консультация по текущему договору";
                case CallSubject.Buyout:
                    return "Консультация по текущей заявке";
                case CallSubject.CallingDebtors:
                    return "Обзвон должников";
                case CallSubject.Commission:
                    return "Консультация по услугам компании";
                case CallSubject.Common:
                    return "Общий звонок";
                case CallSubject.Consultation:
                    return "Перевод звонка на другого сотрудника";
                case CallSubject.EmployeesCall:
                    return "Разговор сотрудников";
                case CallSubject.Loan:
                    return "Новое обращение за услугой";
                case CallSubject.Rectification:
                    return "Непрофильная услуга";
                // Also reached by integers cast to CallSubject that match no named member.
                default:
                    return "Не известно";
            }
        }
    }
}
