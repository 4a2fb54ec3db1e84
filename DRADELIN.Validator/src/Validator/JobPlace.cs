namespace DRADELIN.Validator
{
    using System;

    /// <summary>
    /// Валидация информации о работе
    /// </summary>
    public static class JobPlace
    {
        /// <summary>
        /// Валидация названия предприятия
        /// </summary>
        public static bool ValidateCompanyName(string value)
        {
            // Each check here rejects only null or empty text; whitespace-only values pass.
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация адреса предприятия
        /// </summary>
        public static bool ValidateCompanyAddress(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация телефона предприятия
        /// </summary>
        public static bool ValidateWorkingPhone(string value)
        {
            // The working phone is checked only for presence, not parsed as a number.
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация длительности работы
        /// </summary>
        public static bool ValidateWorkingPeriodLength(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация должности
        /// </summary>
        public static bool ValidatePosition(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация индустрии
        /// </summary>
        public static bool ValidateIndustry(string value)
        {
            return !String.IsNullOrEmpty(value);
        }
    }
}
