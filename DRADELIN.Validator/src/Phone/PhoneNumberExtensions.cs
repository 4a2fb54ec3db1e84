namespace DRADELIN.Phone
{
    using DRADELIN.Base.Common.Utils.Exceptions;
    using DRADELIN.Base.Common.Utils.Parsing;
    using Parsing;

    /// <summary>
    /// Некоторые расширения для типов.
    /// Для работы с номерами телефонов
    /// </summary>
    public static class PhoneNumberExtensions
    {
        /// <summary> Сервис распознавания телефонных номеров </summary>
        private static readonly IParser<PhoneNumber, PhoneFormatOptions> DefaultPhoneParser = new DefaultPhoneParser();

        /// <summary> Проверяет является ли телефон российским </summary>
        /// <param name="instance"> Проверяемый номер </param>
        /// <returns> True если телефон российский </returns>
        public static bool IsRussian(this PhoneNumber? instance)
        {
            // A null instance compares as false, so a missing number is never treated as Russian.
            return instance?.CountryCode == '7';
        }

        /// <summary> Проверяет возможность распарсить телефон. Пытается понять, есть ли в строке номер телефона </summary>
        /// <param name="instance"> Проверяемая строка </param>
        /// <param name="options"> Опции форматирования </param>
        /// <param name="parser"> Парсер </param>
        /// <returns> True если удалость распарсить номер. False - если по каким-то причинам не получилось </returns>
        public static bool IsPhoneValid(this string instance, PhoneFormatOptions options, IParser<PhoneNumber, PhoneFormatOptions> parser)
        {
            return instance.CreatePhoneNumber(options, parser) != null;
        }

        /// <summary> Проверяет возможность распарсить телефон. Пытается понять, есть ли в строке номер телефона </summary>
        /// <param name="instance"> Проверяемая строка </param>
        /// <param name="international"> Международный ли телефон? </param>
        /// <returns> True если удалость распарсить номер. False - если по каким-то причинам не получилось </returns>
        public static bool IsPhoneValid(this string instance, bool international)
        {
            return instance.CreatePhoneNumber(international) != null;
        }

        /// <summary> Маскирует номер телефона </summary>
        /// <param name="instance"> Телефон, который надо замаскировать </param>
        /// <param name="international"> Международный ли телефон? </param>
        /// <returns> Замаскированная строка с номером телефона, если получилось распарсить. Иначе - пустая строка </returns>
        public static string MaskPhone(this string instance, bool international)
        {
            // An unparseable input gives an empty string rather than null.
            return instance.CreatePhoneNumber(international)?.ToString("m") ?? "";
        }

        /// <summary>
        /// Создает из строки объект номера телефона
        /// </summary>
        /// <param name="instance"> Строка, которая преобазуется в число </param>
        /// <param name="options"> Опции форматирования </param>
        /// <param name="parser"> Парсер </param>
        /// <returns>Объект номера телефона</returns>
        public static PhoneNumber? CreatePhoneNumber(this string instance, PhoneFormatOptions options, IParser<PhoneNumber, PhoneFormatOptions> parser)
        {
            // Any exception from parsing, including a null input string, is swallowed and turns
            // into a null result; callers only see null, never the reason.
            return ExceptionsEater.CallDefault<PhoneNumber?>(() =>
            {
                // A null parser falls back to the shared default parser, and null options fall
                // back to that parser's defaults.
                parser = parser ?? DefaultPhoneParser;
                return parser.ParsePhone(instance, options ?? parser.DefaultOptions);
            }, null);
        }

        /// <summary>
        /// Создает из строки объект номера телефона
        /// </summary>
        /// <param name="instance"> Строка, которая преобазуется в число </param>
        /// <param name="international"> Международный ли телефон? </param>
        /// <returns>Объект номера телефона</returns>
        public static PhoneNumber? CreatePhoneNumber(this string instance, bool international)
        {
            return ExceptionsEater.CallDefault(() =>
            {
                // DefaultOptions builds a new options object on each read, so setting the
                // international flag here does not leak into the shared parser.
                var parser = DefaultPhoneParser;
                var options = parser.DefaultOptions;
                options.AllowInternationalCountryCodes = international;
                return instance.CreatePhoneNumber(options, parser);
            }, null);
        }
    }
}
