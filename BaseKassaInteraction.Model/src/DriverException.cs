using System;

namespace BaseKassaInteraction.Model
{
    /// <summary>
    /// Исключение драйвера кассы.
    /// </summary>
    public class DriverException : Exception
    {
        /// <summary>
        /// Код ошибки драйвера.
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Описание ошибки драйвера.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Конструктори исключения драйвера ККМ.
        /// </summary>
        /// <param name="code">Код ошибки драйвера.</param>
        /// <param name="description">Описание ошибки драйвера.</param>
        public DriverException(int code, string description)
        {
            // The base Exception gets no message, so Message is built from these two properties. A
            // null Description prints as empty: code 5 with no description gives "Ошибка драйвера
            // кассы. Код: 5, Описание: ".
            Code = code;
            Description = description;
        }

        /// <summary>
        /// Сообщение исключения драйвера.
        /// </summary>
        public override string Message =>
            $"Ошибка драйвера кассы. Код: {Code}, Описание: {Description ?? ""}";
    }
}
