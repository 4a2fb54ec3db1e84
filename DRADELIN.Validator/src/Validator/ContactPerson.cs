namespace DRADELIN.Validator
{
    using System;

    /// <summary>
    /// Валидация полей контактного лица при создании ДТП
    /// </summary>
    public class ContactPerson
    {
        /// <summary>
        /// Проверка имени лица. Не должно быть пустым
        /// </summary>
        public static bool ValidateName(string value)
        {
            // Only null and empty are rejected; whitespace-only text passes.
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Проверка типа. Не должно быть пустым
        /// </summary>
        public static bool ValidateType(string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Валдиация телефона. Не должно быть пустым
        /// </summary>
        public static bool ValidatePhone(string value)
        {
            // The phone is not parsed here; any non-empty text passes.
            return !String.IsNullOrEmpty(value);
        }
    }
}
