namespace DRADELIN.Validator
{
    using System;

    /// <summary>
    /// Утилиты для доверенности
    /// </summary>
    public static class AttorneyLetter
    {
        /// <summary>
        /// Валидация серии и номера доверенности
        /// </summary>
        public static bool ValidateSeriesNumber(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация даты доверенности
        /// </summary>
        /// <param name="value">Дата</param>
        /// <returns>True если корректно</returns>
        public static bool ValidateDate(DateTime? value)
        {
            // Only dates strictly after the system minimum date count as set; null and the minimum
            // itself fail.
            return value.HasValue && OBBELOR.Libs.DateTime2.MinSystemDate < value.Value;
        }

        /// <summary>
        /// Валидация номера нотариального дела
        /// </summary>
        public static bool ValidateRegistryNumber(string value)
        {
            return Attortney.ValidateRegisterNumber(value);
        }

        /// <summary>
        /// Форматирование номера рег. дела
        /// </summary>
        public static string FormatRegistryNumber(string value)
        {
            return Attortney.FormatRegisterNumber(value);
        }

        /// <summary>
        /// Валидация срока действия доверенности
        /// </summary>
        public static bool ValidateValidity(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация имени нотариуса
        /// </summary>
        public static bool ValidateNotaryName(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валидация имени нотариуса
        /// </summary>
        public static bool ValidateNotaryEOName(string value)
        {
            // This check always passes, whatever the value, including null.
            return true;
        }
    }
}
